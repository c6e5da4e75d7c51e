/*
 * Looks up display names for class ids, as CharacterRow.ClassName does with Snapshot.ClassId.
 */
using App.Text;

namespace FenriNor.Core;

/// <summary>A numeric school/class id with no name is never shown bare.</summary>
public static class SchoolNames
{
    private static readonly string[] Names =
        { StringTable.v(), StringTable.W(), StringTable.w(), StringTable.X(), StringTable.Y(), StringTable.Z(), StringTable.z(), StringTable.aA(), StringTable.aa(), StringTable.KA(), StringTable.aC(), StringTable.ac(), StringTable.aB(), StringTable.ab(), StringTable.Ka(), StringTable.KB(), StringTable.Kb(), StringTable.KC() };

    /// <summary>
    /// Ids 0 through 17 index the 18-entry table. Any other id, including negatives, becomes the jz
    /// string followed by the number, so 25 gives jz then 25.
    /// </summary>
    public static string Get(int id) => id >= 0 && id < Names.Length ? Names[id] : $"{StringTable.jz()}{id}";
}
