namespace FenriNor.Core;

/// <summary>
/// Earth beads: the bag items whose passcodes BeadMemory keeps. A marked bead's four passcode words
/// hold the instance, x and z it was marked at (whole units) and a check word.
/// </summary>
public static class EarthBeads
{
    public static IEnumerable<BridgeItem> All(BridgeObservation bridge) => bridge.Items.Where(Is);

    public static bool Is(BridgeItem item) => BeadMemory.Decodable(item.Id);

    /// <summary>
    /// Reads the passcode through BeadMemory, so a bead whose code reads as zeros right now is judged
    /// by the code remembered for it. Within one unit of x and z counts as the same place.
    /// </summary>
    public static bool MarkedAt(BridgeItem item, int instance, double x, double z) =>
        Is(item) && BeadMemory.Recall(item).Words is [var place, var markX, var markZ, _] && (place | markX | markZ) != 0
            && place == instance && Math.Abs(markX - x) <= 1 && Math.Abs(markZ - z) <= 1;
}
