namespace FenriNor.Core;

/// <summary>The policy that comes with a launch or runtime permit.</summary>
public sealed record ClientPolicy(int ClientLimit);
