using System.Diagnostics;

namespace FenriNor.Core;

public static class Diagnostics
{
    /// <summary>
    /// Errors and warnings of the last 7 days in the Windows Application event log that name this
    /// program or the game client folder (at most 100, newest first). Elsewhere, or when the log
    /// cannot be read, an object saying why.
    /// </summary>
    public static object ApplicationEvents(string? client)
    {
        if (!OperatingSystem.IsWindows()) return new { available = false, reason = "not Windows" };
        var names = new[] { Path.GetFileName(Environment.ProcessPath), client }.Where(name => !string.IsNullOrWhiteSpace(name)).ToArray();
        var found = new List<object>();
        try
        {
            using var log = new EventLog("Application");
            var since = DateTime.Now.AddDays(-7);
            for (var i = log.Entries.Count - 1; i >= 0 && found.Count < 100; i--)
            {
                var entry = log.Entries[i];
                if (entry.TimeGenerated < since) break;
                var message = entry.Message;
                if (entry.EntryType is EventLogEntryType.Error or EventLogEntryType.Warning && names.Any(name => message.Contains(name!, StringComparison.OrdinalIgnoreCase)))
                    found.Add(new { time = entry.TimeGenerated.ToUniversalTime(), source = entry.Source, id = entry.InstanceId, type = entry.EntryType.ToString(),
                        message = message.Length <= 4000 ? message : message[..4000] });
            }
        }
        catch (Exception error) when (error is InvalidOperationException or ArgumentException or System.ComponentModel.Win32Exception or System.Security.SecurityException or IOException)
        {
            return new { available = false, reason = error.GetType().Name, events = found };
        }
        return new { available = true, events = found };
    }
}
