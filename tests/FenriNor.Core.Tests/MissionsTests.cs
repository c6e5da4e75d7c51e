namespace FenriNor.Core.Tests;

public sealed class MissionsTests(BackendServer server) : IClassFixture<BackendServer>
{
    [Fact]
    public async Task GetMissionCatalogAsync_ReadsTheSignedInAccountsCatalog()
    {
        using var api = server.Client();
        var session = await api.LoginAsync("ann", "pw-ann", "device-1");

        var catalog = await api.GetMissionCatalogAsync(session.AccessToken);

        // The id "m-7" comes from the mission data seeded by BackendServer; the message is empty
        // because the seed has none.
        Assert.Equal(new MissionEntry(true, "", "m-7"), catalog.FindMenu("thief"));
    }
}

public sealed class MissionExecutorTests
{
    [Fact]
    public void StepTakesTheLegThenTalksOrCastsAndReportsArrivalAndTheDialog()
    {
        // Leg: in scene 3 talk at (10, 10) with script 5, which leads to scene 4; there talk at (60, 60) with script 7, action 2.
        var directive = new MissionDirective("go", Legs: [new MissionLeg(3, 10, 10, 5, -1, 4)], Dest: new MissionPoint(4, 50, 50),
            Talks: [new MissionTalk(60, 60, 7, 2)], Rules: new MissionRules(Done: ["Quest complete"]));
        // Object 1 is the character itself. Object 40 stands at (11, 10) beside the first leg's
        // talk point and is what the talk targets.
        var bridge = ModelJobsTests.Bridge("Move", "NpcTalk", "Cast", "TeamFollow") with { Self = 1, Objects = [new BridgeObject(1, 2, "", 100, 10, 10), new BridgeObject(40, 1, "", 100, 11, 10)] };
        var executor = new ClientMissionExecutor();

        // At (30, 30), away from the leg's point, the executor walks to (10, 10) in scene 3.
        Assert.Equal([BridgeAction.Move(10, 10, 3)], executor.Step(directive, ModelJobsTests.Snapshot(bridge, 30, 30)));
        Assert.False(executor.Arrived);
        // With the bridge's Logic set to 2 this step returns no action, even though the character
        // is still away from the point.
        Assert.Empty(executor.Step(directive, ModelJobsTests.Snapshot(bridge with { Logic = 2 }, 20, 20)));
        // Close to the leg's point, it talks to object 40 with script 5. The leg's action -1 means
        // no action argument is sent.
        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 40, 5)], executor.Step(directive, ModelJobsTests.Snapshot(bridge, 10, 11)));

        // In scene 4 at the destination (50, 50), object 41 stands next to the talk point (60,
        // 60).
        var arrived = ModelJobsTests.Snapshot(bridge with { Objects = [new BridgeObject(41, 1, "", 100, 60, 61)] }, 50, 50) with { Scene = 4 };
        Assert.Equal([BridgeAction.Move(60, 60, 4)], executor.Step(directive, arrived));
        // Reaching the destination scene and point sets Arrived, and the executor heads on to the
        // talk point.
        Assert.True(executor.Arrived);
        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 41, 7, 2)], executor.Step(directive, arrived with { X = 59, Z = 60 }));
        Assert.False(executor.NpcReady);

        // An open dialog with object 41 in the bridge marks the NPC as ready, and no new action is
        // sent while it is open.
        var talking = arrived with { Bridge = arrived.Bridge! with { Dialog = new BridgeDialog(1, 41, 0, false, []) } };
        Assert.Empty(executor.Step(directive, talking));
        Assert.True(executor.NpcReady);
        // With no talk points and Skill 9, it casts skill 9 on object 1, the character itself.
        Assert.Equal([new BridgeAction(BridgeOperation.Cast, 9, 1)], executor.Step(directive with { Talks = null, Skill = 9 }, arrived));
        // Hold suppresses every action, even when the character stands away from the destination.
        Assert.Empty(executor.Step(directive with { Hold = true }, arrived with { X = 10, Z = 10 }));
        var team = arrived with { Bridge = arrived.Bridge! with { Team = new BridgeTeam(false, false) } };
        // Follow, together with the team state in the bridge, produces a single TeamFollow.
        Assert.Equal([new BridgeAction(BridgeOperation.TeamFollow)], executor.Step(directive with { Follow = true }, team));
        executor.NoteTip("Quest complete: the letter");
        // The tip begins with the directive's Done text, so after NoteTip the executor treats the
        // mission as done and returns nothing.
        Assert.Empty(executor.Step(directive, arrived));
    }

    [Fact]
    public void StepCarriesOutEachTalkPointOnceUnlessAllAndFiresTheExitOnceUntilReset()
    {
        var first = new MissionTalk(60, 60, 7, 2);
        var directive = new MissionDirective("go", Dest: new MissionPoint(4, 50, 50),
            Talks: [first, new MissionTalk(70, 70, 8, -1)], Exit: new MissionExit(80, 80, 9, 1, 10));
        var bridge = ModelJobsTests.Bridge("Move", "NpcTalk") with { Self = 1, Objects = [new BridgeObject(41, 1, "", 100, 60, 60), new BridgeObject(42, 1, "", 100, 70, 70), new BridgeObject(43, 1, "", 100, 80, 80)] };
        GameSnapshot At(double x, double z) => ModelJobsTests.Snapshot(bridge, x, z) with { Scene = 4 };
        var executor = new ClientMissionExecutor();

        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 41, 7, 2)], executor.Step(directive, At(60, 60)));
        // Standing still at the first point after its talk, the executor moves on to the next
        // point and does not repeat the talk.
        Assert.Equal([BridgeAction.Move(70, 70, 4)], executor.Step(directive, At(60, 60)));
        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 42, 8)], executor.Step(directive, At(70, 70)));
        Assert.Equal([BridgeAction.Move(80, 80, 4)], executor.Step(directive, At(70, 70)));
        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 43, 9, 1)], executor.Step(directive, At(80, 80)));
        // After the exit talk it returns to the destination (50, 50).
        Assert.Equal([BridgeAction.Move(50, 50, 4)], executor.Step(directive, At(80, 80)));

        // Reset clears the record of finished talks and the exit, so the first talk fires again.
        executor.Reset();
        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 41, 7, 2)], executor.Step(directive, At(60, 60)));
        var again = directive with { Talks = [first with { All = true }, .. directive.Talks![1..]] };
        // Marking the first talk All makes it fire again right after it has just run.
        Assert.Equal([new BridgeAction(BridgeOperation.NpcTalk, 41, 7, 2)], executor.Step(again, At(60, 60)));
    }
}
