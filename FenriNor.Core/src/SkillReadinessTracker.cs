/*
 * Remembers, for each non-pet skill, when its cooldown last became ready and when it was last
 * issued. Observe must run on each new snapshot before Ready is asked, and Issued is called after
 * casting. Entries for skills that disappear from a snapshot are dropped.
 */
namespace FenriNor.Core;

/// <summary>Tracks when each observed skill became ready and when it was last issued.</summary>
public sealed class SkillReadinessTracker
{
    private readonly Dictionary<int, CooldownState> entries = [];
    /// <summary>
    /// readySince and issuedAt use -1 for "unset"; isBlocked records that a cooldown was seen since
    /// the last issue.
    /// </summary>
    private sealed class CooldownState { public long readySince = -1, issuedAt = -1; public bool isBlocked; }

    public void Reset() => entries.Clear();

    public void Observe(IEnumerable<BridgeSkill> skills, long now)
    {
        var present = new HashSet<int>();
        foreach (var skill in skills.Where(b => !b.Pet))
        {
            present.Add(skill.Id);
            if (!entries.TryGetValue(skill.Id, out var entry))
                entries[skill.Id] = entry = new();
            var readiness = skill.Readiness;
            // With no readiness data, only the ready time is cleared; the issue mark is kept.
            if (readiness is null) { entry.readySince = -1; continue; }
            if (!readiness.CooldownReady) { entry.readySince = -1; entry.isBlocked = true; continue; }
            // A new ready edge clears the issue mark. Thus a cast that went on cooldown and came
            // back becomes usable again once its delay elapses.
            if (entry.readySince < 0) { entry.readySince = now; entry.issuedAt = -1; entry.isBlocked = false; }
            // An issued skill that never went on cooldown counts as freshly
            // ready again after 600 ms.
            if (entry.issuedAt >= 0 && !entry.isBlocked && now - entry.issuedAt >= 600)
            {
                entry.readySince = now; entry.issuedAt = -1;
            }
        }
        foreach (var id in entries.Keys.Where(id => !present.Contains(id)).ToArray())
            entries.Remove(id);
    }

    public bool Ready(BridgeSkill skill, int delayMs, long now)
    {
        if (!skill.Learned || skill.Passive || !skill.Available) return false;
        var readiness = skill.Readiness;
        // All gates must hold, including a tracked entry. For example, readySince 1,000 with
        // delayMs 250 first passes at now 1,250, and only while issuedAt is unset.
        return readiness is { CooldownReady: true, ResourcesReady: true }
            && entries.TryGetValue(skill.Id, out var entry) && entry.readySince >= 0 && entry.issuedAt < 0
            && now - entry.readySince >= delayMs;
    }

    public void Issued(int skill, long now)
    {
        // Skills never observed are ignored, so Observe must have seen the skill first.
        if (entries.TryGetValue(skill, out var entry)) { entry.issuedAt = now; entry.isBlocked = false; }
    }

    /// <summary>Whether a finite distance lies within the skill's range band;
    /// a negative maximum range means unbounded.</summary>
    public static bool InRange(BridgeSkill skill, double distance)
    {
        var readiness = skill.Readiness;
        // A negative minimum range is treated as 0, and NaN or infinite distances are never in
        // range.
        return readiness is not null && double.IsFinite(distance)
            && distance >= Math.Max(0, readiness.MinRange)
            && (readiness.MaxRange < 0 || distance <= readiness.MaxRange);
    }
}
