namespace FenriNor.Core;

/// <summary>Thief-mode options.</summary>
public sealed class ThiefOptions
{
    /// <summary>1 to 20, the run range of a thief reply.</summary>
    public int MaxRuns { get; set; }

    public void Validate()
    {
        if (MaxRuns is < 1 or > 20) throw new ArgumentOutOfRangeException(nameof(MaxRuns), MaxRuns, "MaxRuns must be 1 to 20.");
    }
}
