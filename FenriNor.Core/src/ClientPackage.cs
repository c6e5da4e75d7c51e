/*
 * Reads a client package zip, checks its JSON profile and, when required, its signed release, then
 * installs the packaged script archive, native library, optional game file and loose script files
 * into a client folder. EnsureAsync runs RunExclusive on a worker thread. RunExclusive holds a
 * per-folder named mutex around EnsureCore, which validates the folder, clears any interrupted run
 * and writes a marker before Install. Install backs up the live files, builds replacements in a
 * candidate folder, writes a journal of before and after hashes, then swaps the files in. RollBack
 * uses that journal to restore the backup. Payloads are read from the open archive during
 * installation, so Dispose must come after every install call.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using App.Text;

namespace FenriNor.Core;

public sealed class ClientPackage : IDisposable
{
  private readonly ZipArchive archive;
  /// <summary>
  /// Stays null unless signature verification ran in the constructor; the content stamp checks and
  /// the signed-only kinds depend on it.
  /// </summary>
  private readonly SignedRelease? release;
  public ClientPackageProfile Profile { get; } = null!;

  public string? ReleaseSignature { get; } = StringTable.V();

  public ClientPackage(Stream package, bool requireSignature = false) : this(package, requireSignature, null)
  {
  }

  internal ClientPackage(Stream package, bool requireSignature, IReadOnlyDictionary<string, ECParameters>? trustedKeys)
  {
    // With leaveOpen false, disposing the archive also closes the stream the caller passed in.
    archive = new(package, ZipArchiveMode.Read, false);
    // The profile entry is capped at 64 KiB by ReadEntry. A JSON literal null deserializes to null
    // and is turned into an exception.
    Profile = JsonSerializer.Deserialize<ClientPackageProfile>(ReadEntry(StringTable.GR()), ApiClient.Json) ?? throw new InvalidDataException(StringTable.Gr());
    // Verification runs when the caller asks for it or the profile declares SecurityVersion 2 or
    // higher. With SecurityVersion 1 and requireSignature false it is skipped and release stays
    // null.
    if (requireSignature || Profile.SecurityVersion >= 2)
    {
      release = ReleaseVerifier.VerifyArchive(archive, trustedKeys);
      // Read after VerifyArchive and trimmed of surrounding whitespace; ReadEntry caps this entry
      // at 32 KiB.
      ReleaseSignature = Encoding.UTF8.GetString(ReadEntry(StringTable.GS())).Trim();
      if (release.Release != Profile.Release) throw new InvalidDataException(StringTable.Gs());
    }
    // The project must match and the package must carry between 1 and 8 scripts; 0 or 9 scripts
    // are rejected.
    if (Profile.Project != StringTable.EV() || Profile.Scripts.Count is < 1 or > 8) throw new InvalidDataException(StringTable.GT());
    // For this kind, every pinned field must agree both with its expected value and with the
    // signed release, and the package may carry no game or native payload. EnsureCore only checks
    // such packages for readiness and never installs them.
    if (Profile.Kind == StringTable.EP() && (release == null || Profile.SecurityVersion != 3 || Profile.Realm != StringTable.aF() || Profile.Attestation != StringTable.El() || Profile.BridgeProtocol != 3 || Profile.InstanceUuid != StringTable.EM() || release.Realm != Profile.Realm || release.Attestation != Profile.Attestation || release.BridgeProtocol != Profile.BridgeProtocol || release.InstanceUuid != Profile.InstanceUuid || Profile.GamePayload != null || !string.IsNullOrEmpty(Profile.NativePayload))) throw new InvalidDataException(StringTable.Gt());
    // Script names and payload paths are later combined with the root, the candidate folder and
    // archive entry names. Rejecting colons, backslashes, a leading slash and the listed substring
    // keeps them relative.
    foreach (var s in Profile.Scripts)
      foreach (var e in new[] { s.Name, s.Payload }) if (e.Contains(StringTable.bN()) || e.Contains(':') || e.StartsWith('/') || e.Contains('\\')) throw new InvalidDataException(StringTable.GU());
  }
  /// <summary>
  /// Loads a whole entry into memory. Every entry is capped at 32 MiB, with tighter caps on the
  /// signature and profile entries. Install passes this method to AxpArchive.Rebuild as its payload
  /// reader.
  /// </summary>
  private byte[] ReadEntry(string name)
  {
    var entry = archive.GetEntry(name) ?? throw new InvalidDataException(StringTable.Gu());
    if (entry.Length > 33554432) throw new InvalidDataException(StringTable.GV());
    if (name == StringTable.GS() && entry.Length > 32768) throw new InvalidDataException(StringTable.Gv());
    if (name == StringTable.GR() && entry.Length > 65536) throw new InvalidDataException(StringTable.GW());
    using var m = new MemoryStream();
    using (var s = entry.Open())
    {
      var buffer = new byte[8192];
      int r;
      // Each read asks for at most one byte more than the declared length still needs, so data
      // longer than the header says is caught by the check below. Example: Length 10000 with 8192
      // bytes already read asks for min(8192, 1809).
      while ((r = s.Read(buffer, 0, (int)Math.Min(buffer.Length, entry.Length - m.Length + 1))) > 0)
      {
        if (m.Length + r > entry.Length) throw new InvalidDataException(StringTable.Gw());
        m.Write(buffer, 0, r);
      }
      // Data shorter than the declared length is rejected as well.
      if (m.Length != entry.Length) throw new InvalidDataException(StringTable.GX());
    }
    return m.ToArray();
  }
  /// <summary>
  /// Lowercase hex SHA-256 of the file contents, the form all profile and journal hashes are
  /// compared in.
  /// </summary>
  public static string Hash(string file) { using var s = File.OpenRead(file); return Convert.ToHexString(SHA256.HashData(s)).ToLowerInvariant(); }
  /// <summary>
  /// The full path must equal root or lie under root plus a separator, compared without case. The
  /// loop then walks from the path up through every ancestor, including those above root, and
  /// rejects any existing reparse point. Components that do not exist yet are skipped, so new paths
  /// can be checked.
  /// </summary>
  private static void EnsureInside(string root, string path) { root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar); path = Path.GetFullPath(path); if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) && !string.Equals(path, root, StringComparison.OrdinalIgnoreCase)) throw new IOException(StringTable.Gx()); for (string? c = path; c != null; c = Path.GetDirectoryName(c)) try { if ((File.GetAttributes(c) & FileAttributes.ReparsePoint) != 0) throw new IOException(StringTable.GY()); } catch (FileNotFoundException) { } catch (DirectoryNotFoundException) { } }
  /// <summary>
  /// Fails if a process with one of three names runs from inside root. A process whose module
  /// cannot be read throws, while one that has already exited is skipped. A particular file
  /// existing under root also blocks.
  /// </summary>
  private static void EnsureClientClosed(string root)
  {
    foreach (var name in new[] { StringTable.EZ(), StringTable.Ey(), StringTable.Gy() })
      foreach (var p in Process.GetProcessesByName(name))
    using (p)
    {
      string? f;
      try { f = p.MainModule?.FileName; } catch (Win32Exception) { throw new IOException(StringTable.GZ()); } catch (InvalidOperationException) { continue; }
      if (f != null && f.StartsWith(root.TrimEnd('\\', '/') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new IOException(StringTable.Gz());
    }
    if (File.Exists(Path.Combine(root, StringTable.Ev(), StringTable.gA()))) throw new IOException(StringTable.ga());
  }
  /// <summary>
  /// Root must not be or lie under a reparse point and must not start with the listed prefix. An
  /// existing identity file must name this project. Five well-known files are bounds-checked. For
  /// kinds other than the two checked below, the manifest file must exist and hash to
  /// ManifestSha256.
  /// </summary>
  public void ValidateIdentity(string root) { root = Path.GetFullPath(root); EnsureInside(root, root); if (root.StartsWith(StringTable.Et(), StringComparison.OrdinalIgnoreCase)) throw new IOException(StringTable.gB()); var identity = Path.Combine(root, StringTable.EU()); if (File.Exists(identity)) { using var d = JsonDocument.Parse(File.ReadAllText(identity)); if (d.RootElement.GetProperty(StringTable.Eu()).GetString() != StringTable.EV()) throw new IOException(StringTable.gb()); } foreach (var f in new[] { StringTable.gC(), StringTable.gc(), StringTable.gD(), StringTable.gd(), StringTable.gE() }) EnsureInside(root, Path.Combine(root, f));
    // This kind needs a signed release and an identity file whose instance property equals the
    // profile's InstanceUuid.
    if (Profile.Kind == StringTable.ge()) { if (release == null || !File.Exists(identity)) throw new IOException(StringTable.gF()); using var d = JsonDocument.Parse(File.ReadAllText(identity)); if (!d.RootElement.TryGetProperty(StringTable.gf(), out var id) || id.GetString() != Profile.InstanceUuid) throw new IOException(StringTable.gG()); }
    else if (Profile.Kind == StringTable.EP())
    {
      // Here the identity file is optional, but one that exists must carry this kind and the
      // profile's instance id.
      if (File.Exists(identity))
        using (var d = JsonDocument.Parse(File.ReadAllText(identity)))
          if (!d.RootElement.TryGetProperty(StringTable.gg(), out var kind) || kind.GetString() != StringTable.EP() || !d.RootElement.TryGetProperty(StringTable.gf(), out var id) || id.GetString() != Profile.InstanceUuid)
            throw new IOException(StringTable.gH());
    }
    else if (!File.Exists(Path.Combine(root, StringTable.gC())) || Hash(Path.Combine(root, StringTable.gC())) != Profile.ManifestSha256) throw new IOException(StringTable.gh() + Profile.Release + StringTable.gI());
    // Runs the stamp check before any file hash, so a folder stamped by a newer release fails here
    // first.
    CheckReleaseState(root);
    // The game file passes at its target hash, or at GameBeforeSha256 when the package carries a
    // game payload to replace it. Without a game payload only GameSha256 is accepted.
    if (Hash(Path.Combine(root, StringTable.gc())) != Profile.GameSha256 && (Profile.GamePayload == null || Hash(Path.Combine(root, StringTable.gc())) != Profile.GameBeforeSha256)) throw new IOException(StringTable.gi());
    // The login file is never among the replacements in Install, so it must already match exactly.
    if (Hash(Path.Combine(root, StringTable.gD())) != Profile.LoginSha256) throw new IOException(StringTable.gJ());
  }
  /// <summary>
  /// Calls ValidateIdentity, so a bad folder throws instead of returning false. Then it checks
  /// game, native and each script inside the archive at its after hash. A loose copy of a script,
  /// if present, must match too.
  /// </summary>
  public bool IsReady(string root) { ValidateIdentity(root); if (Hash(Path.Combine(root, StringTable.gc())) != Profile.GameSha256 || Hash(Path.Combine(root, StringTable.gd())) != Profile.NativeAfterSha256) return false; var p = AxpArchive.ScriptHashes(Path.Combine(root, StringTable.gE()), Profile.Scripts); foreach (var s in Profile.Scripts) { if (p[s.Name] != s.AfterSha256) return false; var l = Path.Combine(root, StringTable.gj(), s.Name); if (File.Exists(l) && Hash(l) != s.AfterSha256) return false; } return true; }

  /// <summary>
  /// Checks every entry with EnsureInside before deleting it, so a reparse point found inside
  /// aborts the delete instead of being followed. A missing path is a no-op. Callers pass the
  /// control folder as root.
  /// </summary>
  private static void DeleteTree(string root, string path)
  {
    EnsureInside(root, path);
    if (!Directory.Exists(path)) return;
    foreach (var p in Directory.EnumerateFileSystemEntries(path))
    {
      EnsureInside(root, p);
      if (Directory.Exists(p)) DeleteTree(root, p); else File.Delete(p);
    }
    Directory.Delete(path);
  }
  /// <summary>
  /// The game file counts as managed only when the package replaces it.
  /// </summary>
  private string[] Fixed => Profile.GamePayload == null ? [StringTable.gd(), StringTable.gE()] : [StringTable.gc(), StringTable.gd(), StringTable.gE()];
  /// <summary>
  /// Loose script paths use the same prefix-plus-name form as the liveFiles keys in Install.
  /// </summary>
  private bool IsManagedFile(string relative) { return Fixed.Contains(relative) || Profile.Scripts.Any(s => StringTable.gw() + s.Name == relative); }
  /// <summary>
  /// Does nothing without a journal. Every backup and every current file is verified before any
  /// copy, so a mismatch leaves the folder untouched. A current file may sit at either its before
  /// or its after hash, since a swap can stop partway. The journal is deleted only after all
  /// restores, so a failure leaves it for the next attempt.
  /// </summary>
  private void RollBack(string root, string control)
  {
    var transaction = Path.Combine(control, StringTable.gK());
    if (!File.Exists(transaction)) return;
    EnsureClientClosed(root);
    var t = JsonSerializer.Deserialize<InstallJournal>(File.ReadAllBytes(transaction), ApiClient.Json) ?? throw new IOException(StringTable.gk());
    // Restricting journal keys to managed files keeps a restore from writing to arbitrary paths
    // under root.
    if (t.Project != StringTable.EV() || t.Before.Keys.Any(IsForeignFile)) throw new IOException(StringTable.gL());
    var source = Path.Combine(control, StringTable.gl(), StringTable.gM());
    foreach (var pair in t.Before)
    {
      var backup = Path.Combine(source, pair.Key);
      var current = Path.Combine(root, pair.Key);
      EnsureInside(root, backup); EnsureInside(root, current);
      if (Hash(backup) != pair.Value) throw new IOException(StringTable.gm());
      var h = Hash(current);
      if (h != pair.Value && (!t.After.TryGetValue(pair.Key, out var after) || h != after)) throw new IOException(StringTable.gN());
    }
    foreach (var pair in t.Before)
    {
      var destination = Path.Combine(root, pair.Key);
      var tmp = destination + StringTable.gn();
      EnsureInside(root, tmp);
      File.Copy(Path.Combine(source, pair.Key), tmp, true);
      // Copying to a temporary name and then moving with overwrite replaces each file in a single
      // step.
      File.Move(tmp, destination, true);
    }
    File.Delete(transaction);
  }
  /// <summary>
  /// Loads a copy of the library, calls its verify export with root and flags 0, then its finish
  /// export. Success requires 1 and 0. The library is freed and the copy deleted whether or not the
  /// calls succeed.
  /// </summary>
  private static void ProbeNative(string root, string client, string folder)
  {
    // The library is loaded from a uniquely named copy, so the client file itself is never held
    // open by this process.
    var probe = Path.Combine(folder, StringTable.gO() + Guid.NewGuid().ToString(StringTable.BH()) + StringTable.go()); File.Copy(client, probe);
    var m = IntPtr.Zero;
    try
    {
      m = NativeLibrary.Load(probe);
      var validate = Marshal.GetDelegateForFunctionPointer<NativeVerifyDelegate>(NativeLibrary.GetExport(m, StringTable.gP()));
      var finish = Marshal.GetDelegateForFunctionPointer<NativeFinishDelegate>(NativeLibrary.GetExport(m, StringTable.gp()));
      if (validate(root, 0) != 1 || finish() != 0) throw new IOException(StringTable.gQ());
    }
    finally { if (m != IntPtr.Zero) NativeLibrary.Free(m); if (File.Exists(probe)) File.Delete(probe); }
  }
  /// <summary>
  /// The token is checked before the task starts and at a few points inside Install.
  /// </summary>
  public Task<ClientInstallResult> EnsureAsync(string root, IProgress<string>? progress = null, CancellationToken ct = default) =>
    Task.Run(() => RunExclusive(root, progress, ct), ct);

  private ClientInstallResult RunExclusive(string root, IProgress<string>? progress, CancellationToken ct)
  {
    var normal = Path.GetFullPath(root);
    // The mutex name comes from the upper-cased full path, so paths differing only in case share
    // one lock. Only the first 24 hex characters of the hash are kept.
    var name = StringTable.gq() + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normal.ToUpperInvariant()))).Substring(0, 24);
    using var mutex = new Mutex(false, name);
    bool owned;
    // WaitOne(0) does not wait, so a concurrent run fails at once. A mutex abandoned by a dead
    // owner is treated as acquired.
    try { owned = mutex.WaitOne(0); } catch (AbandonedMutexException) { owned = true; }
    if (!owned) throw new IOException(StringTable.gR());
    // A mutex is owned per thread. The release works because EnsureCore runs synchronously on the
    // thread that acquired it.
    try { return EnsureCore(normal, progress, ct); } finally { mutex.ReleaseMutex(); }
  }

  private ClientInstallResult EnsureCore(string root, IProgress<string>? progress, CancellationToken ct)
  {
    root = Path.GetFullPath(root);
    ValidateIdentity(root);
    // This kind never installs: it reports readiness or throws.
    if (Profile.Kind == StringTable.EP())
      return IsReady(root) ? new ClientInstallResult(Profile.Release, Profile.LoginSha256, false, StringTable.gS()) : throw new IOException(StringTable.gr());
    var controlRoot = Path.Combine(root, StringTable.gs()); EnsureInside(root, controlRoot);
    var identity = Path.Combine(root, StringTable.EU());
    if (File.Exists(identity))
    {
      // An identity file of the marker kind written below means an earlier run stopped partway. It
      // is rolled back and the marker removed before anything else.
      using (var d = JsonDocument.Parse(File.ReadAllText(identity)))
        if (d.RootElement.TryGetProperty(StringTable.gT(), out var kind) && kind.GetString() == StringTable.gt()) { EnsureClientClosed(root); RollBack(root, controlRoot); File.Delete(identity); }
    }
    // Without a journal, an already ready folder only gets its release stamp refreshed.
    if (!File.Exists(Path.Combine(controlRoot, StringTable.gK())) && IsReady(root)) { RecordReleaseState(root); return new ClientInstallResult(Profile.Release, Profile.LoginSha256, false, StringTable.gU()); }
    // Any marker left by an interrupted run was deleted above, so an identity file still present
    // here belongs to something else and blocks installation.
    EnsureClientClosed(root); var marker = Path.Combine(root, StringTable.EU()); if (File.Exists(marker)) throw new IOException(StringTable.gu());
    // Each run's marker carries a fresh GUID. The finally block deletes it only if its bytes are
    // unchanged, leaving a marker that was replaced.
    var markerBytes = JsonSerializer.SerializeToUtf8Bytes(new { project = StringTable.EV(), instance = Guid.NewGuid(), kind = StringTable.gt(), managed = true });
    LocalStore.Atomic(marker, markerBytes);
    try { return Install(root, controlRoot, progress, ct); }
    finally { if (File.Exists(marker) && File.ReadAllBytes(marker).SequenceEqual(markerBytes)) File.Delete(marker); }
  }
  private ClientInstallResult Install(string root, string control, IProgress<string>? progress, CancellationToken ct)
  {
    Directory.CreateDirectory(control);
    // Opening with FileShare.None makes this lock file exclusive for the whole install, so a
    // second process fails to open it.
    using var controlLock = new FileStream(Path.Combine(control, StringTable.gV()), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
    // An interrupted journal is restored before deciding what to install.
    RollBack(root, control);
    if (IsReady(root)) return new ClientInstallResult(Profile.Release, Profile.LoginSha256, false, StringTable.gU());
    EnsureClientClosed(root); ct.ThrowIfCancellationRequested(); var scriptArchive = Path.Combine(root, StringTable.gE()); var client = Path.Combine(root, StringTable.gd()); var clientBefore = Hash(client);
    // The current native hash picks a predecessor, whose recorded script hashes override the
    // expected before hashes. Scripts it does not list keep the profile value.
    var predecessor = Profile.Predecessors?.FirstOrDefault(p => p.NativeSha256 == clientBefore);
    if (clientBefore != Profile.NativeBeforeSha256 && predecessor == null) throw new IOException(StringTable.gv());
    var scripts = Profile.Scripts.Select(s => s with { BeforeSha256 = predecessor?.ScriptHashes.GetValueOrDefault(s.Name) ?? s.BeforeSha256 }).ToList();
    var liveBefore = AxpArchive.ScriptHashes(scriptArchive, Profile.Scripts); foreach (var s in scripts) { if (liveBefore[s.Name] != s.BeforeSha256) throw new IOException(StringTable.Cb() + s.Name + StringTable.gW()); }
    // Hashes of every file that will be replaced. They become the backup manifest and the
    // journal's Before side.
    var liveFiles = new Dictionary<string, string>{{ StringTable.gd(), Hash(client) }, { StringTable.gE(), Hash(scriptArchive) }}; if (Profile.GamePayload != null) liveFiles[StringTable.gc()] = Hash(Path.Combine(root, StringTable.gc()));
    // A loose script copy is included only if it exists, and it must be at its expected before
    // hash.
    foreach (var s in scripts) { var r = StringTable.gw() + s.Name; var p = Path.Combine(root, r); EnsureInside(root, p); if (File.Exists(p)) { if (Hash(p) != s.BeforeSha256) throw new IOException(StringTable.gX()); liveFiles[r] = Hash(p); } }
    // Requires three times the script archive size plus 512 MiB free; a 1 GiB archive needs 3.5
    // GiB.
    var drive = new DriveInfo(Path.GetPathRoot(root)!); if (drive.AvailableFreeSpace < new FileInfo(scriptArchive).Length * 3L + 512L * 1024 * 1024) throw new IOException(StringTable.gx());
    var candidate = Path.Combine(control, StringTable.gY()); DeleteTree(control, candidate); Directory.CreateDirectory(candidate);
    progress?.Report(StringTable.gy());
    var transaction = Path.Combine(control, StringTable.gK());
    progress?.Report(StringTable.gZ());
    // The new backup is built in a staging folder. Then the old backup moves aside and the new one
    // takes its place, so a complete backup exists at each step. RollBack reads from backupA.
    var stage = Path.Combine(control, StringTable.gl()); Directory.CreateDirectory(stage); var backupA = Path.Combine(stage, StringTable.gM()); var stageA = Path.Combine(stage, StringTable.gY()); DeleteTree(control, stageA); Directory.CreateDirectory(stageA);
    foreach (var pair in liveFiles)
    {
      var p = Path.Combine(stageA, pair.Key);
      EnsureInside(root, p);
      Directory.CreateDirectory(Path.GetDirectoryName(p)!);
      File.Copy(Path.Combine(root, pair.Key), p);
      // Each copy is verified against the hash taken earlier.
      if (Hash(p) != pair.Value) throw new IOException(StringTable.gz());
    }
    LocalStore.Atomic(Path.Combine(stageA, StringTable.HA()), JsonSerializer.SerializeToUtf8Bytes(new FileManifest(liveFiles), ApiClient.Json));
    var backupB = Path.Combine(stage, StringTable.Ha()); DeleteTree(control, backupB); if (Directory.Exists(backupA)) Directory.Move(backupA, backupB); Directory.Move(stageA, backupA);
    progress?.Report(StringTable.HB());
    // The rebuilt archive uses the before hashes adjusted for any predecessor.
    var newScriptArchive = Path.Combine(candidate, StringTable.Hb()); AxpArchive.Rebuild(scriptArchive, newScriptArchive, scripts, ReadEntry);
    var newClient = Path.Combine(candidate, StringTable.Es()); File.WriteAllBytes(newClient, ReadEntry(Profile.NativePayload!)); if (Hash(newClient) != Profile.NativeAfterSha256) throw new IOException(StringTable.HC());
    // The candidate library is probed before anything in root changes.
    ProbeNative(root, newClient, candidate);
    var endFiles = new Dictionary<string, string>{{ StringTable.gE(), Hash(newScriptArchive) }, { StringTable.gd(), Profile.NativeAfterSha256 }};
    var replacements = new Dictionary<string, string>{{ StringTable.gE(), newScriptArchive }, { StringTable.gd(), newClient }};
    if (Profile.GamePayload != null) { var newGame = Path.Combine(candidate, StringTable.ES()); File.WriteAllBytes(newGame, ReadEntry(Profile.GamePayload)); if (Hash(newGame) != Profile.GameSha256) throw new IOException(StringTable.Hc()); endFiles[StringTable.gc()] = Profile.GameSha256; replacements[StringTable.gc()] = newGame; }
    foreach (var s in Profile.Scripts)
    {
      var r = StringTable.gw() + s.Name;
      // Only loose scripts that already exist in root are replaced, each built from its payload
      // entry.
      if (liveFiles.ContainsKey(r)) { var np = Path.Combine(candidate, s.Payload); Directory.CreateDirectory(Path.GetDirectoryName(np)!); File.WriteAllBytes(np, ReadEntry(s.Payload)); endFiles[r] = s.AfterSha256; replacements[r] = np; }
    }
    EnsureClientClosed(root);
    // Rechecks after closing the client again, so the files are unchanged since they were backed
    // up.
    foreach (var pair in liveFiles) if (Hash(Path.Combine(root, pair.Key)) != pair.Value) throw new IOException(StringTable.HD());
    ct.ThrowIfCancellationRequested();
    // The journal is written before the first replacement. From here a failure is undone by
    // RollBack, and cancellation is no longer checked.
    LocalStore.Atomic(transaction, JsonSerializer.SerializeToUtf8Bytes(new InstallJournal(StringTable.EV(), liveFiles, endFiles), ApiClient.Json));
    try
    {
      // Each replacement is copied next to its target, verified and moved over it.
      foreach (var pair in replacements) { var p = Path.Combine(root, pair.Key); var tmp = p + StringTable.Hd(); EnsureInside(root, tmp); File.Copy(pair.Value, tmp, true); if (Hash(tmp) != endFiles[pair.Key]) throw new IOException(StringTable.HE()); File.Move(tmp, p, true); }
      // The installed library is probed in place. IsReady must pass, and the rebuilt archive must
      // report zero reclaimable bytes.
      progress?.Report(StringTable.He()); ProbeNative(root, client, candidate); if (!IsReady(root) || AxpArchive.ReclaimableBytes(scriptArchive) != 0) throw new IOException(StringTable.HF());
      LocalStore.Atomic(Path.Combine(control, StringTable.Hf()), JsonSerializer.SerializeToUtf8Bytes(new { project = StringTable.EV(), release = Profile.Release, version = 2, current = endFiles, previous = backupA, at = DateTimeOffset.UtcNow }, ApiClient.Json));
      // Deleting the journal commits the install. If cleanup after it throws, RollBack finds no
      // journal and leaves the new files.
      File.Delete(transaction); DeleteTree(control, backupB); DeleteTree(control, candidate);
    }
    catch { RollBack(root, control); throw; }
    RecordReleaseState(root);
    return new ClientInstallResult(Profile.Release, Profile.LoginSha256, true, StringTable.HG());
  }
  /// <summary>
  /// Sorts the release files by key in ordinal order, joins each key with its hash and byte count,
  /// and hashes the joined text. It requires a non-null release.
  /// </summary>
  private string ComputeContentHash() => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join(StringTable.Hg(), release!.Files.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + StringTable.Cf() + p.Value.Sha256 + StringTable.Cf() + p.Value.Bytes))))).ToLowerInvariant();
  private void CheckReleaseState(string root)
  {
    if (release == null) return;
    var path = Path.Combine(root, StringTable.HH());
    EnsureInside(root, path);
    if (!File.Exists(path)) return;
    var state = JsonSerializer.Deserialize<ContentStamp>(File.ReadAllBytes(path), ApiClient.Json) ?? throw new IOException(StringTable.Hh());
    // Rejects a folder stamped with a higher sequence, or the same sequence with different
    // content. Stored 5 against a package at 4 fails, while stored 5 with a matching hash passes.
    if (state.Sequence > release.Sequence || (state.Sequence == release.Sequence && state.ContentHash != ComputeContentHash())) throw new IOException(StringTable.HI());
  }
  /// <summary>
  /// Rechecks the stamp, then skips the write if the bytes are unchanged. Otherwise it saves the
  /// old stamp to a backup and reads it back, then writes the new stamp and reads that back too.
  /// </summary>
  private void RecordReleaseState(string root)
  {
    if (release == null) return;
    CheckReleaseState(root);
    var path = Path.Combine(root, StringTable.HH());
    var newBytes = JsonSerializer.SerializeToUtf8Bytes(new ContentStamp(release.Sequence, ComputeContentHash()), ApiClient.Json);
    if (File.Exists(path))
    {
      var oldBytes = File.ReadAllBytes(path);
      if (oldBytes.AsSpan().SequenceEqual(newBytes)) return;
      var backup = Path.Combine(root, StringTable.Hi());
      EnsureInside(root, backup); LocalStore.Atomic(backup, oldBytes);
      if (!File.ReadAllBytes(backup).AsSpan().SequenceEqual(oldBytes)) throw new IOException(StringTable.HJ());
    }
    LocalStore.Atomic(path, newBytes);
    if (!File.ReadAllBytes(path).AsSpan().SequenceEqual(newBytes)) throw new IOException(StringTable.Hj());
  }
  /// <summary>
  /// The root is passed as a wide string to match the native verify export.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] private delegate int NativeVerifyDelegate([MarshalAs(UnmanagedType.LPWStr)] string root, uint flags);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate uint NativeFinishDelegate();
  public void Dispose() => archive.Dispose();
  private bool IsForeignFile(string relative) => !IsManagedFile(relative);

  /// <summary>
  /// Written into each backup so its contents are recorded.
  /// </summary>
  private sealed record FileManifest(Dictionary<string, string> Files);
  /// <summary>
  /// Before holds the live hashes, After the target hashes; RollBack accepts a current file at
  /// either.
  /// </summary>
  private sealed record InstallJournal(string Project, Dictionary<string, string> Before, Dictionary<string, string> After);
  private sealed record ContentStamp(int Sequence, string ContentHash);
}
