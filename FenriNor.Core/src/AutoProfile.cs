using System.Text.Json;

namespace FenriNor.Core;

/// <summary>A character's automation profile, stored locally and on the server.</summary>
public sealed class AutoProfile
{
    public int Radius { get; set; }
    public ThiefOptions Thief { get; set; } = new();
    public AutomationOptions? Automation { get; set; }

    /// <summary>A deep copy, so edits to this profile never reach the clone.</summary>
    public AutoProfile Clone() => JsonSerializer.Deserialize<AutoProfile>(JsonSerializer.SerializeToUtf8Bytes(this))!;
}
