namespace FenriNor.Core;

/// <summary>The safety rules of a profile, applied to a running character.</summary>
public static class AutomationRules
{
    /// <summary>
    /// Death and a silent client stop the run; HP under the threshold pauses it until the character
    /// has recovered. A run started after the last sighting counts the silence from its start.
    /// </summary>
    public static AutomationDecision Evaluate(AutomationOptions options, GameSnapshot snapshot, DateTimeOffset now, DateTimeOffset lastSeen, DateTimeOffset? runStartedAt)
    {
        var safety = options.Safety;
        if (safety.AlertDeath && snapshot.MaxHp > 0 && !(snapshot.Hp > 0))
            return new(true, false, "Character died");
        var since = runStartedAt > lastSeen ? runStartedAt.Value : lastSeen;
        if (safety.AlertDisconnect && now - since >= TimeSpan.FromSeconds(safety.DisconnectSeconds))
            return new(true, false, "No reply for " + safety.DisconnectSeconds + " s");
        if (safety.AlertLowHp && snapshot.Ready && snapshot.MaxHp > 0 && snapshot.Hp * 100.0 / snapshot.MaxHp < safety.LowHpPercent)
            return new(false, false, "HP below " + safety.LowHpPercent + "%");
        return new(false, true, "");
    }
}
