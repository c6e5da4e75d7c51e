namespace FenriNor.Core;

/// <summary>One mission of an account's catalog; Message says why an unavailable one cannot run.</summary>
public sealed record MissionEntry(bool Available, string Message = "");
