namespace FenriNor.Core;

/// <summary>
/// The state the in-game bridge writes. Time, Sequence and Epoch keep requests fresh and ordered;
/// Logic 2 is moving and 5 to 8 attacking; Capabilities lists the BridgeCapability names the bridge
/// advertises.
/// </summary>
public sealed record BridgeObservation
{
    public long Time { get; init; }
    public long Sequence { get; init; }
    public long Epoch { get; init; }
    public int Major { get; init; }
    public int Instance { get; init; }
    public int Logic { get; init; }
    public int Target { get; init; }
    public int Self { get; init; }
    public int Mount { get; init; }
    public string[] Capabilities { get; init; } = [];
    public BridgeSkill[]? Skills { get; init; }
    public BridgeTeam? Team { get; init; }
    public BridgePartyMember[]? Party { get; init; }
    public BridgeItem[] Items { get; init; } = [];
    public BridgeBagGem[]? BagGems { get; init; }
    public BridgeItemName[]? BagNames { get; init; }
    public BridgeBox? Box { get; init; }
    public BridgeChat? Chat { get; init; }
    public BridgeSocial? Social { get; init; }
    public BridgeGraphics? Graphics { get; init; }
    public BridgeHotkey[]? Hotkeys { get; init; }
    public BridgeQuest[]? Quests { get; init; }
    /// <summary>The world objects around the character (players are kind 2).</summary>
    public BridgeObject[]? Objects { get; init; }
    /// <summary>The NPC dialog open in the game, if any.</summary>
    public BridgeDialog? Dialog { get; init; }

    /// <summary>
    /// Refuses a state whose clock, sequence or epoch lies outside 0..2^53-1 (the numbers a request
    /// payload carries), or whose capability or item list is missing.
    /// </summary>
    public void Validate()
    {
        if (new[] { Time, Sequence, Epoch }.Any(static v => v is < 0 or > 9007199254740991) || Capabilities is null || Items is null)
            throw new InvalidDataException("Official Bridge state is malformed");
    }

    /// <summary>Whether the bridge advertises this capability (exact, ordinal match).</summary>
    public bool Supports(string capability) => Capabilities?.Contains(capability, StringComparer.Ordinal) == true;
}
