namespace FenriNor.Core;

/// <summary>How the installed game client stands against the live release.</summary>
public enum ClientUpdateState
{
    UpToDate,
    /// <summary>The client must be updated before it is used.</summary>
    Blocked,
    /// <summary>No live release is known, or the installed client could not be read.</summary>
    FetchFailed,
}
