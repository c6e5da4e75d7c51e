namespace FenriNor.Core;

/// <summary>A world object the bridge sees, such as a combat target.</summary>
public sealed record BridgeObject(int Id, int Kind, string Guid, double Hp, double X, double Z);
