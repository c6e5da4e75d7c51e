using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenriNor.Core;
using MenuText = FenriNor.App.Localization.MenuText;

namespace FenriNor.App;

/// <summary>
/// Game clients and their characters: the roster pass, the control gates, the selected-character
/// panels, launching and stopping clients, auto-play, restart and crash recovery, alerts and the
/// game windows.
/// </summary>
public partial class MainWindow
{
    /// <summary>When a client launched here was first seen not responding; 30 s of it is a crash.</summary>
    readonly Dictionary<int, DateTimeOffset> hungSince = new();
    /// <summary>The rows whose run session carries their armed state.</summary>
    readonly HashSet<CharacterRow> armedInSession = new();
    /// <summary>The row order of the last pass, by process id, so a row rebuilt for another character goes back to its place.</summary>
    string[] rowOrder = [];
    bool isPollingGameState;

    // Roster pass (RefreshClientsAsync).

    CharacterRow GetOrAddRow(int pid, string account)
    {
        var row = Rows.FirstOrDefault(candidate => candidate.Pid == pid);
        if (row is null) Rows.Add(row = CharacterRow.Pending(pid, account));
        return row;
    }

    /// <summary>
    /// A row still without a character shows its client's login stage, under the account the game
    /// signs in, else the one the client was launched for. A new login error is logged once.
    /// </summary>
    void ApplyLoginState(int pid, GameLoginState state, string account)
    {
        var row = Rows.FirstOrDefault(candidate => candidate.Pid == pid);
        if (row is null || row.HasCharacter) return;
        var name = !string.IsNullOrEmpty(state.Account) ? state.Account : clientSessions.TryGetValue(pid, out var session) ? session.Account : account;
        row.SetProgress(state.Stage ?? string.Empty, name, state.Error ?? string.Empty);
        if (string.IsNullOrEmpty(state.Error) || pidStates.GetValueOrDefault(pid) == state.Error) return;
        pidStates[pid] = state.Error;
        AppendLog(name + MenuText.ErrorSeparator() + state.Error);
    }

    /// <summary>
    /// The process of a character row is gone. A client launched here that vanished by itself while
    /// Auto was on is launched again and resumed, unless its account is already being relaunched.
    /// </summary>
    void RaiseDisconnectAlert(CharacterRow row)
    {
        if (!row.HasCharacter) return;
        var safety = (bridgeSessions.GetValueOrDefault(row.Pid)?.Profile?.Automation ?? new AutomationOptions()).Safety;
        UpdateAlert(row, "Disconnect", safety.AlertDisconnect, "exited", safety.Sound);
        if (row.AutoEnabled && trackedPids.Remove(row.Pid) && !(reloginDeadlines.TryGetValue(row.Account, out var until) && until > DateTimeOffset.UtcNow))
            _ = ResumeAccountAsync(row.Account, row.Guid, row.Name);
    }

    void ForgetCharacter(CharacterRow row)
    {
        armedTargets.Remove(row);
        armedInSession.Remove(row);
        _graphSwitching.Remove(row);
        autoPids.Remove(row.Pid);
        shownPids.Remove(row.Pid);
        pidStates.Remove(row.Pid);
        hungSince.Remove(row.Pid);
    }

    /// <summary>The last character of each account, kept in the settings; a launch asks the game for it again.</summary>
    void RememberCharacter(GameSnapshot snapshot, string account)
    {
        var remembered = JsonSerializer.Serialize(new RememberedCharacter(snapshot.RawNameHex ?? string.Empty, snapshot.Name, snapshot.Guid));
        if (isPreview || settings.LastCharacters.GetValueOrDefault(account) == remembered) return;
        settings.LastCharacters[account] = remembered;
        Db.SaveSettings(settings);
    }

