using FenriNor.Core.Protocol;

namespace FenriNor.Core;

/// <summary>
/// The desktop play engine of one character (BridgeSession.Controller): each Step turns a snapshot
/// into at most one action. It fights within the profile's radius around the spot where the run
/// stood when it began, changed profile or changed map: the first ready school skill in range that
/// the skill panel chose (Choices), else the basic attack, which is pressed again only after a stall.
/// </summary>
public sealed class DesktopPlayController
{
    /// <summary>The key of the start operation: the play loop subscribes to buff updates.</summary>
    public const string BuffSubscription = "1";

    private readonly PlayOptions _options = new();
    private readonly CombatEngagement _engagement = new();
    private readonly SkillReadinessTracker _skills = new();
    private AutoProfile? _profile;

    /// <summary>
    /// The skill panel's saved choices for the character: only the school skills its Skills list
    /// names for monsters (Modes bit 1) are cast, each no sooner than its DelayMs after the last
    /// cast. Null (none given yet) casts every usable one.
    /// </summary>
    public PlayOptions? Choices { get; set; }

    /// <summary>The status of the last step; empty before the first.</summary>
    public string Status { get; private set; } = "";

    public PlayDecision Step(GameSnapshot snapshot, AutoProfile profile, long tick)
    {
        var bridge = snapshot.Bridge;
        if (bridge is null || !snapshot.Ready || !snapshot.Running) return Decide("Waiting");
        if (!(snapshot.Hp > 0))
        {
            _engagement.Reset();
            return Decide("Dead");
        }
        // A radius outside 1..100 (an unset profile) keeps the default of PlayOptions.
        if (!ReferenceEquals(profile, _profile) || _options.Center is not { } held || held.Scene != snapshot.Scene || held.Instance != bridge.Instance)
        {
            _profile = profile;
            _options.CenterRadius = profile.Radius is >= 1 and <= 100 ? profile.Radius : new PlayOptions().CenterRadius;
            _options.Center = new PlayCenter(snapshot.Scene, bridge.Instance, snapshot.X, snapshot.Z);
            _engagement.Reset();
            _skills.Reset();
        }
        var center = _options.Center!;
        _skills.Observe(bridge.Skills ?? [], tick);
        if (Distance(snapshot.X, snapshot.Z, center.X, center.Z) > _options.CenterRadius)
        {
            _engagement.Reset();
            return Decide("Returning", BridgeAction.Move(center.X, center.Z, center.Scene));
        }
        // Players (kind 2) and the character itself are never targets; the current target is kept
        // while it lives and stays in the area, otherwise the nearest one is taken.
        var target = (bridge.Objects ?? [])
            .Where(item => item.Kind != 2 && item.Id != bridge.Self && item.Hp > 0 && Distance(item.X, item.Z, center.X, center.Z) <= _options.CenterRadius)
            .OrderBy(item => item.Id != _engagement.TargetId).ThenBy(item => Distance(item.X, item.Z, snapshot.X, snapshot.Z))
            .FirstOrDefault();
        if (target is null)
        {
            _engagement.Reset();
            return Decide("Searching");
        }
        _engagement.Observe(snapshot, target, 0, tick);
        var distance = Distance(target.X, target.Z, snapshot.X, snapshot.Z);
        var chosen = Choices?.Skills;
        foreach (var choice in SkillPresentation.Usable(snapshot.Skills, bridge).Where(choice => choice.CanAuto && !SkillPresentation.IsCommon(choice) && (chosen is null || chosen.Any(item => item.Id == choice.Id && (item.Modes & 1) != 0))))
        {
            if (bridge.Skills?.FirstOrDefault(item => item.Id == choice.Id && !item.Pet) is not { } skill
                || !_skills.Ready(skill, chosen?.FirstOrDefault(item => item.Id == skill.Id)?.DelayMs ?? 0, tick) || !SkillReadinessTracker.InRange(skill, distance)) continue;
            _skills.Issued(skill.Id, tick);
            return Decide("Casting", new BridgeAction(BridgeOperation.Cast, skill.Id, target.Id));
        }
        if (!_engagement.NeedsPrimary(tick)) return Decide("Attacking");
        _engagement.PrimaryIssued(tick);
        return Decide("Attacking", new BridgeAction(BridgeOperation.BasicAttack, target.Id));
    }

    private PlayDecision Decide(string status, BridgeAction? action = null)
    {
        Status = status;
        return new PlayDecision(status, action);
    }

    private static double Distance(double x1, double z1, double x2, double z2) => Math.Sqrt((x1 - x2) * (x1 - x2) + (z1 - z2) * (z1 - z2));
}
