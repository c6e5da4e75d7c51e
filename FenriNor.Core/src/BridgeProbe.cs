namespace FenriNor.Core;

/// <summary>One client of a roster probe; a null snapshot means the bridge did not answer.</summary>
public sealed record BridgeProbe(int Pid, GameSnapshot? Snapshot);
