namespace FenriNor.Core;

/// <summary>A hotbar slot bound to a skill.</summary>
public sealed record BridgeHotkey(int Slot, int Skill);
