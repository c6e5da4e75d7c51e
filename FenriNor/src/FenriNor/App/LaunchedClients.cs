using System.Diagnostics;
using System.IO;
using System.Text.Json;
using FenriNor.Core;

namespace FenriNor.App;

/// <summary>
/// The game processes this app launched, kept in a file as pid and start time (UTC file time) so a
/// reused pid is not taken for its launch. Own keeps only those among the discovered pids.
/// </summary>
internal sealed class LaunchedClients(string path)
{
    public IReadOnlyList<int> Own(IEnumerable<int> discovered)
    {
        var launched = Load();
        // Launches whose process is gone (or whose pid now belongs to another process) are forgotten.
        var live = launched.Where(item => Stamp(item.Key) == item.Value).ToDictionary();
        if (live.Count != launched.Count) Save(live);
        return discovered.Where(live.ContainsKey).Distinct().ToList();
    }

    /// <summary>Records a process this app has just launched.</summary>
    public void Add(int pid)
    {
        var launched = Load();
        launched[pid] = Stamp(pid);
        Save(launched);
    }

    private Dictionary<int, long> Load()
    {
        try { return JsonSerializer.Deserialize<Dictionary<int, long>>(File.ReadAllBytes(path)) ?? []; }
        catch (Exception error) when (error is IOException or JsonException or UnauthorizedAccessException) { return []; }
    }

    private void Save(Dictionary<int, long> launched) => LocalStore.Atomic(path, JsonSerializer.SerializeToUtf8Bytes(launched));

    private static long Stamp(int pid)
    {
        try { using var process = Process.GetProcessById(pid); return process.StartTime.ToUniversalTime().ToFileTimeUtc(); }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception) { return 0; }
    }
}
