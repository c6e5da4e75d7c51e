namespace FenriNor.Core;

/// <summary>A potion the character can pick, as listed in the snapshot.</summary>
public sealed record PotionChoice(string Name);
