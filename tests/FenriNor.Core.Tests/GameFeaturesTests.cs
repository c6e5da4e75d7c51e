using System.Text;
using System.Text.Json;

namespace FenriNor.Core.Tests;

/// <summary>The rules behind the gem dialog, earth-bead marking, the graphics switch and missions.</summary>
[Collection("Model")]
public sealed class GameFeaturesTests
{
    private static string Hex(string text) => Convert.ToHexString(Encoding.ASCII.GetBytes(text)).ToLowerInvariant();

    [Fact]
    public void GraphicsSwitchSendsTheProfileAndNeedsTheCapability()
    {
        var request = BridgeRequest.Create(ModelJobsTests.Snapshot(ModelJobsTests.Bridge(BridgeCapability.Graphics)), GraphicsProfiles.Apply(GraphicsProfiles.Quality), 6, 1500);

        Assert.EndsWith($",{(int)BridgeOperation.Graphics},{GraphicsProfiles.Quality},0,0,0,0", request.Payload);
        Assert.Throws<InvalidOperationException>(() => BridgeRequest.Create(ModelJobsTests.Snapshot(ModelJobsTests.Bridge(BridgeCapability.Move)), GraphicsProfiles.Apply(GraphicsProfiles.Performance), 6, 1500));
    }

    [Theory]
    [InlineData(new[] { 0, 0, 0 }, GraphicsProfiles.Performance)]
    [InlineData(new[] { 1, 3, 2 }, GraphicsProfiles.Quality)]
    [InlineData(new[] { 0, 2, 1 }, 0)]
    [InlineData(new int[0], 0)]
    public void GraphicsClassifyNamesTheProfileTheOptionsMatch(int[] values, int profile) =>
        Assert.Equal(profile, GraphicsProfiles.Classify(new BridgeGraphics(values, false)));

    [Fact]
    public void EarthBeadsAreMarkedWhereTheirPasscodeSaysAndKeepItThroughAZeroRead()
    {
        BeadMemory.Forget();
        var marked = new BridgeItem(1, 30008007, 1, "ab12", [2, 100, 200, 77]);
        var blank = new BridgeItem(3, 30505216, 1, "cd34", [0, 0, 0, 0]);
        var bridge = new BridgeObservation { Instance = 2, Items = [marked, new BridgeItem(2, 30001, 5, "0", [2, 100, 200, 77]), blank] };

        Assert.Equal([1, 3], EarthBeads.All(bridge).Select(item => item.Slot));
        Assert.True(EarthBeads.MarkedAt(marked, 2, 100.6, 199.3));
        Assert.False(EarthBeads.MarkedAt(marked, 3, 100, 200));
        Assert.False(EarthBeads.MarkedAt(marked, 2, 102, 200));
        Assert.False(EarthBeads.MarkedAt(blank, 0, 0, 0));
        Assert.False(EarthBeads.MarkedAt(bridge.Items[1], 2, 100, 200));
        // The poll after marking reads the bag raw: a code that reads as zeros for a moment is the
        // one BeadMemory remembers for that bead.
        Assert.True(EarthBeads.MarkedAt(marked with { Words = [0, 0, 0, 0] }, 2, 100, 200));
    }

    [Fact]
    public void GemRulesOpenTheFourthHoleWithTheTwoNamedToolsOnly()
    {
        Assert.NotEqual(0, GemRules.FourthHoleKind(20109101));
        Assert.NotEqual(0, GemRules.FourthHoleKind(20310111));
        Assert.NotEqual(GemRules.FourthHoleKind(20109101), GemRules.FourthHoleKind(20310111));
        Assert.Equal(0, GemRules.FourthHoleKind(30900010));
        // No charm of one plan is one the others spend: the hole charm, the fourth-hole and combine
        // charms and the removal range up to 30900044.
        var removal = Enumerable.Range(1, 9).Select(GemRules.RemovalCharmForLevel).ToArray();
        Assert.All(removal, id => Assert.InRange(id, 30900011, 30900044));
        Assert.Empty(GemRules.FourthHoleCharms.Concat(GemRules.CombineCharms).Append(30900010).Intersect(removal));
        Assert.Empty(GemRules.FourthHoleCharms.Intersect(GemRules.CombineCharms));
    }

    [Theory]
    [InlineData(50101001, 1, 30900041)]
    [InlineData(50601001, 6, 30900043)]
    [InlineData(50901001, 9, 30900044)]
    public void GemRemovalNeedsACharmOfTheGemsLevel(int gemId, int level, int charm)
    {
        Assert.Equal(level, GemRules.Level(gemId));
        Assert.Equal(charm, GemRules.RemovalCharm(gemId));
        // The dialog takes any charm from the required one up to 30900044, the lowest first.
        var bag = new[] { 30900041, 30900043, 30900044 }.Where(id => id >= GemRules.RemovalCharm(gemId) && id <= 30900044);
        Assert.Equal(charm, bag.Min());
    }

    [Fact]
    public void DarkGoldInlayPacksTheHoleWithTheCharmSlot()
    {
        Assert.Equal(Hex("16,4,5,517"), BridgeAction.Gem(8, [16, 4, 5, GemRules.AmkimInlay(2, 5)]).Key);
        Assert.Equal(GemRules.AmkimInlay(3, 5), GemRules.AmkimInlayFourth(5));
        Assert.Equal(4, new[] { 0, 1, 2, 3 }.Select(hole => GemRules.AmkimInlay(hole, 5)).Distinct().Count());
        Assert.NotEqual(GemRules.AmkimCarveCharm(3), GemRules.AmkimCarveCharm(4));
    }

    [Fact]
    public void MissionCatalogFindsAMenuByItsExactName()
    {
        using var document = JsonDocument.Parse("""{"thief":{"available":true},"boss":{"available":false,"message":"Level 60 first"}}""");
        var catalog = MissionCatalog.Parse(document.RootElement);

        Assert.True(catalog.FindMenu("thief")!.Available);
        Assert.Equal(new MissionEntry(false, "Level 60 first"), catalog.FindMenu("boss"));
        Assert.Null(catalog.FindMenu("Thief"));
        Assert.Null(catalog.FindMenu("raid"));
    }

    [Theory]
    [InlineData("""{"thief":true}""")]
    [InlineData("""[{"available":true}]""")]
    public void MissionCatalogRefusesAMalformedDocument(string json)
    {
        using var document = JsonDocument.Parse(json);
        Assert.ThrowsAny<Exception>(() => MissionCatalog.Parse(document.RootElement));
    }

    [Fact]
    public void MissionExecutorKeepsTheTipsOfOneDirective()
    {
        var executor = new ClientMissionExecutor { NpcReady = true, Arrived = true };
        executor.NoteTip("  ");
        foreach (var i in Enumerable.Range(0, 40)) executor.NoteTip(" tip " + i + " ");

        Assert.Equal(32, executor.Tips.Count);
        Assert.Equal(["tip 8", "tip 39"], new[] { executor.Tips[0], executor.Tips[^1] });
        executor.Reset();
        Assert.Empty(executor.Tips);
        Assert.False(executor.NpcReady || executor.Arrived);
    }
}
