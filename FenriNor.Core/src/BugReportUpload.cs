using System.Security.Cryptography;
using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// One file attached to a bug report: its kind ("image" or "log"), its name and its contents.
/// </summary>
public sealed record BugUploadFile(string Kind, string Name, byte[] Bytes);

/// <summary>
/// Client side limits and the chunked upload sequence for bug reports.
/// </summary>
public static class BugReportUpload
{
    /// <summary>
    /// The most screenshots one report carries.
    /// </summary>
    public const int MaxImages = 3;

    /// <summary>
    /// Per screenshot cap.
    /// </summary>
    public const int MaxImageBytes = 10 * 1024 * 1024;

    /// <summary>
    /// Cap for the log zip.
    /// </summary>
    public const int MaxLogBytes = 25 * 1024 * 1024;

    /// <summary>
    /// Longest accepted description, in characters.
    /// </summary>
    public const int MaxDescription = 5000;

    /// <summary>
    /// The extension (with the dot) a screenshot's contents imply, or null when they are not a PNG, JPEG or BMP. The
    /// name the file arrived under is ignored, so renaming cannot smuggle anything that is not actually a picture.
    /// </summary>
    public static string? ImageExtension(ReadOnlySpan<byte> bytes)
    {
        // 89 50 4E 47 0D 0A 1A 0A
        ReadOnlySpan<byte> pngSignature = [137, 80, 78, 71, 13, 10, 26, 10];
        if (bytes.Length >= 8 && bytes[..8].SequenceEqual(pngSignature))
        {
            return ".png";
        }

        if (bytes.Length >= 3 && bytes[0] == 0xff && bytes[1] == 0xd8 && bytes[2] == 0xff)
        {
            return ".jpg";
        }

        return bytes.Length >= 2 && bytes[0] == 'B' && bytes[1] == 'M' ? ".bmp" : null;
    }

    /// <summary>
    /// Checks a report's pieces against the limits and names the files by what they are, not by the user's path.
    /// Empty files are dropped. Throws with a message that is safe to show to the user.
    /// </summary>
    /// <returns>The files to upload, in the order they will be uploaded.</returns>
    public static IReadOnlyList<BugUploadFile> Prepare(string description, IEnumerable<BugUploadFile> files)
    {
        if (description.Length > MaxDescription)
        {
            throw new ArgumentException($"Bug reports can't be longer than {MaxDescription} characters.");
        }

        List<BugUploadFile> prepared = [];
        int images = 0;
        int logs = 0;
        foreach (BugUploadFile file in files)
        {
            // Empty files are skipped before their kind is read, so an empty file of an unknown
            // kind is not rejected.
            if (file.Bytes.Length == 0)
            {
                continue;
            }

            if (file.Kind == "image")
            {
                // The type is checked before the count and size, so a non-picture gets this
                // message first.
                string extension = ImageExtension(file.Bytes) ?? throw new ArgumentException("Attach screenshots as .png, .jpg or .bmp files.");
                // The counter is raised before the size check, so it is the 1-based position of
                // this screenshot among the non-empty ones.
                if (++images > MaxImages || file.Bytes.Length > MaxImageBytes)
                {
                    throw new ArgumentException($"Attach up to {MaxImages} screenshots, each under {MaxImageBytes / (1024 * 1024)} MB.");
                }

                prepared.Add(file with { Name = $"image{images}{extension}" });
            }
            else if (file.Kind == "log")
            {
                // The length check comes first so reading the first two bytes cannot go out of
                // range. Only the PK zip marker is checked, and a second log fails even when it is
                // valid.
                if (++logs > 1 || file.Bytes.Length > MaxLogBytes || file.Bytes.Length < 4 || file.Bytes[0] != 'P' || file.Bytes[1] != 'K')
                {
                    throw new ArgumentException($"Attach one .zip log file, under {MaxLogBytes / (1024 * 1024)} MB.");
                }

                prepared.Add(file with { Name = "logs.zip" });
            }
            else
            {
                throw new ArgumentException("Unsupported attachment.");
            }
        }

        // A log alone still fails here.
        if (description.Trim().Length == 0 && images == 0)
        {
            throw new ArgumentException("Description or at least one screenshot is required.");
        }

        // This is reached when there is a description but no non-empty file.
        if (prepared.Count == 0)
        {
            throw new ArgumentException("Bug report is empty.");
        }

        return prepared;
    }

    /// <summary>
    /// MIME type chosen from a file name's extension; application/octet-stream when unknown.
    /// </summary>
    public static string ContentType(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".bmp" => "image/bmp",
        ".zip" => "application/zip",
        ".json" => "application/json",
        ".txt" or ".log" => "text/plain",
        _ => "application/octet-stream",
    };

    /// <param name="progress">Fraction of the upload's bytes sent so far, reported after each part. The denominator's lower bound is 1 so an
    /// empty report never divides by zero.</param>
    /// <returns>The id (32 hex digits) the service issued for the report.</returns>
    public static async Task<string> SendAsync(ApiClient api, string? accessToken, string description, IReadOnlyList<BugUploadFile> prepared, string? characterGuid, string characterName, string clientRelease, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        long totalBytes = Math.Max(1L, prepared.Sum(static f => (long)f.Bytes.Length));
        long sentBytes = 0L;
        JsonElement started = await api.SendAsync<JsonElement>("api/Bug/Report", new
        {
            description = description.Trim(),
            characterGuid,
            characterName,
            version = ClientBuild.Version,
            sequence = ClientBuild.Sequence,
            clientRelease,
            files = prepared.Select(static f => new { kind = f.Kind, name = f.Name, length = f.Bytes.Length, sha256 = Convert.ToHexString(SHA256.HashData(f.Bytes)).ToLowerInvariant() }).ToArray(),
        }, accessToken, ct).ConfigureAwait(false);

        string uploadId = started.GetProperty("Guid").GetString() ?? throw new InvalidDataException("No report reference.");
        int chunkSize = started.GetProperty("ChunkSize").GetInt32();
        // The service's values are checked before use: the id is sent back with every part, and a
        // chunk size of zero would never advance the loop below. At the upper bound, one part is
        // 262144 bytes, or 349528 Base64 characters.
        if (uploadId.Length != 32 || uploadId.Any(static c => !Uri.IsHexDigit(c)) || chunkSize < 4096 || chunkSize > 262144)
        {
            throw new InvalidDataException("Unexpected upload parameters.");
        }

        for (int i = 0; i < prepared.Count; i++)
        {
            byte[] bytes = prepared[i].Bytes;
            for (int offset = 0; offset < bytes.Length; offset += chunkSize)
            {
                // The last part may be short. With 10000 bytes and 4096 per part, the parts are
                // 4096, 4096 and 1808.
                int count = Math.Min(chunkSize, bytes.Length - offset);
                // fileIndex is the position in the files array announced above.
                await api.SendAsync<JsonElement>("api/Bug/UploadPart", new { uploadId, fileIndex = i, offset, data = Convert.ToBase64String(bytes, offset, count) }, accessToken, ct).ConfigureAwait(false);

                sentBytes += count;
                progress?.Report((double)sentBytes / totalBytes);
            }
        }

        await api.SendAsync<JsonElement>("api/Bug/UploadComplete", new { uploadId }, accessToken, ct).ConfigureAwait(false);
        return uploadId;
    }
}
