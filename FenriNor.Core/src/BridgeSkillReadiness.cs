namespace FenriNor.Core;

/// <summary>Cooldown, resources and range band of a bridge skill; a negative MaxRange is unbounded.</summary>
public sealed record BridgeSkillReadiness(bool CooldownReady, bool ResourcesReady, double MinRange, double MaxRange);
