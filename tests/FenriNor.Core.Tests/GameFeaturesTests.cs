/*
 * Checks pure game rules with no process or file: graphics profile classification, earth-bead
 * detection and location matching, gem removal and dark-gold inlay codes, and mission catalog
 * parsing. The "Model" collection keeps these tests from running in parallel with ModelJobsTests,
 * and the bead test clears the static BeadMemory first. Each test calls static helpers directly
 * and compares exact numbers.
 */
using System.Text.Json;

namespace FenriNor.Core.Tests;

/// <summary>The rules behind the gem dialog, earth-bead marking, the graphics switch and missions.</summary>
[Collection("Model")]
public sealed class GameFeaturesTests
{
    [Theory]
    [InlineData(new[] { 0, 0, 0 }, GraphicsProfiles.Performance)]
    [InlineData(new[] { 1, 3, 2 }, GraphicsProfiles.Quality)]
    [InlineData(new[] { 0, 2, 1 }, 0)]
    [InlineData(new int[0], 0)]
    public void GraphicsClassifyNamesTheProfileTheOptionsMatch(int[] values, int profile) =>
        Assert.Equal(profile, GraphicsProfiles.Classify(new BridgeGraphics(values, false)));

    [Fact]
    public void EarthBeadsAreMarkedWhereTheirPasscodeSays()
    {
        // BeadMemory is static, and a remembered passcode could otherwise fill in words for these
        // items.
        BeadMemory.Forget();
        var marked = new BridgeItem(1, 30008007, 1, "ab12", [2, 100, 200, 77]);
        var blank = new BridgeItem(3, 30505216, 1, "cd34", [0, 0, 0, 0]);
        // Item 2 carries the same words as the marked bead, but its id is not a bead id.
        var bridge = new BridgeObservation { Instance = 2, Items = [marked, new BridgeItem(2, 30001, 5, "0", [2, 100, 200, 77]), blank] };

        // Only slots 1 and 3 are returned, so detection goes by item id and not by the words.
        Assert.Equal([1, 3], EarthBeads.All(bridge).Select(item => item.Slot));
        // The bead marks instance 2 at (100, 200). Off by 0.6 and 0.7 still matches, but a wrong
        // instance or an x off by 2 does not.
        Assert.True(EarthBeads.MarkedAt(marked, 2, 100.6, 199.3));
        Assert.False(EarthBeads.MarkedAt(marked, 3, 100, 200));
        Assert.False(EarthBeads.MarkedAt(marked, 2, 102, 200));
        // A bead whose words are all zero is never counted as marked, even at zero coordinates.
        Assert.False(EarthBeads.MarkedAt(blank, 0, 0, 0));
        Assert.False(EarthBeads.MarkedAt(bridge.Items[1], 2, 100, 200));
    }

    [Theory]
    [InlineData(50101001, 1, 30900041)]
    [InlineData(50601001, 6, 30900043)]
    [InlineData(50901001, 9, 30900044)]
    public void GemRemovalNeedsACharmOfTheGemsLevel(int gemId, int level, int charm)
    {
        // The level is the second digit group of the gem id; 50601001 is level 6.
        Assert.Equal(level, GemRules.Level(gemId));
        Assert.Equal(charm, GemRules.RemovalCharm(gemId));
    }

    [Fact]
    public void DarkGoldInlayPacksTheHoleAboveTheCharmSlotAndCarvingTakesTheCharmOfTheGemsLevel()
    {
        // The hole goes in the high byte and the charm slot in the low byte: hole 2 with slot 5
        // gives 0x205.
        Assert.Equal(0x205, GemRules.AmkimInlay(2, 5));
        // The fourth-hole form fixes the high byte at 3.
        Assert.Equal(0x305, GemRules.AmkimInlayFourth(5));
        // Carving charms step by gem level; level 3 and level 12 land nine ids apart.
        Assert.Equal(30900023, GemRules.AmkimCarveCharm(3));
        Assert.Equal(30900029, GemRules.AmkimCarveCharm(12));
    }

    [Fact]
    public void MissionCatalogFindsAMenuByItsExactName()
    {
        using var document = JsonDocument.Parse("""{"thief":{"available":true},"boss":{"available":false,"message":"Level 60 first"}}""");
        var catalog = MissionCatalog.Parse(document.RootElement);

        Assert.True(catalog.FindMenu("thief")!.Available);
        Assert.Equal(new MissionEntry(false, "Level 60 first"), catalog.FindMenu("boss"));
        // Lookup is case-sensitive, and an unknown menu gives null rather than an exception.
        Assert.Null(catalog.FindMenu("Thief"));
        Assert.Null(catalog.FindMenu("raid"));
    }

    [Fact]
    public void MissionCatalogRefusesAnEntryThatIsNotAnObject()
    {
        using var document = JsonDocument.Parse("""{"thief":true}""");
        // An entry must be a JSON object; a bare boolean makes Parse throw InvalidDataException.
        Assert.Throws<InvalidDataException>(() => MissionCatalog.Parse(document.RootElement));
    }
}
