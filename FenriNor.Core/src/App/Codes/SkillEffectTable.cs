namespace App.Codes;

/// <summary>
/// Skill ids that count as common (SkillPresentation.IsCommon). The game's list is not part of this
/// source, so the set is empty.
/// </summary>
internal static class SkillEffectTable
{
    public static readonly HashSet<int> CommonSkillIds = [];
}
