/*
 * Covers four jobs: checking for and downloading client updates, checking that the configured
 * client matches the live release, running per-row safety checks before automation, and arming
 * selected rows at their current position. CheckClientUpdate uses updateBusy to avoid running
 * twice at once, and uses lastInstalledUpdate so the same sequence is not downloaded twice.
 * CheckClientDelivery caches the live release and fetches it again only when a call is interactive
 * or the cache is stale. ArmSelected fills armedTargets, and EvaluateProfileAsync removes a row's
 * entry once it leaves its target; both call SyncArmedSessions after changing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow : System.Windows.Window
{
    /// <summary>
    /// Does nothing when isPreview is set or no updater exists. Interactive calls log every
    /// outcome; background calls log only a finished download and send failures to diagnostics.
    /// </summary>
    async Task CheckClientUpdate(bool interactive)
    {
        if (isPreview)
        {
            if (interactive)
            {
                AppendLog("Sẵn sàng cấu hình mới.");
            }
            return;
        }
        if (updater is null)
        {
            if (interactive)
            {
                AppendLog(startupUpdateChecked ? "Không có cập nhật." : "Chưa tắt Auto.");
            }
            return;
        }
        // Overlapping calls, or any call while closing, return at once; updateBusy is cleared in
        // finally so a failure can't leave it set.
        if (updateBusy || closing) { return; }
        updateBusy = true;
        try
        {
            await WaitForStartupAsync();
            // CheckAsync gets the running build's sequence, and a null result is treated as no
            // update.
            var update = await updater.CheckAsync(ClientBuild.Sequence, cancellation.Token);
            if (update is null)
            {
                if (interactive)
                {
                    AppendLog($"Đang dùng {ClientBuild.Version} #{ClientBuild.Sequence}; không có cập nhật.");
                }
                return;
            }
            // Once a sequence has been downloaded in this window, later checks that find it only
            // log a note and skip downloading it again.
            if (lastInstalledUpdate == update.Sequence)
            {
                if (interactive)
                {
                    AppendLog("Cấu hình đã được áp dụng.");
                }
                return;
            }
            await updater.DownloadAsync(update, progress: null, cancellation.Token);
            // The sequence is recorded only after DownloadAsync returns, so if the download
            // throws, the next check tries again.
            lastInstalledUpdate = update.Sequence;
            desktopVersion = update.Version;
            UpdateWindowTitle();
            // closing may have become true during the download, so the log line is checked against
            // it again.
            if (!closing)
            {
                AppendLog($"Auto {update.Version} #{update.Sequence} üpay, iueg ydesyaw. Đóng Auto để áp dụng.");
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error) when (IsUpdateModeError(error))
        {
            // Only errors matching IsUpdateModeError are caught here; any other exception leaves
            // this method.
            if (interactive)
            {
                AppendLog("Không thể cập nhật: " + DescribeError(error));
            }
            else
            {
                Db.AppendDiagnostic("Update check: " + error.Message);
            }
        }
        finally
        {
            updateBusy = false;
        }
    }

    /// <summary>
    /// Returns false only for Blocked. Preview, or an empty ClientRoot, passes without any check.
    /// </summary>
    async Task<bool> CheckClientDelivery(bool interactive)
    {
        if (isPreview || settings.ClientRoot == string.Empty) { return true; }
        var now = Environment.TickCount64;
        // The release is fetched again when the call is interactive, when none is cached, or when
        // 300000 ms have passed; e.g. last fetch at tick 1,000,000 and now 1,250,000 gives
        // 250,000, so the cached release is reused.
        if (interactive || liveRelease is null || now - liveCheckedAt >= 300000)
        {
            try
            {
                // The ?? keeps the old release when the fetch returns null, and liveCheckedAt
                // moves only when no exception is thrown, so a failed fetch is retried on the next
                // call.
                liveRelease = await ClientUpdateCheck.FetchLiveReleaseAsync(Deployment, cancellation.Token) ?? liveRelease;
                liveCheckedAt = now;
            }
            catch (Exception error) when (error is HttpRequestException or TaskCanceledException or IOException or JsonException)
            {
                Db.AppendDiagnostic("Live check: " + error.Message);
            }
        }
        // Local copies give the Task.Run lambda a fixed source and release, even if settings or
        // liveRelease change while it runs.
        var source = settings.ClientRoot;
        var exact = liveRelease;
        var state = await Task.Run(() => ClientUpdateCheck.Evaluate(source, exact), cancellation.Token);
        // Messages and the release browser appear only when the state differs from the last call,
        // so a lasting Blocked state does not reopen the browser on every check.
        if (state != clientState)
        {
            clientState = state;
            if (state == ClientUpdateState.Blocked)
            {
                AppendLog("Client expected " + exact + ". Open the exact Client URL.");
                ShowReleaseBrowser();
            }
            else if (state == ClientUpdateState.FetchFailed)
            {
                AppendLog("Client " + exact + " used; check failed. Keep this window open.");
            }
        }
        return state != ClientUpdateState.Blocked;
    }

    /// <summary>
    /// Returns true only when the row stays AutoEnabled and AutomationRules.Evaluate neither stops
    /// nor disallows it. Along the way it drops armed targets the row has left, refreshes the three
    /// alerts, and applies Stop-key presses.
    /// </summary>
    async Task<bool> EvaluateProfileAsync(CharacterRow row, AutoProfile automationProfile)
    {
        if (armedTargets.TryGetValue(row, out var target))
        {
            var bridge = row.Snapshot.Bridge;
            // When the snapshot has no bridge, the instance is not compared; the scene and
            // AutoEnabled still are.
            if (!row.AutoEnabled || row.Snapshot.Scene != target.Scene || (bridge is not null && bridge.Instance != target.Instance))
            {
                armedTargets.Remove(row);
                SyncArmedSessions();
                AppendLog(row.Name + " arrived at Earth Archive.");
            }
        }
        var profile = automationProfile.Automation ?? new AutomationOptions();
        var now = DateTimeOffset.UtcNow;
        var safety = profile.Safety;
        // For example, a DisconnectSeconds of 30 and LastSeenAt 45 s ago counts as disconnected.
        var disconnected = now - row.LastSeenAt >= TimeSpan.FromSeconds(safety.DisconnectSeconds);
        // Requiring MaxHp > 0 prevents dividing by zero; e.g. Hp 240 of 1000 gives 24.0, which is
        // below a LowHpPercent of 25.
        UpdateAlert(row, "Low HP", safety.AlertLowHp && row.Snapshot.Ready && row.Snapshot.MaxHp > 0 && row.Snapshot.Hp * 100.0 / row.Snapshot.MaxHp < safety.LowHpPercent, ">=HP" + safety.LowHpPercent + "%", safety.Sound);
        UpdateAlert(row, Death, safety.AlertDeath && row.Snapshot.State == Death, "departed", safety.Sound);
        UpdateAlert(row, "Disconnect", safety.AlertDisconnect && disconnected, "silent >=" + safety.DisconnectSeconds + "s", safety.Sound);
        if (row.Snapshot.StopSequence != row.SeenStopSequence)
        {
            // Only an increase counts as a new Stop-key press; a decrease just resyncs
            // SeenStopSequence without turning Auto off.
            var started = row.Snapshot.StopSequence > row.SeenStopSequence;
            row.SeenStopSequence = row.Snapshot.StopSequence;
            if (started && row.AutoEnabled)
            {
                row.AutoEnabled = false;
                row.OperationNote = "Stopped by Stop key";
                AppendLog(row.Name + " Auto stopped by activation.");
            }
        }
        if (!row.AutoEnabled) { return false; }
        var decision = AutomationRules.Evaluate(profile, row.Snapshot, now, row.LastSeenAt, row.RunStartedAt);
        if (decision.Stop)
        {
            await StopRun(row);
            row.OperationNote = decision.Reason;
            AppendLog(row.Name + StopCharacter + decision.Reason + " Pause it to re-check.");
            return false;
        }
        if (!decision.Allowed)
        {
            // Stop is sent only if the game reports the row running and ready and OperationGate
            // can be taken without waiting, so an operation already in progress is not queued
            // behind.
            row.SchedulePaused = true;
            row.OperationNote = decision.Reason;
            if (row.Snapshot.Running && row.Snapshot.Ready && await row.OperationGate.WaitAsync(0))
            {
                try
                {
                    var reply = await gameBridge.CommandAsync(row.Snapshot, "Stop", null, default);
                    await Act(row, reply);
                    AppendLog(row.Name + " stopped.");
                }
                catch (Exception error)
                {
                    AppendLog(row.Name + ". Stop " + Failed + DescribeError(error));
                }
                finally
                {
                    row.OperationGate.Release();
                }
            }
            return false;
        }
        // When the rules allow the row again after a pause, the run timing is reset: RunStartedAt
        // is cleared and NextAttemptAt is set to default.
        if (row.SchedulePaused)
        {
            row.SchedulePaused = false;
            row.OperationNote = string.Empty;
            row.RunStartedAt = null;
            row.NextAttemptAt = default;
        }
        return true;
    }

    /// <summary>
    /// Unchecking the toggle disarms every selected row. Checking it records each eligible row's
    /// scene, position, radius and bridge instance. The toggle stays disabled while this runs, and
    /// SyncArmedSessions runs even after an error.
    /// </summary>
    async void ArmSelected()
    {
        if (armToggle is null) { return; }
        var arm = armToggle.IsChecked.GetValueOrDefault();
        // ToArray copies the filtered selection before any await, so selection changes made during
        // the loop don't affect it.
        var rows = characterGrid.SelectedItems.OfType<CharacterRow>().Where(DelegateCache.Instance.HasCharacterRow).ToArray();
        armToggle.IsEnabled = false;
        try
        {
            foreach (var row in rows)
            {
                if (!arm)
                {
                    await DisarmAsync(row);
                    continue;
                }
                if (!row.Snapshot.Ready || row.ThiefEnabled)
                {
                    AppendLog(row.Name + " is disabled.");
                    continue;
                }
                if (isPreview)
                {
                    // In preview, no bridge is queried; a fixed radius of 20 and instance -1 are
                    // used.
                    armedTargets[row] = new PositionSnapshot(row.Snapshot.Scene, row.Snapshot.X, row.Snapshot.Z, 20, -1);
                    continue;
                }
                if (!IsSessionReady(row.Account) || !CanControlRow(row) || !OwnsRow(row))
                {
                    continue;
                }
                var before = await gameBridge.SnapshotAsync(row.Pid, cancellation.Token);
                // A fresh snapshot must still show the same Guid, be ready, and report bridge
                // major 1; otherwise the row is skipped with no log line.
                if (before.Guid == row.Guid && before.Ready)
                {
                    var bridge = before.Bridge;
                    if (bridge is not null && bridge.Major == 1)
                    {
                        int step = Db.LoadProfile(row.Account, row.Guid).Radius;
                        armedTargets[row] = new PositionSnapshot(before.Scene, before.X, before.Z, step, bridge.Instance);
                        if (bridgeSessions.TryGetValue(row.Pid, out var line))
                        {
                            // A live bridge session for this Pid gets its profile replaced by
                            // WithArmedRadius, so the running session sees the armed radius.
                            line.Profile = WithArmedRadius(row, Db.LoadProfile(row.Account, row.Guid));
                        }
                        AppendLog(row.Name + " Auto armed.");
                    }
                }
            }
        }
        catch (Exception error)
        {
            AppendLog(DescribeError(error));
        }
        finally
        {
            armToggle.IsEnabled = true;
            SyncArmedSessions();
        }
    }
}