    /// <summary>
    /// Keeps the rows in the order of the last pass (new clients last), so a row rebuilt for another
    /// character keeps its place; a lost selection goes to the row of the same process or character.
    /// </summary>
    void ReorderAndSelectRows()
    {
        rowOrder = RosterOrder.Merge(rowOrder, Rows.Select(row => row.Pid.ToString()));
        for (var index = 0; index < rowOrder.Length; index++)
        {
            var at = Rows.IndexOf(Rows.First(row => row.Pid.ToString() == rowOrder[index]));
            if (at > index) Rows.Move(at, index);
        }
        if (charactersGrid.SelectedItem is null && currentRow is { } last)
            charactersGrid.SelectedItem = Rows.FirstOrDefault(row => row.Pid == last.Pid || last.HasCharacter && row.Guid == last.Guid);
    }

    /// <summary>Reads the window state of characters whose game window state is unknown, then auto-hides.</summary>
    void RefreshGameTargets()
    {
        if (isPreview) return;
        foreach (var row in Rows.Where(row => row.HasCharacter && row.GameHidden is null))
            try { row.GameHidden = windowController.Read(settings.ClientRoot, row.Pid)?.Hidden; }
            catch (Exception error) when (error is ArgumentException or InvalidOperationException or Win32Exception or IOException) { }
        HideGameWindows();
    }

    /// <summary>The texts derived from the rows, and the selected row's panel.</summary>
    void RefreshRowStates(bool force = false, bool details = false)
    {
        UpdateStatusText();
        if (charactersGrid.SelectedItem is not CharacterRow { HasCharacter: true } row) return;
        UpdateSelectionHeading(row, force);
        if (details) UpdateDetails(row);
    }

    /// <summary>
    /// Crash watch of the clients launched here: one that has not responded for 30 s goes to
    /// RecoverCrashedClientAsync (killed and launched again, at most 3 times in 10 minutes).
    /// </summary>
    async Task PollGameStateAsync()
    {
        if (isPreview || isPollingGameState) return;
        isPollingGameState = true;
        try
        {
            foreach (var (pid, session) in clientSessions.ToArray())
            {
                if (!trackedPids.Contains(pid) || restartingPids.Contains(pid) || restartSources.ContainsKey(pid)) continue;
                var responding = await Task.Run(() =>
                {
                    try { using var process = Process.GetProcessById(pid); return process.HasExited || process.Responding; }
                    catch (Exception error) when (error is ArgumentException or InvalidOperationException or Win32Exception) { return true; }
                });
                if (responding) { hungSince.Remove(pid); continue; }
                hungSince.TryAdd(pid, DateTimeOffset.UtcNow);
                if (isClosing || DateTimeOffset.UtcNow - hungSince[pid] < TimeSpan.FromSeconds(30)) continue;
                hungSince.Remove(pid);
                try { await RecoverCrashedClientAsync(pid, session); }
                catch (Exception error) when (error is not OperationCanceledException) { AppendLog(session.Account + MenuText.ErrorSeparator() + DescribeError(error)); }
            }
        }
        catch (OperationCanceledException) { }
        finally { isPollingGameState = false; }
    }

