namespace App.Codes;

using FenriNor.Core;

/// <summary>
/// Chooses at most one live client whose working set to trim: only while free physical memory is
/// below <see cref="LowMemoryPercent"/>, at most once per <see cref="Interval"/>, and the client
/// trimmed longest ago (or never) first. The caller checks that the client is hidden.
/// </summary>
internal sealed class TrimPlanner(TimeProvider clock)
{
    private const double LowMemoryPercent = 25;
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
    private readonly Dictionary<ProcessKey, DateTimeOffset> _trimmed = [];
    private HashSet<ProcessKey> _live = [];
    private DateTimeOffset? _last;

    /// <summary>Replaces the live set; clients that are gone are forgotten.</summary>
    public void SetLive(IEnumerable<ProcessKey> live)
    {
        _live = live.ToHashSet();
        foreach (var key in _trimmed.Keys.Where(key => !_live.Contains(key)).ToArray()) _trimmed.Remove(key);
    }

    /// <summary>
    /// The candidate, or null when disabled, when no client is live, when enough memory is free (NaN,
    /// an unknown reading, counts as enough) or within the interval after the last trim.
    /// </summary>
    public ProcessKey? Candidate(double availablePercent, bool enabled)
    {
        if (!enabled || _live.Count == 0 || !(availablePercent < LowMemoryPercent)) return null;
        if (_last is { } last && clock.GetUtcNow() - last < Interval) return null;
        return _live.OrderBy(key => _trimmed.TryGetValue(key, out var at) ? at : DateTimeOffset.MinValue).ThenBy(key => key.Pid).First();
    }

    /// <summary>Records a trim of this client, which starts the interval.</summary>
    public void RecordTrim(ProcessKey trimmed) => _trimmed[trimmed] = (_last = clock.GetUtcNow()).Value;
}
