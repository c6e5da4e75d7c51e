using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using App.Codes;
using App.Text;

namespace FenriNor.Core;

/// <summary>
/// Trusted public keys by key id: RuntimeKeys verify permits and clock tokens, ReleaseKeys verify
/// release manifests. Current starts from the keys built into the program. A newer key set is
/// adopted only when a built-in key signed it and its sequence is higher than the one in force.
/// </summary>
public sealed class TrustStore
{
    /// <summary>
    /// Seeded with the built-in keys that are P-256 points; one whose coordinates read empty is no
    /// key, so a token naming it is refused like one naming an unknown key.
    /// </summary>
    public static TrustStore Current { get; } = new(BuiltIn, BuiltIn);
    static IReadOnlyDictionary<string, ECParameters> BuiltIn =>
        EcPublicKeys.PublicKeys.Where(pair => pair.Value.Q.X?.Length == 32 && pair.Value.Q.Y?.Length == 32).ToDictionary();
    readonly object gate = new();
    string? cache;

    public TrustStore(IReadOnlyDictionary<string, ECParameters> runtimeKeys, IReadOnlyDictionary<string, ECParameters> releaseKeys)
    {
        RuntimeKeys = runtimeKeys;
        ReleaseKeys = releaseKeys;
    }

    public IReadOnlyDictionary<string, ECParameters> RuntimeKeys { get; private set; }
    public IReadOnlyDictionary<string, ECParameters> ReleaseKeys { get; private set; }
    /// <summary>0 until a signed key set is adopted.</summary>
    public int Sequence { get; private set; }

    /// <summary>
    /// Later adoptions are written to this file, and a set already there is adopted now. A missing,
    /// unreadable or unverifiable file is ignored.
    /// </summary>
    public void UseCache(string path)
    {
        cache = path;
        try
        {
            if (File.Exists(path) && new FileInfo(path).Length <= 65536) Adopt(File.ReadAllText(path), false);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException or JsonException) { }
    }

    /// <summary>
    /// Fetches the backend's trust root, {"token":"&lt;ES256 JWS&gt;"}, whose payload is
    /// {sequence, runtimeKeys, releaseKeys} with each key a JWK {crv, x, y} under its key id. True
    /// when a newer set was adopted.
    /// </summary>
    public async Task<bool> RefreshAsync(ApiClient api, CancellationToken ct = default)
    {
        var root = await api.GetPublicAsync("v1/trust/root", null, ct, 65536).ConfigureAwait(false);
        return Adopt(root.ValueKind == JsonValueKind.Object && root.TryGetProperty("token", out var token) && token.ValueKind == JsonValueKind.String
            ? token.GetString()! : throw new InvalidDataException("The trust root carries no token."), true);
    }

    bool Adopt(string token, bool persist)
    {
        var parts = token.Trim().Split('.');
        if (parts.Length != 3) throw new InvalidDataException("The trust root is not a signed token.");
        // The header names follow the backend's other signed tokens.
        using (var header = JsonDocument.Parse(Base64Url.Decode(parts[0], 512)))
        {
            var h = header.RootElement;
            if (h.ValueKind != JsonValueKind.Object || !h.TryGetProperty(StringTable.Lv(), out var alg) || alg.ValueKind != JsonValueKind.String || alg.GetString() != StringTable.Il()
                || !h.TryGetProperty(StringTable.Lw(), out var kid) || kid.ValueKind != JsonValueKind.String
                || !BuiltIn.TryGetValue(kid.GetString()!, out var key) || !Verify(key, parts))
                throw new InvalidDataException("The trust root is not signed by a built-in key.");
        }
        var document = JsonSerializer.Deserialize<TrustDocument>(Base64Url.Decode(parts[1], 32768), ApiClient.Json)
            ?? throw new InvalidDataException("The trust root is empty.");
        var runtime = Keys(document.RuntimeKeys);
        var release = Keys(document.ReleaseKeys);
        lock (gate)
        {
            if (document.Sequence <= Sequence) return false;
            if (persist && cache is not null) LocalStore.Atomic(cache, Encoding.ASCII.GetBytes(token.Trim()));
            RuntimeKeys = runtime;
            ReleaseKeys = release;
            Sequence = document.Sequence;
            return true;
        }
    }

    static bool Verify(ECParameters key, string[] parts)
    {
        try
        {
            using var ecdsa = ECDsa.Create(key);
            return ecdsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + StringTable.bJ() + parts[1]), Base64Url.Decode(parts[2], 64),
                HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    static Dictionary<string, ECParameters> Keys(Dictionary<string, Dictionary<string, string>>? set) =>
        set is { Count: > 0 }
            ? set.ToDictionary(pair => pair.Key, pair => new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new ECPoint { X = Coordinate(pair.Value, "x"), Y = Coordinate(pair.Value, "y") } })
            : throw new InvalidDataException("The trust root lists no keys.");

    static byte[] Coordinate(Dictionary<string, string> jwk, string name) =>
        Base64Url.Decode(jwk.GetValueOrDefault(name) ?? "", 32) is { Length: 32 } value ? value : throw new InvalidDataException("A trusted key is not a P-256 point.");

    sealed record TrustDocument(int Sequence, Dictionary<string, Dictionary<string, string>>? RuntimeKeys, Dictionary<string, Dictionary<string, string>>? ReleaseKeys);
}
