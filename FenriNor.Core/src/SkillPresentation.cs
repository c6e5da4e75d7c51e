/*
 * Orders and filters skill choices for display and use. Order sorts school-owned skills first,
 * other skills next and common skills last. Usable keeps only active skills the bridge reports as
 * learned, and admits common skills only when they are stealth or riding. Ride picks which learned
 * riding skill to use from the bridge data.
 */
using System.Text;
using App.Codes;

namespace FenriNor.Core;

/// <summary>Orders and filters skill choices: school skills first, common skills last.</summary>
public static class SkillPresentation
{
    public const int StealthSkill = 248;
    public const int RideSkill = 21;

    /// <summary>
    /// Groups are 0 for any skill with an owner at or above 0, even one on the common list, 1 for
    /// other skills and 2 for common ones. Within a group, active skills come before passive ones
    /// (false sorts first), then by id.
    /// </summary>
    public static IOrderedEnumerable<SkillChoice> Order(
        IEnumerable<SkillChoice> skills) => skills
        .OrderBy(skill => skill.OwnerXinfa >= 0 ? 0 : IsCommon(skill) ? 2 : 1)
        .ThenBy(skill => skill.Passive).ThenBy(skill => skill.Id);

    /// <summary>A skill without an owning school, or one listed as common.</summary>
    public static bool IsCommon(SkillChoice skill) =>
        skill.OwnerXinfa < 0 && skill.OwnerXinfa != int.MinValue
        || SkillEffectTable.CommonSkillIds.Contains(skill.Id);

    public static IEnumerable<SkillChoice> Usable(
        IEnumerable<SkillChoice> skills, BridgeObservation? bridge)
    {
        // With a null bridge or a null skill list this set is null and no learned-skill filter
        // applies. Otherwise only learned, active, non-pet ids pass.
        HashSet<int>? active = bridge?.Skills?.Where(skill => !skill.Pet && skill.Learned
            && !skill.Passive).Select(skill => skill.Id).ToHashSet();
        return Order(skills.Where(skill => skill.Id > 0 && !skill.Passive && skill.Available
            && (active is null || active.Contains(skill.Id))
            && (!IsCommon(skill) || skill.Id == StealthSkill || IsRideName(skill.Name))));
    }

    public static bool IsBasic(int id) => LookupTables.BasicSkillIds.Contains(id);

    /// <summary>Return the learned riding skill: the generic one, else the one
    /// mapped to the current mount, else any learned mapped skill, else 0.</summary>
    public static int Ride(BridgeObservation? b)
    {
        // Every later check needs the skill list, so PlayerLearns can safely use b! after this
        // guard.
        if (b?.Skills is null) return 0;
        if (PlayerLearns(RideSkill, b)) return RideSkill;
        if (b.Mount >= 0 && LookupTables.RideSkillsByMount.TryGetValue(b.Mount, out var book)
            && PlayerLearns(book, b)) return book;
        return b.Skills?.FirstOrDefault(skill => !skill.Pet && skill.Learned && !skill.Passive
            && LookupTables.RideSkillsByMount.ContainsValue(skill.Id))?.Id ?? 0;
    }

    private static bool IsRideName(string name) =>
        name.Normalize(NormalizationForm.FormC).TrimStart()
            .StartsWith("骑", StringComparison.OrdinalIgnoreCase);
    private static bool PlayerLearns(int id, BridgeObservation? b) =>
        b!.Skills.Any(skill => skill.Id == id && !skill.Pet && skill.Learned && !skill.Passive);
}
