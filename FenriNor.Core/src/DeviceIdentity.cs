using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// The device-bound P-256 key: in the TPM (Windows Platform Crypto Provider) where one exists,
/// otherwise a software key kept in the local store (sealed with DPAPI on Windows). Requests are
/// signed as compact ES256 JWS: base64url header, payload and 64-byte r||s signature.
/// </summary>
public sealed class DeviceIdentity : IDisposable
{
    public const string TpmStorage = "tpm", SoftwareStorage = "software";
    const string TpmProvider = "Microsoft Platform Crypto Provider";
    static readonly string instance = Guid.NewGuid().ToString("N");
    static readonly Lazy<string> machine = new(() => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
        (OperatingSystem.IsWindows() ? Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string : null)
        ?? Environment.MachineName))).ToLowerInvariant());
    readonly ECDsa key;

    DeviceIdentity(string id, ECDsa key, string storage)
    {
        this.key = key;
        DeviceId = id;
        KeyStorage = storage;
        var point = key.ExportParameters(false).Q;
        PublicJwk = new Dictionary<string, string> { ["kty"] = "EC", ["crv"] = "P-256", ["x"] = Base64Url.Encode(point.X), ["y"] = Base64Url.Encode(point.Y) };
        KeyThumbprint = Thumbprint(PublicJwk);
    }

    public string DeviceId { get; }
    /// <summary>TpmStorage or SoftwareStorage.</summary>
    public string KeyStorage { get; }
    public string KeyThumbprint { get; }
    public IReadOnlyDictionary<string, string> PublicJwk { get; }
    /// <summary>Hash of the Windows machine GUID (the machine name elsewhere).</summary>
    public string MachineId => machine.Value;
    /// <summary>New for every run of this program.</summary>
    public string AppInstanceId => instance;

    /// <summary>
    /// Opens the key named id, creating it on first use. The TPM is used unless keyMode asks for
    /// the software key or no TPM is usable.
    /// </summary>
    public static DeviceIdentity Open(string id, string keyMode)
    {
        if (id.Length is 0 or > 64 || id.Any(c => !char.IsAsciiLetterOrDigit(c) && c != '-'))
            throw new ArgumentException("A device id is 1 to 64 letters, digits or hyphens.", nameof(id));
        if (keyMode != SoftwareStorage && TpmKeyExists()) return new(id, OpenTpm(id), TpmStorage);
        var file = Path.Combine(new LocalStore().Root, "device-keys", id + ".key");
        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        if (File.Exists(file))
            key.ImportPkcs8PrivateKey(OperatingSystem.IsWindows() ? Dpapi.Unprotect(File.ReadAllBytes(file)) : File.ReadAllBytes(file), out _);
        else
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            LocalStore.Atomic(file, OperatingSystem.IsWindows() ? Dpapi.Protect(key.ExportPkcs8PrivateKey()) : key.ExportPkcs8PrivateKey());
        }
        return new(id, key, SoftwareStorage);
    }

    /// <summary>Whether the TPM key provider is present and answers (Windows only).</summary>
    [SupportedOSPlatformGuard("windows")]
    public static bool TpmKeyExists()
    {
        if (!OperatingSystem.IsWindows()) return false;
        try { CngKey.Exists("FenriNor-probe", new CngProvider(TpmProvider)); return true; }
        catch (CryptographicException) { return false; }
    }

    [SupportedOSPlatform("windows")]
    static ECDsa OpenTpm(string id)
    {
        var provider = new CngProvider(TpmProvider);
        var name = "FenriNor-" + id;
        using var key = CngKey.Exists(name, provider) ? CngKey.Open(name, provider)
            : CngKey.Create(CngAlgorithm.ECDsaP256, name, new CngKeyCreationParameters { Provider = provider });
        return new ECDsaCng(key);
    }

    /// <summary>JWK thumbprint (RFC 7638) of an EC key: SHA-256 of its crv, kty, x and y, base64url.</summary>
    public static string Thumbprint(IReadOnlyDictionary<string, string> jwk) =>
        Base64Url.Encode(SHA256.HashData(Encoding.UTF8.GetBytes("{" + string.Join(",",
            new[] { "crv", "kty", "x", "y" }.Select(name => $"\"{name}\":\"{jwk.GetValueOrDefault(name)}\"")) + "}")));

    /// <summary>
    /// Header {alg, typ = verb, kid = KeyThumbprint, ctx = extra when given}; the payload part is
    /// the payload bytes themselves.
    /// </summary>
    public string SignRequest(string verb, byte[] payload, string? extra = null)
    {
        var header = new Dictionary<string, string> { ["alg"] = "ES256", ["typ"] = verb, ["kid"] = KeyThumbprint };
        if (extra is not null) header["ctx"] = extra;
        var signed = Base64Url.Encode(JsonSerializer.SerializeToUtf8Bytes(header)) + "." + Base64Url.Encode(payload);
        return signed + "." + Base64Url.Encode(key.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
    }

    public void Dispose() => key.Dispose();
}
