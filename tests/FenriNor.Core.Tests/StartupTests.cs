/*
 * Checks the Core decisions the window's start-up rests on, using files on disk. Each test writes
 * a small file under its own temporary folder at the path the code reads, then calls the decision
 * method and asserts on the state, null or exception it returns. WriteAt builds those paths from
 * the same StringTable entries the code uses, so the tests follow the code to wherever it looks.
 */
using App.Text;

namespace FenriNor.Core.Tests;

/// <summary>The Core rules the window's start-up and client-status paths rest on.</summary>
public sealed class StartupTests : IDisposable
{
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-startup-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Writes a file where the code reads it: under the given folder at the given table entries.</summary>
    private static void WriteAt(string folder, string text, params string[] entries)
    {
        // The collection expression puts the folder in front of the entries, so Path.Combine gets
        // one array of parts.
        var path = Path.Combine([folder, .. entries]);
        // Creating the parent folder first lets entries that are several levels deep be written.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>The live-release check of the client status blocks the client only when the recorded release differs.</summary>
    [Theory]
    [InlineData("""{"release":"1.2.3"}""", ClientUpdateState.UpToDate)]
    [InlineData("""{"release":"1.2.2"}""", ClientUpdateState.Blocked)]
    [InlineData("""{"release":7}""", ClientUpdateState.FetchFailed)]
    [InlineData("""{"release":""", ClientUpdateState.FetchFailed)]
    public void ClientUpdateCheckComparesTheRecordedReleaseWithTheLiveOne(string state, ClientUpdateState expected)
    {
        // Only a release equal to "1.2.3" is UpToDate and a different string is Blocked, while a
        // number or cut-off JSON gives FetchFailed, so a state file that cannot be read never
        // blocks the client.
        var root = Path.Combine(_dir, "client");
        WriteAt(root, state, StringTable.gs(), StringTable.Hf());

        Assert.Equal(expected, ClientUpdateCheck.Evaluate(root, "1.2.3"));
    }

    [Fact]
    public void ClientUpdateCheckDoesNotBlockWithoutALiveReleaseOrAnInstallRecord()
    {
        var root = Path.Combine(_dir, "client");
        WriteAt(root, """{"release":"1.2.2"}""", StringTable.gs(), StringTable.Hf());

        // A record that would block against a live release of "1.2.3" gives FetchFailed when the
        // live release is null.
        Assert.Equal(ClientUpdateState.FetchFailed, ClientUpdateCheck.Evaluate(root, null));
        // A root with no install record also gives FetchFailed from Compare.
        Assert.Equal(ClientUpdateState.FetchFailed, ClientUpdateCheck.Compare(Path.Combine(_dir, "missing"), "1.2.3"));
    }

    [Fact]
    public void ClientCompatibilityFallsBackToTheBundledPackageOnlyWithoutACache()
    {
        var calls = 0;
        // The local function counts how often the bundled fallback is asked for and returns null,
        // which Select passes through.
        ClientPackage Bundled() { calls++; return null!; }
        var fresh = Path.Combine(_dir, "fresh");
        var broken = Path.Combine(_dir, "broken");
        var empty = Path.Combine(_dir, "empty");
        WriteAt(broken, "{", StringTable.EK());
        WriteAt(empty, "null", StringTable.EK());

        // With no cache file, Select falls back to Bundled, which makes calls 1.
        Assert.Null(new ClientCompatibility(fresh).Select(_dir, Bundled));
        Assert.Throws<InvalidDataException>(() => new ClientCompatibility(broken).Select(_dir, Bundled));
        var unverified = new ClientCompatibility(empty);
        Assert.Throws<InvalidDataException>(() => unverified.Select(_dir, Bundled));
        // The broken cache and the cache holding "null" both throw without falling back, so calls
        // stays at 1.
        Assert.Equal(1, calls);
    }

    /// <summary>Find goes on to the running clients past a launcher setting it cannot read.</summary>
    [Fact]
    public void ClientLocatorSkipsAMissingOrMalformedLauncherSetting()
    {
        var malformed = Path.Combine(_dir, "launcher.json");
        File.WriteAllText(malformed, "{");

        Assert.Null(ClientLocator.FromLauncher(Path.Combine(_dir, "missing.json")));
        // A launcher setting that cannot be parsed gives null, the same as a missing one, instead
        // of throwing.
        Assert.Null(ClientLocator.FromLauncher(malformed));
    }

    [Fact]
    public void SkillIconCatalogLoadRefusesABlankClientRoot() =>
        Assert.Throws<ArgumentException>(() => SkillIconCatalog.Load(" "));
}
