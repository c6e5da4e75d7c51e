namespace FenriNor.Core;

/// <summary>A pet the character can pick, as listed in the snapshot.</summary>
public sealed record PetChoice(string Id, string Name, string Key);
