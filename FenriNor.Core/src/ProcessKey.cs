namespace FenriNor.Core;

/// <summary>One process launch: the pid with its start time in .NET ticks (UTC), so a reused pid does not match.</summary>
public readonly record struct ProcessKey(int Pid, long StartedTicks);
