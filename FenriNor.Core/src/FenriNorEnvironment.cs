using App.Text;

namespace FenriNor.Core;

/// <summary>
/// Fixed identity of the managed release, read from the hidden string table like the other
/// wire identifiers.
/// </summary>
public static class FenriNorEnvironment
{
    /// <summary>The kind of the managed security manifest (the catalog's kind).</summary>
    public static string ManifestKind => StringTable.EL();
    public static string ActiveRelease => StringTable.ActiveRelease();
    public static string NativeRealm => StringTable.aF();
    public static string InstanceUuid => StringTable.EM();
    public static string StrongAttestation => StringTable.El();
    /// <summary>The header type of a launch permit.</summary>
    public static string PermitType => StringTable.PermitType();
    public static string LaunchAudience => StringTable.LaunchAudience();
}
