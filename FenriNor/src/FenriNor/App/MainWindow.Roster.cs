/*
 * Keeps the window's roster of game-client rows in step with the client processes that are
 * running. RefreshClientsAsync finds the pids and drops rows and per-pid state for processes that
 * have gone. It then runs one login-state read per pid alongside a batch probe, and uses each
 * probe snapshot to create, rebind or update a row and to stop characters whose account is not
 * authorized. The isRefreshingClients flag stops passes from overlapping, and isClosing is checked
 * again after the awaits. The finally block also writes support diagnostics, at most once every
 * ten seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FenriNor.Core;
using MenuText = FenriNor.App.Localization.MenuText;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// The 500 ms token limits each login-state read, and IO, timeout and cancellation errors are
    /// swallowed here, so a slow client does not make the Task.WhenAll in RefreshClientsAsync throw
    /// into its outer catch.
    /// </summary>
    private async Task RefreshLoginStateAsync(int pid)
    {
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
            var state = await gameBridge.LoginStateAsync(pid, timeout.Token, false);
            // The await can resume after shutdown has begun, so the result is dropped once
            // closing.
            if (!isClosing)
                ApplyLoginState(pid, state, MenuText.Unknown());
        }
        catch (Exception exception)
            when (exception is IOException or TimeoutException or OperationCanceledException)
        {
        }
    }

    private async Task RefreshClientsAsync()
    {
        // The guard and flag sit before the first await, and the finally block clears the flag, so
        // a pass that throws still lets later passes run.
        if (isPreview || isRefreshingClients || isClosing)
            return;
        isRefreshingClients = true;
        try
        {
            if (!beadMemoryLoaded)
            {
                // The flag is set before Use runs, so if Use throws it is not tried again on later
                // passes.
                beadMemoryLoaded = true;
                BeadMemory.Use(Path.Combine(appStorage.Root, MenuText.BeadMemoryFile()));
            }

            // The pids returned by Own on the lazily created LaunchedClients are the pid set for
            // the rest of this pass.
            var pids = (launchedClients ??= new LaunchedClients(Path.Combine(appStorage.Root, MenuText.LaunchedClientsFile()))).Own(GameBridge.Discover(clientSettings.ClientRoot));
            // ToArray takes a copy of the keys first, because removing entries while enumerating
            // the live key collection would throw.
            foreach (var removedPid in clientSessions.Keys.Except(pids).ToArray())
            {
                clientSessions.Remove(removedPid);
                AppendLog(MenuText.LoginStateCleared());
            }
            foreach (var removedPid in bridgeErrors.Keys.Except(pids).ToArray())
                bridgeErrors.Remove(removedPid);
            // Rows whose pid has vanished raise an alert and lose their mission session before the
            // row is removed and forgotten.
            foreach (var character in Rows.Where(row => !pids.Contains(row.Pid)).ToArray())
            {
                RaiseDisconnectAlert(character);
                missionSessions.Remove(character.Pid);
                Rows.Remove(character);
                AppendLog(character.Name + MenuText.CharacterRemovedSuffix());
                ForgetCharacter(character);
            }

            // Every surviving pid gets a row, labelled with the account from its client session
            // when one is known.
            foreach (var pid in pids)
                GetOrAddRow(pid, clientSessions.TryGetValue(pid, out var clientSession) ? clientSession.Account : MenuText.Unknown());

            var characterGuids = authSessions.Values.Where(IsSessionUsable).SelectMany(session => session.Account.Characters).Select(info => info.Guid).ToHashSet();
            var readyAccounts = authSessions.Keys.Where(IsSessionReady).ToHashSet();
            // The sweep is not awaited and gets a new dictionary built from authSessions, so later
            // changes to authSessions in this pass do not touch its input.
            if (loginQueue is not null)
                _ = loginQueue.SweepExitedAsync(authSessions.ToDictionary(static pair => pair.Key, static pair => pair.Value), shutdownSource.Token);

            // The probe task is started once and joins the login refreshes in WhenAll, so the
            // second await only reads its finished result.
            var probeTask = gameBridge.ProbeManyAsync(pids, characterGuids, default, readyAccounts, loginQueue?.ActivePids() ?? new HashSet<int>());
            await Task.WhenAll(pids.Select(RefreshLoginStateAsync).ToArray().Append(probeTask));
            var probes = await probeTask;
            if (isClosing)
                return;
            foreach (var probe in probes)
            {
                var pid = probe.Pid;
                var snapshot = probe.Snapshot;
                // A missing snapshot marks the row unavailable only if it was already bound to a
                // character.
                if (snapshot is null)
                {
                    var missing = GetOrAddRow(pid, MenuText.Unknown());
                    if (missing.HasCharacter)
                        missing.MarkUnavailable(MenuText.NoSnapshot());
                    statusText.Text = GetClientStatus();
                    continue;
                }

                // An empty guid means no character is in game. A bridge error is logged only when
                // it differs from the last one stored for that pid, so a repeated error is written
                // once.
                if (snapshot.Guid == MenuText.EmptyGuid())
                {
                    var existing = Rows.FirstOrDefault(row => row.Pid == pid);
                    if (existing?.HasCharacter == true)
                        existing.MarkUnavailable(MenuText.NotInGame());
                    statusText.Text = snapshot.State == MenuText.LoginScreenState() ? MenuText.AtLoginScreen() : MenuText.WaitingForCharacter();
                    if (!string.IsNullOrEmpty(snapshot.Error)
                        && (!bridgeErrors.TryGetValue(pid, out var lastError) || lastError != snapshot.Error))
                    {
                        bridgeErrors[pid] = snapshot.Error;
                        appStorage.AppendDiagnostic($"{MenuText.BridgeErrorPrefix()}{pid}{MenuText.Separator()}{snapshot.Error}");
                        AppendLog(MenuText.BridgeErrorLogged());
                    }
                    continue;
                }

                // With no account name in the snapshot, the account is found as the session that
                // owns the snapshot's guid. The display name then falls back from the session, to
                // the snapshot, to Unknown.
                var account = string.IsNullOrEmpty(snapshot.Account)
                    ? authSessions.Values.FirstOrDefault(candidate => candidate.Account.Characters.Any(info => info.Guid == snapshot.Guid))
                    : authSessions.GetValueOrDefault(snapshot.Account);
                var accountName = account?.Account.Name ?? snapshot.Account ?? MenuText.Unknown();
                var character = GetOrAddRow(pid, MenuText.Unknown());
                var created = !character.HasCharacter;
                // A changed guid or account name builds a new row in place of the old one. If the
                // old row was selected in the grid, the selection moves to the new row.
                var replaced = character.HasCharacter
                    && (character.Guid != snapshot.Guid || character.Account != accountName);
                if (replaced)
                {
                    var selected = ReferenceEquals(charactersGrid.SelectedItem, character);
                    Rows.Remove(character);
                    character = new CharacterRow(snapshot, accountName)
                    {
                        SeenStopSequence = snapshot.StopSequence,
                        AutoEnabled = true
                    };
                    Rows.Add(character);
                    if (selected)
                        charactersGrid.SelectedItem = character;
                }
                else if (created)
                {
                    character.BindCharacter(snapshot, accountName);
                }
                else
                {
                    // An auto-enabled row with a mission session for the same guid keeps the
                    // mission controller's status over the bridge's PlayStatus.
                    character.Snapshot = !character.AutoEnabled
                        || !missionSessions.TryGetValue(character.Pid, out var missionSession)
                        || missionSession.Guid != snapshot.Guid
                        ? snapshot
                        : snapshot with { PlayStatus = missionSession.Controller.Status };
                }

                if (accountName != MenuText.Unknown() && IsSessionReady(accountName))
                    RememberCharacter(snapshot, accountName);
                // The Add runs only after the account checks pass, and it returns false for a pid
                // already seen, so auto-enable happens once per pid.
                if (autoEnableNewClients && accountName != MenuText.Unknown() && IsSessionReady(accountName)
                    && autoEnabledPids.Add(pid) && !character.AutoEnabled)
                    character.AutoEnabled = true;
                if (created | replaced)
                {
                    AppendLog(MenuText.CharacterFoundPrefix() + snapshot.Name + MenuText.CharacterFoundSuffix());
                    if (ReferenceEquals(charactersGrid.SelectedItem, character))
                        OnSelectedCharacterChanged(charactersGrid, new RoutedEventArgs());
                }
                character.LastSeenAt = DateTimeOffset.UtcNow;
                ProcessBridgeChat(character, snapshot);
                if (IsSessionReady(accountName))
                    ProcessRowAsync2(character);
                // The character is stopped only when its account is not ready, unauthorized
                // clients are not allowed and no login is pending for the account, and the client
                // is running or auto or thief mode is on. Example: a running client for an unready
                // account with no pending login gets stopped.
                if (IsSessionReady(accountName) || allowUnauthorizedClients || pendingLogins.ContainsKey(accountName)
                    || (!snapshot.Running && !character.AutoEnabled && !character.ThiefEnabled))
                    continue;
                await StopCharacterAsync(character);
                AppendLog(accountName + MenuText.UnauthorizedClientStopped());
            }

            ReorderAndSelectRows();
            RefreshGameTargets();
            RefreshRowStates();
            PollGameStateAsync();
            await TrimGameMemoryAsync(pids);
            // Checked again because closing may begin during TrimGameMemoryAsync.
            if (isClosing)
                return;
            // The loop works over a copy of Rows. Thief rows skip the mission and auto updates.
            foreach (var character in Rows.ToArray())
            {
                if (character.ThiefEnabled)
                {
                    UpdateThiefRow(character);
                    continue;
                }
                UpdateMissionRow(character);
                UpdateAutoRow(character);
            }
            if (pids.Count == 0)
                statusText.Text = MenuText.NoClients();
            else if (Rows.Count > 0)
                statusText.Text = $"{Rows.Count}{MenuText.ClientsUpdatedAt()}{DateTime.Now.ToString(MenuText.TimeFormat())}";
        }
        catch (Exception exception)
        {
            // Any failure in the pass is shown in the status bar instead of being thrown.
            statusText.Text = DescribeError(exception);
        }
        finally
        {
            isRefreshingClients = false;
            UpdateCommandStates();
            RefreshAccountLists();
            // The save time is updated before the write, which limits support exports to one every
            // ten seconds.
            if (!isPreview && DateTimeOffset.UtcNow - lastClientsSavedAt > TimeSpan.FromSeconds(10))
            {
                lastClientsSavedAt = DateTimeOffset.UtcNow;
                SupportDiagnostics.SaveClients(appStorage.Root, Rows.Select(ToSupportClientState));
                // The support export reads the linked client from the bridge session held (Names.Session).
                if (bridgeSessions.Values.FirstOrDefault(session => session.Guid is not null) is { Guid: { } guid })
                    try { LocalStore.Atomic(Path.Combine(appStorage.Root, Names.Session), System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(new { Guid = guid })); }
                    catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
            }
        }
    }
}
