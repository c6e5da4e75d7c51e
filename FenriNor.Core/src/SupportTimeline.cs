using System.Diagnostics;

namespace FenriNor.Core;

/// <summary>
/// The desktop's timeline for a bug report: this executable's file facts, when this process
/// started and the time-stamped lines of the diagnostics log (Names.Log, a sanitized tail) in the
/// data root, else its fallback. Without a diagnostics log there is no timeline.
/// </summary>
public static class SupportTimeline
{
    public static SupportTimelineExport Export(string processPath)
    {
        var log = new[] { SupportDiagnostics.DefaultRoot, SupportDiagnostics.FallbackRoot }
            .Select(root => Path.Combine(root, Names.Log)).FirstOrDefault(File.Exists);
        if (log is null) return default;
        using var process = Process.GetCurrentProcess();
        return new() { Log = new { executable = SupportBundle.DescribeFile(processPath), processStartedUtc = process.StartTime.ToUniversalTime(),
            lines = SupportBundle.Tail(log)?.Split('\n', StringSplitOptions.RemoveEmptyEntries) ?? [] } };
    }
}
