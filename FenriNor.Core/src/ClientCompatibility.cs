/*
 * Loads a cached compatibility catalog at construction, adopts newer verified catalogs from the
 * server, and picks the package that fits an install. Every catalog passes VerifyCatalog before
 * Adopt stores it, and Adopt refuses to move back in sequence. RefreshAsync fetches, adopts and
 * persists under a throttle and a single-entry gate. Select re-verifies the held catalog and
 * matches package profiles against hashes of two install files. It falls back to the bundled
 * package only when no catalog is held and the cache file did not fail to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Text;

namespace FenriNor.Core;

/// <summary>
/// The server's signed compatibility catalog, cached on disk, from which the bundle matching an
/// install is chosen.
/// </summary>
public sealed class ClientCompatibility
{
    /// <summary>
    /// Catalog JSON file inside the store folder; read at construction and rewritten by Adopt when
    /// persisting.
    /// </summary>
    private readonly string cachePath;

    /// <summary>
    /// One permit, taken with a zero timeout, so a refresh started while another runs returns at
    /// once instead of waiting.
    /// </summary>
    private readonly SemaphoreSlim refreshGate = new(1, 1);

    /// <summary>
    /// Last adopted document; while it is null, Select uses the bundled package.
    /// </summary>
    private ClientCatalogDocument catalog;

    /// <summary>
    /// Verified release of catalog; its Sequence is the floor Adopt enforces.
    /// </summary>
    private SignedRelease current;

    /// <summary>
    /// Environment.TickCount64 value before which an unforced refresh is skipped; it starts at 0,
    /// so the first call runs.
    /// </summary>
    private long nextRefresh;

    /// <summary>
    /// Set when a cache file existed but failed to load or verify, making Select throw; cleared by
    /// a later successful Adopt.
    /// </summary>
    private bool cacheInvalid;

    public int Sequence => current?.Sequence ?? 0;

    public ClientCompatibility(string store)
    {
        cachePath = Path.Combine(store, StringTable.EK());
        try
        {
            // Files over 256 KiB are ignored without setting cacheInvalid, so Select falls back to
            // the bundled package.
            if (File.Exists(cachePath) && new FileInfo(cachePath).Length <= 262144L)
            {
                // Not persisted, since the bytes came from disk; a null document fails in
                // VerifyCatalog and lands in the catch.
                Adopt(JsonSerializer.Deserialize<ClientCatalogDocument>(File.ReadAllBytes(cachePath), ApiClient.Json), false);
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException or CryptographicException or ArgumentException)
        {
            cacheInvalid = true;
        }
    }

    /// <summary>
    /// Verifies the catalog's signed manifest and every package it lists against that manifest.
    /// </summary>
    internal static SignedRelease VerifyCatalog(ClientCatalogDocument document, IReadOnlyDictionary<string, ECParameters> keys = null)
    {
        // A null document, a missing map, or fewer than 1 or more than 16 packages fails here.
        if (document == null || document.Packages is not { Count: >= 1 and <= 16 })
        {
            throw new InvalidDataException(StringTable.Ek());
        }
        var release = ReleaseVerifier.Verify(document.Manifest, StringTable.EL(), keys);
        // Pins the release's identity fields and bridge protocol 3, and requires exactly one
        // package per manifest file entry.
        if (release.Realm != StringTable.aF() || release.Attestation != StringTable.El() || release.InstanceUuid != StringTable.EM() || release.BridgeProtocol != 3 || release.Files.Count != document.Packages.Count)
        {
            throw new InvalidDataException(StringTable.Em());
        }
        foreach (var (name, item) in release.Files)
        {
            // The 90000 character cap fits the base64 of the 65536 byte limit, which is 4 ×
            // ceil(65536 / 3) = 87384 characters.
            if (!name.EndsWith(StringTable.EN(), StringComparison.Ordinal) || item.Bytes > 65536L || !document.Packages.TryGetValue(name, out var b64) || b64.Length > 90000)
            {
                throw new InvalidDataException(StringTable.En());
            }

            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(b64);
            }
            catch (FormatException)
            {
                throw new InvalidDataException(StringTable.EO());
            }

            // Decoded length and SHA-256 must both match the manifest entry; the hex comparison
            // ignores case.
            if (bytes.Length != item.Bytes || !string.Equals(Convert.ToHexString(SHA256.HashData(bytes)), item.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(StringTable.Eo());
            }

            using ClientPackage p = new ClientPackage(new MemoryStream(bytes), true, keys);
            // Opened with the same keys; the profile must name the expected kind and release.
            if (p.Profile.Kind != StringTable.EP() || p.Profile.Release != StringTable.Ep())
            {
                throw new InvalidDataException(StringTable.EQ());
            }
        }
        return release;
    }

    private void Adopt(ClientCatalogDocument document, bool persist)
    {
        var release = VerifyCatalog(document);
        // With current at sequence 5, an incoming 4 fails, 5 passes only with identical manifest
        // text, and 6 passes.
        if (current != null && (release.Sequence < current.Sequence || release.Sequence == current.Sequence && document.Manifest != catalog.Manifest))
        {
            throw new InvalidDataException(StringTable.Eq());
        }
        if (persist)
        {
            // Written before in-memory state changes, so a failed write leaves the previous
            // catalog in place.
            LocalStore.Atomic(cachePath, JsonSerializer.SerializeToUtf8Bytes(document, ApiClient.Json));
        }
        current = release;
        catalog = document;
        cacheInvalid = false;
    }

    /// <summary>
    /// Background freshness. Throttled, and guarded so overlapping calls do not stack requests.
    /// </summary>
    public async Task RefreshAsync(ApiClient api, CancellationToken ct = default, bool force = false)
    {
        // Read as (!force && throttled) || gate busy: force skips only the time throttle, and a
        // running refresh still causes an immediate return.
        if (!force && Environment.TickCount64 < nextRefresh || !await refreshGate.WaitAsync(0, ct).ConfigureAwait(false))
        {
            return;
        }

        try
        {
            // Set before any network work so a failed attempt retries after one minute; success
            // below extends it to ten minutes.
            nextRefresh = Environment.TickCount64 + 60_000;
            await TrustStore.Current.RefreshAsync(api, ct).ConfigureAwait(false);
            // Uses the 262144 limit that also caps the cache file.
            var body = await api.GetPublicAsync(StringTable.EL(), null, ct, 262144).ConfigureAwait(false);
            // Exceptions propagate to the caller; the finally still releases the gate.
            var incoming = body.Deserialize<ClientCatalogDocument>(ApiClient.Json)
                ?? throw new InvalidDataException(StringTable.Pr());
            Adopt(incoming, true);
            nextRefresh = Environment.TickCount64 + 600_000;
        }
        finally
        {
            refreshGate.Release();
        }
    }

    /// <summary>
    /// The bundle whose game and native hashes match the install at `root`; without a cached
    /// catalog the supplied bundled package is used.
    /// </summary>
    public ClientPackage Select(string root, Func<ClientPackage> bundled)
    {
        // No catalog held: an invalid cache file is an error, while no cache at all means the
        // bundled package is used.
        if (catalog == null)
        {
            if (cacheInvalid)
            {
                throw new InvalidDataException(StringTable.ER());
            }
            return bundled();
        }
        // Re-verified on every call; a failure propagates as InvalidDataException.
        VerifyCatalog(catalog);

        var game = ClientPackage.Hash(Path.Combine(root, StringTable.Er(), StringTable.ES()));
        var native = ClientPackage.Hash(Path.Combine(root, StringTable.Er(), StringTable.Es()));
        foreach (var base64 in catalog.Packages.Values)
        {
            var candidate = new ClientPackage(new MemoryStream(Convert.FromBase64String(base64)), true);
            // Exact string comparison; the first match in dictionary order wins.
            if (candidate.Profile.GameSha256 == game && candidate.Profile.NativeAfterSha256 == native)
            {
                // The caller owns and must dispose the returned package; non-matching candidates
                // are disposed below.
                return candidate;
            }

            candidate.Dispose();
        }
        throw new IOException(StringTable.ET());
    }
}
