using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// Per-user storage: settings.json, sessions.json, and per account and character the profile,
/// the last known cloud revision and the option drafts, plus the diagnostics log. Account,
/// character and draft names are stored hashed, so any name is a safe file name.
/// </summary>
public sealed class LocalStore
{
    /// <summary>Without a root, the per-user default (SupportDiagnostics.DefaultRoot).</summary>
    public LocalStore(string? root = null)
    {
        Root = Path.GetFullPath(root ?? SupportDiagnostics.DefaultRoot);
        Directory.CreateDirectory(Root);
    }

    public string Root { get; }

    /// <summary>
    /// Writes a temp file beside the target, flushes it to disk and renames it over the target, so
    /// readers see either the old or the new content.
    /// </summary>
    public static void Atomic(string path, byte[] bytes)
    {
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(bytes);
                stream.Flush(true);
            }
            File.Move(temp, path, true);
        }
        finally
        {
            if (File.Exists(temp)) File.Delete(temp);
        }
    }

    public LocalSettings LoadSettings() => Read<LocalSettings>(Path.Combine(Root, "settings.json")) ?? new();

    public void SaveSettings(LocalSettings settings) => Write(Path.Combine(Root, "settings.json"), settings);

    public List<AuthSession> LoadSessions() => Read<List<AuthSession>>(Path.Combine(Root, "sessions.json")) ?? [];

    public void SaveSessions(IEnumerable<AuthSession> sessions) => Write(Path.Combine(Root, "sessions.json"), sessions.ToList());

    /// <summary>Deletes every stored session.</summary>
    public void ForgetSession() => File.Delete(Path.Combine(Root, "sessions.json"));

    /// <summary>0 when no revision was stored.</summary>
    public int LoadCloudRevision(string account, string guid) => Read<int?>(Keyed("revisions", account, guid)) ?? 0;

    public void SaveCloudRevision(string account, string guid, int revision) => Write(Keyed("revisions", account, guid), revision);

    /// <summary>A default profile when none was stored.</summary>
    public AutoProfile LoadProfile(string account, string guid) => Read<AutoProfile>(Keyed("profiles", account, guid)) ?? new();

    public void SaveProfile(string account, string guid, AutoProfile profile) => Write(Keyed("profiles", account, guid), profile);

    public Dictionary<string, string> LoadDraftSettings(string folder, string file) => Read<Dictionary<string, string>>(Keyed("drafts", folder, file)) ?? [];

    public void SaveDraftSettings(string folder, string file, Dictionary<string, string> values) => Write(Keyed("drafts", folder, file), values);

    /// <summary>Appends a time-stamped line to the log in this root (Names.Log).</summary>
    public void AppendDiagnostic(string line) => SupportDiagnostics.Append(Root, line);

    string Keyed(string kind, string folder, string file) => Path.Combine(Root, kind, Key(folder), Key(file) + ".json");

    static string Key(string name) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name)), 0, 16).ToLowerInvariant();

    static T? Read<T>(string path) => File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllBytes(path), ApiClient.Json) : default;

    static void Write<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        Atomic(path, JsonSerializer.SerializeToUtf8Bytes(value, ApiClient.Json));
    }
}
