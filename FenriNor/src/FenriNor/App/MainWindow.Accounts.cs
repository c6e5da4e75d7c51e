using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using FenriNor.Core;
using MenuText = FenriNor.App.Localization.MenuText;
using SessionExport = Bootstrap.SessionSnapshot<int, string, string, string, bool, string, bool, bool, string, string, bool, string, string, int, double, double, int, string, string, int, Bootstrap.MissionEnvelope<string, bool, bool, int, string, string>, Bootstrap.StateSnapshot<int, int, string[], long, long, int, int, int, int, int, bool, bool, FenriNor.Core.BridgeTeam, string, FenriNor.Core.BridgeGraphics, System.Collections.Generic.IEnumerable<Bootstrap.SceneObjectKey<string, string, bool>>, System.Collections.Generic.IEnumerable<Bootstrap.EnemyRecord<int, string, bool, double, double, double>>, System.Collections.Generic.Dictionary<string, int>, double, double, FenriNor.Core.BridgePet[], Bootstrap.EntityRecord<int, int, int, double, int, int>[], int, int, Bootstrap.TransactionReceipt<long, int, int, Bootstrap.ScriptStep<int, int, int, string>[]>, FenriNor.Core.BridgeSocial, Bootstrap.ReceiptRecord<long, int, string>, Bootstrap.EnrollmentRecord<int, string, int, string, bool>[], System.Nullable<long>, int[]>, System.Collections.Generic.Dictionary<string, string>>;

namespace FenriNor.App;

/// <summary>Backend accounts: the device, sign-in, sessions, policies, character profiles and their exports.</summary>
public partial class MainWindow
{
    /// <summary>Login retry of one client session; stopping its login pauses it, and no retry is kept that a pause would end.</summary>
    sealed class LoginRetry
    {
        public void Pause() { }
    }

    /// <summary>
    /// Opens the device key named by settings.DeviceId (a new id on first use) and saves the id and
    /// where the key lives, so ApiClient.Identity opens the same key for launch calls.
    /// </summary>
    void InitializeDevice()
    {
        if (settings.DeviceId.Length == 0) settings.DeviceId = System.Guid.NewGuid().ToString();
        deviceInfo?.Dispose();
        deviceInfo = DeviceIdentity.Open(settings.DeviceId, settings.DeviceKeyMode);
        settings.DeviceKeyMode = deviceInfo.KeyStorage;
        Db.SaveSettings(settings);
    }

    /// <summary>
    /// Fills the account selector, selects the last account and from then on loads the characters
    /// of the account chosen. The sign-in inputs keep the login button current, and Enter in the
    /// password signs in (KeyDown, so a key the classic search panel handled on preview is not
    /// taken twice).
    /// </summary>
    void LoadAccounts()
    {
        RefreshAccountLists();
        if (accountSelector.Items.Contains(settings.LastAccount)) accountSelector.SelectedItem = settings.LastAccount;
        accountSelector.SelectionChanged += (_, _) => LoadSelectedAccount();
        accountInput.TextChanged += (_, _) => UpdateLoginButton();
        passwordBox.PasswordChanged += (_, _) => UpdateLoginButton();
        passwordBox.KeyDown += (_, e) => { if (e.Key == Key.Enter) SignIn(); };
    }

