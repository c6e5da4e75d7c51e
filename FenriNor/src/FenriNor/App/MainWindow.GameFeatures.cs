using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

/// <summary>Thief mode, missions, the gem dialog, earth beads, graphics, and the quick actions and menus.</summary>
public partial class MainWindow
{
    // Thief mode. The bridge takes the thief state as ThiefWire text; the thief server answers each
    // exchange with a ThiefReply whose LeaseMs sets the next one.

    /// <summary>The row's thief box with Auto off: the thief checkbox path, gates included, on that row.</summary>
    Task Toggle(CharacterRow row)
    {
        characterGrid.SelectedItem = row;
        thiefCheckBox.IsChecked = !row.ThiefEnabled;
        OnThiefToggled(thiefCheckBox, new RoutedEventArgs());
        return Task.CompletedTask;
    }

    async Task ToggleThief(CharacterRow row, bool enable)
    {
        if (enable != row.ThiefEnabled)
        {
            if (enable) await Toggle(row);
            else await StopThiefAsync(row);
        }
        UpdateThiefControls(row, false);
    }

    /// <summary>Puts the bridge in thief mode with no command yet; throws when it does not acknowledge.</summary>
    async Task ActivateThiefAsync(CharacterRow row)
    {
        row.ThiefSequence = 0;
        row.ThiefStatus = null;
        await SendThiefAsync(row, true, null);
    }

    /// <summary>Thief mode ends here whatever the server or the bridge answer; a failure is only logged.</summary>
    async Task StopThiefAsync(CharacterRow row)
    {
        row.ThiefEnabled = false;
        row.ThiefNextAt = default;
        try
        {
            if (CanControlRow(row)) await SendThiefAsync(row, false, null);
            AppendLog(row.Name + StringTable.LookupString100() + StringTable.StoppedNote());
        }
        catch (Exception exception) { AppendLog(row.Name + StringTable.LookupString100() + DescribeError(exception)); }
        finally
        {
            row.ThiefStatus = null;
            row.OperationNote = StringTable.StoppedNote();
        }
    }

    async Task SendThiefAsync(CharacterRow row, bool enabled, ThiefReply? reply)
    {
        string ackId = await gameBridge.CommandAsync(row.Snapshot, StringTable.ThiefCommand(), ThiefWire.Encode(enabled, reply), lifetimeCts.Token);
        await WaitForAckAsync(row, ackId);
    }

    /// <summary>
    /// One exchange per lease: the server gets the last sequence the bridge took with its proof and
    /// answers the next command, which goes to the bridge; its proof is kept for the next exchange
    /// when it names this character, account and sequence. A failure waits 3 s, as the mission poll
    /// does. A reply past the MaxRuns saved with the profile ends the mode.
    /// </summary>
    async void UpdateThiefRow(CharacterRow row)
    {
        if (isPreview || isClosing || row.ThiefBusy || DateTimeOffset.UtcNow < row.ThiefNextAt
            || !IsSessionReady(row.Account) || !CanControlRow(row) || missionLeases?.LeaseId(row.Snapshot) is not { } lease)
            return;
        row.ThiefBusy = true;
        string guid = row.Guid;
        try
        {
            using var requestCts = CancellationTokenSource.CreateLinkedTokenSource(lifetimeCts.Token);
            requestCts.CancelAfter(TimeSpan.FromSeconds(3));
            ThiefReply reply = await apiClient.SendAsync<ThiefReply>(StringTable.ThiefPath(), new
            {
                client = vipRules, characterGuid = guid, ownershipLeaseId = lease, sequence = row.ThiefSequence, proof = row.ThiefLastProof,
                game = new { scene = row.Snapshot.Scene, map = row.Snapshot.Bridge?.Instance ?? -1, x = Math.Max(0, row.Snapshot.X), z = Math.Max(0, row.Snapshot.Z) }
            }, authSessions[row.Account].AccessToken, requestCts.Token);
            // The row may have been rebound or the mode ended during the await.
            if (isClosing || row.Guid != guid || !row.ThiefEnabled) return;
            reply.Validate();
            row.ThiefStatus = reply;
            row.OperationNote = StringTable.LookupString78();
            row.ThiefNextAt = DateTimeOffset.UtcNow.AddMilliseconds(reply.LeaseMs);
            if (reply.Run > profileStore.LoadProfile(row.Account, guid).Thief.MaxRuns)
            {
                await StopThiefAsync(row);
                return;
            }
            if (reply.Sequence > row.ThiefSequence)
            {
                await SendThiefAsync(row, true, reply);
                row.ThiefSequence = reply.Sequence;
                row.ThiefLastProof = ThiefWire.ProofSequence(reply.Proof, guid, row.Account) == reply.Sequence ? reply.Proof : StringTable.EmptyText();
            }
        }
        catch (Exception exception)
        {
            row.ThiefNextAt = DateTimeOffset.UtcNow.AddSeconds(3);
            if (!isClosing) row.OperationNote = DescribeError(exception);
        }
        finally
        {
            row.ThiefBusy = false;
        }
    }

