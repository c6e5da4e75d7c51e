/*
 * Gates the self-update on a nonzero ClientBuild.Sequence, a known process path and no other live
 * copy of the executable. It then runs a time-boxed release check, a download and an apply in
 * order, all tied to one shared cancellation source. A splash window is created only when
 * showProgress is set and some step reports status. Closing that window sets a flag and cancels
 * every remaining step. Failures of the types IsActionable accepts are passed to onStatus and
 * return false, other exceptions propagate to the caller, and a new process is started only after
 * Apply returns.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using FenriNor.Core;
using Resources;

namespace Bootstrap;

/// <summary>
/// Native self-update wiring. Checks for a newer release and downloads and stages it, or picks
/// up one staged earlier. It then applies the staged release and relaunches the client with
/// the update hand-off arguments.
/// </summary>
static class AutoUpdateFlow
{
    /// <summary>
    /// Exception filter used by every catch in RunUpdateAsync; any type not listed here escapes the
    /// method instead of becoming a reported false result.
    /// </summary>
    static bool IsActionable(Exception ex) =>
        ex is OperationCanceledException ||
        ex is ApiException ||
        ex is HttpRequestException ||
        ex is InvalidDataException ||
        ex is JsonException ||
        ex is IOException ||
        ex is UnauthorizedAccessException ||
        ex is System.ComponentModel.Win32Exception;

    // Trust is refreshed best-effort before the release check; a failed refresh does not
    // prevent the check itself.
    static async Task<DesktopReleaseInfo?> BoundedCheckAsync(ApiClient api, AutoUpdater updater, CancellationToken ct)
    {
        // Cancellation is not among the swallowed types, so a timeout or user cancel during the
        // refresh also ends the check.
        try { await TrustStore.Current.RefreshAsync(api, ct).ConfigureAwait(false); } catch (ApiException) { } catch (HttpRequestException) { } catch (InvalidDataException) { } catch (JsonException) { }
        return await updater.CheckAsync(ClientBuild.Sequence, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true when a staged update has been applied and a relaunch was spawned.
    /// </summary>
    public static async Task<bool> RunUpdateAsync(bool showProgress, IReadOnlyList<string> arguments, Action<string> onStatus)
    {
        // A zero sequence disables updating entirely, and without a process path there is nothing
        // to relaunch.
        if (ClientBuild.Sequence == 0) return false;
        var processPath = Environment.ProcessPath;
        if (processPath is null) return false;

        // Single-instance guard: another running copy of this executable blocks the update.
        foreach (var peer in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processPath)))
        using (peer)
        {
            // The current process also matches by name, so it is skipped.
            if (peer.Id == Environment.ProcessId) continue;
            // A peer that throws one of the two caught types while being inspected is treated as
            // not running and does not block the update.
            try
            {
                if (!peer.HasExited)
                {
                    onStatus(StringTable.VR());
                    return false;
                }
            }
            catch (InvalidOperationException) { }
            catch (System.ComponentModel.Win32Exception) { }
        }

        var stagingRoot = Path.Combine(new LocalStore().Root, StringTable.Pk());
        using var api = new ApiClient();
        var updater = new AutoUpdater(api, stagingRoot);
        using var cancellationSource = new CancellationTokenSource();
        SplashWindow? progressWindow = null;
        var userCancelled = false;

        // Does nothing when progress is hidden or after the user closed the window; the first
        // status shown creates the window, so a quick silent check never opens one.
        void ReportStatus(string text)
        {
            if (!showProgress || userCancelled) return;
            if (progressWindow is null)
            {
                progressWindow = new SplashWindow();
                progressWindow.Closed += OnProgressWindowClosed;
                progressWindow.Show();
            }
            progressWindow.SetStatus(text);
        }

        // Closing the progress window cancels the whole update.
        void OnProgressWindowClosed(object? sender, EventArgs e)
        {
            userCancelled = true;
            cancellationSource.Cancel();
        }

        void ReportProgress(double value) => progressWindow?.SetProgress(value);

        try
        {
            DesktopReleaseInfo? release = null;
            using (var checkCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationSource.Token))
            {
                // Six-second cap on refresh plus check, linked so that closing the window also
                // aborts it.
                checkCts.CancelAfter(TimeSpan.FromSeconds(6));
                var checkTask = BoundedCheckAsync(api, updater, checkCts.Token);
                // Only a check that is still running after 800 ms surfaces a status line.
                if (!ReferenceEquals(await Task.WhenAny(checkTask, Task.Delay(800)), checkTask))
                    ReportStatus(StringTable.Vr());
                // A failed or timed-out check is reported and leaves release null, so the flow can
                // still fall through to an earlier staged release.
                try { release = await checkTask; }
                catch (Exception ex) when (IsActionable(ex))
                {
                    onStatus(StringTable.VS() + ex.Message);
                }
            }
            // Only a user cancel stops here, because the check's own six-second timeout fires on
            // the linked source and not on the outer one.
            if (cancellationSource.IsCancellationRequested) return false;

            StagedUpdate? staged = null;
            if (release is not null)
            {
                ReportStatus(StringTable.Vs() + release.Version + StringTable.rX() + release.Sequence + StringTable.VT());
                using (var dlCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationSource.Token))
                {
                    // On timeout or failure of the download, staged stays null and the lookup of
                    // an earlier staged release below is tried.
                    dlCts.CancelAfter(TimeSpan.FromMinutes(15));
                    try
                    {
                        staged = await updater.DownloadAsync(release, new Progress<double>(ReportProgress), dlCts.Token);
                    }
                    catch (Exception ex) when (IsActionable(ex))
                    {
                        onStatus(StringTable.Vt() + ex.Message);
                    }
                }
            }

            // With no fresh download, fall back to a release staged by an earlier run.
            staged ??= updater.FindStaged(ClientBuild.Sequence);
            if (staged is null || cancellationSource.IsCancellationRequested)
                return false;

            ReportStatus(StringTable.VU() + staged.Version + StringTable.rX() + staged.Sequence + StringTable.VT());
            // Captures the running sequence for Apply and for the final status line.
            int expected = ClientBuild.Sequence;
            var confirmDir = Path.Combine(new LocalStore().Root, StringTable.Q());
            // Apply runs on the thread pool; an actionable failure reaches the outer catch, so no
            // relaunch happens.
            await Task.Run(() => AutoUpdater.Apply(staged, processPath, expected, null, confirmDir));

            var psi = new ProcessStartInfo(processPath) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(processPath) };
            psi.ArgumentList.Add(StringTable.q());
            // The child gets the StringTable.q() argument and this process's id in invariant
            // digits, followed by the caller's arguments in their original order.
            psi.ArgumentList.Add(Environment.ProcessId.ToString(CultureInfo.InvariantCulture));
            foreach (var argument in arguments) psi.ArgumentList.Add(argument);
            // Only the handle is disposed, and the child keeps running; a null result from Start
            // still returns true.
            Process.Start(psi)?.Dispose();
            onStatus(StringTable.Vu() + expected + StringTable.VV() + staged.Sequence + StringTable.BX());
            return true;
        }
        catch (Exception ex) when (IsActionable(ex))
        {
            onStatus(StringTable.Qf() + ex.Message);
            return false;
        }
        finally
        {
            // After a user close the window is already closed, so Close is called only in the
            // other case.
            if (progressWindow is not null && !userCancelled) progressWindow.Close();
        }
    }
}
