namespace FenriNor.Core;

/// <summary>A visible, non-minimized client window that can take input; the start time is a UTC FILETIME.</summary>
public sealed record GameInputTarget(nint Window, int Pid, long StartedFileTimeUtc);