    /// <summary>
    /// The thief controls follow the selected row. force also replaces a run count being typed;
    /// otherwise the box is refreshed only while it is not being edited.
    /// </summary>
    void UpdateThiefControls(CharacterRow? row, bool force)
    {
        thiefCheckBox.IsChecked = row?.ThiefEnabled == true;
        thiefCheckBox.IsEnabled = row is { HasCharacter: true };
        thiefMaxRunsBox.IsEnabled = row is { HasCharacter: true, ThiefEnabled: false };
        if (row is { HasCharacter: true } && (force || !thiefMaxRunsBox.IsKeyboardFocusWithin))
            thiefMaxRunsBox.Text = Math.Clamp(profileStore.LoadProfile(row.Account, row.Guid).Thief.MaxRuns, 1, 20).ToString(CultureInfo.InvariantCulture);
    }

    // Missions.

    void UpdateMissionRow(CharacterRow row)
    {
        _ = RunDirectiveAsync(row);
        _ = PollMissionAsync(row);
    }

    /// <summary>
    /// Carries the row's directive on by one pass; the executor also sets what the next heartbeat
    /// reports. No action is sent while another operation holds the row.
    /// </summary>
    async Task RunDirectiveAsync(CharacterRow row)
    {
        AutoRunState state = GetAutoRunState(row);
        if (isPreview || isClosing || state.Directive is not { } directive) return;
        BridgeAction[] actions = state.Executor.Step(directive, row.Snapshot);
        if (actions.Length > 0 && row.OperationGate.CurrentCount > 0) await SendActionsAsync(row, state.MissionName, actions);
    }

    /// <summary>One run state per process, replaced when another character is bound to it.</summary>
    AutoRunState GetAutoRunState(CharacterRow row)
    {
        if (!_auto_states.TryGetValue(row.Pid, out var state) || state.Guid != row.Guid)
            _auto_states[row.Pid] = state = new AutoRunState(row.Guid);
        return state;
    }

    /// <summary>Counts the heartbeats of the run state: 1, 2, 3...</summary>
    static long NextHeartbeatSequence(AutoRunState state) => ++state.HeartbeatSequence;

    /// <summary>
    /// The account's catalog, loaded on every sign-in and refresh of its session; it also names the
    /// missions of the heartbeat replies in the log. A failure keeps the last catalog and is logged.
    /// </summary>
    async void LoadMissionCatalog(AuthSession session)
    {
        try
        {
            MissionCatalog catalog = await apiClient.GetMissionCatalogAsync(session.AccessToken, lifetimeCts.Token);
            _mission_catalogs[session.Account.Name] = catalog;
            foreach (var (name, entry) in catalog.Entries) missionCatalog[name] = (entry.Id, new());
        }
        catch (Exception exception)
        {
            if (!isClosing) AppendLog(session.Account.Name + StringTable.LookupString100() + DescribeError(exception));
        }
    }

    /// <summary>Null while the account's catalog is not loaded or holds no such mission.</summary>
    MissionEntry? FindMission(string account, string name) =>
        _mission_catalogs.TryGetValue(account, out var catalog) ? catalog.FindMenu(name) : null;

    // The gem dialog.

