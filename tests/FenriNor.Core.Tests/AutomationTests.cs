/*
 * Drives the desktop play controller, the automation safety rules and the character roster row
 * with hand-built game snapshots, so no game or bridge is needed. Playing builds on
 * ModelJobsTests.Snapshot a running, living character at 800 of 1000 HP whose own object id is 1.
 * Monster and Strike supply targets and a school skill. Controller tests pass in a profile and a
 * millisecond clock and compare the returned PlayDecision. Rule tests pass a fixed Now with the
 * times of the last message and the run start.
 */
namespace FenriNor.Core.Tests;

/// <summary>Auto-play on made-up snapshots: the play controller's decisions, the safety rules, the roster's rows.</summary>
public sealed class AutomationTests
{
    /// <summary>
    /// A fixed instant keeps the time arithmetic in the rule tests repeatable.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 12, 14, 12, 0, 0, TimeSpan.Zero);

    /// <summary>A character in game at (x, z) of scene 3 whose play loop runs; its own object id is 1.</summary>
    private static GameSnapshot Playing(double x = 0, double z = 0, double hp = 800, BridgeObject[]? objects = null, BridgeSkill[]? skills = null) =>
        ModelJobsTests.Snapshot(ModelJobsTests.Bridge() with { Self = 1, Objects = objects ?? [], Skills = skills ?? [] }, x, z) with
        {
            Running = true, Hp = hp, MaxHp = 1000,
            Skills = [new SkillChoice(0, "Strike", 849, false, true, true, "", 0)],
        };

    /// <summary>
    /// Type 1 with an empty name and 100 HP; the controller tests treat such objects as attackable.
    /// </summary>
    private static BridgeObject Monster(int id, double x, double z) => new(id, 1, "", 100, x, z);

    /// <summary>
    /// Skill 849 matches the "Strike" SkillChoice in Playing; cooldownReady feeds the readiness
    /// record that decides between casting and a basic attack.
    /// </summary>
    private static BridgeSkill Strike(bool cooldownReady = true) => new(849, false, true, false, true, new(cooldownReady, true, 0, 3));

    [Fact]
    public void ControllerWaitsWhileThePlayLoopIsNotRunning() =>
        Assert.Equal(new PlayDecision("Waiting"), new DesktopPlayController().Step(Playing() with { Running = false }, new AutoProfile(), 0));

    [Fact]
    public void ControllerDoesNothingForADeadCharacter() =>
        Assert.Equal(new PlayDecision("Dead"), new DesktopPlayController().Step(Playing(hp: 0, objects: [Monster(5, 1, 0)]), new AutoProfile(), 0));

    [Fact]
    public void ControllerWalksBackToTheCentreUntilANewProfileMovesIt()
    {
        var controller = new DesktopPlayController();
        var profile = new AutoProfile { Radius = 5 };
        // The first step records (10, 10) as the centre of the hunting area for this profile
        // instance.
        controller.Step(Playing(10, 10), profile, 0);

        // At (16, 10) the character is 6 units from the centre, beyond radius 5, so it walks back
        // to (10, 10) in scene 3.
        Assert.Equal(new PlayDecision("Returning", BridgeAction.Move(10, 10, 3)), controller.Step(Playing(16, 10), profile, 100));
        // A new AutoProfile instance moves the centre to the current position, so the same spot
        // now counts as inside and the controller searches.
        Assert.Equal(new PlayDecision("Searching"), controller.Step(Playing(16, 10), new AutoProfile { Radius = 5 }, 200));
    }

    [Fact]
    public void ControllerTargetsNoPlayerNorItselfNorAnythingOutsideTheArea() =>
        Assert.Equal(new PlayDecision("Searching"), new DesktopPlayController().Step(
            Playing(objects: [new BridgeObject(7, 2, "2002", 100, 1, 0), new BridgeObject(1, 1, "", 100, 0, 0), Monster(5, 9, 0), Monster(6, 1, 1) with { Hp = 0 }]),
            new AutoProfile { Radius = 5 }, 0));

    [Fact]
    public void ControllerCastsAReadySchoolSkillOnTheNearestTargetInRange()
    {
        // Monster 5 at distance 2 is nearer than monster 6 at distance 4, so the cast goes to 5.
        var decision = new DesktopPlayController().Step(Playing(objects: [Monster(6, 4, 0), Monster(5, 2, 0)], skills: [Strike()]), new AutoProfile(), 0);

        Assert.Equal(new PlayDecision("Casting", new BridgeAction(BridgeOperation.Cast, 849, 5)), decision);
    }