    /// <summary>
    /// Runs on window load and every 20 s after sign-in (AppWorkflows.OnPeriodicRefreshAsync).
    /// Sessions last refreshed 30 s ago or more are queued for RestoreSessionsAsync, so they stay
    /// inside the 60-s window of IsSessionActive; a queued session the server refused is dropped.
    /// Known accounts left without any session sign in again with their saved password, until such
    /// a sign-in fails. Then the profiles still waiting for the cloud are synced
    /// (SyncCloudProfileAsync keeps its 30-s retry delay).
    /// </summary>
    async Task RefreshSessionsAsync()
    {
        if (isPreview || isClosing) return;
        try
        {
            if (device == null) InitializeDevice();
            var signedIn = authSessions.Count > 0;
            var queued = authSessions.Where(pair => DateTimeOffset.UtcNow - _session_seen.GetValueOrDefault(pair.Key) >= TimeSpan.FromSeconds(30)).ToArray();
            foreach (var (account, session) in queued) storedSessions.TryAdd(account, session);
            await RestoreSessionsAsync();
            var dropped = queued.Where(pair => !storedSessions.ContainsKey(pair.Key) && authSessions.GetValueOrDefault(pair.Key) == pair.Value).ToArray();
            foreach (var (account, _) in dropped) authSessions.Remove(account);
            if (dropped.Length > 0) { PersistState(); UpdateStatusText(); RefreshAccountLists(); }
            foreach (var account in settings.KnownAccounts.ToArray())
                if (!authSessions.ContainsKey(account) && !storedSessions.ContainsKey(account) && !loginErrors.ContainsKey(account))
                    await LoginSavedAccountAsync(account);
            if (!signedIn && authSessions.Count > 0) SetSignedIn(true);
            foreach (var row in Rows.Where(row => row.HasCharacter && pendingProfileSyncs.ContainsKey(ProfileSyncKey(row))).ToArray())
                await SyncCloudProfileAsync(row, profileStore.LoadProfile(row.Account, row.Guid));
        }
        catch (Exception ex)
        {
            if (!isClosing) AppendLog(DescribeError(ex));
        }
    }

    /// <summary>Before a sign-in the installed client must not be behind the live release.</summary>
    Task<bool> RunLoginPrecheckAsync(bool interactive) => CheckClientDelivery(interactive);

    /// <summary>
    /// Exception filter for the retryable login code: the backend no longer accepts this device, so
    /// a new device id and key are made, the client signs with them, and the login is tried once more.
    /// </summary>
    bool TryRecoverLogin()
    {
        settings.DeviceId = string.Empty;
        InitializeDevice();
        api.UseDevice(settings.DeviceId, settings.DeviceKeyMode);
        return true;
    }

    /// <summary>Brings the sign-in form forward; from the sign-in button it also says why.</summary>
    void PromptReauthentication(bool interactive)
    {
        loginPanel.Visibility = Visibility.Visible;
        navigationTabs.SelectedIndex = 4;
        passwordBox.Focus();
        if (interactive) MessageBox.Show(this, MenuText.ReauthRequired());
    }

    /// <summary>
    /// Signed in: the signed-in panel and its timers. Signed out: the sessions still waiting for a
    /// refresh need a new sign-in, so they are dropped and the sign-in form is shown.
    /// </summary>
    void SetSignedIn(bool signedIn)
    {
        if (signedIn) { ShowLoginPanel(); return; }
        storedSessions.Clear();
        PersistState();
        PromptReauthentication(false);
    }

    /// <summary>A session whose characters the bridges may treat as signed in: enabled and holding a token.</summary>
    bool IsSessionUsable(AuthSession session) => session.Account.Enabled && session.AccessToken.Length > 0;

    /// <summary>The account's policy under the rules key; none means no privileges.</summary>
    AccountPolicy ResolvePolicy(AuthSession session, string rules) => session.Account.Policies.GetValueOrDefault(rules) ?? new AccountPolicy(false);

    /// <summary>Records each signed-in account's game status, and a sign-in clears its last saved-password error.</summary>
    void RefreshSessionList()
    {
        foreach (var (account, session) in authSessions)
        {
            accountStates[account] = session.Account.GameStatus;
            loginErrors.Remove(account);
        }
    }

