/*
 * Immutable positional records for dialogs, quests, team and social state, nearby entities, boxes
 * and item names; being records, instances compare by value, though array fields such as Options
 * compare by reference.
 */
namespace FenriNor.Core;

public sealed record BridgeDialog(
    long Receipt,
    int Target,
    int State,
    bool NeedsRewardChoice,
    BridgeDialogOption[] Options);

public sealed record BridgeQuest(int Slot, int Script, long[] Variables);

public sealed record BridgeTeam(bool Leader, bool Follow);

public sealed record BridgeTeamRequest(int Index, string NameHex, bool Friend);

public sealed record BridgeSocial(
    int Pk,
    BridgeTeamRequest[] Invites,
    BridgeTeamRequest[] Applies);

/// <summary>
/// Menpai is the only optional parameter and is -1 when a caller omits it.
/// </summary>
public sealed record BridgeNearby(
    int Id, string NameHex, int Level, string MenpaiHex,
    bool Hostile, int Mask, int Menpai = -1);

public sealed record BridgeBox(long Receipt, int Info, string Text);

public sealed record BridgeItemName(int Id, string NameHex);
