namespace FenriNor.Core;

/// <summary>
/// The operation of a BridgeAction; its number goes into the request payload. Start, StartGame,
/// StartDesktopPlay and SetBuffSubscription are one start/subscribe operation under four names.
/// </summary>
public enum BridgeOperation
{
    Assist, NpcTalk, WorldChat, TeamFollow, Graphics, PkMode, TeamAnswer, Gem, SortBag, LevelUp,
    PetSkill, BasicAttack, DestroyItem, MobTemplates, EventChest, BagNames, Friend, BeadMark, Quit,
    CastGround, TeamInvite, Cast, Move, UseItem, Summon, Recall, OpenBox, Loot, FreeRevive, Repair,
    Dialog, Subscribe,
    Start, StartGame = Start, StartDesktopPlay = Start, SetBuffSubscription = Start,
    Message, Logout, EnumerateInventoryNames, SelectBead, DismissClientBox, Party, SetPkMode,
}
