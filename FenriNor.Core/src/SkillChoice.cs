namespace FenriNor.Core;

/// <summary>
/// A selectable character skill. OwnerXinfa is the owning school id; below 0 means none, and
/// int.MinValue is never counted as common.
/// </summary>
public sealed record SkillChoice(int Index, string Name, int Id, bool Passive, bool Available, bool CanAuto, string Reason, int OwnerXinfa);
