namespace FenriNor.Core.Protocol;

/// <summary>One configured auto skill: id, modes (1 to 3) and delay in ms.</summary>
public sealed record PlaySkill(int Id, int Modes, int DelayMs);
