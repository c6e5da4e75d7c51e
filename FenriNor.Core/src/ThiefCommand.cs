namespace FenriNor.Core;

/// <summary>The server's command to one thief client, in ThiefWire.Encode order; Op is 0 to 3.</summary>
public sealed record ThiefCommand(int Op, int Scene, int Instance, int Target, int X, int Z);