    /// <summary>
    /// Keeps the account selector to the known, signed-in and stored accounts without touching the
    /// selection, and shows the selected account's error or state. The classic list gets one row per
    /// account in the saved order (its last character and state); it is replaced only when a row changed.
    /// </summary>
    void RefreshAccountLists()
    {
        var accounts = settings.KnownAccounts.Union(authSessions.Keys).Union(storedSessions.Keys).ToArray();
        foreach (var gone in accountSelector.Items.OfType<string>().Except(accounts).ToArray()) accountSelector.Items.Remove(gone);
        foreach (var added in accounts.Except(accountSelector.Items.OfType<string>()).ToArray()) accountSelector.Items.Add(added);
        var selected = accountSelector.SelectedItem as string ?? MenuText.EmptyText();
        LoginMessage.Text = StateOf(selected);
        var rows = accounts.Select(account => new AccountRow(account,
            settings.LastCharacters.TryGetValue(account, out var last) ? JsonSerializer.Deserialize<RememberedCharacter>(last)?.DisplayName ?? MenuText.EmptyText() : MenuText.EmptyText(),
            StateOf(account))).ToArray();
        if (!list.Items.OfType<AccountRow>().SequenceEqual(rows))
        {
            list.Items.Clear();
            foreach (var row in rows) list.Items.Add(row);
        }
        string StateOf(string account) => loginErrors.GetValueOrDefault(account) ?? accountErrors.GetValueOrDefault(account) ?? accountStates.GetValueOrDefault(account) ?? MenuText.EmptyText();
    }

    void OnSignInClicked(object sender, RoutedEventArgs e) => SignIn();

    void OnLogoutClicked(object sender, RoutedEventArgs e) => LogoutAll();

    async void OnForgetAccountClicked(object sender, RoutedEventArgs e)
    {
        if (accountSelector.SelectedItem is not string account) return;
        try { await ForgetAccountAsync(account); }
        catch (Exception ex) { AppendLog(account + MenuText.ErrorSeparator() + DescribeError(ex)); }
    }

    /// <summary>The mode is the graphics profile the user switched the selected character to (BtnGraphQuality or BtnGraphPerf).</summary>
    async void OnProfileSaveClicked(object sender, RoutedEventArgs e) =>
        await ApplyProfileAsync(GraphicsProfiles.Classify((characterGrid.SelectedItem as CharacterRow)?.Snapshot.Bridge?.Graphics) == GraphicsProfiles.Quality ? MenuText.QualityMode() : MenuText.EmptyText());

    /// <summary>
    /// The selected character's stored profile with the parts the option form edits (BuildOptionsPanel)
    /// taken from the form's current values: the radius from the play group's first slider; the
    /// safety options from the class group, its two boxes (death, sound) and its two switched sliders
    /// (low HP percent, seconds of silence). A slider no control or draft holds keeps the stored value.
    /// </summary>
    AutoProfile ReadProfileFromForm()
    {
        var profile = characterGrid.SelectedItem is CharacterRow { HasCharacter: true } row ? profileStore.LoadProfile(row.Account, row.Guid) : new AutoProfile();
        var form = new RowMatrixHolder { Window = this };
        int Number(string key, int stored) => int.TryParse(ReadSettingText(MenuText.LookupString527() + key, ref form), out var value) ? value : stored;
        bool Switch(string key) => ReadSettingText(MenuText.LookupString527() + key + MenuText.EnabledKeySuffix(), ref form) == MenuText.LookupString76();
        bool Box(int id) => settingChecks.Any(box => box.Tag is int tag && tag == id && box.IsChecked == true);
        var safety = (profile.Automation ??= new AutomationOptions()).Safety;
        profile.Radius = Number(MenuText.LookupString525(), profile.Radius);
        (safety.AlertDeath, safety.Sound) = (Box(0), Box(1));
        (safety.AlertLowHp, safety.LowHpPercent) = (Switch(MenuText.LookupString545()), Number(MenuText.LookupString545(), safety.LowHpPercent));
        (safety.AlertDisconnect, safety.DisconnectSeconds) = (Switch(MenuText.LookupString547()), Number(MenuText.LookupString547(), safety.DisconnectSeconds));
        return profile;
    }

    /// <summary>The profile has no graphics or buff part of its own (graphics go to the client live, ApplyGraphicsAsync), so it is the form's profile.</summary>
    AutoProfile GraphAndBuffDraft() => ReadProfileFromForm();

