/*
 * Checks for, downloads, stages and installs signed desktop releases. FetchAsync turns the API's
 * desktop block into a DesktopReleaseInfo. Validate checks its signed manifest and download URL,
 * and CheckAsync calls it with one retry after a trust-store refresh. DownloadAsync writes the
 * verified executable and its manifest into a folder under the staging root named after the
 * sequence, and FindStaged later picks the highest folder that still verifies. The static Apply
 * swaps a staged executable into place with rollback, through ApplyEmbedded when the file carries
 * its own signature and an archive folder is given. CleanupAfterStart and TidyLater then archive
 * or delete what the swap left behind.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using App.Text;

namespace FenriNor.Core;

// Desktop self-update: fetch the offered release, verify it against its signed manifest, find a
// verified staged copy and put it in place of the installed executable.

public sealed partial class AutoUpdater
{
    public const string ExecutableName = "SelviVio_Auto.exe";

    public const string DownloadPath = "/auto-download/";
    public const string MirrorHost = "patch.mirror.example";
    public const string MirrorPath = "/auto/";

    readonly ApiClient api;
    readonly string staging;
    /// <summary>
    /// Called on every verification rather than read once, so the default, which reads
    /// TrustStore.Current, picks up keys installed by a later trust-store refresh.
    /// </summary>
    readonly Func<IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>> keys;

    public AutoUpdater(ApiClient api, string stagingRoot,
        Func<IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>>? keys = null)
    {
        this.api = api;
        // The staging root is made absolute once, so later Path.Combine results do not depend on
        // the current directory.
        staging = Path.GetFullPath(stagingRoot);
        this.keys = keys ?? (() => TrustStore.Current.ReleaseKeys);
    }

    // Small value helpers for the desktop block. A missing or mistyped property is a protocol error.
    static string ReadString(JsonElement element, string name, int maximumLength)
    {
        if (!element.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String)
            throw new InvalidDataException(StringTable.PatchInvalidResponseError() + name + StringTable.PatchInvalidResponseErrorMid());
        var text = value.GetString()!;
        if (text.Length > maximumLength)
            throw new InvalidDataException(StringTable.PatchTooLargeError());
        return text;
    }

    /// <summary>
    /// A fallback of zero or more makes the property optional. The default of -1 makes it required.
    /// A present value must be a non-negative Int64 or the call throws. Example: a missing minimum
    /// sequence read with fallback 0 yields 0, while a minimum of -3 or 1.5 throws.
    /// </summary>
    static long ReadNumber(JsonElement element, string name, long fallback = -1) =>
        element.TryGetProperty(name, out var v) is false
            ? (fallback >= 0 ? fallback : throw new InvalidDataException(StringTable.PatchInvalidResponseError() + name + StringTable.PatchInvalidResponseErrorMid()))
            : v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var n) && n >= 0
                ? n
                : throw new InvalidDataException(StringTable.PatchTooLargeError());

    public async Task<DesktopReleaseInfo?> FetchAsync(CancellationToken ct = default)
    {
        var response = await api.GetPublicAsync(StringTable.CheckDesktop(), new Dictionary<string, string>
        {
            [StringTable.Channel()] = StringTable.DesktopChannel()
        }, ct, 256 * 1024).ConfigureAwait(false);
        // A missing or null desktop block means no update is offered, and the method returns null.
        // Any other non-object value is a protocol error.
        if (!response.TryGetProperty(StringTable.DesktopUpdate(), out var u)
            || u.ValueKind == JsonValueKind.Null)
            return null;
        if (u.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException(StringTable.PatchTooLargeError());

        var sequence = ReadNumber(u, StringTable.Sequence());
        var minimum = ReadNumber(response, StringTable.MinimumSequence(), 0);
        // Sequence must lie in 1..int.MaxValue. Minimum is already non-negative from ReadNumber,
        // so only its upper bound is checked. This makes the int casts below lossless.
        if (sequence is < 1 or > int.MaxValue || minimum > int.MaxValue)
            throw new InvalidDataException(StringTable.PatchInvalidSequence());
        // At most four mirror URLs. Absent = no offline fallback: accepted, so an older API never blocks updates.
        var mirrors = u.TryGetProperty(StringTable.Mirrors(), out var m) && m.ValueKind == JsonValueKind.Array
                      && m.GetArrayLength() <= 4
            ? m.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.String && e.GetString()!.Length <= 512)
                .Select(e => e.GetString()!).ToArray()
            : [];

        // A mirrors array with more than four entries is dropped entirely, not truncated. Within
        // an accepted array, non-string entries and entries over 512 characters are skipped.
        return new DesktopReleaseInfo
        {
            Channel = ReadString(u, StringTable.Channel(), 32),
            Version = ReadString(u, StringTable.Version(), 32),
            Sequence = (int)sequence,
            Bytes = ReadNumber(u, StringTable.Bytes()),
            Sha256 = ReadString(u, StringTable.Sha256(), 64),
            Url = ReadString(u, StringTable.Path(), 512),
            Manifest = ReadString(u, StringTable.Manifest(), 32 * 1024),
            MinimumSequence = (int)minimum,
            Mirrors = mirrors
        };
    }

    // Independent checks before any byte is downloaded. The manifest is verified first, and then the
    // transport claims are held against the descriptor they were copied from.
    public SignedRelease Validate(DesktopReleaseInfo info)
    {
        // Verify checks the manifest's signature for the desktop product against the current keys.
        // Every field compared below comes from this signed result, not from the unsigned
        // transport fields.
        var release = ReleaseVerifier.Verify(info.Manifest, StringTable.DesktopProduct(), keys());
        // The manifest must list exactly one file, the desktop executable, and that file must be
        // at least one byte. Its sequence, version, size and SHA-256 must match the offer exactly,
        // with the hash compared case-sensitively here.
        if (release.Sequence != info.Sequence || release.Release != info.Version ||
            !release.Files.TryGetValue(StringTable.DesktopExecutableName(), out var file) ||
            release.Files.Count != 1 || file.Bytes != info.Bytes ||
            !string.Equals(file.Sha256, info.Sha256, StringComparison.Ordinal) || file.Bytes < 1)
            throw new InvalidDataException(StringTable.PatchHashMismatch());

        // Versions may be 1 to 32 characters of ASCII letters, digits, '-' and '.'. For example,
        // "2.4.1-rc1" passes and "2.4 beta" fails on the space.
        if (info.Version.Length is < 1 or > 32 || info.Version.Any(c => !char.IsAsciiLetterOrDigit(c)
                                                                  && c is not ('-' or '.')))
            throw new InvalidDataException(StringTable.PatchInvalidVersion());

        ValidateUrl(info);
        return release;
    }

    // The download URL must be absolute, on the API endpoint itself (scheme/host/port), HTTPS unless
    // loopback, without userinfo/query/fragment, without '//' or '%' in the path, and a zip under the
    // download path.
    Uri ValidateUrl(DesktopReleaseInfo info)
    {
        var endpoint = api.SecureEndpoint;
        // Because && binds tighter than ||, a non-HTTPS scheme is rejected unless the URL is
        // loopback, and the scheme must also equal the endpoint's. Example: with an HTTPS endpoint
        // on port 443, an HTTP URL on the same host fails on the scheme comparison.
        if (!Uri.TryCreate(info.Url, UriKind.Absolute, out var download)
            || download.Scheme != endpoint.Scheme || download.Scheme != StringTable.HttpsScheme()
            && !download.IsLoopback
            || !string.Equals(download.Host, endpoint.Host, StringComparison.OrdinalIgnoreCase)
            || download.Port != endpoint.Port
            || download.UserInfo != StringTable.Empty() || download.Query != StringTable.Empty()
            || download.Fragment != StringTable.Empty()
            || !download.AbsolutePath.StartsWith(StringTable.DownloadPath(), StringComparison.Ordinal)
            || !download.AbsolutePath.EndsWith(StringTable.ZipExtension(), StringComparison.Ordinal)
            || download.AbsolutePath.Contains(StringTable.DoubleSlash())
            || download.AbsolutePath.Contains('%'))
            throw new InvalidDataException(StringTable.PatchOfferFileTooLarge());
        return download;
    }

    // Exact release path on the public mirror, HTTPS, default port, nothing else.
    public static Uri? Mirror(string url, int sequence)
    {
        // Returns null instead of throwing, so DownloadAsync can drop unusable mirrors. The path
        // must equal the mirror path plus the sequence in invariant digits plus the zip extension.
        // For sequence 42, only that prefix followed by "42" and the extension is accepted.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || u.Scheme != StringTable.HttpsScheme()
            || !u.IsDefaultPort || u.UserInfo != StringTable.Empty() || u.Query != StringTable.Empty()
            || u.Fragment != StringTable.Empty() || !string.Equals(u.Host, StringTable.MirrorHost(), StringComparison.OrdinalIgnoreCase)
            || u.AbsolutePath != StringTable.MirrorPath() + sequence.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringTable.ZipExtension())
            return null;
        return u;
    }

    // A newer release, validated. A manifest that fails validation is retried once after the trust
    // store has been refreshed.
    public async Task<DesktopReleaseInfo?> CheckAsync(int currentSequence, CancellationToken ct = default)
    {
        var info = await FetchAsync(ct).ConfigureAwait(false);
        // An offer at or below the running sequence is ignored before any signature work is done.
        if (info is null || info.Sequence <= currentSequence)
            return null;
        try
        {
            Validate(info);
        }
        catch (InvalidDataException)
        {
            bool refreshed;
            try
            {
                // Refresh failures of the listed kinds count as "not refreshed", and the original
                // validation error is rethrown in their place.
                refreshed = await TrustStore.Current.RefreshAsync(api, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ApiException or HttpRequestException or InvalidDataException
                                       or JsonException)
            {
                refreshed = false;
            }
            if (!refreshed)
                throw;
            // The second Validate is not guarded, so a manifest that still fails after the refresh
            // throws to the caller.
            Validate(info);
        }
        return info;
    }

    string StagingDirectory(int sequence) =>
        Path.Combine(staging, sequence.ToString(System.Globalization.CultureInfo.InvariantCulture));

    // A fully verified release whose sequence is higher than the running one, if one exists. The
    // signature is re-verified: the staging area is downloaded state and earns no trust on its own.
    public StagedUpdate? FindStaged(int currentSequence)
    {
        if (!Directory.Exists(staging)) return null;
        StagedUpdate? best = null;
        foreach (var directory in Directory.EnumerateDirectories(staging))
        {
            // NumberStyles.None accepts digits only, so in-progress folders named with a ".part-"
            // suffix, signs and whitespace never parse. Those folders, and folders at or below the
            // running sequence, are skipped.
            if (!int.TryParse(Path.GetFileName(directory), System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var sequence) || sequence <= currentSequence)
                continue;
            // Folders that cannot beat the current best are skipped before any verification.
            // Enumeration order is unspecified, so a lower folder seen after a verified higher one
            // is never checked.
            if (best is not null && sequence <= best.Sequence) continue;

            var executable = Path.Combine(directory, StringTable.DesktopExecutableName());
            var signature = ReleaseVerifier.DesktopSignaturePath(executable);
            try
            {
                var release = ReleaseVerifier.VerifyDesktopPair(executable, signature, keys(), null);
                // The signed sequence must equal the folder name, so a valid older release copied
                // into a higher-numbered folder is not taken. Any verification or I/O failure of
                // the listed kinds leaves best unchanged.
                if (release.Sequence == sequence)
                    best = new StagedUpdate { Sequence = sequence, Version = release.Release,
                        Executable = executable, Signature = signature };
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException or JsonException
                                       or KeyNotFoundException or UnauthorizedAccessException) { }
        }
        return best;
    }

    // Downloads the offered zip (the API address first, then each accepted mirror), takes the
    // desktop executable out of it, checks its size and hash against the validated offer, writes the
    // offer's manifest beside it as its signature and verifies the pair before the staging folder
    // for this sequence is replaced. Progress runs from 0 to 1 over the download.
    public async Task<StagedUpdate> DownloadAsync(DesktopReleaseInfo release, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        Validate(release);
        // The API download URL comes first, then each mirror that passes Mirror, in offer order.
        // The list is therefore never empty.
        var sources = release.Mirrors.Select(url => Mirror(url, release.Sequence)).OfType<Uri>().Prepend(ValidateUrl(release));
        Directory.CreateDirectory(staging);
        // A GUID-suffixed work path keeps concurrent downloads of the same sequence apart. Because
        // the name does not parse as a number, FindStaged and CleanupAfterStart leave it alone.
        var part = Path.Combine(staging, release.Sequence.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".part-" + Guid.NewGuid().ToString("N"));
        var zip = part + ".zip";
        try
        {
            Exception? failure = null;
            // Each attempt truncates the same zip file. The first failure is kept for reporting,
            // and a later success clears it. Cancellation is not caught, so it ends the loop and
            // the finally block still runs.
            foreach (var source in sources)
            {
                try
                {
                    using var response = await api.DownloadAsync(source, ct).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                    // Without a Content-Length, the signed executable size is the progress
                    // denominator. For example, 5 MiB read of a 10 MiB expected length reports
                    // 0.5, and the value is clamped at 1.
                    var expected = response.Content.Headers.ContentLength ?? release.Bytes;
                    using var input = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                    using (var output = new FileStream(zip, FileMode.Create, FileAccess.Write, FileShare.None))
                        // A zip holds the executable plus a little overhead, so 1 MiB over its size is the cap.
                        await CopyAsync(input, output, release.Bytes + (1 << 20), total => progress?.Report(Math.Min(1, (double)total / Math.Max(1, expected))), ct).ConfigureAwait(false);
                    failure = null;
                    break;
                }
                catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidDataException)
                {
                    failure ??= ex;
                }
            }
            if (failure is not null) throw failure;

            Directory.CreateDirectory(part);
            var executable = Path.Combine(part, StringTable.DesktopExecutableName());
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
            {
                var entry = archive.GetEntry(StringTable.DesktopExecutableName()) ?? throw new InvalidDataException(StringTable.PatchHashMismatch());
                using var input = entry.Open();
                using var output = new FileStream(executable, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                // The entry is capped at exactly the signed size, so a larger entry throws while
                // copying. A shorter one is caught by the length check below.
                await CopyAsync(input, output, release.Bytes, null, ct).ConfigureAwait(false);
            }
            // The hash is compared case-insensitively here, and it matches the manifest's hash
            // because Validate already held the offer to it.
            if (new FileInfo(executable).Length != release.Bytes
                || !string.Equals(ClientPackage.Hash(executable), release.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(StringTable.PatchHashMismatch());
            // The manifest is written without a BOM as the detached signature, and the pair is
            // then verified together as FindStaged will later do.
            File.WriteAllText(ReleaseVerifier.DesktopSignaturePath(executable), release.Manifest, new UTF8Encoding(false));
            if (ReleaseVerifier.VerifyDesktopPair(executable, ReleaseVerifier.DesktopSignaturePath(executable), keys(), null).Sequence != release.Sequence)
                throw new InvalidDataException(StringTable.PatchCandidateMismatch());

            var directory = StagingDirectory(release.Sequence);
            // An existing folder for the same sequence is replaced, so Directory.Move finds no
            // destination in its way.
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
            Directory.Move(part, directory);
            progress?.Report(1);
            var staged = Path.Combine(directory, StringTable.DesktopExecutableName());
            return new StagedUpdate { Sequence = release.Sequence, Version = release.Version, Executable = staged,
                Signature = ReleaseVerifier.DesktopSignaturePath(staged) };
        }
        finally
        {
            // After a successful move the work folder no longer exists, so only the zip is
            // removed. Cleanup errors are swallowed so they cannot hide the result or the original
            // exception.
            try
            {
                if (File.Exists(zip)) File.Delete(zip);
                if (Directory.Exists(part)) Directory.Delete(part, true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }

    static async Task CopyAsync(Stream input, Stream output, long limit, Action<long>? copied, CancellationToken ct)
    {
        // The limit is checked before writing, so no byte past it reaches the output. Example:
        // with limit 100,000, a first read of 81,920 passes and a second read bringing the total
        // to 163,840 throws.
        var buffer = new byte[81920];
        long total = 0;
        int read;
        while ((read = await input.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            if ((total += read) > limit) throw new InvalidDataException(StringTable.PatchTooLargeError());
            await output.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
            copied?.Invoke(total);
        }
    }

    /// <summary>
    /// Best effort: a missing file is ignored, and I/O or permission errors are swallowed. The same
    /// holds for Unhide.
    /// </summary>
    static void Hide(string file)
    {
        try
        {
            if (File.Exists(file))
            {
                var attributes = File.GetAttributes(file);
                if ((attributes & FileAttributes.Hidden) == 0)
                    File.SetAttributes(file, attributes | FileAttributes.Hidden);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    static void Unhide(string file)
    {
        try
        {
            if (File.Exists(file))
            {
                var attributes = File.GetAttributes(file);
                if (attributes.HasFlag(FileAttributes.Hidden))
                    File.SetAttributes(file, attributes & ~FileAttributes.Hidden);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    // Simple two-step update with rollback: move the current executable out, move the new one
    // in. If the second fails, put the first back.
    static void SwapIn(string candidate, string installedExecutable, string retired)
    {
        // Retire frees the installed name by moving the running file to the retired path and
        // hiding it, so the candidate can then take the installed name.
        Retire(installedExecutable, retired);
        try
        {
            File.Move(candidate, installedExecutable);
            Unhide(installedExecutable);
        }
        catch
        {
            // Retire hid the retired file, so it has to be unhidden once it is back under the
            // installed name.
            File.Move(retired, installedExecutable);
            // If this rollback move itself fails, its exception replaces the original one.
            Unhide(installedExecutable);
            throw;
        }
    }

    /// <summary>
    /// The move at the end does not overwrite, so the destination must be gone first, either
    /// deleted or renamed aside. The aside name ends in UTC ticks, so repeated attempts do not
    /// collide.
    /// </summary>
    static void Retire(string source, string destination)
    {
        // A destination that cannot be deleted is moved aside under a unique name and hidden.
        if (File.Exists(destination))
        {
            try { File.Delete(destination); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                var retired = destination + StringTable.PatchInvalidResponseErrorMid() + DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
                File.Move(destination, retired, true);
                Hide(retired);
            }
        }
        // The moved file is hidden under its new name. Callers that move it back must unhide it.
        File.Move(source, destination);
        Hide(destination);
    }

    public static SignedRelease Apply(StagedUpdate staged, string installedExecutable, int installedSequence,
        IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>? keys = null,
        string? archive = null)
    {
        installedExecutable = Path.GetFullPath(installedExecutable);

        // The embedded path is taken only when an archive folder is given and the staged file
        // carries a valid embedded signature. Otherwise the detached-signature path below runs.
        if (archive is not null
            && ReleaseVerifier.VerifyEmbeddedDesktop(staged.Executable, keys) is not null)
            return ApplyEmbedded(staged, installedExecutable, installedSequence, keys, Path.GetFullPath(archive));
        // The installed file must carry the desktop executable name, compared case-insensitively,
        // because the detached pair is verified against that name.
        if (!string.Equals(Path.GetFileName(installedExecutable), StringTable.DesktopExecutableName(), StringComparison.OrdinalIgnoreCase))
            throw new IOException(StringTable.PatchWrongChild());

        // Verify the staged pair on itself, then place BOTH files: publishing only the executable would
        // leave a previous signature next to a new one and fail verification on the next start.
        var release = ReleaseVerifier.VerifyDesktopPair(staged.Executable, staged.Signature, keys,
            StringTable.DesktopExecutableName());
        // The release must be strictly newer than the installed sequence, so reinstalling the same
        // sequence is refused.
        if (release.Sequence <= installedSequence)
            throw new InvalidDataException(StringTable.PatchNotNewer());

        var signature = ReleaseVerifier.DesktopSignaturePath(installedExecutable);

        var candidate = installedExecutable + StringTable.NewExtension();
        var candidateSignature = signature + StringTable.NewExtension();
        var retired = installedExecutable + StringTable.OldExtension();
        var retiredSignature = signature + StringTable.OldExtension();

        // Existing candidate files from an earlier attempt are overwritten.
        File.Copy(staged.Executable, candidate, true);
        File.Copy(staged.Signature, candidateSignature, true);
        try
        {
            // The copies are re-verified immediately before the hand-off.
            if (ReleaseVerifier.VerifyDesktopPair(candidate, candidateSignature, keys,
                    StringTable.DesktopExecutableName()).Sequence != release.Sequence)
                throw new InvalidDataException(StringTable.PatchCandidateMismatch());

            SwapIn(candidate, installedExecutable, retired);

            try
            {
                // The current signature is copied rather than moved, so a failed overwrite still
                // leaves a signature in place.
                if (File.Exists(signature)) File.Copy(signature, retiredSignature, true);
                File.Move(candidateSignature, signature, true);
            }
            catch
            {
                // The new executable goes back to the candidate name, where the finally block
                // deletes it, and the retired executable returns to the installed name.
                File.Move(installedExecutable, candidate, true);
                File.Move(retired, installedExecutable);
                Unhide(installedExecutable);
                throw;
            }
        }
        finally
        {
            // Runs on both success and failure. After a successful swap the candidate executable
            // no longer exists, and only leftovers are deleted.
            foreach (var file in new[] { candidate, candidateSignature })
            {
                try { if (File.Exists(file)) File.Delete(file); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
        }
        // The installed pair is verified once more, and a failure here throws after the swap with
        // no rollback.
        var applied = ReleaseVerifier.VerifyDesktopPair(installedExecutable, signature, keys, null);

        // Record the hashes of the installed pair in a hidden descriptor next to it.
        try
        {
            // One line per file: hash, separator, file name and line end, for the executable and
            // then its signature.
            var attestation = string.Concat(new[] { installedExecutable, signature }
                .Select(file => ClientPackage.Hash(file) + StringTable.HashSeparator() + Path.GetFileName(file) + StringTable.LineEnd()));
            var descriptor = Path.Combine(Path.GetDirectoryName(installedExecutable)!, StringTable.DescriptorFileName());
            // The descriptor is unhidden before writing, because Windows refuses to overwrite a
            // hidden file with a create-mode open. Descriptor errors are ignored and do not fail
            // the install.
            Unhide(descriptor);
            File.WriteAllText(descriptor, attestation, new UTF8Encoding(false));
            Hide(descriptor);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }

        return applied;
    }

    // Install path for an executable that carries its own signature: the staged file is copied
    // hidden beside the installed one, re-verified and swapped in with the same rollback as Apply.
    // The detached signature files and the retired executable then go to the archive.
    static SignedRelease ApplyEmbedded(StagedUpdate staged, string installedExecutable, int installedSequence,
        IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>? keys, string archive)
    {
        var release = ReleaseVerifier.VerifyEmbeddedDesktop(staged.Executable, keys)
                      ?? throw new InvalidDataException(StringTable.PatchCandidateMismatch());
        if (release.Sequence <= installedSequence)
            throw new InvalidDataException(StringTable.PatchNotNewer());
        var candidate = installedExecutable + StringTable.NewExtension();
        var retired = installedExecutable + StringTable.OldExtension();
        // The candidate is hidden from the moment it exists, and the same newer-sequence rule as
        // Apply was applied just above.
        CopyHidden(staged.Executable, candidate);
        try
        {
            // A missing embedded signature yields null, which never equals the release sequence
            // and so also throws.
            if (ReleaseVerifier.VerifyEmbeddedDesktop(candidate, keys)?.Sequence != release.Sequence)
                throw new InvalidDataException(StringTable.PatchCandidateMismatch());
            SwapIn(candidate, installedExecutable, retired);
        }
        finally
        {
            try
            {
                // After a successful swap the candidate name is already gone. On failure the
                // hidden copy is unhidden so it can be deleted.
                Unhide(candidate);
                if (File.Exists(candidate)) File.Delete(candidate);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        // A failed check of the installed file throws after the swap. Relocation errors, by
        // contrast, are swallowed and left for a later pass.
        var applied = ReleaseVerifier.VerifyEmbeddedDesktop(installedExecutable, keys)
                      ?? throw new InvalidDataException(StringTable.PatchCandidateMismatch());
        // What cannot be moved now is moved or hidden by CleanupAfterStart on the next start.
        try { RelocateLeftovers(installedExecutable, archive, keys); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException) { }
        return applied;
    }

    // Copies a file to a fresh hidden destination, replacing any previous one.
    static void CopyHidden(string source, string destination)
    {
        if (File.Exists(destination))
        {
            Unhide(destination);
            File.Delete(destination);
        }
        // An empty file is created and hidden first, then reopened with FileMode.Open, which
        // Windows allows on a hidden file where a create-mode open would be refused.
        using (new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None)) { }
        File.SetAttributes(destination, File.GetAttributes(destination) | FileAttributes.Hidden);
        using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var output = new FileStream(destination, FileMode.Open, FileAccess.Write, FileShare.None);
        input.CopyTo(output);
        // Flush(true) pushes the data through to disk before the file is verified and moved.
        output.Flush(true);
    }

    // Moves the update's leftovers next to the installed executable into the archive directory.
    // Whatever cannot be moved is hidden instead.
    static void RelocateLeftovers(string installedExecutable, string archive,
        IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>? keys)
    {
        var directory = Path.GetDirectoryName(installedExecutable)!;
        // Nothing is moved when the installed folder is itself the archive, since every move would
        // land on its own source. Trailing separators are trimmed and case is ignored for this
        // comparison.
        if (string.Equals(directory.TrimEnd(Path.DirectorySeparatorChar), archive.TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
            return;

        var name = Path.GetFileName(installedExecutable);
        var signatureName = Path.GetFileName(ReleaseVerifier.DesktopSignaturePath(installedExecutable));
        // The retired executable is always a leftover. The descriptor counts only if it is at most
        // 4096 bytes and names this executable after the hash separator.
        var leftovers = new List<string> { name + StringTable.OldExtension() };
        var descriptor = Path.Combine(directory, StringTable.DescriptorFileName());
        if (File.Exists(descriptor) && new FileInfo(descriptor).Length <= 4096
            && File.ReadAllText(descriptor).Contains(StringTable.HashSeparator() + name, StringComparison.Ordinal))
            leftovers.Add(StringTable.DescriptorFileName());
        // The detached signature and its retired copy are archived only when the installed
        // executable carries an embedded signature, since the detached pair is then no longer
        // needed.
        if (ReleaseVerifier.VerifyEmbeddedDesktop(installedExecutable, keys) is not null)
        {
            leftovers.Add(signatureName);
            leftovers.Add(signatureName + StringTable.OldExtension());
        }

        Directory.CreateDirectory(archive);
        foreach (var leftover in leftovers)
        {
            var source = Path.Combine(directory, leftover);
            if (File.Exists(source))
            {
                var destination = Path.Combine(archive, leftover);
                try
                {
                    // The destination is unhidden first so the overwrite is allowed, and again
                    // afterwards because the moved file keeps its hidden attribute.
                    Unhide(destination);
                    File.Move(source, destination, true);
                    Unhide(destination);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // A leftover that cannot be moved, for example because it is still locked, is
                    // hidden in place for a later attempt.
                    Hide(source);
                }
            }
        }
    }

    // Retries the leftover relocation in the background after short and longer delays.
    public static void TidyLater(string installedExecutable, string archive,
        IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>? keys = null)
    {
        // Fire-and-forget: the task is not returned. It tries again after 6 and then 40 seconds,
        // and each attempt's listed errors are swallowed independently.
        Task.Run(async () =>
        {
            foreach (var delay in new[] { 6000, 40000 })
            {
                await Task.Delay(delay).ConfigureAwait(false);
                try
                {
                    RelocateLeftovers(Path.GetFullPath(installedExecutable), Path.GetFullPath(archive), keys);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                           or InvalidDataException or ArgumentException) { }
            }
        });
    }

    // After a successful start: relocate leftovers, delete retired and candidate files next to the
    // executable, and remove staging directories that are not newer than the installed release.
    public static void CleanupAfterStart(string installedExecutable, string stagingRoot, int installedSequence,
        string? archive = null,
        IReadOnlyDictionary<string, System.Security.Cryptography.ECParameters>? keys = null)
    {
        try
        {
            // Relocation runs only when an archive folder is given, and its failure does not stop
            // the deletions below.
            if (archive is not null)
                RelocateLeftovers(Path.GetFullPath(installedExecutable), Path.GetFullPath(archive), keys);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException) { }

        try
        {
            var installedDirectory = Path.GetDirectoryName(Path.GetFullPath(installedExecutable))!;
            var name = Path.GetFileName(installedExecutable);
            var signatureName = Path.GetFileName(ReleaseVerifier.DesktopSignaturePath(installedExecutable));
            foreach (var file in Directory.EnumerateFiles(installedDirectory))
            {
                var fileName = Path.GetFileName(file);
                // Deletes files whose names start with the executable or signature name plus the
                // retired marker, plus the executable's candidate copy. Files that are still
                // locked are skipped.
                if (fileName.StartsWith(name + StringTable.RetiredMarker(), StringComparison.OrdinalIgnoreCase)
                    || fileName.StartsWith(signatureName + StringTable.RetiredMarker(), StringComparison.OrdinalIgnoreCase)
                    || fileName.Equals(name + StringTable.NewExtension(), StringComparison.OrdinalIgnoreCase))
                {
                    try { File.Delete(file); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                }
            }

            if (!Directory.Exists(stagingRoot))
                return;
            foreach (var stagedDirectory in Directory.EnumerateDirectories(stagingRoot))
            {
                // Numeric staging folders at or below the installed sequence are deleted. Example:
                // with installed sequence 7, folders "5" and "7" go and "9" stays. Work folders
                // with a ".part-" suffix do not parse and are left.
                if (int.TryParse(Path.GetFileName(stagedDirectory), System.Globalization.NumberStyles.None,
                        System.Globalization.CultureInfo.InvariantCulture, out var sequence) && sequence <= installedSequence)
                {
                    try { Directory.Delete(stagedDirectory, true); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
