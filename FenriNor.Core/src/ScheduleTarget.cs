namespace FenriNor.Core;

/// <summary>One configured member.</summary>
public sealed record ScheduleTarget(string Account, string Guid, string Name);
