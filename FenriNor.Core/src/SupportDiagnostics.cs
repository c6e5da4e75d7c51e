using System.Text.Json;
using System.Text.RegularExpressions;

namespace FenriNor.Core;

/// <summary>
/// The diagnostics log (Names.Log in the data root), failure records and the redaction applied to
/// everything that leaves the machine in a support bundle.
/// </summary>
public static partial class SupportDiagnostics
{
    static readonly object gate = new();

    /// <summary>The per-user data root, which is also LocalStore's default root.</summary>
    public static string DefaultRoot { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenriNor");

    /// <summary>Where the log goes when the default root cannot be written.</summary>
    public static string FallbackRoot { get; } = Path.Combine(Path.GetTempPath(), "FenriNor");

    /// <summary>
    /// Replaces bearer tokens (also URL-encoded), JWTs, and the values of access/refresh token,
    /// session and card fields with "[redacted]".
    /// </summary>
    public static string Sanitize(string? text) =>
        text is null ? "" : Secrets().Replace(text, match => match.Groups[1].Value + match.Groups[2].Value + "[redacted]");

    [GeneratedRegex(@"(?i)(bearer(?:\s+|%20|\+))[^\s""'&,;]+|eyJ[\w-]+\.[\w-]*\.[\w-]*|((?:access_?token|refresh_?token|session_?(?:id|number)?|card)[""']?\s*(?:[:=]|%3D)\s*[""']?)[^\s""'&,;}]+")]
    private static partial Regex Secrets();

    public static void Starting() => Append(null, $"Starting {ClientBuild.Version} #{ClientBuild.Sequence}, pid {Environment.ProcessId}");

    public static void Failure(string stage, Exception error) => Append(null, $"Failure in {stage}: {error}");

    /// <summary>Writes the running clients as bridge-session.json, which the support bundle exports.</summary>
    public static void SaveClients(string root, IEnumerable<SupportClientState> clients)
    {
        try { LocalStore.Atomic(Path.Combine(root, "bridge-session.json"), JsonSerializer.SerializeToUtf8Bytes(new SupportRuntimeState(DateTimeOffset.UtcNow, clients.ToList()), ApiClient.Json)); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Appends one sanitized, time-stamped line. Without a root the default root is used, then the
    /// fallback; a log that cannot be written is skipped. A log past 8 MiB is moved to ".old".
    /// </summary>
    internal static void Append(string? root, string line)
    {
        foreach (var directory in root is null ? [DefaultRoot, FallbackRoot] : new[] { root })
        {
            try
            {
                lock (gate)
                {
                    Directory.CreateDirectory(directory);
                    var path = Path.Combine(directory, Names.Log);
                    if (new FileInfo(path) is { Exists: true, Length: > 8 << 20 }) File.Move(path, path + ".old", true);
                    using var writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
                    writer.WriteLine($"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {Sanitize(line)}");
                }
                return;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        }
    }
}
