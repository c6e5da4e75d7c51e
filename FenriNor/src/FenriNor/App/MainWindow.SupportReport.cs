/*
 * Builds and uploads a support report from the main window. An account is chosen, preferring the
 * selected row, and diagnostic artifacts are collected on a worker thread. They are written with a
 * hash manifest into a temporary package, whose part count is checked; the package is attached if
 * it fits under BugReportUpload.MaxLogBytes. The description, images and archive are then sent
 * with a ten-minute timeout linked to the window's lifetime token, reporting progress through
 * OnUploadProgress. Archive failures only change the notice; once the outer try begins, the temp
 * file is deleted and ait re-enabled however the upload ends.
 */
using FenriNor.Core;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Packaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
namespace FenriNor.App;

public partial class MainWindow : Window
{
    [SuppressMessage("Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Support upload preserves typed validation and cleanup semantics.")]
    [SuppressMessage("Reliability", "CA2016:ForwardCancellationTokenToInvocations", Justification = "Support operations use a linked token with an explicit timeout boundary.")]
    private async Task SubmitSupportReportAsync()
    {
        // isSubmittingReport blocks a second submission while one is running; it is cleared in the finally block.
        if (isSubmittingReport) return;
        // Preview mode collects and sends nothing; it only shows a message.
        if (isPreview) { aiv.Visibility = Visibility.Visible; aiv.Text = global::Resources.StringTable.tS(); return; }
        CharacterRow? selected = characterGrid.SelectedItem as CharacterRow;
        // The selected row's account is used if its session is ready; otherwise the first ready
        // key in authSessions, or null when none is ready.
        string? account = selected is not null && IsSessionReady(selected.Account)
            ? selected.Account
            : authSessions.Keys.FirstOrDefault(IsSessionReady);
        if (account is null) { aiv.Visibility = Visibility.Visible; aiv.Text = global::Resources.StringTable.ts(); return; }
        // The flag and ait are set just before the try, so the finally is what restores them; the
        // early returns above never change them.
        isSubmittingReport = true; ait.IsEnabled = false;
        aiv.Visibility = Visibility.Visible; aiv.Text = global::Resources.StringTable.So();
        // A fresh Guid keeps the temp name unique, which matters because the package is later
        // opened with FileMode.CreateNew.
        string archivePath = Path.Combine(Path.GetTempPath(), $"{(global::Resources.StringTable.tT())}{System.Guid.NewGuid().ToString(global::Resources.StringTable.LookupString677())}{(global::Resources.StringTable.SO())}");
        try
        {
            string description = ais.Text;
            // Every attached image becomes an upload file; the archive, if it succeeds, is
            // appended to the same list.
            List<BugUploadFile> files = [.. attachedImages.Select(static entry => new BugUploadFile("image", entry.Name, entry.Data))];
            // A whitespace-only description with no images is rejected; the ArgumentException is
            // caught by the outer handler and shown as a failure.
            if (description.Trim().Length == 0 && files.Count == 0) throw new ArgumentException(global::Resources.StringTable.tt());
            // This lies outside the inner try, so a missing process path aborts the whole upload
            // rather than just the archive.
            string processPath = Environment.ProcessPath ?? throw new IOException(global::Resources.StringTable.SP());
            string clientRoot = settings.ClientRoot;
            string notice = global::Resources.StringTable.aN();
            try
            {
                // Read on the UI thread, since the window's log list cannot be touched inside Task.Run.
                string logText = string.Join(Environment.NewLine, Logs.Items.Cast<object>());
                // Artifact order is provenance, then the timeline log only when it is not default,
                // then local artifacts, then the exported log lines.
                SupportExport export = await Task.Run(() =>
                {
                    List<object> artifacts = [WindowsProvenanceArtifacts.Collect(clientRoot)];
                    SupportTimelineExport timeline = SupportTimeline.Export(processPath);
                    if (timeline.Log != default) artifacts.Add(timeline.Log);
                    artifacts.AddRange(LocalSupportArtifacts.Collect());
                    artifacts.AddRange(LogExport.Export(logText));
                    return SupportBundle.Export(selected?.Snapshot, AccountSummary(selected),
                        selected?.CurrentTodo, reportDetail, reportScreenshot is null ? null : [new("Window screenshot", "window.png", reportScreenshot)],
                        artifacts, isPreview ? global::Resources.StringTable.aN() : reportNotice);
                });
                await Task.Run(() =>
                {
                    // The using block closes the package, so it is fully written before it is
                    // reopened for the check below.
                    using (Package package = Package.Open(archivePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                    {
                        foreach (var artifact in export.Artifacts)
                        {
                            Uri partUri = new(Uri.EscapeUriString("/" + artifact.Name), UriKind.Relative);
                            PackagePart part = package.CreatePart(partUri, BugReportUpload.ContentType(artifact.Name), CompressionOption.Maximum);
                            using Stream stream = part.GetStream(FileMode.Create, FileAccess.Write);
                            stream.Write(artifact.Data, 0, artifact.Data.Length);
                        }
                        // The manifest part lists each artifact's name, size and SHA-256.
                        PackagePart manifest = package.CreatePart(new Uri(global::Resources.StringTable.SH(), UriKind.Relative), BugReportUpload.ContentType(global::Resources.StringTable.SH()), CompressionOption.Maximum);
                        using Stream manifestStream = manifest.GetStream(FileMode.Create, FileAccess.Write);
                        System.Text.Json.JsonSerializer.Serialize(manifestStream, export.Artifacts.Select(artifact => new { name = artifact.Name, size = artifact.Data.Length,
                            sha256 = Convert.ToHexString(SHA256.HashData(artifact.Data)).ToLowerInvariant() }));
                    }
                    // The reopened package must hold one part per artifact plus the manifest; 5
                    // artifacts must give 6 parts, or an InvalidDataException is raised.
                    using (Package check = Package.Open(archivePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        if (check.GetParts().Count() != export.Artifacts.Count + 1 || !check.PartExists(new Uri(global::Resources.StringTable.SH(), UriKind.Relative)))
                            throw new InvalidDataException(global::Resources.StringTable.SJ());
                    }
                });
                // An archive larger than MaxLogBytes is left out and only changes the notice; the
                // report is still sent without it.
                byte[] archive = await File.ReadAllBytesAsync(archivePath, lifetimeCts.Token);
                if (archive.Length <= BugReportUpload.MaxLogBytes)
                    files.Add(new BugUploadFile(global::Resources.StringTable.tU(), global::Resources.StringTable.tu(), archive));
                else
                    notice = global::Resources.StringTable.tV();
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                // Only I/O, access and invalid-data failures are absorbed here, turning into a
                // notice; any other exception skips to the outer catch and stops the upload.
                SupportDiagnostics.Failure(global::Resources.StringTable.tv(), exception);
                notice = global::Resources.StringTable.tW();
            }

            var prepared = BugReportUpload.Prepare(description, files);
            aiv.Text = global::Resources.StringTable.tw();
            // The character is the selected row when it belongs to the chosen account, otherwise
            // the first row on that account, which may be null. Its Guid and name are sent only
            // when HasCharacter is true.
            CharacterRow? character = selected is not null && selected.Account == account
                ? selected : Rows.FirstOrDefault(row => row.Account == account);
            var progress = new Progress<double>(OnUploadProgress);
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(lifetimeCts.Token);
            // The linked source cancels on shutdown or after ten minutes; either way the upload
            // ends in the OperationCanceledException handler below.
            timeout.CancelAfter(TimeSpan.FromMinutes(10));
            // A release value is sent only when the client state is UpToDate; otherwise the empty
            // value is passed.
            string uploadId = await BugReportUpload.SendAsync(
                apiClient, authSessions[account].AccessToken, description, prepared,
                character?.HasCharacter == true ? character.Guid : global::Resources.StringTable.aN(), character?.HasCharacter == true ? character.Name : global::Resources.StringTable.aN(),
                clientState == ClientUpdateState.UpToDate ? liveRelease ?? global::Resources.StringTable.aN() : global::Resources.StringTable.aN(),
                progress, timeout.Token);
            // Text and images are cleared only after a successful upload, so a failed one keeps
            // them for another try.
            ais.Clear(); attachedImages.Clear();
            RebuildThumbnails();
            // Only the first eight characters of the upload id are shown and logged, followed by
            // the notice.
            aiv.Text = global::Resources.StringTable.tX() + uploadId.Substring(0, 8) + global::Resources.StringTable.BX() + notice;
            AppendLog(global::Resources.StringTable.tx() + uploadId.Substring(0, 8) + global::Resources.StringTable.BX());
        }
        catch (OperationCanceledException) { aiv.Text = global::Resources.StringTable.tY(); }
        catch (Exception exception) { SupportDiagnostics.Failure(global::Resources.StringTable.ty(), exception); aiv.Text = global::Resources.StringTable.tZ() + DescribeError(exception); }
        finally
        {
            // Delete errors from I/O or access are swallowed so they cannot replace the status
            // text, and the flag reset still runs.
            try { if (File.Exists(archivePath)) File.Delete(archivePath); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
            isSubmittingReport = false; ait.IsEnabled = true;
        }
    }
}
