namespace FenriNor.Core;

/// <summary>
/// Carries out the active mission directive on the client, one pass at a time, and keeps what the
/// mission heartbeat reports of it: whether the NPC dialog is open and the teleport completed, and
/// the tip-channel lines the game printed since the directive began (its Rules.Done texts are
/// looked for there).
/// </summary>
public sealed class ClientMissionExecutor
{
    /// <summary>How near a point counts as there, in game units.</summary>
    const double Reach = 3;

    private readonly List<string> tips = [];
    // The talk points carried out since Reset, by their index in Talks, and whether Exit has fired.
    private readonly HashSet<int> talked = [];
    private bool exited;

    public bool NpcReady { get; set; }
    public bool Arrived { get; set; }

    /// <summary>Blank lines are skipped; past 32 lines the oldest is dropped.</summary>
    public void NoteTip(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        if (tips.Count == 32) tips.RemoveAt(0);
        tips.Add(text.Trim());
    }

    /// <summary>A new directive starts with nothing seen.</summary>
    public void Reset()
    {
        NpcReady = Arrived = exited = false;
        tips.Clear();
        talked.Clear();
    }

    /// <summary>
    /// One pass of the directive on the snapshot. NpcReady: the bridge shows an NPC dialog. Arrived:
    /// the character is in the scene of Dest, or with no Dest of the last leg's To. With Hold it stays
    /// where it is; with Follow it only turns the team follow on while the team does not follow.
    /// Otherwise, until arrived it walks to the leg of its scene and there talks to the NPC with the
    /// leg's script and action (which takes it on to To), else walks to Dest. Then, while no dialog
    /// is open, it walks to the first talk point not yet carried out (one with All is never done)
    /// and talks to the NPC there with its script and action; after the talks it walks to Exit's
    /// point and there fires its script and action the same way, once; then it walks on to Dest's
    /// point and there casts Skill on itself. Nothing is sent while the character moves, once a tip
    /// holds one of Rules.Done, or for what the bridge does not support. The talk action carries the
    /// NPC's object id, the script and the action (none, -1, goes as 0).
    /// </summary>
    public BridgeAction[] Step(MissionDirective directive, GameSnapshot snapshot)
    {
        var bridge = snapshot.Bridge;
        NpcReady = bridge?.Dialog != null;
        var goal = directive.Dest?.Scene ?? directive.Legs?.LastOrDefault()?.To;
        Arrived = goal == snapshot.Scene;
        if (bridge is null || directive.Hold || bridge.Logic == 2 || directive.Rules?.Done?.Any(done => tips.Any(tip => tip.Contains(done, StringComparison.Ordinal))) == true)
            return [];
        // Walks to (x, z); there, talks to the NPC nearest to it with the script and action, if any.
        BridgeAction[] Go(double x, double z, int scene, int script, int action)
        {
            if (Distance(snapshot.X, snapshot.Z, x, z) > Reach) return [BridgeAction.Move(x, z, scene)];
            var npc = (bridge.Objects ?? []).Where(item => item.Kind != 2 && item.Id != bridge.Self).MinBy(item => Distance(item.X, item.Z, x, z));
            return script > 0 && npc != null && Distance(npc.X, npc.Z, x, z) <= Reach ? [new BridgeAction(BridgeOperation.NpcTalk, npc.Id, script, Math.Max(action, 0))] : [];
        }
        BridgeAction[] actions;
        if (directive.Follow) actions = bridge.Team is { Follow: false } ? [new BridgeAction(BridgeOperation.TeamFollow)] : [];
        else if (!Arrived && goal != null)
            actions = directive.Legs?.FirstOrDefault(leg => leg.Scene == snapshot.Scene) is { } leg ? Go(leg.X, leg.Z, leg.Scene, leg.Script, leg.Action)
                : directive.Dest is { } far ? [BridgeAction.Move(far.X, far.Z, far.Scene)] : [];
        else if (Enumerable.Range(0, directive.Talks?.Length ?? 0).FirstOrDefault(index => directive.Talks![index].All || !talked.Contains(index), -1) is var next and >= 0)
        {
            var talk = directive.Talks![next];
            actions = NpcReady ? [] : Go(talk.X, talk.Z, snapshot.Scene, talk.Script, talk.Action);
            if (actions is [{ Operation: BridgeOperation.NpcTalk }]) talked.Add(next);
        }
        else if (directive.Exit is { } exit && !exited)
        {
            actions = Go(exit.X, exit.Z, snapshot.Scene, exit.Script, exit.Action);
            // At its point the exit has fired, whether or not there was a script to send.
            exited = actions is not [{ Operation: BridgeOperation.Move }];
        }
        else actions = directive.Dest is { } dest && Distance(snapshot.X, snapshot.Z, dest.X, dest.Z) > Reach ? [BridgeAction.Move(dest.X, dest.Z, dest.Scene)]
            : directive.Skill > 0 ? [new BridgeAction(BridgeOperation.Cast, directive.Skill, bridge.Self)] : [];
        return [.. actions.Where(action => bridge.Supports(action.Capability))];
    }

    private static double Distance(double x1, double z1, double x2, double z2) => Math.Sqrt((x1 - x2) * (x1 - x2) + (z1 - z2) * (z1 - z2));
}