    /// <summary>Holes 1 to Holes (at most four) that hold a gem.</summary>
    static int CountFilledHoles(BridgeBagGem gem) => (gem.GemIds ?? []).Take(Math.Clamp(gem.Holes, 0, 4)).Count(id => id > 0);

    void OnGemDialogClicked(object sender, RoutedEventArgs e) => new ComboRowBuilder { Owner = this }.Show();

    /// <summary>
    /// The gem sheet of the first selected character: item names from the bag enumeration (which
    /// checks the session and control and logs a refusal), gems and items from the snapshot after it.
    /// </summary>
    async Task<BagGemSource?> GetStateAsync()
    {
        if (characterGrid.SelectedItems.OfType<CharacterRow>().FirstOrDefault(row => row.HasCharacter) is not { } row)
        {
            AppendLog(StringTable.ri());
            return null;
        }
        var names = (await LoadBagItemsAsync()).DistinctBy(item => item.Id)
            .ToDictionary(item => int.Parse(item.Id, CultureInfo.InvariantCulture), item => item.Name);
        if (isClosing || !IsSessionReady(row.Account) || !CanControlRow(row)) return null;
        try
        {
            var snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
            return snapshot.Guid == row.Guid && snapshot.Bridge is not null ? new BagGemSource(row, snapshot.Bridge, names) : null;
        }
        catch (Exception exception)
        {
            if (!isClosing) AppendLog(row.Name + StringTable.rl() + DescribeError(exception));
            return null;
        }
    }

