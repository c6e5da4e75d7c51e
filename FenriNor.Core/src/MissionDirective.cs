/*
 * Holds one mission step: an operation name plus optional scene, coordinates, legs, destination,
 * roam points, talks, rules, plan, beads and path. The constructor and Deconstruct copy the same
 * 27 values in the same order, so positional deconstruction mirrors construction. Validate checks
 * fields and nested data against fixed bounds and throws through Bad at the first failing check,
 * so callers run it after building or reading an instance and before using the nested data. Every
 * coordinate must pass IsCoordinate.
 */
using System.IO;
using App.Text;

namespace FenriNor.Core;

public sealed record MissionDirective
{
    /// <summary>
    /// Point and Action default to -1 and Key to an empty string. An instance built from defaults
    /// alone only needs a valid Op to pass Validate, because -1 is the lowest Point allowed and an
    /// empty Key is accepted.
    /// </summary>
    public MissionDirective(string Op, int Scene = 0, double X = 0, double Z = 0, int Skill = 0, int Script = 0,
        int Point = -1, bool Follow = false, bool Ask = false, bool Agree = false, bool Hold = false, int Action = -1,
        string Key = "", MissionLeg[]? Legs = null, MissionPoint? Dest = null, double[][]? Roam = null, int Hub = 0,
        int[]? Scripts = null, bool Loot = false, double[][]? Beads = null, MissionExit? Exit = null,
        double Leash = 0, MissionPlan? Plan = null, MissionTalk[]? Talks = null, int Bead = 0,
        MissionRules? Rules = null, double[][]? Path = null)
    {
        this.Op = Op; this.Scene = Scene; this.X = X; this.Z = Z; this.Skill = Skill;
        this.Script = Script; this.Point = Point; this.Follow = Follow; this.Ask = Ask;
        this.Agree = Agree; this.Hold = Hold; this.Action = Action; this.Key = Key;
        this.Legs = Legs; this.Dest = Dest; this.Roam = Roam; this.Hub = Hub;
        this.Scripts = Scripts; this.Loot = Loot; this.Beads = Beads;
        this.Exit = Exit; this.Leash = Leash; this.Plan = Plan; this.Talks = Talks; this.Bead = Bead;
        this.Rules = Rules; this.Path = Path;
    }

    public string Op { get; init; }
    public int Scene { get; init; }

    public double X { get; init; }
    public double Z { get; init; }

    public int Skill { get; init; }
    public int Script { get; init; }
    public int Point { get; init; }
    public bool Follow { get; init; }
    public bool Ask { get; init; }
    public bool Agree { get; init; }
    public bool Hold { get; init; }
    public int Action { get; init; }
    public string Key { get; init; }
    public MissionLeg[]? Legs { get; init; }
    public MissionPoint? Dest { get; init; }
    public double[][]? Roam { get; init; }
    public int Hub { get; init; }
    public int[]? Scripts { get; init; }
    public bool Loot { get; init; }
    public double[][]? Beads { get; init; }
    public MissionExit? Exit { get; init; }
    public double Leash { get; init; }
    public MissionPlan? Plan { get; init; }
    public MissionTalk[]? Talks { get; init; }
    public int Bead { get; init; }
    public MissionRules? Rules { get; init; }
    public double[][]? Path { get; init; }

    /// <summary>
    /// The out parameters must stay in the constructor's order. Adding a property means updating
    /// both lists, or positional patterns will bind values to the wrong names.
    /// </summary>
    public void Deconstruct(out string Op, out int Scene, out double X, out double Z, out int Skill, out int Script,
        out int Point, out bool Follow, out bool Ask, out bool Agree, out bool Hold, out int Action,
        out string Key, out MissionLeg[]? Legs, out MissionPoint? Dest, out double[][]? Roam, out int Hub,
        out int[]? Scripts, out bool Loot, out double[][]? Beads, out MissionExit? Exit,
        out double Leash, out MissionPlan? Plan, out MissionTalk[]? Talks, out int Bead,
        out MissionRules? Rules, out double[][]? Path)
    {
        Op = this.Op; Scene = this.Scene; X = this.X; Z = this.Z; Skill = this.Skill;
        Script = this.Script; Point = this.Point; Follow = this.Follow; Ask = this.Ask;
        Agree = this.Agree; Hold = this.Hold; Action = this.Action; Key = this.Key;
        Legs = this.Legs; Dest = this.Dest; Roam = this.Roam; Hub = this.Hub;
        Scripts = this.Scripts; Loot = this.Loot; Beads = this.Beads;
        Exit = this.Exit; Leash = this.Leash; Plan = this.Plan; Talks = this.Talks; Bead = this.Bead;
        Rules = this.Rules; Path = this.Path;
    }

