namespace App.Codes;

/// <summary>
/// BasicSkillIds: the basic skill ids (SkillPresentation.IsBasic). RideSkillsByMount: mount id to
/// its riding skill id (SkillPresentation.Ride). The game's tables are not part of this source, so
/// both are empty.
/// </summary>
internal static class LookupTables
{
    public static readonly HashSet<int> BasicSkillIds = [];
    public static readonly Dictionary<int, int> RideSkillsByMount = [];
}
