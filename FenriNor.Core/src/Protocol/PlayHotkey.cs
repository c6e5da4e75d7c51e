namespace FenriNor.Core.Protocol;

/// <summary>One configured hotkey: slot (1 to 12) and delay in ms.</summary>
public sealed record PlayHotkey(int Slot, int DelayMs);
