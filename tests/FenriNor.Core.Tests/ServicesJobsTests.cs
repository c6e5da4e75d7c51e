/*
 * Checks the Core services end to end against fakes: the auto-updater, release and permit token
 * checks, support bundles, bug report uploads, the local store, client packages and game
 * credentials. A module initializer points the per-user data root at a temporary folder before any
 * test runs. FakeHandler stands in for the network: ApiClient sends through it, it answers from a
 * function and records each request with its body for the assertions. Jws and Header build ES256
 * compact tokens from a freshly made key, and each test also gets its own scratch folder.
 */
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core.Tests;

/// <summary>
/// Points the per-user data root (LocalApplicationData, which Linux reads from XDG_DATA_HOME: SupportDiagnostics.DefaultRoot
/// and the device keys) at a temporary folder for the whole run; the folder goes when the run ends.
/// </summary>
internal static class TestDataRoot
{
    /// <summary>
    /// A module initializer runs before any other code in the test assembly, so nothing can read
    /// the data root before it is redirected.
    /// </summary>
    [ModuleInitializer]
    internal static void Use()
    {
        // CreateTempSubdirectory adds a unique suffix to the prefix, so parallel runs do not share
        // a folder.
        var root = Directory.CreateTempSubdirectory("fenrinor-data-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        // IOException is swallowed so that a file still held open at exit does not fail shutdown;
        // the folder may then remain.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(root, true); } catch (IOException) { } };
    }
}

/// <summary>Answers every request from a function and keeps each request with its body.</summary>
internal sealed class FakeHandler(Func<HttpRequestMessage, string, HttpResponseMessage> answer) : HttpMessageHandler
{
    /// <summary>
    /// Keeps requests in arrival order; the tests index into it and check the sequence of paths.
    /// </summary>
    public List<(HttpRequestMessage Request, string Body)> Seen { get; } = [];

    public static HttpResponseMessage Reply(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The body is read before answer runs, so the answer function and the later assertions
        // both get the text; a request without content records "".
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct);
        Seen.Add((request, body));
        return answer(request, body);
    }
}

/// <summary>One test per job that rests on the Core services, through the first commit's code.</summary>
public sealed class ServicesJobsTests : IDisposable
{
    /// <summary>
    /// A new folder per test instance; Dispose removes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-services-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The .test domain is reserved, and all traffic goes to the handler, never to the network.
    /// </summary>
    internal static ApiClient Api(FakeHandler handler) => new(new Uri("https://backend.test/"), handler);

