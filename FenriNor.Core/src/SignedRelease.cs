namespace FenriNor.Core;

/// <summary>
/// Payload of a signed release manifest (an ES256 JWS), read with ApiClient.Json. ReleaseVerifier
/// checks every field before a caller sees it.
/// </summary>
public sealed class SignedRelease
{
    public int Schema { get; set; }
    public string Project { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Release { get; set; } = "";
    public int Sequence { get; set; }
    /// <summary>Relative path to its size and hash.</summary>
    public Dictionary<string, SignedReleaseFile> Files { get; set; } = [];
    public string Realm { get; set; } = "";
    public string Attestation { get; set; } = "";
    public string? InstanceUuid { get; set; }
    public int BridgeProtocol { get; set; }
}

/// <summary>One file listed by a release manifest: its length and lower- or upper-case hex SHA-256.</summary>
public sealed record SignedReleaseFile(long Bytes, string Sha256);
