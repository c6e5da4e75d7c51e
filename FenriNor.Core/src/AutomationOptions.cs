namespace FenriNor.Core;

/// <summary>Automation options of a profile.</summary>
public sealed class AutomationOptions
{
    public SafetyOptions Safety { get; set; } = new();
}
