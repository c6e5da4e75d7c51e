/*
 * Checks compact three-part signed tokens. The header and payload are parsed as strict JSON
 * objects, and the header's key id picks an ECDSA public key. The signature over the first two
 * encoded segments is then checked with SHA-256. After that the payload's version, issuer,
 * audience, timestamps, plan and nonce are validated. Verify returns a VerifiedPermit holding a
 * detached copy of the claims and a monotonic deadline. VerifyClock runs Verify on a short-lived
 * token to obtain the server's issue time.
 */
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using App.Text;

namespace FenriNor.Core;

public sealed class VerifiedPermit
{
    /// <summary>
    /// Deadline in Stopwatch ticks, so wall-clock changes neither extend nor shorten the permit.
    /// </summary>
    private readonly long _expiresAt;

    public string Token { get; }
    public JsonElement Claims { get; }
    public bool IsCurrent => Stopwatch.GetTimestamp() < _expiresAt;

    internal VerifiedPermit(string token, JsonElement claims, long seconds)
    {
        Token = token;
        Claims = claims;
        // Negative lifetimes are clamped to zero, which leaves the permit already stale. For
        // example, 30 seconds at a frequency of 10,000,000 adds 300,000,000 ticks.
        _expiresAt = Stopwatch.GetTimestamp() + Math.Max(0L, seconds) * Stopwatch.Frequency;
    }

    /// <summary>
    /// A missing or non-string claim yields the StringTable.V() fallback instead of throwing.
    /// </summary>
    public string Text(string name) =>
        Claims.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : StringTable.V();

    /// <summary>
    /// An absent claim, or a number that does not fit an Int32, gives 0.
    /// </summary>
    public int Number(string name) =>
        Claims.TryGetProperty(name, out var value) && value.TryGetInt32(out var n) ? n : 0;

    /// <summary>
    /// Reads the same plan claim that Verify restricts to one of two values.
    /// </summary>
    public bool IsVip => Text(StringTable.LP()) == StringTable.In();
}

public sealed class PermitVerifier
{
    private readonly IReadOnlyDictionary<string, ECParameters>? _keyOverride;

    /// <summary>
    /// Evaluated on every use, so without an override each lookup reads whatever key set
    /// TrustStore.Current holds at that moment.
    /// </summary>
    private IReadOnlyDictionary<string, ECParameters> _keys =>
        _keyOverride ?? TrustStore.Current.RuntimeKeys;

    public PermitVerifier(IReadOnlyDictionary<string, ECParameters>? keys = null)
    {
        _keyOverride = keys;
    }

