namespace FenriNor.Core.Protocol;

/// <summary>The auto-play anchor point: scene, map instance (-1 = any) and position.</summary>
public sealed record PlayCenter(int Scene, int Instance, double X, double Z);
