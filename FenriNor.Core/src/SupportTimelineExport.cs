namespace FenriNor.Core;

/// <summary>The timeline artifact of a bug report; Log is null when there is no timeline.</summary>
public struct SupportTimelineExport
{
    public object? Log;
}