    private sealed partial class ComboRowBuilder
    {
        /// <summary>One row per plan: its combos, then the button that sends it. The bag loads when the window opens.</summary>
        internal void Show()
        {
            DialogGrid = new Grid { Margin = new Thickness(8) };
            DialogGrid.ColumnDefinitions.Add(new() { Width = new GridLength(230) });
            DialogGrid.ColumnDefinitions.Add(new() { Width = new GridLength(230) });
            DrillGemCombo = CreateComboBoxRow(StringTable.KK(), 0, 0, 1, out _);
            DrillToolCombo = CreateComboBoxRow(StringTable.KK(), 0, 1, 1, out _);
            InlayTargetCombo = CreateComboBoxRow(StringTable.vb(), 1, 0, 1, out _);
            InlayGemCombo = CreateComboBoxRow(StringTable.vb(), 1, 1, 1, out _);
            CarveTargetCombo = CreateComboBoxRow(StringTable.va(), 2, 0, 2, out _);
            CombineGemCombo = CreateComboBoxRow(StringTable.vB(), 3, 0, 2, out _);
            RemovalGemCombo = CreateComboBoxRow(StringTable.VY(), 4, 0, 1, out _);
            RemovalHoleCombo = CreateComboBoxRow(StringTable.KL(), 4, 1, 1, out _);
            RemovalGemCombo.SelectionChanged += OnGemSelectionChanged;
            RoutedEventHandler[] clicks = [OnApplyClick, OnAddClick, OnCarveClick, OnCombineClick, OnCarveCharmClick];
            string[] labels = [StringTable.KK(), StringTable.vb(), StringTable.va(), StringTable.vB(), StringTable.VY()];
            for (var row = 0; row < clicks.Length; row++)
                Cell(DialogGrid, Owner.Button(labels[row], clicks[row]), row, 2);
            var window = new Window
            {
                Owner = Owner, Content = DialogGrid, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
                Title = (Owner.characterGrid.SelectedItem as CharacterRow)?.Name ?? StringTable.LookupString78(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            window.Loaded += OnLoaded;
            window.Show();
        }
    }

    // Earth beads.

    /// <summary>Marks the selected character's earth beads where it stands, with the gates of SendActionsAsync.</summary>
    async void OnMarkBeadsClicked(object sender, RoutedEventArgs e)
    {
        if (characterGrid.SelectedItem is not CharacterRow { HasCharacter: true } row)
        {
            AppendLog(StringTable.ri());
            return;
        }
        if (isPreview || !IsSessionReady(row.Account) || !CanControlRow(row) || !OwnsRow(row))
        {
            AppendLog(row.Name + StringTable.rd());
            return;
        }
        try { await row.OperationGate.WaitAsync(lifetimeCts.Token); }
        catch (OperationCanceledException) { return; }
        try
        {
            var snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
            if (snapshot.Guid != row.Guid || snapshot.State != StringTable.Ka() || snapshot.Bridge is null)
            {
                AppendLog(row.Name + StringTable.SG());
                return;
            }
            if (!snapshot.Running)
                snapshot = await WaitForSnapshotAsync(row, snapshot, new(BridgeOperation.SetBuffSubscription, Key: DesktopPlayController.BuffSubscription), 150);
            await MarkEarthBeadsAsync(row, snapshot);
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { AppendLog(row.Name + StringTable.aY() + DescribeError(exception)); }
        finally { row.OperationGate.Release(); }
    }

    // Graphics.

    void OnGraphPerfClick(object sender, RoutedEventArgs e) => _ = ApplyGraphicsAsync(GraphicsProfiles.Performance);

    void OnGraphQualityClick(object sender, RoutedEventArgs e) => _ = ApplyGraphicsAsync(GraphicsProfiles.Quality);

    /// <summary>A button is off while a switch runs, without a graphics bridge, or when its profile is the current one.</summary>
    void UpdateGraphicsOptions(CharacterRow? row)
    {
        bool ready = !_applyingGraph && row is { HasCharacter: true } && row.Snapshot.Bridge?.Supports(StringTable.GraphicsCapability()) == true;
        int current = GraphicsProfiles.Classify(row?.Snapshot.Bridge?.Graphics);
        BtnGraphPerf.IsEnabled = ready && current != GraphicsProfiles.Performance;
        BtnGraphQuality.IsEnabled = ready && current != GraphicsProfiles.Quality;
    }

    bool ConfirmDialog(string name) =>
        MessageBox.Show(this, name + StringTable.GraphRestartConfirm(), Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    // Quick actions and menus.

    /// <summary>The built top menu takes the place of the empty one in the window.</summary>
    void OnMainMenuLoaded(object sender, RoutedEventArgs e)
    {
        if (mainMenu.Items.Count > 0) return;
        var built = BuildMenu();
        var roots = built.Items.Cast<object>().ToArray();
        built.Items.Clear();
        foreach (var root in roots) mainMenu.Items.Add(root);
        ApplyMenuStyle(mainMenu, StringTable.LookupString78());
    }

    void ToggleQuickAction(MenuItem item, string label) => ApplySelectionToggle(label, item.IsChecked);

    void RefreshQuickActions(MenuItem root) => RefreshMenuCheckState(root);

    void OnOpenSettingsClick(object sender, RoutedEventArgs e) => OpenSettingsWindow();

    void OnTrimGameMemoryClick(object sender, RoutedEventArgs e)
    {
        settings.TrimGameMemory = ((MenuItem)sender).IsChecked;
        if (!isPreview) appStorage.SaveSettings(settings);
    }

    /// <summary>Action names other than the built-in ones may be taken off their list.</summary>
    static bool IsRemovable(string label) => !KnownActions.ContainsKey(label);

    void RemoveMenuEntry(string group, string label)
    {
        _menuActions[group] = _menuActions[group].Where(entry => entry != label).ToArray();
        mainMenu.Items.Clear();
        OnMainMenuLoaded(mainMenu, new RoutedEventArgs());
    }

    /// <summary>The entry becomes the group's option value, saved with the drafts as a combo choice is.</summary>
    void SwitchMenuEntry(string group, string label)
    {
        currentDraftValues[group] = label;
        MarkSettingChanged(group);
    }

    /// <summary>The option the entry names is cleared to the none value, as a cleared list is.</summary>
    void ResetMenuEntry(string group, string label)
    {
        currentDraftValues[label] = StringTable.None();
        MarkSettingChanged(label);
    }

    void CopyMenuEntry(string group, string label) => CopyText(label);

    /// <summary>The same choice as a label of the classic menu (LabelClickHandler).</summary>
    void HandleLabelClick(string label)
    {
        if (label == StringTable.LookupString431()) OpenSettingsWindow(6);
        else CopyText(label);
    }

    async void OnShowGameWindowsAsync(object sender, RoutedEventArgs e) => await SetGameWindowsHiddenAsync(true, false);

    async void OnHideGameWindowsAsync(object sender, RoutedEventArgs e) => await SetGameWindowsHiddenAsync(true, true);

    /// <summary>The quick character actions of their menu, in its order; preview only logs the command.</summary>
    void RunMenuCommand(string label)
    {
        if (isPreview)
        {
            OnMenuCommand(label);
            return;
        }
        var actions = DelegateCache.Instance;
        Func<CharacterRow, GameSnapshot, CharacterRow[], (BridgeAction[], string)>? build =
            label == StringTable.LookupString877() ? actions.BuildDefaultActions
            : label == StringTable.LookupString878() ? actions.BuildRideActions
            : label == StringTable.LookupString879() ? actions.BuildDismountActions
            : label == StringTable.LookupString880() ? actions.BuildMountActions
            : label == StringTable.LookupString881() ? actions.BuildNamedActions
            : label == StringTable.LookupString882() ? actions.BuildCommandActions : null;
        if (build is not null) _ = RunQuickActionAsync(build);
    }

    /// <summary>PK mode 0, 1 or 2 for the selected characters; switching back to 0 waits out the cooldown.</summary>
    Task SetPkModeAsync(int mode) =>
        RunQuickActionAsync((row, snapshot, rows) => new CooldownActionBuilder { SocialPk = mode, Window = this, PlayerName = row.Name }.BuildAction(row, snapshot, rows));

    /// <summary>
    /// Builds the actions for each selected character and sends them; a build without actions only
    /// logs its message. A PK switch sent starts the cooldown.
    /// </summary>
    async Task RunQuickActionAsync(Func<CharacterRow, GameSnapshot, CharacterRow[], (BridgeAction[], string)> build)
    {
        var rows = Rows.Where(row => row.HasCharacter).ToArray();
        foreach (var row in characterGrid.SelectedItems.OfType<CharacterRow>().Where(row => row.HasCharacter && row.Snapshot.Bridge is not null).ToArray())
        {
            var (actions, message) = build(row, row.Snapshot, rows);
            if (actions.Length == 0)
            {
                AppendLog(row.Name + StringTable.LookupString100() + message);
                continue;
            }
            await SendActionsAsync(row, message, actions);
            if (actions.Any(action => action.Operation == BridgeOperation.SetPkMode)) pkChangedAt[row.Pid] = Environment.TickCount64;
        }
    }

    /// <summary>Copies a text (a label, a target, an account and guid) to the clipboard.</summary>
    void CopyText(string value) => Clipboard.SetText(value);

    /// <summary>Selects the row of this account and character; no match clears the selection.</summary>
    void SelectCharacter(string account, string guid) =>
        characterGrid.SelectedItem = Rows.FirstOrDefault(row => row.Account == account && row.Guid == guid);

    void ForgetCharacters(string guid)
    {
        foreach (var row in Rows.Where(row => row.Guid == guid).ToArray()) ForgetCharacter(row);
    }

    // Action builders of the quick actions.

    static (BridgeAction[], string) SelfCastActions(GameSnapshot snapshot, int skill, string text) => ([SelfCast(skill, snapshot)], text);

    /// <summary>A cast of the skill on the character itself.</summary>
    static BridgeAction SelfCast(int skill, GameSnapshot snapshot) => new(BridgeOperation.Cast, skill, snapshot.Bridge?.Self ?? 0);

    static (BridgeAction[], string) Actions(BridgeAction action, string text) => ([action], text);

    static (BridgeAction[], string) NoActions(string text) => ([], text);

    /// <summary>The lower-case hex names of the other characters, for the party requests.</summary>
    static string[] OtherNameHexes(CharacterRow row, CharacterRow[] rows) =>
        rows.Where(other => other.HasCharacter && other.Guid != row.Guid && !string.IsNullOrEmpty(other.Snapshot.RawNameHex))
            .Select(DelegateCache.Instance.GetRawNameHex).Distinct().ToArray();
}
