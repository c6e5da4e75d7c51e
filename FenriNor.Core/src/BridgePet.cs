namespace FenriNor.Core;

/// <summary>A pet the bridge reports.</summary>
public sealed record BridgePet;
