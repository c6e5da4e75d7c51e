namespace FenriNor.Core;

/// <summary>One option of an open NPC dialog.</summary>
public sealed record BridgeDialogOption;
