namespace FenriNor.Core;

/// <summary>File names in the desktop data root.</summary>
public static class Names
{
    /// <summary>The diagnostics log that LocalStore and SupportDiagnostics append to.</summary>
    public const string Log = "FenriNor.log";
    /// <summary>The linked session, an object whose "Guid" string is read by the support export.</summary>
    public const string Session = "session.json";
}
