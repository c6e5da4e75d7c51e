using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace FenriNor.Core;

/// <summary>Where to look for new releases: the launcher's OS channel. <see cref="FetchLiveReleaseAsync"/>
/// reads the live version from this same URL.</summary>
public static partial class ClientUpdateCheck
{
    /// <summary>
    /// LiveRelease does no network access, so tests can feed it a parsed document without this URL.
    /// </summary>
    public const string Channel = "https://patch.tlbbvn.net/channels/live.json";

    public static string? LiveRelease(JsonElement channel)
    {
        // Any shape mismatch, including a channel whose name is not "live", returns null instead
        // of throwing.
        if (channel.ValueKind != JsonValueKind.Object ||
            !channel.TryGetProperty("name", out var name) || name.ValueKind != JsonValueKind.String || name.GetString() != "live" ||
            !channel.TryGetProperty("release", out var rel) || rel.ValueKind != JsonValueKind.Object ||
            !rel.TryGetProperty("version", out var ver) || ver.ValueKind != JsonValueKind.String)
            return null;
        var v = ver.GetString()!;
        return VersionRx().IsMatch(v) ? v : null; // anything else is a broken channel, not an update
    }

    /// <summary>
    /// Versions are 1 to 40 letters, digits, dots, underscores or hyphens; empty or longer strings
    /// are rejected.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9._-]{1,40}$")]
    private static partial Regex VersionRx();

    /// <summary>
    /// FetchFailed when no live release is known; otherwise as Compare.
    /// </summary>
    public static ClientUpdateState Evaluate(string clientRoot, string? liveRelease) =>
        liveRelease is null ? ClientUpdateState.FetchFailed : Compare(clientRoot, liveRelease);

    /// <summary>
    /// Compares the release recorded by the last managed install (the "release" of the install
    /// state file that ClientPackage writes) with a version: UpToDate when equal, Blocked when not,
    /// FetchFailed when no readable record exists.
    /// </summary>
    public static ClientUpdateState Compare(string clientRoot, string version)
    {
        try
        {
            using var state = JsonDocument.Parse(File.ReadAllBytes(Path.Combine(clientRoot, App.Text.StringTable.gs(), App.Text.StringTable.Hf())));
            return state.RootElement.ValueKind == JsonValueKind.Object && state.RootElement.TryGetProperty("release", out var release) && release.ValueKind == JsonValueKind.String
                ? release.GetString() == version ? ClientUpdateState.UpToDate : ClientUpdateState.Blocked
                : ClientUpdateState.FetchFailed;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException or ArgumentException)
        {
            return ClientUpdateState.FetchFailed;
        }
    }

    private static byte[] Sha256OfFile(string path)
    {
        // Allowing others to write or delete lets the hash be taken while another process still
        // holds the file.
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
        return SHA256.HashData(fs);
    }

    /// <summary>Fetches the launcher's OS channel and returns its live version, or null when the
    /// channel content is not a valid live release. Network and HTTP errors propagate to the caller.
    /// The body is size-capped against a runaway host.</summary>
    public static async Task<string?> FetchLiveReleaseAsync(HttpClient http, CancellationToken ct = default)
    {
        const int cap = 64 * 1024;
        using var res = await http.GetAsync(Channel, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        res.EnsureSuccessStatusCode();
        // Content-Length can be missing or understated, so the actual byte count is checked again
        // after reading.
        if (res.Content.Headers.ContentLength is > cap)
            throw new InvalidDataException("channel response too large");
        var bytes = await res.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        if (bytes.Length > cap)
            throw new InvalidDataException("channel response too large");
        // Malformed JSON throws JsonException here rather than returning null.
        using var doc = JsonDocument.Parse(bytes);
        return LiveRelease(doc.RootElement);
    }
}
