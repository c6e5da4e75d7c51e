using System.Text;

namespace FenriNor.Core;

/// <summary>The window's log text for a bug report, sanitized, as logs/window.log; a blank log gives nothing.</summary>
public static class LogExport
{
    public static IEnumerable<object> Export(string logText) =>
        string.IsNullOrWhiteSpace(logText) ? [] : [("logs/window.log", Encoding.UTF8.GetBytes(SupportDiagnostics.Sanitize(logText)))];
}
