namespace App.Codes;

/// <summary>
/// KnownCodes: the basic skill ids (SkillPresentation.IsBasic). CodeMap: mount id to its riding
/// skill id (SkillPresentation.Ride). The game's tables are not part of this source, so both are
/// empty.
/// </summary>
internal static class LookupTables
{
    public static readonly HashSet<int> KnownCodes = [];
    public static readonly Dictionary<int, int> CodeMap = [];
}
