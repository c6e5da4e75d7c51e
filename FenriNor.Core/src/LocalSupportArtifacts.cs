using System.Text;

namespace FenriNor.Core;

/// <summary>
/// The other local files of the data root for a bug report, as sanitized tails under desktop/: the
/// bridge and injector logs and session files of the ZIP export and the saved client states
/// (bridge-session.json). The diagnostics log goes with SupportTimeline; absent or unreadable files
/// are left out.
/// </summary>
public static class LocalSupportArtifacts
{
    public static IEnumerable<object> Collect()
    {
        foreach (var name in SupportBundle.LogFiles.Where(name => name != Names.Log).Append("bridge-session.json"))
        {
            string? text = null;
            try { text = SupportBundle.Tail(Path.Combine(SupportDiagnostics.DefaultRoot, name)); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
            if (text is not null) yield return ("desktop/" + name, Encoding.UTF8.GetBytes(text));
        }
    }
}
