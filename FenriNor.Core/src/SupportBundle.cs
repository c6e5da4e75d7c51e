/*
 * Builds support bundles in two ways. Create writes a ZIP on disk with an environment description,
 * log tails, bridge and client file facts, optional Windows events, user text, images and a
 * manifest. Export assembles a report and its parts in memory for a bug-report upload. Paths read
 * from disk go through CheckPath first, and text and JSON contents pass through
 * SupportDiagnostics.Sanitize, JSON through ToPlainValue. Create writes to a uniquely named temp
 * file and moves it to the output only after the archive is closed and flushed; it deletes
 * exported logs only after that move and removes any leftover temp file in every case.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace FenriNor.Core;

public static class SupportBundle
{
    /// <summary>
    /// Read cap for Tail, taken from the end of each log: 512 × 1024 = 524288 bytes.
    /// </summary>
    private const int MaxLogBytes = 512 * 1024;

    /// <summary>
    /// Looked up under each support root in Create; a file that does not exist is skipped with no
    /// record, while one whose read fails is listed under missing.
    /// </summary>
    internal static readonly string[] LogFiles =
    {
        Names.Log, "ClientBridge.log", "ClientBridge-session.json",
        "WindowsClientInjector.log", "AccountSlate.log", "probe-session.json"
    };

    // New files/links can appear immediately before acquiring the race-time handle.
    // Refuse reparse points and re-check the whole input path before reading.
    public static void CheckPath(string value)
    {
        // Walks from the full path up through each parent until GetDirectoryName returns null past
        // the volume root. Components that do not exist are skipped, so a not-yet-created output
        // passes if its existing ancestors carry no ReparsePoint attribute.
        for (var current = Path.GetFullPath(value); !string.IsNullOrEmpty(current); current = Path.GetDirectoryName(current))
            if ((File.Exists(current) || Directory.Exists(current)) && (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                throw new IOException("Специальные каталоги и перенаправления запрещены");
    }

    /// <summary>
    /// Uses local time to the second, plus a 32-hex-digit GUID, so two calls in the same second
    /// still get different names; the result ends in .zip as Create requires.
    /// </summary>
    public static string DefaultOutput() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            $"FenriNor-support-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.zip");

    /// <summary>
    /// Returns null only when the file is absent; read and access errors propagate to the caller,
    /// which in Create turns them into missing entries.
    /// </summary>
    internal static string? Tail(string path)
    {
        if (!File.Exists(path)) return null;
        CheckPath(path);
        // The share flags let the owning process keep writing to or delete the log while it is
        // read.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete);
        // Example: a 614400-byte log gives start = 614400 − 524288 = 90112, and the buffer holds
        // 524288 bytes; a 1000-byte log gives start 0 and a 1000-byte buffer.
        var start = Math.Max(0, stream.Length - MaxLogBytes);
        stream.Position = start;
        var data = new byte[(int)Math.Min(stream.Length, MaxLogBytes)];
        // With throwOnEndOfStream false, a file that shrank after Length was read yields fewer
        // bytes, and count limits the decode to what was actually read.
        var count = stream.ReadAtLeast(data, data.Length, false);
        var text = System.Text.Encoding.UTF8.GetString(data, 0, count);
        // A tail starting mid-file can begin inside a line or a multi-byte character, so
        // everything up to the first newline is dropped; if the tail has no newline at all, only
        // the marker remains.
        if (start > 0)
        {
            var first = text.IndexOf('\n');
            text = (first < 0 ? "" : text[(first + 1)..]);
            text = "[начало журнала усечено]\n" + text;
        }
        return SupportDiagnostics.Sanitize(text);
    }

    /// <summary>
    /// Yields the string "Guid" property of the session file, or null when the file is absent,
    /// larger than 1 MiB, lacks a string Guid, or fails with an I/O, JSON or access error.
    /// </summary>
    static string? SessionGuid(string root)
    {
        try
        {
            var sessionPath = Path.Combine(root, Names.Session);
            CheckPath(sessionPath);
            if (!File.Exists(sessionPath) || new FileInfo(sessionPath).Length > 1024 * 1024) return null;
            using var document = System.Text.Json.JsonDocument.Parse(File.ReadAllBytes(sessionPath));
            return document.RootElement.TryGetProperty("Guid", out var value) && value.ValueKind == System.Text.Json.JsonValueKind.String
                ? value.GetString() : null;
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    // Bounded, atomically created diagnostic archive.
    public static SupportExport Create(string output, string root, string executable,
        string? client = null, string? description = null, IReadOnlyList<SupportImage>? images = null,
        bool windowsEvents = true, bool removeAfterExport = false)
    {
        // Paths are resolved first so the reparse checks, the .zip test and the later root
        // comparison all see full paths.
        output = Path.GetFullPath(output);
        root = Path.GetFullPath(root);
        executable = Path.GetFullPath(executable);
        CheckPath(root); CheckPath(executable); CheckPath(output);
        if (!output.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || File.Exists(output))
            throw new IOException("Выберите новый ZIP-файл");
        images ??= Array.Empty<SupportImage>();
        // Image limits are checked before anything is written, so an oversized set leaves no temp
        // file.
        if (images.Count > BugReportUpload.MaxImages || images.Any(image => image.Bytes.Length > BugReportUpload.MaxImageBytes))
            throw new IOException("Можно приложить не более трёх изображений до 10 МиБ каждое");
        // The directory is created before it is checked, because CheckPath only inspects
        // components that exist.
        var directory = Path.GetDirectoryName(output)!; Directory.CreateDirectory(directory); CheckPath(directory);
        // Requires 64 × 1024 × 1024 = 67108864 free bytes on the output's volume.
        if (new DriveInfo(Path.GetPathRoot(output)!).AvailableFreeSpace < 64L * 1024 * 1024)
            throw new IOException("Для отчёта требуется ещё 64 МиБ свободного места");
        // The temp file sits beside the output, so File.Move stays on one volume; the GUID keeps
        // concurrent exports apart.
        var temp = output + ".part-" + Guid.NewGuid().ToString("N") + ".tmp";
        // entries receives one record per archive entry for the manifest, missing receives items
        // that failed, and exportedLogs receives only logs from root that are candidates for
        // deletion.
        var entries = new List<object>();
        var missing = new List<object>();
        var exportedLogs = new List<string>();
        // An explicit client wins; otherwise the session GUID is used, and null disables
        // client-state.json.
        client ??= SessionGuid(root);
        try
        {
            // CreateNew throws if the temp name already exists instead of reusing that file.
            using (var file = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                // leaveOpen keeps the FileStream usable after the archive is disposed and its
                // central directory written, so it can still be flushed.
                using (var zip = new ZipArchive(file, ZipArchiveMode.Create, true))
                {
                    // Size and SHA-256 describe the uncompressed bytes, so the manifest can be
                    // checked against extracted files.
                    static void Put(string name, byte[] bytes, List<object> entries, ZipArchive zip)
                    {
                        using var stream = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
                        stream.Write(bytes);
                        entries.Add(new { name, size = bytes.Length,
                            sha256 = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant() });
                    }
                    static void PutText(string name, string text, List<object> entries, ZipArchive zip) =>
                        Put(name, System.Text.Encoding.UTF8.GetBytes(SupportDiagnostics.Sanitize(text)), entries, zip);
                    // Serializing to a JsonElement and rebuilding it with ToPlainValue sanitizes
                    // every string value before the indented bytes are written.
                    static void PutJson(string name, object value, List<object> entries, ZipArchive zip) =>
                        Put(name, System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
                            ToPlainValue(System.Text.Json.JsonSerializer.SerializeToElement(value, ApiClient.Json)),
                            new System.Text.Json.JsonSerializerOptions(ApiClient.Json) { WriteIndented = true }), entries, zip);

                    {
                        object desktopIntegrity;
                        // A failed integrity check is recorded in environment.json instead of
                        // aborting; only OutOfMemoryException escapes.
                        try { var integrity = ReleaseVerifier.VerifyDesktop(executable); desktopIntegrity = new { verified = true,
                            release = integrity.Release, sequence = integrity.Sequence,
                            embedded = ReleaseVerifier.VerifyEmbeddedDesktop(executable) is not null }; }
                        catch (Exception ex) when (ex is not OutOfMemoryException){ desktopIntegrity = new { verified = false, detail = ex.Message }; }
                        PutJson("environment.json", new { format = 1, createdUtc = DateTimeOffset.UtcNow,
                            integrity = desktopIntegrity,
                            runtime = RuntimeInformation.FrameworkDescription, os = Environment.OSVersion.VersionString,
                            architecture = RuntimeInformation.OSArchitecture.ToString(), processArchitecture = RuntimeInformation.ProcessArchitecture.ToString(),
                            processors = Environment.ProcessorCount, timezone = TimeZoneInfo.Local.Id, workingSet = Environment.WorkingSet,
                            desktopExecutable = DescribeFile(executable), dataDirectory = Path.GetDirectoryName(executable),
                            linkedClient = client,
                            desktopExecutableVersion = "v" + ClientBuild.Version, desktopSequence = ClientBuild.Sequence }, entries, zip);
                        // Include the root that actually holds this install’s
                        // sessions and the desktop fallback. The same
                        // sanitizer applies to every child.
                        var roots = new List<(string Prefix, string Path)> { ("desktop", root) };
                        // The fallback root is added only when root equals the default root,
                        // ignoring case, and the fallback directory exists.
                        if (string.Equals(root, Path.GetFullPath(SupportDiagnostics.DefaultRoot),
                            StringComparison.OrdinalIgnoreCase) && Directory.Exists(SupportDiagnostics.FallbackRoot))
                            roots.Add(("desktop-fallback", SupportDiagnostics.FallbackRoot));
                        foreach (var support in roots)
                            foreach (var name in LogFiles)
                                try
                                {
                                    var path = Path.Combine(support.Path, name);
                                    var text = Tail(path);
                                    // Distinguish an absent file from a
                                    // present file whose read failed.
                                    if (text is not null) PutText(support.Prefix + "/" + name, text, entries, zip);
                                    // Only logs under root are queued for deletion; logs read from
                                    // the fallback root are never deleted.
                                    if (text is not null && support.Path == root) exportedLogs.Add(path);
                                }
                                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                                { missing.Add(new { name = support.Prefix + "/" + name, error = ex.GetType().Name }); }
                        try
                        {
                            var bridgePath = Path.Combine(root, "bridge-session.json");
                            CheckPath(bridgePath);
                            // Limit 131072 bytes. Deserializing into SupportRuntimeState and
                            // re-serializing keeps only that type's properties in the archive; a
                            // JSON null yields no entry and no missing record.
                            if (File.Exists(bridgePath) && new FileInfo(bridgePath).Length <= 131072)
                            {
                                var bridge = System.Text.Json.JsonSerializer.Deserialize<SupportRuntimeState>(File.ReadAllBytes(bridgePath), ApiClient.Json);
                                if (bridge is not null) PutJson("bridge-session.json", bridge, entries, zip);
                            }
                        }
                        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or UnauthorizedAccessException)
                        { missing.Add(new { name = "bridge-session.json", error = ex.GetType().Name }); }
                        if (!string.IsNullOrWhiteSpace(client))
                            try
                            {
                                // Support export must remain read-only and
                                // non-mutating: record only bounded file facts.
                                var resolvedClient = Path.GetFullPath(client);
                                CheckPath(resolvedClient);
                                // A client path under the temp directory, compared as a
                                // case-insensitive string prefix, produces neither an entry nor a
                                // missing record.
                                if (!resolvedClient.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase))
                                    PutJson("client-state.json", new[] {
                                        DescribeFile(Path.Combine(resolvedClient, "Documents", "GodPaladin.apk")),
                                        DescribeFile(Path.Combine(resolvedClient, "Documents", "GodPaladin.obb")),
                                        DescribeFile(Path.Combine(resolvedClient, "Tools", "evreno-remote-injector.jar")) }, entries, zip);
                            }
                            catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
                            { missing.Add(new { name = "client-state.json", error = ex.GetType().Name }); }

                        // This call has no local catch, so any exception from ApplicationEvents
                        // ends Create, and the finally block removes the temp file.
                        if (windowsEvents) PutJson("windows/application-events.json", Diagnostics.ApplicationEvents(client), entries, zip);
                        // Whitespace-only descriptions are skipped; longer ones are cut to
                        // MaxDescription characters before sanitizing.
                        if (!string.IsNullOrWhiteSpace(description))
                            PutText("user-description.txt", description.Length <= BugReportUpload.MaxDescription ? description : description[..BugReportUpload.MaxDescription], entries, zip);
                        for (var i = 0; i < images.Count; i++)
                        {
                            var bytes = images[i].Bytes;
                            // The leading bytes select the extension, tested in the order shown;
                            // anything else throws and ends Create with no output file.
                            var extension = bytes.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4e &&
                                bytes[3] == 0x47 && bytes[4] == 0x0d && bytes[5] == 0x0a && bytes[6] == 0x1a && bytes[7] == 0x0a ? ".png"
                                : bytes.Length >= 2 && bytes[0] == 0xff && bytes[1] == 0xd8 ? ".jpg"
                                : bytes.Length >= 2 && bytes[0] == 0x42 && bytes[1] == 0x4d ? ".bmp"
                                : throw new IOException("Поддерживаются только PNG, JPEG и BMP");
                            // Images are numbered from 1 in input order, for example images/1.png
                            // and images/2.jpg.
                            Put("images/" + (i + 1) + extension, bytes, entries, zip);
                        }
                        PutText("privacy.txt", "Автоматически удалены bearer-токены, их URL-кодировки, номер сессии и card; выбранные аккаунт, персонаж и адрес сервера могут быть указаны пользователем. В отчёт входят только посев PRNG HERO8, без управляющих ключей, текущего состояния, шагов и статистики.\n", entries, zip);

                        // Written last, from a copy of entries taken before its own Put, so the
                        // manifest lists every other entry but not itself.
                        PutJson("manifest.json", new { format = 1, entries = entries.ToArray(), missing = missing.ToArray(),
                            complete = true }, entries, zip);
                    }
                }
                // Flushing to disk before the move means the final name only ever refers to a
                // fully written archive.
                file.Flush(true);
            }
            // File.Move without overwrite throws if the output appeared in the meantime; the temp
            // file is then deleted by finally.
            File.Move(temp, output);  // final archive appears only when complete
            // Only once the archive is in place are the exported logs of the given root removed.
            if (removeAfterExport) foreach (var path in exportedLogs) File.Delete(path);
            // Files counts every archive entry including the manifest; Bytes is the compressed ZIP
            // length.
            return new SupportExport(output, entries.Count, new FileInfo(output).Length);
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }

    /// <summary>
    /// The bundle for a bug-report upload, built in memory: report.json (build, account summary,
    /// current task, detail, notice and the snapshot, all sanitized), the images under images/, and
    /// each artifact as one part. A (name, bytes) pair or a BugUploadFile is kept as it is; any other
    /// artifact is written as sanitized JSON under artifacts/.
    /// </summary>
    public static SupportExport Export(GameSnapshot? snapshot, string? accountSummary, string? currentTodo, string? detail,
        IReadOnlyList<BugUploadFile>? images, IEnumerable<object> artifacts, string notice)
    {
        // Same sanitizing round trip as PutJson in Create.
        static byte[] Json(object? value) => System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
            ToPlainValue(System.Text.Json.JsonSerializer.SerializeToElement(value, ApiClient.Json)),
            new System.Text.Json.JsonSerializerOptions(ApiClient.Json) { WriteIndented = true });
        // report.json is always the first part.
        var parts = new List<(string Name, byte[] Data)> { ("report.json", Json(new { format = 1, createdUtc = DateTimeOffset.UtcNow,
            version = ClientBuild.Version, sequence = ClientBuild.Sequence, accountSummary, currentTodo, detail, notice, snapshot })) };
        // Image names are used as given, prefixed with images/.
        foreach (var image in images ?? [])
            parts.Add(("images/" + image.Name, image.Bytes));
        // Generic artifacts are numbered by the current part count; with report.json and two
        // images, the first one becomes artifacts/3.json.
        foreach (var artifact in artifacts)
            parts.Add(artifact switch
            {
                (string name, byte[] data) => (name, data),
                BugUploadFile file => (file.Name, file.Bytes),
                _ => ("artifacts/" + parts.Count + ".json", Json(artifact)),
            });
        // Path is empty because nothing is written; Bytes sums the uncompressed part sizes as
        // long.
        return new SupportExport("", parts.Count, parts.Sum(part => (long)part.Data.Length)) { Artifacts = parts };
    }

    /// <summary>
    /// Recursively turns a JSON tree into dictionaries, arrays, booleans and nulls, sanitizing each
    /// string value but not property names; numbers stay as cloned JsonElements. Repeated property
    /// names in one object make ToDictionary throw.
    /// </summary>
    internal static object? ToPlainValue(System.Text.Json.JsonElement value) => value.ValueKind switch
    {
        System.Text.Json.JsonValueKind.String => SupportDiagnostics.Sanitize(value.GetString()),
        System.Text.Json.JsonValueKind.Object => value.EnumerateObject().ToDictionary(property =>
            property.Name, property => ToPlainValue(property.Value)),
        System.Text.Json.JsonValueKind.Array => value.EnumerateArray().Select(ToPlainValue).ToArray(),
        System.Text.Json.JsonValueKind.True => true,
        System.Text.Json.JsonValueKind.False => false,
        System.Text.Json.JsonValueKind.Null => null,
        _ => value.Clone(),
    };

    /// <summary>
    /// Catches I/O and access errors and returns one of three shapes: present with size, time and
    /// hash; absent; or an error type name. Hashing is skipped above 160 × 1024 × 1024 = 167772160
    /// bytes.
    /// </summary>
    internal static object DescribeFile(string path)
    {
        try
        {
            CheckPath(path);
            var info = new FileInfo(path);
            return info.Exists
                ? new { name = info.Name, present = true, bytes = info.Length,
                    modifiedUtc = info.LastWriteTimeUtc,
                    sha256 = info.Length <= 160L * 1024 * 1024 ? ClientPackage.Hash(path) : "не вычислен: слишком большой файл" }
                : new { name = Path.GetFileName(path), present = false };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new { name = Path.GetFileName(path), error = ex.GetType().Name };
        }
    }
}

/// <summary>
/// Path is the written ZIP, or empty for Export; Bytes is the file length for Create and the summed
/// part sizes for Export.
/// </summary>
public sealed record SupportExport(string Path, int Files, long Bytes)
{
    /// <summary>The parts of an in-memory export (Export); empty for a ZIP written by Create.</summary>
    public IReadOnlyList<(string Name, byte[] Data)> Artifacts { get; init; } = [];
}

/// <summary>
/// Members from PlayStatus on have defaults, so positional construction can stop after AckStatus.
/// </summary>
public sealed record SupportClientState(
    int Pid,
    string Account,
    string Character,
    string Guid,
    string State,
    bool Running,
    int Scene,
    int Level,
    string BlockReason,
    string AckStatus,
    string PlayStatus = "",
    bool AutoEnabled = false,
    bool SecurityReady = false,
    string WaitReason = "",
    BridgePerformance? BridgePerf = null);
