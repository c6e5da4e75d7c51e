namespace FenriNor.Core;

/// <summary>Capability names the bridge advertises (BridgeObservation.Supports).</summary>
public static class BridgeCapability
{
    public const string Assist = nameof(Assist), NpcTalk = nameof(NpcTalk), WorldChat = nameof(WorldChat),
        TeamFollow = nameof(TeamFollow), Graphics = nameof(Graphics), PkMode = nameof(PkMode),
        TeamAnswer = nameof(TeamAnswer), Gem = nameof(Gem), SortBag = nameof(SortBag), LevelUp = nameof(LevelUp),
        PetSkill = nameof(PetSkill), BasicAttack = nameof(BasicAttack), DestroyItem = nameof(DestroyItem),
        MobTemplates = nameof(MobTemplates), EventChest = nameof(EventChest), BagNames = nameof(BagNames),
        Friend = nameof(Friend), BeadMark = nameof(BeadMark), Quit = nameof(Quit), CastGround = nameof(CastGround),
        TeamInvite = nameof(TeamInvite), TeamCast = nameof(TeamCast), Cast = nameof(Cast), Move = nameof(Move),
        UseItem = nameof(UseItem), Teleport = nameof(Teleport), Loot = nameof(Loot), FreeRevive = nameof(FreeRevive),
        Repair = nameof(Repair), Dialog = nameof(Dialog), Om = nameof(Om), Optional = nameof(Optional);
}
