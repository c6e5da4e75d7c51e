using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Nodes;

namespace FenriNor.Core.Tests;

/// <summary>Runs the in-game bridge stand-in (stubs/GameBridge) once for the class on the sample file shipped beside it, its acks marked done.</summary>
public sealed class BridgeProcess : IDisposable
{
    private static readonly string Dll = typeof(BridgeProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "GameBridgeDll").Value!;
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"bridge-{Guid.NewGuid():N}.json");
    private readonly Process _process;

    public BridgeProcess()
    {
        var document = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Dll)!, "snapshot.json")))!.AsObject();
        document["Snapshot"]!["AckStatus"] = "done";
        File.WriteAllText(_file, document.ToJsonString());
        _process = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", [Dll, _file]) { RedirectStandardOutput = true })!;
        // The stand-in prints one line once its pipe is listening; one snapshot then warms it up, as a
        // probe waits at most a second.
        Assert.NotNull(_process.StandardOutput.ReadLine());
        new GameBridge().SnapshotAsync(Pid, default).GetAwaiter().GetResult();
    }

    public int Pid => _process.Id;

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
        File.Delete(_file);
    }
}

public sealed class BridgeTests(BridgeProcess bridge) : IClassFixture<BridgeProcess>
{
    private readonly GameBridge _client = new();

    [Fact]
    public async Task HelloAsync_AcceptsTheBridgeIdentity()
    {
        var info = await SecurityRuntime.HelloAsync(bridge.Pid);
        Assert.Equal(bridge.Pid, info.Pid);
        Assert.Equal(32, info.OwnerNonce.Length);
    }

    [Fact]
    public async Task HelloAsync_TimesOutWhereNoBridgeServes()
    {
        await Assert.ThrowsAsync<TimeoutException>(() => SecurityRuntime.HelloAsync(Environment.ProcessId));
    }

    /// <summary>Sends as the app's WaitForSnapshotAsync does: poll every 150 ms until the ack or the deadline.</summary>
    [Fact]
    public async Task Request_IsAcknowledgedInALaterSnapshot()
    {
        var snapshot = await _client.SnapshotAsync(bridge.Pid, default);
        var action = BridgeAction.Move(1, 2, snapshot.Scene);
        var request = BridgeRequest.Create(snapshot, action, snapshot.Bridge!.Sequence + 1, Environment.TickCount64);
        await _client.SendApiAsync(bridge.Pid, request, default);
        while (snapshot.AckId != request.Id)
        {
            Assert.True(Environment.TickCount64 <= request.Deadline, "no acknowledgement before the deadline");
            await Task.Delay(150);
            snapshot = await _client.SnapshotAsync(bridge.Pid, default);
        }
        Assert.Equal("done", snapshot.AckStatus);
    }

    [Fact]
    public async Task ProbeMany_LeavesAClientWithoutABridgeWithoutSnapshot()
    {
        var probes = await _client.ProbeManyAsync([bridge.Pid, Environment.ProcessId], new HashSet<string>(), default, new HashSet<string>(), new HashSet<int>());
        Assert.NotNull(probes.Single(probe => probe.Pid == bridge.Pid).Snapshot);
        Assert.Null(probes.Single(probe => probe.Pid == Environment.ProcessId).Snapshot);
    }

    [Fact]
    public async Task LoginState_DecodesTheRolesOfTheLoginScreen()
    {
        using var timeout = new CancellationTokenSource(500);
        var state = await _client.LoginStateAsync(bridge.Pid, timeout.Token, false);
        Assert.Equal(bridge.Pid, state.Pid);
        Assert.Equal("Stand-in", state.Roles.Single().DisplayName);
    }
}