    /// <summary>
    /// Header and payload both go through this parser. Depth is capped at 4, and comments and
    /// trailing commas are refused. Repeated top-level names, compared ordinally, are rejected.
    /// </summary>
    private static JsonDocument ParseObject(byte[] data)
    {
        var document = JsonDocument.Parse(data, new JsonDocumentOptions
        {
            MaxDepth = 4,
            AllowTrailingCommas = false,
            CommentHandling = JsonCommentHandling.Disallow
        });
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            // Disposed before throwing because the caller never receives the document.
            document.Dispose();
            throw new InvalidDataException(StringTable.Lp());
        }
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in document.RootElement.EnumerateObject())
        {
            if (!names.Add(property.Name))
            {
                document.Dispose();
                throw new InvalidDataException(StringTable.LQ());
            }
        }
        return document;
    }

    /// <summary>
    /// The issue time is read from the payload before any signature check and passed to Verify as
    /// its current time. The time window is therefore judged against the token itself, while Verify
    /// still checks the signature and nonce. Example: a token issued at 1000 and expiring at 1010
    /// is accepted, and 1000 is returned.
    /// </summary>
    public long VerifyClock(string token, string nonce, TimeSpan roundTrip)
    {
        if (roundTrip < TimeSpan.Zero || roundTrip > TimeSpan.FromSeconds(5))
            throw new InvalidDataException(StringTable.Lq());

        var parts = token.Split('.');
        if (parts.Length != 3)
            throw new InvalidDataException(StringTable.LR());

        using var document = ParseObject(Base64Url.Decode(parts[1], 4096));
        var issuedAt = document.RootElement
            .GetProperty(StringTable.Lr()).GetInt64();

        var claims = Verify(token, StringTable.LS(), StringTable.Ls(), new Dictionary<string, string>
        {
            [StringTable.LT()] = nonce
        }, DateTimeOffset.FromUnixTimeSeconds(issuedAt)).Claims;

        var expiresAt = claims.GetProperty(StringTable.Lt()).GetInt64();
        // Clock tokens must live exactly 10 seconds, so one issued at 1000 and expiring at 1011
        // fails.
        if (expiresAt - issuedAt != 10)
            throw new InvalidDataException(StringTable.LU());

        return issuedAt;
    }

    public VerifiedPermit Verify(string token, string type, string audience,
        IReadOnlyDictionary<string, string> expected, DateTimeOffset? now = null)
    {
        if (token.Length > 8192)
            throw new InvalidDataException(StringTable.Lu());

        var parts = token.Split('.');
        if (parts.Length != 3)
            throw new InvalidDataException(StringTable.LV());

        using var header = ParseObject(Base64Url.Decode(parts[0], 512));
        var root = header.RootElement;

        // Only these three header names are allowed. The algorithm must equal StringTable.Il() and
        // the type must equal the caller's type. The key id must be a string naming a key in the
        // current set.
        if (root.EnumerateObject().Any(property => property.Name != StringTable.Lv() && property.Name != StringTable.LW() && property.Name != StringTable.Lw()) ||
            root.GetProperty(StringTable.Lv()).GetString() != StringTable.Il() ||
            root.GetProperty(StringTable.LW()).GetString() != type ||
            !root.TryGetProperty(StringTable.Lw(), out var keyId) ||
            keyId.ValueKind != JsonValueKind.String ||
            !_keys.TryGetValue(keyId.GetString()!, out var publicKey))
        {
            throw new InvalidDataException(StringTable.LX());
        }

        // The signature must be the fixed 64-byte r-and-s concatenation expected by the IEEE P1363
        // format used below.
        var signature = Base64Url.Decode(parts[2], 64);
        if (signature.Length != 64)
            throw new InvalidDataException(StringTable.Lx());

        using var ecdsa = ECDsa.Create(publicKey);
        // The signed bytes are the header and payload segments exactly as received, not
        // re-encoded.
        if (!ecdsa.VerifyData(
            Encoding.ASCII.GetBytes(parts[0] + StringTable.bJ() + parts[1]),
            signature,
            HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
        {
            throw new InvalidDataException(StringTable.LY());
        }

        using var body = ParseObject(Base64Url.Decode(parts[1], 4096));
        var claims = body.RootElement;
        // The claims version must be 2, and issuer and audience must match exactly.
        if (claims.GetProperty(StringTable.Ly()).GetInt32() != 2 ||
            claims.GetProperty(StringTable.LZ()).GetString() != StringTable.Ik() ||
            claims.GetProperty(StringTable.Lz()).GetString() != audience)
        {
            throw new InvalidDataException(StringTable.lA());
        }

        var current = (now ?? DateTimeOffset.UtcNow).ToUnixTimeSeconds();
        var issuedAt = claims.GetProperty(StringTable.Lr()).GetInt64();
        var recordedAt = claims.GetProperty(StringTable.la()).GetInt64();
        var expiresAt = claims.GetProperty(StringTable.Lt()).GetInt64();
        // The issue time may be up to 5 seconds ahead of or 65 seconds behind the current time,
        // and the lifetime is capped at 60 seconds. With current 1000, issuedAt 990, recordedAt
        // 995 and expiresAt 1040 all pass. Either issuedAt 930, or issuedAt 1000 with expiresAt
        // 1061, fails.
        if (issuedAt > current + 5 || issuedAt < current - 65 ||
            recordedAt > current + 5 || recordedAt < issuedAt - 5 ||
            expiresAt <= current || expiresAt <= issuedAt ||
            expiresAt - issuedAt > 60)
        {
            throw new InvalidDataException(StringTable.lB());
        }

        // Each expected entry must exist as a string claim with an ordinally equal value; an empty
        // map adds no checks.
        foreach (var field in expected)
        {
            if (!claims.TryGetProperty(field.Key, out var actual) ||
                actual.ValueKind != JsonValueKind.String ||
                actual.GetString() != field.Value)
            {
                throw new InvalidDataException(StringTable.lb());
            }
        }

        var plan = claims.GetProperty(StringTable.LP()).GetString();
        if (plan != StringTable.IS() && plan != StringTable.In())
            throw new InvalidDataException(StringTable.lC());

        var nonce = claims.GetProperty(StringTable.LT()).GetString();
        // The nonce must be exactly 32 hexadecimal characters, in upper or lower case.
        if (nonce is null || nonce.Length != 32 || nonce.Any(static c => !Uri.IsHexDigit(c)))
            throw new InvalidDataException(StringTable.lc());

        // Clone detaches the claims from the payload document that is disposed on return.
        // Remaining life counts from the later of now and the issue time, capped at 60. For
        // example, current 1000, issuedAt 990 and expiresAt 1040 give 40 seconds.
        return new VerifiedPermit(
            token,
            claims.Clone(),
            Math.Min(60, expiresAt - Math.Max(current, issuedAt)));
    }
}
