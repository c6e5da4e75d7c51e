namespace FenriNor.Core;

/// <summary>
/// The last five fields default to empty strings, so callers may omit them.
/// </summary>
public sealed record BridgeSecurityInfo(
    int Version,
    int Pid,
    string BridgeId,
    string MachineId,
    string OwnerNonce,
    Dictionary<string, string>? PublicJwk,
    string KeyThumbprint,
    string SlotId,
    string OwnerApp,
    string RuntimeId,
    int Generation,
    bool Ready,
    string GameProof = "",
    string Attestation = "",
    string Realm = "",
    string Release = "", string ClientSession = "");