    /// <summary>A copy for the row's run session, with the row's targets; the saved profile stays as it is.</summary>
    AutoProfile SessionProfileFor(CharacterRow row, AutoProfile profile) => WithArmedRadius(row, profile.Clone());

    /// <summary>Account and character, as the cloud revisions are keyed.</summary>
    string ProfileSyncKey(CharacterRow row) => row.Account + MenuText.LookupString417() + row.Guid;

    /// <summary>Queues a new generation of the stored profile for the cloud and syncs it now; a failed sync is retried by RefreshSessionsAsync.</summary>
    async Task SaveCharacterProfileAsync(CharacterRow row)
    {
        var key = ProfileSyncKey(row);
        pendingProfileSyncs[key] = pendingProfileSyncs.GetValueOrDefault(key) + 1;
        profileSyncRetryAt.Remove(key);
        await SyncCloudProfileAsync(row, profileStore.LoadProfile(row.Account, row.Guid));
    }

    SessionExport ToSessionSnapshot(CharacterRow row)
    {
        var s = row.Snapshot;
        var b = s.Bridge;
        var run = _auto_states.GetValueOrDefault(row.Pid);
        return new(s.Pid, row.Account, s.Guid, row.Name, row.HasCharacter, row.Status, row.AutoEnabled, row.ThiefEnabled, s.State, s.PlayStatus, s.Running,
            s.BlockReason, row.OperationNote, s.Level, s.X, s.Z, s.Scene, s.AckId, s.AckStatus, s.StopSequence,
            run is null ? null! : new(run.Guid, run.IsRunning, run.HasDirective, run.HeartbeatSequence, run.MissionId, run.MissionName),
            b is null ? null! : new(b.Major, b.Instance, b.Capabilities, b.Time, b.Sequence, b.Logic, b.Target, b.Self, b.Mount, b.Items.Length,
                b.Team?.Leader == true, b.Team?.Follow == true, b.Team!, s.Error, b.Graphics!, [], [],
                b.Items.GroupBy(item => item.Key).ToDictionary(group => group.Key, group => group.Sum(item => item.Count)), s.Hp, s.MaxHp, [], [],
                s.ClassId, s.Protocol, null!, b.Social!, b.Box is { } box ? new(box.Receipt, box.Info, box.Text) : null!,
                (b.Party ?? []).Select(member => new Bootstrap.EnrollmentRecord<int, string, int, string, bool>(member.Slot, member.Guid, member.Level, member.Name, member.Kin)).ToArray(),
                b.Chat?.Seq, (b.Quests ?? []).Select(quest => quest.Script).ToArray()),
            draftStore.LoadDraftSettings(MenuText.CharacterDraftPrefix() + row.Account, row.Guid));
    }

    Bootstrap.AccountAuthorization<string, bool> ToAccountAuthorization(string account) => new(account, IsSessionReady(account));

    SupportClientState ToSupportClientState(CharacterRow row) =>
        new(row.Pid, row.Account, row.Name, row.Guid, row.Snapshot.State, row.Snapshot.Running, row.Snapshot.Scene, row.Level, row.Snapshot.BlockReason,
            row.Snapshot.AckStatus, row.Snapshot.PlayStatus, row.AutoEnabled, loginQueue?.CanControl(row.Snapshot) == true, loginQueue?.Status(row.Pid) ?? MenuText.EmptyText());

    /// <summary>The selected row's account as JSON for a bug report: its session state, never its tokens.</summary>
    string AccountSummary(CharacterRow? row)
    {
        if (row is null) return MenuText.EmptyText();
        var account = authSessions.GetValueOrDefault(row.Account)?.Account;
        return JsonSerializer.Serialize(new { name = row.Account, signedIn = account is not null, account?.Id, account?.Enabled, account?.GameStatus, characters = account?.Characters.Count }, ApiClient.Json);
    }
}
