namespace FenriNor.Core.Tests;

/// <summary>The Core rules the window's start-up and client-status paths rest on.</summary>
public sealed class StartupTests : IDisposable
{
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-startup-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The live-release check of the client status blocks the client only when the recorded
    /// release differs. The install-state file's folder and name come from the table, which reads
    /// empty in this build, so the state file is the client root itself.
    /// </summary>
    [Theory]
    [InlineData("""{"release":"1.2.3"}""", ClientUpdateState.UpToDate)]
    [InlineData("""{"release":"1.2.2"}""", ClientUpdateState.Blocked)]
    [InlineData("""{"release":7}""", ClientUpdateState.FetchFailed)]
    [InlineData("""{"release":""", ClientUpdateState.FetchFailed)]
    public void ClientUpdateCheckComparesTheRecordedReleaseWithTheLiveOne(string state, ClientUpdateState expected)
    {
        var root = Path.Combine(_dir, "install-state.json");
        File.WriteAllText(root, state);

        Assert.Equal(expected, ClientUpdateCheck.Evaluate(root, "1.2.3"));
    }

    [Fact]
    public void ClientUpdateCheckDoesNotBlockWithoutALiveReleaseOrAnInstallRecord()
    {
        var root = Path.Combine(_dir, "install-state.json");
        File.WriteAllText(root, """{"release":"1.2.2"}""");

        Assert.Equal(ClientUpdateState.FetchFailed, ClientUpdateCheck.Evaluate(root, null));
        Assert.Equal(ClientUpdateState.FetchFailed, ClientUpdateCheck.Compare(Path.Combine(_dir, "missing"), "1.2.3"));
    }
}