    /// <summary>
    /// One auto-play pass of a row: alerts and rules (EvaluateProfileAsync); then the run is stopped
    /// when Auto went off, started when it is not running (at most every 30 s), or stepped: the
    /// controller's next action goes to the game. A character open in two clients is not driven.
    /// </summary>
    async void UpdateAutoRow(CharacterRow row)
    {
        if (isPreview || isClosing || !row.HasCharacter || restartingPids.Contains(row.Pid) || restartSources.ContainsKey(row.Pid)) return;
        try
        {
            if (!bridgeSessions.TryGetValue(row.Pid, out var session) || session.Guid != row.Guid || session.Profile is null)
                bridgeSessions[row.Pid] = session = new(row.Guid, SessionProfileFor(row, Db.LoadProfile(row.Account, row.Guid)));
            if (!await EvaluateProfileAsync(row, session.Profile!))
            {
                if (!row.AutoEnabled && autoPids.Contains(row.Pid)) await StopAutoAsync(row);
                return;
            }
            if (!IsSessionReady(row.Account) || !CanControlRow(row) || !OwnsRow(row)) return;
            if (!row.Snapshot.Running || !autoPids.Contains(row.Pid))
            {
                if (DateTimeOffset.UtcNow < row.NextAttemptAt) return;
                row.NextAttemptAt = DateTimeOffset.UtcNow.AddSeconds(30);
                await StartAutoAsync(row, false);
                return;
            }
            if (row.Snapshot.Skills.Count > 0) bridgeSessions[row.Pid].Controller.Choices ??= SavedChoices(row);
            var step = new PlayStepFilter { Row = row, Context = bridgeSessions[row.Pid], Guid = row.Guid, Snapshot = row.Snapshot, Tick = Environment.TickCount64 };
            if (Rows.Any(step.IsSameGuidOtherPid) || !await row.OperationGate.WaitAsync(0)) return;
            try
            {
                row.RunStartedAt ??= DateTimeOffset.UtcNow;
                if (step.ComputeNextStep().Action is { } action) await WaitForSnapshotAsync(row, step.Snapshot, action, 150);
            }
            finally { row.OperationGate.Release(); }
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { diagnostics.AppendDiagnostic(row.Name + MenuText.ErrorSeparator() + error.Message); }
    }

    /// <summary>The arm toggle shows whether the selected row is armed.</summary>
    void UpdateCommandStates() => armToggle.IsChecked = charactersGrid.SelectedItem is CharacterRow row && armedTargets.ContainsKey(row);

    /// <summary>The discovered ids that have a row, each once (the clients the memory trim may pick from).</summary>
    static int[] FilterDistinctIds(IEnumerable<CharacterRow> rows, IReadOnlyList<int> ids) => ids.Distinct().Where(id => rows.Any(row => row.Pid == id)).ToArray();

    // Control gates: a row is driven only when this app holds its launch permit and bound its bridge.

    bool CanControlRow(CharacterRow row) => loginQueue?.CanControl(row.Snapshot) == true;

    bool OwnsRow(CharacterRow row) => loginQueue?.Owns(row.Pid) == true;

    // The selected character's panels.

    /// <summary>The panels follow the selected row; currentRow keeps the last row selected.</summary>
    void OnSelectedCharacterChanged(object sender, RoutedEventArgs e)
    {
        var row = charactersGrid.SelectedItem as CharacterRow;
        currentRow = row ?? currentRow;
        UpdateStore(row);
        UpdateErrands(row);
        UpdateDetails(row);
    }

    void UpdateDetails(CharacterRow? row)
    {
        if (row is not { HasCharacter: true })
        {
            ClearDependentData(row);
            return;
        }
        UpdateSelectionHeading(row, true);
        RefreshCharacter(row, true);
        UpdateCommandStates();
    }

    /// <summary>The errands of the selected character: its thief run.</summary>
    void UpdateErrands(CharacterRow? row) => UpdateThiefControls(row, false);

    /// <summary>
    /// The draft store follows the selected character: a pending edit is saved to the previous one,
    /// then the new one's drafts become the current values and fill the controls, and its stored
    /// profile the safety boxes; its skill rows are rebuilt from them (RefreshCharacter), not adopted
    /// from the previous character's rows.
    /// </summary>
    void UpdateStore(CharacterRow? row)
    {
        if (row is not { HasCharacter: true }) return;
        var folder = MenuText.CharacterDraftPrefix() + row.Account;
        if (folder == draftFolder && row.Guid == draftFile) return;
        SaveOptions(false, false);
        (draftFolder, draftFile) = (folder, row.Guid);
        _skill_rows.Clear();
        if (!isPreview)
        {
            currentDraftValues.Clear();
            foreach (var (key, value) in DraftStore.LoadDraftSettings(folder, row.Guid)) currentDraftValues[key] = value;
        }
        RefreshSettings();
        // The class group's boxes 0 and 1 show the stored profile's alerts, which ReadProfileFromForm saves back.
        var safety = (profileStore.LoadProfile(row.Account, row.Guid).Automation ?? new AutomationOptions()).Safety;
        foreach (var box in settingChecks) if (box.Tag is 0 or 1) box.IsChecked = box.Tag is 0 ? safety.AlertDeath : safety.Sound;
    }

    /// <summary>The settings page's heading names the selected character, its info line what it is doing.</summary>
    void UpdateSelectionHeading(CharacterRow? row, bool force)
    {
        if (engineHeading is null || row is not { HasCharacter: true }) return;
        engineHeading.Text = row.Name;
        selectionInfo.Text = row.CurrentTodo ?? MenuText.InfoText();
    }

    void ClearDependentData(CharacterRow? row)
    {
        _skillSignature = null;
        if (engineHeading is null) return;
        engineHeading.Text = MenuText.HeadingText();
        selectionInfo.Text = MenuText.InfoText();
    }

    // Launching, starting and stopping clients.

    /// <summary>
    /// Launches a game client for an account: a launch permit from the server (SecurityRuntime),
    /// the install (the set game path, else ClientLocator), the game password (asked once with
    /// GamePasswordWindow), then the process, recorded as launched here and registered under the
    /// permit. The in-game bridge signs in by itself with the account, its password sealed for this
    /// user and the account's last character; the roster shows the login and binds the bridge. A
    /// refused permit, a missing install or a cancelled prompt throws, for the caller to report.
    /// </summary>
    async Task LaunchAccountAsync(string account)
    {
        if (isPreview || isClosing) return;
        if (!IsSessionReady(account) || !authSessions.TryGetValue(account, out var session)) throw new InvalidOperationException(MenuText.LoginFirst());
        if (!credentialStore.Contains(account))
        {
            var prompt = new GamePasswordWindow(account, settings.RememberGamePassword) { Owner = this };
            try
            {
                if (prompt.ShowDialog() != true) throw new OperationCanceledException();
                credentialStore.Set(account, prompt.Password, prompt.Remember);
            }
            finally { prompt.Clear(); }
        }
        if (loginQueue is null) bridgeHost = loginQueue = new SecurityRuntime(api, _release_api_key, null, diagnostics.AppendDiagnostic);
        var realm = FenriNorEnvironment.NativeRealm;
        var grant = await loginQueue.PrepareLaunchAsync(account, session, realm, FenriNorEnvironment.ActiveRelease, null, null, shutdownCts.Token);
        Process? process = null;
        try
        {
            var root = settings.ClientRoot;
            if (!ClientLocator.Valid(root))
            {
                root = await Task.Run(() => ClientLocator.Find(shutdownCts.Token)) ?? throw new FileNotFoundException(MenuText.LookupString1130());
                settings.ClientRoot = GamePath.Text = root;
                PersistState();
            }
            var start = new ProcessStartInfo(Path.Combine(root, MenuText.LookupString1128(), MenuText.LookupString1129())) { WorkingDirectory = Path.Combine(root, MenuText.LookupString1128()), UseShellExecute = false };
            var password = credentialStore.Reveal(account);
            try
            {
                start.Environment["FENRINOR_GAME_ACCOUNT"] = account;
                start.Environment["FENRINOR_GAME_PASSWORD"] = Convert.ToBase64String(Dpapi.Protect(password));
            }
            finally { CryptographicOperations.ZeroMemory(password); }
            try
            {
                if (settings.LastCharacters.TryGetValue(account, out var last) && JsonSerializer.Deserialize<RememberedCharacter>(last) is { NameHex.Length: > 0 } role)
                    start.Environment["FENRINOR_GAME_ROLE"] = role.NameHex;
            }
            catch (JsonException) { }
            process = Process.Start(start) ?? throw new InvalidOperationException(MenuText.LookupString1130());
            (launchedClients ??= new LaunchedClients(Path.Combine(appStorage.Root, MenuText.LaunchedClientsFile()))).Add(process.Id);
            loginQueue.Register(process.Id, grant);
        }
        catch
        {
            try { process?.Kill(); }
            catch (Exception error) when (error is InvalidOperationException or Win32Exception) { }
            process?.Dispose();
            try { await loginQueue.ReleaseLaunchAsync(grant, session); }
            catch (Exception error) when (error is ApiException or HttpRequestException or IOException or OperationCanceledException) { }
            throw;
        }
        using (process)
        {
            clientSessions[process.Id] = new ClientSession(account, realm);
            trackedPids.Add(process.Id);
            GetOrAddRow(process.Id, account);
            AppendLog(MenuText.StartedPrefix() + account);
        }
    }

    /// <summary>A client started again (restart): a lapsed session is signed in with the saved password first.</summary>
    async Task StartAccountAsync(string account)
    {
        if (!IsSessionReady(account)) await LoginSavedAccountAsync(account);
        await LaunchAccountAsync(account);
    }

    /// <summary>The account chosen in the account list: signed in if needed, its first character selected.</summary>
    async Task LoadCharactersAsync(string account)
    {
        try
        {
            if (!IsSessionReady(account)) await LoginSavedAccountAsync(account);
        }
        catch (OperationCanceledException) { return; }
        RefreshAccountLists();
        if (Rows.FirstOrDefault(row => row.Account == account && row.HasCharacter) is { } first) charactersGrid.SelectedItem = first;
    }

    /// <summary>
    /// Auto-play for a character: by hand at once; after a relaunch once later roster passes have
    /// bound its bridge (up to 30 s).
    /// </summary>
    async Task StartCharacterAsync(CharacterRow row, bool manual)
    {
        for (var wait = 0; !manual && wait < 60 && !isClosing && Rows.Contains(row) && !(row.CanStart && CanControlRow(row)); wait++)
            await Task.Delay(500, shutdownCts.Token);
        await StartAutoAsync(row, manual);
    }

    /// <summary>One row of a start or stop command (CharacterTaskStarter); a failure is logged under the command's name.</summary>
    async Task HandleCharacterAsync(CharacterRow row, bool start, string name)
    {
        try
        {
            if (start) await StartCharacterAsync(row, true);
            else await StopCharacterAsync(row);
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { AppendLog(row.Name + MenuText.Separator() + name + MenuText.ErrorSeparator() + DescribeError(error)); }
    }

    Task RunCharacterCommandAsync(IEnumerable<CharacterRow> rows, bool start, string name) =>
        Task.WhenAll(rows.Where(row => row.HasCharacter).ToArray().Select(new CharacterTaskStarter { Owner = this, Flag = start, CommandName = name }.StartCharacterTask));

    async Task LaunchLoggedAsync(string account)
    {
        try { await LaunchAccountAsync(account); }
        catch (OperationCanceledException) { }
        catch (Exception error) { AppendLog(account + MenuText.ErrorSeparator() + DescribeError(error)); }
    }

    /// <summary>Row menu, Load: starts the selected characters.</summary>
    async void OnLoadClickedAsync(object sender, RoutedEventArgs e) =>
        await RunCharacterCommandAsync(RowsGrid.SelectedItems.OfType<CharacterRow>().ToArray(), true, MenuText.LoadLabel());

    /// <summary>Classic list: launches the selected accounts one after another, the set delay (seconds) apart.</summary>
    async void ExecuteSelectedAsync(object sender, RoutedEventArgs e)
    {
        var accounts = list.SelectedItems.OfType<AccountRow>().Select(DelegateCache.Instance.GetAccountName).Distinct().ToArray();
        var delay = int.TryParse(staggerBox?.Text, out var seconds) ? Math.Max(0, seconds) : 0;
        try
        {
            for (var index = 0; index < accounts.Length && !isClosing; index++)
            {
                if (index > 0) await Task.Delay(TimeSpan.FromSeconds(delay), shutdownCts.Token);
                await LaunchLoggedAsync(accounts[index]);
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Classic list: starts the characters of the selected accounts.</summary>
    async void OnStartClickAsync(object sender, RoutedEventArgs e)
    {
        var accounts = list.SelectedItems.OfType<AccountRow>().Select(DelegateCache.Instance.AccountNameOf).ToHashSet();
        await RunCharacterCommandAsync(Rows.Where(row => accounts.Contains(row.Account)).ToArray(), true, MenuText.LookupString521());
    }

    /// <summary>Classic list: stops the characters of the selected accounts.</summary>
    async void OnStopClickAsync(object sender, RoutedEventArgs e)
    {
        var accounts = list.SelectedItems.OfType<AccountRow>().Select(DelegateCache.Instance.GetAccountNameAlt).ToHashSet();
        await RunCharacterCommandAsync(Rows.Where(row => accounts.Contains(row.Account)).ToArray(), false, MenuText.LookupString523());
    }

    /// <summary>Classic list: a double-click launches that account.</summary>
    async void OnRowDoubleClickAsync(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(list, source) is DataGridRow { Item: AccountRow row })
            await LaunchLoggedAsync(row.Account);
    }

    /// <summary>
    /// Stops what a client does for this app: its in-game auto-login and the character's auto and
    /// thief runs. The process keeps running (CloseClientAsync closes it); its exit is no crash.
    /// </summary>
    async Task StopCharacterAsync(CharacterRow row)
    {
        if (!_stopping_pids.Add(row.Pid)) return;
        try
        {
            trackedPids.Remove(row.Pid);
            if (clientSessions.TryGetValue(row.Pid, out var session)) await StopLoginAsync(row.Pid, session);
            await StopAutoAsync(row);
        }
        finally { _stopping_pids.Remove(row.Pid); }
    }

    async Task StopAllCharactersAsync()
    {
        foreach (var row in Rows.ToArray()) await StopCharacterAsync(row);
    }

    /// <summary>Closes one game client of an account; a client that cannot be killed is logged.</summary>
    async Task CloseClientAsync(int pid, ClientSession session)
    {
        session.Retry.Pause();
        trackedPids.Remove(pid);
        try
        {
            using var process = Process.GetProcessById(pid);
            if (!process.HasExited)
            {
                process.Kill();
                await process.WaitForExitAsync(shutdownCts.Token);
            }
        }
        catch (ArgumentException) { }
        catch (Exception error) when (error is Win32Exception or InvalidOperationException) { AppendLog(session.Account + MenuText.KillFailedText() + error.Message); }
    }

    /// <summary>Cancels a restart still running for this process (RestartCharacterAsync).</summary>
    void CancelRowTask(int pid)
    {
        if (restartSources.TryGetValue(pid, out var source)) source.Cancel();
    }

    // Auto-play, restart and recovery.

    /// <summary>
    /// Turns Auto on for a row and starts the play loop in the game; the run session gets a fresh
    /// controller and the row's stored profile. A row this app may not drive is left as it is.
    /// </summary>
    async Task StartAutoAsync(CharacterRow row, bool manual)
    {
        if (isPreview)
        {
            row.AutoEnabled = true;
            row.Snapshot = row.Snapshot with { Running = true };
            return;
        }
        if (!row.HasCharacter || row.ThiefEnabled || !IsSessionReady(row.Account) || !CanControlRow(row) || !OwnsRow(row))
        {
            if (manual) AppendLog(row.Name + MenuText.rd());
            return;
        }
        bridgeSessions[row.Pid] = new BridgeSession(row.Guid, SessionProfileFor(row, Db.LoadProfile(row.Account, row.Guid)));
        row.AutoEnabled = true;
        row.SchedulePaused = false;
        autoPids.Add(row.Pid);
        await row.OperationGate.WaitAsync(shutdownCts.Token);
        try
        {
            var snapshot = await bridge.SnapshotAsync(row.Pid, shutdownCts.Token);
            if (!snapshot.Running) await WaitForSnapshotAsync(row, snapshot, new BridgeAction(BridgeOperation.StartDesktopPlay, Key: DesktopPlayController.BuffSubscription), 150);
            row.RunStartedAt = DateTimeOffset.UtcNow;
            row.OperationNote = string.Empty;
        }
        catch (Exception error) when (error is not OperationCanceledException) { AppendLog(row.Name + MenuText.ErrorSeparator() + DescribeError(error)); }
        finally { row.OperationGate.Release(); }
    }

    /// <summary>Turns Auto (and a thief run) off for a row and stops the play loop in the game.</summary>
    async Task StopAutoAsync(CharacterRow row)
    {
        row.AutoEnabled = false;
        row.RunStartedAt = null;
        autoPids.Remove(row.Pid);
        if (row.ThiefEnabled) await StopThiefAsync(row);
        if (isPreview)
        {
            row.Snapshot = row.Snapshot with { Running = false };
            row.OperationNote = MenuText.StoppedNote();
            return;
        }
        if (!row.HasCharacter || !row.Snapshot.Running) return;
        await row.OperationGate.WaitAsync(shutdownCts.Token);
        try
        {
            await Act(row, await bridge.CommandAsync(row.Snapshot, MenuText.ReadyCommand(), null, shutdownCts.Token));
            row.OperationNote = MenuText.StoppedNote();
        }
        catch (Exception error) when (error is not OperationCanceledException) { AppendLog(row.Name + ". Stop " + Failed + DescribeError(error)); }
        finally { row.OperationGate.Release(); }
    }

    /// <summary>The rules stopped the run (AutomationRules.Evaluate).</summary>
    Task StopRun(CharacterRow row) => StopAutoAsync(row);

    /// <summary>Waits for the game to acknowledge the command whose ack id is <paramref name="reply"/>.</summary>
    Task Act(CharacterRow row, string reply) => WaitForAckAsync(row, reply);

    /// <summary>A graphics change that needs a restart: the character's client is restarted.</summary>
    async void RestartRowAsync(CharacterRow row) => await RestartCharacterAsync(row);

    /// <summary>
    /// The roster's security step for a row of a ready account: the launch permit of a client this
    /// app launched is renewed and bound to its bridge (SecurityRuntime), which makes it controllable.
    /// </summary>
    async void ProcessRowAsync2(CharacterRow row)
    {
        if (loginQueue is null || !authSessions.TryGetValue(row.Account, out var session)) return;
        try { await loginQueue.ReconcileAsync(row.Snapshot, session, FenriNorEnvironment.NativeRealm, FenriNorEnvironment.ActiveRelease, null, shutdownCts.Token); }
        catch (Exception error) { if (!isClosing) diagnostics.AppendDiagnostic(row.Name + MenuText.ErrorSeparator() + error.Message); }
    }

    // The "Earth Archive" arm and the alerts.

    void OnArmToggled(object sender, RoutedEventArgs e) => ArmSelected();

    Task DisarmAsync(CharacterRow row)
    {
        if (armedTargets.Remove(row)) AppendLog(row.Name + " Auto disarmed.");
        return Task.CompletedTask;
    }

    /// <summary>Carries each row's armed state into its run session once it changed.</summary>
    void SyncArmedSessions()
    {
        foreach (var row in Rows.Where(row => armedTargets.ContainsKey(row) != armedInSession.Contains(row)).ToArray())
        {
            if (!armedInSession.Add(row)) armedInSession.Remove(row);
            if (!isPreview && bridgeSessions.TryGetValue(row.Pid, out var session) && session.Guid == row.Guid)
                session.Profile = SessionProfileFor(row, Db.LoadProfile(row.Account, row.Guid));
        }
    }

    /// <summary>
    /// An armed row plays with the radius in force when it was armed; the copy is a new profile, so
    /// the controller centres the play area on the spot where the character stands.
    /// </summary>
    AutoProfile WithArmedRadius(CharacterRow row, AutoProfile profile)
    {
        if (!armedTargets.TryGetValue(row, out var target)) return profile;
        var armed = profile.Clone();
        armed.Radius = target.PreviousRadius;
        return armed;
    }

    /// <summary>Raises an alert once while it holds (logged, with a sound if asked) and clears it after.</summary>
    void UpdateAlert(CharacterRow row, string key, bool active, string detail, bool sound)
    {
        if (!active)
        {
            row.ActiveAlerts.Remove(key);
            return;
        }
        if (!row.ActiveAlerts.Add(key)) return;
        AppendLog(row.Name + MenuText.Separator() + key + MenuText.Separator() + detail);
        if (sound) System.Media.SystemSounds.Exclamation.Play();
    }

    // Game windows.

    /// <summary>Auto-hide: the visible windows of characters on Auto that this app owns, unless the user showed them.</summary>
    bool ShouldHideWindow(CharacterRow row) => row.HasCharacter && row.AutoEnabled && row.GameHidden == false && !shownPids.Contains(row.Pid) && OwnsRow(row);

    static bool IsProcessExited(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return process.HasExited;
        }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException) { return true; }
    }
}
