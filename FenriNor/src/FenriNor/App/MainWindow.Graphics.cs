/*
 * Saves and applies per-character graphics profiles for rows selected in the character grid,
 * pushing changes to running processes through a bridge. ApplyProfileAsync stores a drafted
 * profile locally, attaches it to the row's run session while holding the row's OperationGate,
 * then uploads it to the cloud with a tracked revision. ApplyGraphicsAsync handles selected rows
 * one at a time: it starts a stopped session if needed, applies the target profile and polls
 * snapshots until telemetry matches. _graphSwitching marks rows in the middle of a switch so that
 * ApplyProfileAsync refuses them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FenriNor.Core;
using Microsoft.Win32;
using Resources;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private async Task ApplyProfileAsync(string mode)
    {
        // The guards run in order (preview, selection, session readiness, in-progress switch), and
        // each failure logs and returns before any state changes.
        if (isPreview)
        {
            AppendLog(StringTable.ProfileLocked());
            return;
        }
        var selected = CharacterGrid.SelectedItem as CharacterRow;
        if (selected == null || !selected.HasCharacter)
        {
            AppendLog(StringTable.Pick());
            return;
        }
        if (!IsSessionReady(selected.Account))
        {
            AppendLog(StringTable.LoginFirst());
            return;
        }
        if (_graphSwitching.ContainsKey(selected))
        {
            AppendLog(StringTable.GraphSwitching());
            return;
        }

        // The finally block clears this flag on every path, including after exceptions.
        _loadingCharacter = true;
        BtnGraphPerf.IsEnabled = BtnGraphQuality.IsEnabled = false;
        try
        {
            var profile = GraphAndBuffDraft();
            // The profile is saved locally before the gate is taken, so it persists even when the
            // row is offline or the cloud upload fails. The clone stops later edits to the draft
            // from changing _lastSavedProfile.
            _storage.SaveProfile(selected.Account, selected.Guid, profile);
            _lastSavedProfile = profile.Clone();
            await selected.OperationGate.WaitAsync();
            try
            {
                // The profile is attached to the run session only for major bridge version 1, a
                // controllable row, thief mode off and no shutdown in progress. Otherwise only the
                // local save applies and the log says so.
                if (selected.Snapshot.Bridge is { Major: 1 } && CanControlRow(selected) && !selected.ThiefEnabled && !_shutdown
                    && IsSessionReady(selected.Account))
                {
                    if (mode == StringTable.QualityMode()) selected.AutoEnabled = true;
                    // An existing session keyed by Pid gets its profile replaced in place.
                    // Otherwise a new session is created for that Pid.
                    if (_runSessions.TryGetValue(selected.Pid, out var session))
                        session.Profile = SessionProfileFor(selected, profile);
                    else _runSessions[selected.Pid] = new(selected.Guid, SessionProfileFor(selected, profile));
                }
                else AppendLog(selected.Name + StringTable.OfflineSaved());
            }
            finally { selected.OperationGate.Release(); }
            // The cloud upload runs after the gate is released, so a slow network call does not
            // block other work on this row.
            if (_shutdown) return;
            try
            {
                var key = selected.Account + StringTable.LookupString417() + selected.Guid;
                // The revision is taken from the in-memory cache first, falling back to the stored
                // value. The returned revision is written to both so that the next save sends it.
                // Failures here are logged on their own and do not skip the final message.
                var cloud = await _cloud.SaveProfileAsync(selected.Guid, profile,
                    _cloudRevisions.GetValueOrDefault(key, _storage.LoadCloudRevision(selected.Account, selected.Guid)),
                    authSessions[selected.Account].AccessToken);
                _cloudRevisions[key] = cloud.Revision;
                _storage.SaveCloudRevision(selected.Account, selected.Guid, cloud.Revision);
                AppendLog(selected.Name + StringTable.CloudSaved());
            }
            catch (Exception ex) { AppendLog(selected.Name + StringTable.CloudProfileFailed() + DescribeError(ex)); }
            AppendLog(selected.Name + StringTable.GraphBuffSaved());
        }
        catch (Exception ex) { AppendLog(selected.Name + StringTable.GraphSaveError() + DescribeError(ex)); }
        finally
        {
            _loadingCharacter = false;
            // Selection can change while a graph write is still in flight. UpdateDetails must not
            // observe the object that this handler captured or the next character paints stale data.
            if (CharacterGrid.SelectedItem is CharacterRow current) UpdateDetails(current);
        }
    }

    private async Task ApplyGraphicsAsync(int targetProfile)
    {
        // Re-entry is a no-op while a run is active. The finally block resets the flag.
        if (_applyingGraph) return;
        var r = CharacterGrid.SelectedItems.OfType<CharacterRow>().Where(DelegateCache.Instance.IsAssignedRow).ToArray();
        if (isPreview) { AppendLog(StringTable.DesktopStatusOnly()); UpdateGraphicsOptions(CharacterGrid.SelectedItem as CharacterRow); return; }
        _applyingGraph = true;
        try
        {
            foreach (var item in r)
            {
                // Rows that fail these checks are logged and skipped, and the loop continues with
                // the next row.
                if (!IsSessionReady(item.Account) || !CanControlRow(item) || !OwnsRow(item)) { AppendLog(item.Name + StringTable.GraphNeedsBridgeLogin()); continue; }
                bool started = false;
                bool restartRequired = false;
                // The wait can be cancelled. Cancellation here escapes to the outer catch and ends
                // the loop for all remaining rows.
                await item.OperationGate.WaitAsync(_lifecycle.Token);
                // This is set only after the gate is acquired, and it is removed in finally before
                // the gate is released.
                _graphSwitching[item] = true;
                try
                {
                    var begin = await _bridge.SnapshotAsync(item.Pid, _lifecycle.Token);
                    if (begin.Bridge?.Supports(StringTable.GraphicsCapability()) != true) throw new InvalidOperationException(StringTable.GraphBridgeMissing());
                    if (!begin.Running)
                    {
                        begin = await WaitForSnapshotAsync(item, begin, new BridgeAction(BridgeOperation.Start, 0, 0, 0, 0, DesktopPlayController.BuffSubscription), 150);
                        // Recording that this method started the session makes the finally block
                        // send the ready command afterwards.
                        started = true;
                    }
                    begin = await WaitForSnapshotAsync(item, begin, GraphicsProfiles.Apply(targetProfile), 150);
                    // This polls up to 10 more times, 200 ms apart (about 2 seconds), until the
                    // classified telemetry equals targetProfile.
                    for (int i = 0; i < 10 && GraphicsProfiles.Classify(begin.Bridge?.Graphics) != targetProfile; i++)
                    {
                        await Task.Delay(200, _lifecycle.Token);
                        begin = await _bridge.SnapshotAsync(item.Pid, _lifecycle.Token);
                    }
                    // The snapshot is stored before the mismatch check, so the row shows the
                    // latest telemetry even when the switch fails.
                    item.Snapshot = begin;
                    if (GraphicsProfiles.Classify(begin.Bridge?.Graphics) != targetProfile) throw new InvalidOperationException(StringTable.GraphTelemetryMismatch());
                    AppendLog(item.Name + StringTable.GraphSwitched());
                    restartRequired = begin.Bridge?.Graphics?.RestartRequired == true;
                }
                catch (Exception ex) when (ex is not OperationCanceledException) { AppendLog(item.Name + StringTable.GraphSaveError() + DescribeError(ex)); }
                finally
                {
                    // Failures of the ready command or its acknowledgement go only to diagnostics,
                    // so the switching flag is still cleared and the gate is still released.
                    if (started)
                    {
                        try
                        {
                            var ackId = await _bridge.CommandAsync(item.Snapshot, StringTable.ReadyCommand(), null, _lifecycle.Token);
                            await WaitForAckAsync(item, ackId);
                        }
                        catch (Exception ex) { _storage.AppendDiagnostic(StringTable.GraphRestoreFailed() + ex.Message); }
                    }
                    _graphSwitching.Remove(item);
                    item.OperationGate.Release();
                }
                // The restart prompt comes after the gate is released. RestartRowAsync is started
                // without being awaited.
                if (restartRequired && !_shutdown && ConfirmDialog(item.Name)) RestartRowAsync(item);
            }
        }
        catch (OperationCanceledException) { }
        finally { _applyingGraph = false; UpdateGraphicsOptions(CharacterGrid.SelectedItem as CharacterRow); }
    }

    /// <summary>
    /// This polls 12 times, 250 ms apart (about 3 seconds), with no cancellation token. A matching
    /// AckId with any status other than completed throws AckFailedException, and running out of
    /// attempts throws TimeoutException.
    /// </summary>
    private async Task WaitForAckAsync(CharacterRow row, string ackId)
    {
        var guid = row.Guid;
        for (int i = 0; i < 12; i++)
        {
            await Task.Delay(250);
            var now = await _bridge.SnapshotAsync(row.Pid, default);
            // A changed Guid means the process at this Pid now reports a different character.
            if (now.Guid != guid) throw new InvalidOperationException(StringTable.RaceV2Identity());
            row.Snapshot = now;
            if (now.AckId == ackId)
            {
                if (now.AckStatus != StringTable.AckCompleted()) throw new AckFailedException(now.AckStatus);
                return;
            }
        }
        throw new TimeoutException(StringTable.BridgeReceiptTimeout());
    }

    /// <summary>
    /// As an async void handler, exceptions from the awaited toggles are not caught here.
    /// </summary>
    private async void OnToggleThief(object? sender, RoutedEventArgs? e)
    {
        // Events not raised by a CheckBox bound to a CharacterRow are ignored.
        if (sender is not CheckBox box || box.DataContext is not CharacterRow row) return;
        // In preview, the toggle only mirrors the checkbox into the displayed snapshot and sends
        // nothing to the bridge.
        if (isPreview) row.Snapshot = row.Snapshot with { Running = row.AutoEnabled };
        else if (row.AutoEnabled) await ToggleThief(row, false); else await Toggle(row);
    }
}