    public void Validate()
    {
        // Op must be non-null with 1 to 24 characters. Key may be empty but is capped at 10.
        if (Op == null || Op.Length is < 1 or > 24) Bad();
        if (Key == null || Key.Length > 10) Bad();
        if (Scene is < 0 or > 1000000) Bad();
        if (Skill is < 0 or > 1000000) Bad();
        // Script only has to be non-negative. The Action test rejects nothing but int.MinValue,
        // since every other int is at least -int.MaxValue, so -1 passes.
        if (Script < 0 || Action < -int.MaxValue) Bad();
        if (Point is < -1 or > 1000) Bad();
        if (!IsCoordinate(X) || !IsCoordinate(Z)) Bad();
        // These conditions are joined with ||, so any single one rejects the directive. For
        // example, nine legs, or a Scripts entry of 0, or a leg whose Then is -2, each lead to
        // Bad.
        if (Legs is { Length: > 8 } || Roam is { Length: > 64 } || Scripts is { Length: > 32 }
            || Scripts is { } items && Array.Exists(items, item => item < 1)
            || Legs is { } steps && Array.Exists(steps, leg => leg == null || leg.Scene is < 0 or > 1000000
            || leg.To is < 0 or > 1000000 || leg.Script < 0 || leg.Action < -int.MaxValue
            || leg.Then < -1
            || !IsCoordinate(leg.X) || !IsCoordinate(leg.Z))) Bad();
        // Dest is optional; when present its scene is bounded like Scene and both coordinates are
        // checked.
        if (Dest is { } destination && (destination.Scene is < 0 or > 1000000
            || !IsCoordinate(destination.X) || !IsCoordinate(destination.Z))) Bad();
        // Each roam entry must be exactly an x,z pair. [100, 2500] passes, while [100, 5000] or a
        // three-element array fails.
        if (Roam is { } roaming && Array.Exists(roaming, item => item is not { Length: 2 } || !IsCoordinate(item[0])
            || !IsCoordinate(item[1]))) Bad();
        // Exit.Quiet must fall within 10 to 600 inclusive.
        if (Exit is { } exit && (!IsCoordinate(exit.X) || !IsCoordinate(exit.Z) || exit.Script < 0
            || exit.Action < -int.MaxValue
            || exit.Quiet is < 10 or > 600)) Bad();
        // Up to 16 talks. Unlike the directive's own Script, each talk's Script must be at least
        // 1, and each talk path point needs four coordinates.
        if (Talks is { Length: > 16 } || Talks is { } chats && Array.Exists(chats, chat =>
            chat == null || !IsCoordinate(chat.X) || !IsCoordinate(chat.Z) || chat.Script < 1 || chat.Action < -int.MaxValue
            || chat.After is { Length: > 32 } || chat.Gone is { Length: > 32 } || chat.Path is { Length: > 12 }
            || chat.Path is { } way && Array.Exists(way, point => point is not { Length: 4 }
                || Array.Exists(point, item => !IsCoordinate(item))))) Bad();
        // When Rules is null, Rules?.Effects.Count() yields null and null > 8 is false, so absent
        // rules pass. Avoid points are [x, z, r] with r from 1 to 30. Beads are [id, x, z] where
        // id must be a whole number from 1 up: [3, 10, 20] passes and [2.5, 10, 20] fails. NaN
        // Leash slips past the range test but is caught by IsFinite.
        if (Rules is { First.Length: > 48 } || Rules is { Even: { Length: not 2 } }
            || Rules is { Even: { } waves } && Array.Exists(waves, wave => wave is not { Length: > 0 and <= 16 })
            || Rules is { Done.Length: > 8 } || Rules is { Done: { } done } && Array.Exists(
                done, text => text is not { Length: > 0 and <= 120 })
            || Rules is { Avoid.Length: > 12 } || Rules is { Avoid: { } blocked } && Array.Exists(blocked, point =>
                point is not { Length: 3 } || !IsCoordinate(point[0]) || !IsCoordinate(point[1])
                || point[2] is < 1 or > 30)
            || Rules is { Prefer.Length: > 12 } || Rules is { Prefer: { } choices } && Array.Exists(
                choices, choice => choice == null || choice.Text is not { Length: > 0 }
                    || choice.Text.Length > 80
                    || choice.Templates is not { Length: > 0 and <= 16 })
            || Bead is < 0 or > 1000000 || Rules is { Spare.Length: > 32 } || Rules is { Win.Length: > 32 }
            || Rules?.Effects.Count() > 8
            || Rules?.Effects is { } watches && watches.Any(id => id is < 1 or > 10000000)
            || Plan is { Templates.Length: > 64 } || Path is { Length: > 12 }
            || Path is { } trace && Array.Exists(trace, point => point is not { Length: 4 }
                || Array.Exists(point, item => !IsCoordinate(item)))
            || Leash is < 0 or > 200
            || !double.IsFinite(Leash) || Plan is { Kind: not { Length: > 0 and <= 16 } } || Plan is { }
            plan && (plan.Post is not { Length: 2 } || plan.Boss is not { Length: 2 }
                || !IsCoordinate(plan.Post[0]) || !IsCoordinate(plan.Post[1])
                || !IsCoordinate(plan.Boss[0]) || !IsCoordinate(plan.Boss[1]))
            || Beads is { Length: > 8 } || Beads is { } beads && Array.Exists(beads, bead =>
            bead is not { Length: 3 } || bead[0] < 1 || bead[0] > int.MaxValue || bead[0] != Math.Floor(bead[0])
            || !IsCoordinate(bead[1]) || !IsCoordinate(bead[2])))
            Bad();
    }

    /// <summary>
    /// Throws and never returns, so a failing check stops validation before any later check runs.
    /// </summary>
    private static void Bad() => throw new InvalidDataException(StringTable.FD());

    /// <summary>
    /// NaN and infinities are rejected; both 0 and 4096 count as valid.
    /// </summary>
    private static bool IsCoordinate(double d) => double.IsFinite(d) && d is >= 0 and <= 4096;
}
