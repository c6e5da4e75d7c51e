namespace FenriNor.Core;

/// <summary>One skill as the bridge reports it; Readiness is null when the bridge has none.</summary>
public sealed record BridgeSkill(int Id, bool Pet, bool Learned, bool Passive, bool Available, BridgeSkillReadiness? Readiness);
