namespace FenriNor.Core;

/// <summary>A talk point with TARGET gates. The point is reachable only once every <see cref="After"/>
/// effect is set, runs once per game unless <see cref="All"/> is set, and is skipped once a script
/// (<see cref="Gone"/>) is fired on some active roster card.</summary>
public sealed record MissionTalk(
    double X, double Z, int Script, int Action,
    bool All = false, int[]? After = null, double[][]? Path = null,
    int[]? Gone = null);

/// <summary>A dialogue option to prefer, by exact text, with the instance whose templates allow it.</summary>
public sealed record MissionPrefer(string Text, int[] Templates);

/// <summary>Immutable search policy fixed when a case asset is applied. No effect id, header field,
/// menu row, or public event belongs here; reusable game mechanics belong in
/// <see cref="MissionEngine"/>, and this type may describe only this objective's goal.</summary>
public sealed record MissionRules(
    int[]? Spare = null, int[]? Spread = null, int[]? Gather = null,
    int[]? Yield = null, int[]? Win = null,
    MissionPrefer[]? Prefer = null, int[]? First = null,
    int[][]? Even = null, string[]? Done = null,
    double[][]? Avoid = null)
{
    /// <summary>The effects that drive action selection, in discovery order:
    /// every mode that mutates the opposing roster (Spread, Gather, Yield).</summary>
    public IEnumerable<int> Effects => (Spread ?? []).Concat(Gather ?? []).Concat(Yield ?? []);

    /// <summary>True when the runtime instance list must be read: a goal seeks a specific allowed
    /// placement, or a restriction depends on the instance.</summary>
    public bool Templates => Spare?.Length > 0 || Win?.Length > 0
        || Prefer?.Length > 0 || First?.Length > 0 || Even?.Length == 2;
}

/// <summary>A sight-scripted command that ends the Field Battle run as completed, letting the
/// battle start roll the main story forward. Not treated as an NPC dialogue point, not retried
/// after firing, and its script + action text fire regardless of command, Order, or reward card.</summary>
public sealed record MissionExit(double X, double Z, int Script, int Action, int Quiet);
