namespace FenriNor.Core;

/// <summary>Alert switches and thresholds of a profile.</summary>
public sealed class SafetyOptions
{
    public bool AlertLowHp { get; set; }
    public int LowHpPercent { get; set; }
    public bool AlertDeath { get; set; }
    public bool AlertDisconnect { get; set; }
    public int DisconnectSeconds { get; set; }
    public bool Sound { get; set; }
}