    [Fact]
    public void ControllerUsesTheBasicAttackWithoutAReadySkill() =>
        Assert.Equal(new PlayDecision("Attacking", new BridgeAction(BridgeOperation.BasicAttack, 5)),
            new DesktopPlayController().Step(Playing(objects: [Monster(5, 2, 0)], skills: [Strike(cooldownReady: false)]), new AutoProfile(), 1000));

    /// <summary>
    /// Turns on all three alerts; the low-HP threshold in percent and the silence limit in seconds
    /// default to 30.
    /// </summary>
    private static AutomationOptions Safety(int lowHpPercent = 30, int disconnectSeconds = 30) => new()
    {
        Safety = new() { AlertDeath = true, AlertLowHp = true, LowHpPercent = lowHpPercent, AlertDisconnect = true, DisconnectSeconds = disconnectSeconds },
    };

    [Fact]
    public void RulesStopTheRunOfADeadCharacter() =>
        Assert.Equal(new AutomationDecision(true, false, "Character died"), AutomationRules.Evaluate(Safety(), Playing(hp: 0), Now, Now, null));

    [Theory]
    [InlineData(null, true)]
    [InlineData(10d, false)]
    public void RulesStopASilentClientCountingFromALaterRunStart(double? startedSecondsAgo, bool stop)
    {
        var decision = AutomationRules.Evaluate(Safety(), Playing(), Now, Now.AddSeconds(-40), startedSecondsAgo is { } ago ? Now.AddSeconds(-ago) : null);

        Assert.Equal(stop, decision.Stop);
        Assert.Equal(!stop, decision.Allowed);
    }

    [Fact]
    public void RulesPauseARunUnderTheHpThresholdAndAllowItOnceRecovered()
    {
        // 250 of 1000 is 25%, under 30%, which pauses without stopping. 300 is exactly 30% and is
        // allowed, so the threshold is a strict less-than.
        Assert.Equal(new AutomationDecision(false, false, "HP below 30%"), AutomationRules.Evaluate(Safety(), Playing(hp: 250), Now, Now, null));
        Assert.Equal(new AutomationDecision(false, true, ""), AutomationRules.Evaluate(Safety(), Playing(hp: 300), Now, Now, null));
    }

    [Fact]
    public void ControllerCastsOnlyTheSkillThePanelChose()
    {
        var state = Playing(objects: [Monster(5, 2, 0)], skills: [Strike(), Strike() with { Id = 850 }]) with
        {
            Skills = [new SkillChoice(0, "Strike", 849, false, true, true, "", 0), new SkillChoice(1, "Slash", 850, false, true, true, "", 0)],
        };
        // Both skills are ready and known, but the panel entry for 850 carries 1 against 2 for
        // 849, and the controller casts 850.
        var controller = new DesktopPlayController { Choices = new PlayOptions { Skills = [new Protocol.PlaySkill(849, 2, 0), new Protocol.PlaySkill(850, 1, 0)] } };

        Assert.Equal(new PlayDecision("Casting", new BridgeAction(BridgeOperation.Cast, 850, 5)), controller.Step(state, new AutoProfile(), 0));
    }

    [Fact]
    public void PendingRowShowsLoginProgressUnderItsAccountUntilACharacterIsBound()
    {
        // A pending row starts with only a launch label; AutoEnabled is set so the test can see
        // progress turn it off.
        var row = CharacterRow.Pending(7, "launch");
        row.AutoEnabled = true;

        row.SetProgress("login", "signed", "detail");
        // Before a character is bound, SetProgress writes the account name into the row and the
        // stage into State, and clears AutoEnabled.
        Assert.Equal(("signed", "login", "detail", false), (row.Account, row.Snapshot.State, row.ProgressDetail, row.AutoEnabled));

        row.BindCharacter(Playing(), "signed");
        // After binding, login progress no longer replaces the state, which stays "game".
        row.SetProgress("login", "third");
        Assert.Equal(("signed", "game"), (row.Account, row.Snapshot.State));
        row.MarkUnavailable("gone");
        // MarkUnavailable puts the reason into State and zeroes Running and Hp.
        Assert.Equal(("gone", false, 0d), (row.Snapshot.State, row.Snapshot.Running, row.Snapshot.Hp));
    }
}
