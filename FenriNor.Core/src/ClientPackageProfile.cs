namespace FenriNor.Core;

/// <summary>
/// Record equality compares Scripts and Predecessors by list reference, not by contents. Omitted
/// trailing parameters default to null or zero, so code reading them must handle those values.
/// </summary>
public sealed record ClientPackageProfile(
    string Project,
    string Release,
    string ManifestSha256,
    string GameSha256,
    string LoginSha256,
    string NativeBeforeSha256,
    string NativeAfterSha256,
    string NativePayload,
    List<ClientScript> Scripts,
    List<ClientPredecessor>? Predecessors = null,
    string? Kind = null,
    string? InstanceUuid = null,
    string? GameBeforeSha256 = null,
    string? GamePayload = null,
    int SecurityVersion = 0,
    string? Realm = null,
    string? Attestation = null,
    int BridgeProtocol = 0);

/// <summary>
/// One ancestor file-set, as the client sees it in a V2 package profile:
/// the native hash plus the script hashes of that release.
/// </summary>
public sealed record ClientPredecessor(
    string NativeSha256,
    Dictionary<string, string> ScriptHashes);
