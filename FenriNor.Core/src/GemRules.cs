namespace FenriNor.Core;

/// <summary>
/// Item ids and argument rules of the gem dialog's plans (drill, inlay, carve, combine, removal):
/// 30900010 is the charm of holes 1 to 3, 20109101 and 20310111 the two tools that drill a fourth
/// hole, 30900044 the highest removal charm.
/// </summary>
public static class GemRules
{
    /// <summary>Charms that set a gem into the fourth hole, in the order the dialog tries them.</summary>
    public static int[] FourthHoleCharms { get; } = [30900045, 30900046];

    /// <summary>Charms that combine three gems of one id into one of the next level.</summary>
    public static int[] CombineCharms { get; } = [30900011, 30900012];

    /// <summary>The drill kind a tool gives the fourth hole; 0 means the tool cannot drill it.</summary>
    public static int FourthHoleKind(int itemId) => itemId switch { 20109101 => 1, 20310111 => 2, _ => 0 };

    /// <summary>Dark-gold inlay packs the hole (0 to 3) above the charm's bag slot: hole 2, slot 5 gives 0x205.</summary>
    public static int AmkimInlay(int hole, int charmSlot) => hole << 8 | charmSlot;

    public static int AmkimInlayFourth(int charmSlot) => AmkimInlay(3, charmSlot);

    /// <summary>Carving a dark-gold gem of level 1 to 9 takes charm 30900020 plus its level.</summary>
    public static int AmkimCarveCharm(int level) => 30900020 + Math.Clamp(level, 1, 9);

    /// <summary>A gem's level is the digit at 10^5 of its id, e.g. 50301001 is level 3.</summary>
    public static int Level(int gemId) => gemId / 100000 % 10;

    /// <summary>
    /// Removal charms run from 30900041 (levels 1 and 2) to 30900044 (level 7 and up); a charm also
    /// removes every gem a lower one does, which is why the dialog accepts any id up to 30900044.
    /// </summary>
    public static int RemovalCharmForLevel(int level) => 30900041 + Math.Clamp((level - 1) / 2, 0, 3);

    public static int RemovalCharm(int gemId) => RemovalCharmForLevel(Level(gemId));
}