    /// <summary>A compact ES256 token, its two parts signed as the verifiers join them.</summary>
    internal static string Jws(ECDsa key, string header, string payload)
    {
        // Header and payload are base64url-encoded before signing, as a compact token carries
        // them.
        string h = Base64Url.Encode(Encoding.UTF8.GetBytes(header)), p = Base64Url.Encode(Encoding.UTF8.GetBytes(payload));
        // The signing input is both encoded parts joined by the verifiers' separator; P1363 format
        // gives the fixed r-then-s layout that ES256 signatures use.
        return h + "." + p + "." + Base64Url.Encode(key.SignData(Encoding.ASCII.GetBytes(h + App.Text.StringTable.bJ() + p), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
    }

    /// <summary>A token header with the ES256 algorithm, an empty type and the key id "", under the verifiers' own names.</summary>
    internal static string Header(params string[] names) =>
        JsonSerializer.Serialize(names.Distinct().ToDictionary(name => name, name => name == App.Text.StringTable.Lv() ? App.Text.StringTable.Il() : ""));

    /// <summary>
    /// An offer whose digest is well-formed hex of the right length but matches no file; only the
    /// manifest varies between tests.
    /// </summary>
    internal static DesktopReleaseInfo Offer(string manifest) => new()
    {
        Sequence = 9, Version = "2.0.0", Bytes = 4, Sha256 = new string('a', 64),
        Url = "https://backend.test/auto-download/9.zip", Manifest = manifest, Mirrors = ["https://mirror.test/auto/9.zip"],
    };

    [Fact]
    public async Task AutoUpdaterCheckFindsNoOfferWhenTheDocumentHasNoUpdateBlock()
    {
        var handler = new FakeHandler((_, _) => FakeHandler.Reply(HttpStatusCode.OK, """{"other":1}"""));
        using var api = Api(handler);

        // A document without an update block means no offer rather than an error.
        Assert.Null(await new AutoUpdater(api, Path.Combine(_dir, "staging")).CheckAsync(3));
        var (request, _) = Assert.Single(handler.Seen);
        Assert.Equal(HttpMethod.Get, request.Method);
        Assert.Equal("backend.test", request.RequestUri!.Host);
        // The check is one unauthenticated GET.
        Assert.Null(request.Headers.Authorization);
    }

    /// <summary>
    /// The download address is refused too (its table entries read empty), so the manifest check shows in the release
    /// keys it reads: without it the offer would be refused all the same, with no key read.
    /// </summary>
    [Fact]
    public async Task AutoUpdaterDownloadChecksTheOfferedManifestAgainstTheReleaseKeys()
    {
        var handler = new FakeHandler((_, _) => FakeHandler.Reply(HttpStatusCode.OK, "{}"));
        using var api = Api(handler);
        var staging = Path.Combine(_dir, "staging");
        var keyReads = 0;
        // The counter shows whether the key source is consulted; the empty dictionary means no key
        // can verify anything.
        var updater = new AutoUpdater(api, staging, () => { keyReads++; return new Dictionary<string, ECParameters>(); });

        // a.b.c has the three-part shape of a compact token, so it reaches the manifest check
        // rather than failing on shape.
        await Assert.ThrowsAsync<InvalidDataException>(() => updater.DownloadAsync(Offer("a.b.c")));
        // Exactly one key read: the manifest was checked once before the refusal.
        Assert.Equal(1, keyReads);
    }

    [Fact]
    public void AutoUpdaterApplyRefusesAStagedExecutableWhoseEmbeddedSignatureDoesNotVerify()
    {
        var installed = Path.Combine(_dir, "FenriNor.exe");
        File.WriteAllBytes(installed, [1, 2, 3]);
        var staged = Path.Combine(_dir, "staged.exe");
        var token = Encoding.UTF8.GetBytes("eyIiOiIifQ.e30.AAAA");
        // The staged file ends with the token, its length as four bytes in machine byte order and
        // the magic, so a reader works back from the end.
        File.WriteAllBytes(staged, [.. "new build"u8, .. token, .. BitConverter.GetBytes(token.Length), .. ReleaseVerifier.EmbeddedMagic]);

        Assert.Throws<InvalidDataException>(() => AutoUpdater.Apply(new StagedUpdate { Sequence = 9, Executable = staged, Signature = staged + ".sig" },
            installed, 1, null, Path.Combine(_dir, "archive")));
        // The installed executable is left untouched after the refusal.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(installed));
        // No file appears beside the two originals: nothing is retired or written into the folder.
        Assert.Equal(["FenriNor.exe", "staged.exe"], Directory.GetFiles(_dir).Select(Path.GetFileName).Order());
    }

    /// <summary>
    /// Retired files are named by the installed name and the retired marker, a table entry. The installed name has no
    /// extension, as an apphost's on Linux: the signature's extension, a table entry too, reads empty, so for
    /// "FenriNor.exe" the signature's prefix "FenriNor." would cover the executable's retired files as well.
    /// </summary>
    [Fact]
    public void AutoUpdaterCleanupRemovesRetiredFilesAndStagingFoldersUpToTheInstalledSequence()
    {
        var install = Directory.CreateDirectory(Path.Combine(_dir, "install")).FullName;
        var installed = Path.Combine(install, "FenriNor");
        // A retired file for sequence 1 sits next to an unrelated file that must survive.
        File.WriteAllBytes(installed + App.Text.StringTable.RetiredMarker() + "1", [2]);
        File.WriteAllBytes(Path.Combine(install, "other"), [3]);
        var staging = Path.Combine(_dir, "staging");
        // 3 and 5 are at or below the installed sequence, 7 is above it, and x5 is not a number.
        foreach (var name in new[] { "3", "5", "7", "x5" }) Directory.CreateDirectory(Path.Combine(staging, name));

        // Cleans both the install folder and the staging folder for sequence 5.
        AutoUpdater.CleanupAfterStart(installed, staging, 5);

        // Only the retired file goes; other files in the install folder stay.
        Assert.Equal(["other"], Directory.GetFiles(install).Select(Path.GetFileName));
        // A staging folder survives when its number exceeds 5 or its name is not a number.
        Assert.Equal(["7", "x5"], Directory.GetDirectories(staging).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void ReleaseVerificationRefusesUnsignedAndTamperedManifests()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The trust store holds the signing key's public half.
        var keys = new Dictionary<string, ECParameters> { [""] = key.ExportParameters(false) };
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var header = JsonSerializer.Serialize(new Dictionary<string, string> { [App.Text.StringTable.Lv()] = App.Text.StringTable.Il(), [App.Text.StringTable.LW()] = App.Text.StringTable.me(), [App.Text.StringTable.Lw()] = "" });
        var signed = Jws(key, header, "{\"\":" + now + ",\"schema\":2,\"release\":\"r\",\"sequence\":1,\"files\":{\"a\":{\"bytes\":1,\"sha256\":\"" + new string('a', 64) + "\"}}}");
        var parts = signed.Split('.');
        // The tampered token keeps the original header and signature but carries a different
        // payload, so the signature no longer covers what is read.
        var tampered = parts[0] + "." + Base64Url.Encode("""{"":1,"sequence":99}"""u8) + "." + parts[2];

        // Two parts only, an empty third part, and a tampered payload are each refused.
        foreach (var token in new[] { parts[0] + "." + parts[1], parts[0] + "." + parts[1] + ".", tampered })
            Assert.Throws<InvalidDataException>(() => ReleaseVerifier.Verify(token, "kind", keys));
    }

    [Fact]
    public void SupportBundleCreateWritesASanitizedZipWithItsManifest()
    {
        var root = Directory.CreateDirectory(Path.Combine(_dir, "data")).FullName;
        // The log carries a bearer token that must not reach the bundle.
        File.WriteAllText(Path.Combine(root, Names.Log), "login ok\nAuthorization: Bearer secret-token-1\n");
        SupportDiagnostics.SaveClients(root, [new SupportClientState(7, "acc", "Hero", "g1", "game", true, 3, 80, "", "ok")]);
        var executable = Path.Combine(_dir, "FenriNor.exe");
        File.WriteAllBytes(executable, [1, 2]);
        // The out folder does not exist yet, so Create has to make it.
        var output = Path.Combine(_dir, "out", "support.zip");

        // The image bytes start with BM, and it is exported as images/1.bmp.
        var export = SupportBundle.Create(output, root, executable, null, "it broke", [new SupportImage("shot", [0x42, 0x4d, 1])]);

        using var zip = ZipFile.OpenRead(output);
        var names = zip.Entries.Select(e => e.FullName).ToList();
        // export.Files counts every entry written, the manifest included.
        Assert.Equal(export.Files, names.Count);
        // Entries are written in this fixed order, with the manifest last.
        Assert.Equal(["environment.json", "desktop/" + Names.Log, "bridge-session.json", "windows/application-events.json", "user-description.txt", "images/1.bmp", "privacy.txt", "manifest.json"], names);
        string Text(string name) { using var reader = new StreamReader(zip.GetEntry(name)!.Open()); return reader.ReadToEnd(); }
        // The log is exported, but with the token's value removed.
        Assert.DoesNotContain("secret-token-1", Text("desktop/" + Names.Log));
        Assert.Contains("Hero", Text("bridge-session.json"));
        using var environment = JsonDocument.Parse(Text("environment.json"));
        // The executable here is two bytes with no signature, so the integrity block reports it as
        // unverified.
        Assert.False(environment.RootElement.GetProperty("integrity").GetProperty("verified").GetBoolean());
        using var manifest = JsonDocument.Parse(Text("manifest.json"));
        // The manifest lists every entry except itself.
        Assert.Equal(names.Count - 1, manifest.RootElement.GetProperty("entries").GetArrayLength());
        Assert.True(manifest.RootElement.GetProperty("complete").GetBoolean());
        // No temporary file is left in the output folder.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(output)!, "*.tmp"));
    }

    [Fact]
    public void SupportBundleCreateRemovesTheExportedLogsOfItsRootOnceAsked()
    {
        var root = Directory.CreateDirectory(Path.Combine(_dir, "data")).FullName;
        File.WriteAllText(Path.Combine(root, Names.Log), "login ok\n");
        // Both logs are exported under desktop/ and then removed from the root.
        File.WriteAllText(Path.Combine(root, "ClientBridge.log"), "bridge up\n");
        SupportDiagnostics.SaveClients(root, []);
        var executable = Path.Combine(_dir, "FenriNor.exe");
        File.WriteAllBytes(executable, [1, 2]);
        var output = Path.Combine(_dir, "support.zip");

        SupportBundle.Create(output, root, executable, removeAfterExport: true);

        using var zip = ZipFile.OpenRead(output);
        Assert.NotNull(zip.GetEntry("desktop/ClientBridge.log"));
        // Only the session file stays in the root.
        Assert.Equal(["bridge-session.json"], Directory.GetFiles(root).Select(Path.GetFileName));
    }

    [Fact]
    public async Task BugReportUploadSendsTheReportEveryPartAndComplete()
    {
        var id = new string('c', 32);
        var handler = new FakeHandler((request, _) => FakeHandler.Reply(HttpStatusCode.OK,
            request.RequestUri!.AbsolutePath == "/api/Bug/Report" ? $$$"""{"ok":true,"data":{"Guid":"{{{id}}}","ChunkSize":4096}}""" : """{"ok":true}"""));
        using var api = Api(handler);
        // 10000 bytes starting with PK, the zip signature, so it is accepted as a log.
        byte[] log = [(byte)'P', (byte)'K', .. new byte[9998]];
        var prepared = BugReportUpload.Prepare(" broken ", [new BugUploadFile("log", "x.zip", log)]);
        var progress = new List<double>();

        // The surrounding spaces in the description are trimmed before sending.
        var uploadId = await BugReportUpload.SendAsync(api, null, " broken ", prepared, "g1", "Hero", "1.2", new SyncProgress(progress.Add));

        Assert.Equal(id, uploadId);
        // 10000 bytes in 4096-byte chunks make three parts (4096, 4096, 1808), between one report
        // and one complete.
        Assert.Equal(["/api/Bug/Report", "/api/Bug/UploadPart", "/api/Bug/UploadPart", "/api/Bug/UploadPart", "/api/Bug/UploadComplete"],
            handler.Seen.Select(s => s.Request.RequestUri!.AbsolutePath));
        using var report = JsonDocument.Parse(handler.Seen[0].Body);
        Assert.Equal("broken", report.RootElement.GetProperty("description").GetString());
        // The report announces each file's SHA-256 as lowercase hex before any part is sent.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(log)).ToLowerInvariant(), report.RootElement.GetProperty("files")[0].GetProperty("sha256").GetString());
        var parts = handler.Seen.Skip(1).Take(3).Select(s => JsonDocument.Parse(s.Body).RootElement).ToList();
        Assert.Equal([0, 4096, 8192], parts.Select(p => p.GetProperty("offset").GetInt32()));
        // The decoded parts joined in order rebuild the log exactly.
        Assert.Equal(log, parts.SelectMany(p => Convert.FromBase64String(p.GetProperty("data").GetString()!)));
        // Progress ends at 1.0 once every part has been sent.
        Assert.Equal(1.0, progress[^1]);
        Assert.Contains(id, handler.Seen[^1].Body);
    }

    [Fact]
    public void BugReportPrepareRefusesAnOversizedScreenshotOrLogAndAnUnsupportedKind()
    {
        // The 8-byte PNG signature plus MaxImageBytes - 7 bytes comes to one byte over the limit.
        byte[] png = [137, 80, 78, 71, 13, 10, 26, 10, .. new byte[BugReportUpload.MaxImageBytes - 7]];
        // Two bytes of PK plus MaxLogBytes - 1 is again one byte over.
        byte[] zip = [(byte)'P', (byte)'K', .. new byte[BugReportUpload.MaxLogBytes - 1]];

        Assert.Throws<ArgumentException>(() => BugReportUpload.Prepare("broken", [new BugUploadFile("image", "shot.png", png)]));
        Assert.Throws<ArgumentException>(() => BugReportUpload.Prepare("broken", [new BugUploadFile("log", "logs.zip", zip)]));
        // Only image and log kinds are accepted.
        Assert.Throws<ArgumentException>(() => BugReportUpload.Prepare("broken", [new BugUploadFile("video", "clip.mp4", [1, 2])]));
    }

    /// <summary>
    /// Progress&lt;T&gt; posts reports through a synchronization context, so values could arrive
    /// after the assertions; this reporter records each value at once.
    /// </summary>
    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        public void Report(double value) => report(value);
    }

    [Fact]
    public void LocalStoreRoundTripsThroughANewStoreOnTheSameRoot()
    {
        var root = Path.Combine(_dir, "store");
        // Every save goes through this store, and every load through a second store on the same
        // root, so the data must come from disk.
        var store = new LocalStore(root);
        var session = new AuthSession { SecurityVersion = 2, AccessToken = "a", RefreshToken = "r", Account = new AccountInfo { Id = 7, Name = "acc", Enabled = true, Characters = [new CharacterInfo("g1", 80)], Policies = { ["p"] = new AccountPolicy(true) } } };
        store.SaveSessions([session]);
        store.SaveCloudRevision("acc", "g1", 12);
        store.SaveProfile("acc", "g1", new AutoProfile { Radius = 44 });
        // The account name contains path segments and the guid a colon; the draft must still be
        // stored under this exact pair.
        store.SaveDraftSettings("x/../acc", "g:1", new() { ["k"] = "v" });
        var settings = store.LoadSettings();
        settings.DeviceKeyMode = DeviceIdentity.SoftwareStorage;
        settings.KnownAccounts.Add("acc");
        store.SaveSettings(settings);
        store.AppendDiagnostic("note");

        // A fresh instance that holds no state from the first store.
        var again = new LocalStore(root);
        var loaded = Assert.Single(again.LoadSessions());
        Assert.Equal(("acc", 80, true), (loaded.Account.Name, loaded.Account.Characters[0].Level, loaded.Account.Policies["p"].IsVip));
        Assert.Equal(12, again.LoadCloudRevision("acc", "g1"));
        // An unsaved character reads as revision 0 rather than throwing.
        Assert.Equal(0, again.LoadCloudRevision("acc", "g2"));
        Assert.Equal(44, again.LoadProfile("acc", "g1").Radius);
        Assert.Equal("v", again.LoadDraftSettings("x/../acc", "g:1")["k"]);
        // The segments in x/../acc are not resolved, so the plain acc account sees no draft.
        Assert.Empty(again.LoadDraftSettings("acc", "g:1"));
        Assert.Equal((DeviceIdentity.SoftwareStorage, "acc"), (again.LoadSettings().DeviceKeyMode, again.LoadSettings().KnownAccounts.Single()));
        // The diagnostic is appended to the log as a single line ending with the text.
        Assert.EndsWith("note", File.ReadAllLines(Path.Combine(root, Names.Log)).Single());
        again.ForgetSession();
        Assert.Empty(again.LoadSessions());
        // No temporary file remains anywhere under the root after the saves.
        Assert.Empty(Directory.GetFiles(root, "*.tmp", SearchOption.AllDirectories));
    }

    [Fact]
    public void PermitVerifierRefusesAPermitUnderAKeyIdTheTrustStoreDoesNotHold()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The token is signed by a key made only for this test.
        var token = Jws(key, Header(App.Text.StringTable.Lv(), App.Text.StringTable.LW(), App.Text.StringTable.Lw()), "{}");

        // The trust dictionary is empty, so no key id can match.
        Assert.Throws<InvalidDataException>(() => new PermitVerifier().Verify(token, "", "", new Dictionary<string, string>()));
    }

    /// <summary>
    /// The profile's entry name is a table entry, which reads empty, and no zip entry has an empty name: every package is
    /// refused as it opens, so EnsureAsync cannot run here.
    /// </summary>
    [Fact]
    public void ClientPackageRefusesEveryPackageAsItsProfileEntryNameReadsEmpty()
    {
        using var stream = new MemoryStream();
        // leaveOpen keeps the stream usable, and disposing the archive first writes its central
        // directory before the stream is rewound and read.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry("profile.json").Open()))
            writer.Write("""{"project":"","scripts":[]}""");
        stream.Position = 0;

        // The constructor refuses the package as it opens it.
        Assert.Throws<InvalidDataException>(() => new ClientPackage(stream));
    }

    [Fact]
    public void GameCredentialsRefuseAPasswordOutsidePrintableAsciiBeforeSealingIt()
    {
        using var credentials = new GameCredentials(_dir);

        // A password with a space is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => credentials.Set("acc", "pass word", true));
    }
}
