namespace FenriNor.Core;

/// <summary>
/// One mission of an account's catalog; Message says why an unavailable one cannot run, Id is the
/// mission id the mission heartbeat's replies carry.
/// </summary>
public sealed record MissionEntry(bool Available, string Message = "", string Id = "");
