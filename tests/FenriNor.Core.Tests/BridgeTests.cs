using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;

namespace FenriNor.Core.Tests;

/// <summary>Runs the in-game bridge stand-in (stubs/GameBridge) once for the class on the sample file shipped beside it, as the README starts it.</summary>
public sealed class BridgeProcess : IDisposable
{
    private static readonly string Dll = typeof(BridgeProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "GameBridgeDll").Value!;
    private readonly Process _process;

    public BridgeProcess()
    {
        _process = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", [Dll, Path.Combine(Path.GetDirectoryName(Dll)!, "snapshot.json")]) { RedirectStandardOutput = true })!;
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
    }
}

public sealed class BridgeTests(BridgeProcess bridge) : IClassFixture<BridgeProcess>
{
    private readonly GameBridge _client = new();

    [Fact]
    public async Task HelloAsync_AcceptsTheBridgeIdentity() => await SecurityRuntime.HelloAsync(bridge.Pid);

    /// <summary>
    /// A bridge that accepts the connection but never answers: ExchangeAsync's own limit turns into a timeout, the
    /// caller's cancel stays a cancel. (Where no bridge serves, the framework's connect times out by itself.)
    /// </summary>
    [Fact]
    public async Task Exchange_TimesOutOnABridgeThatNeverAnswersAndLeavesTheCallersCancelACancel()
    {
        var name = GameBridge.PipeName(Environment.ProcessId);
        await using NamedPipeServerStream first = new(name, PipeDirection.InOut, 2, PipeTransmissionMode.Byte, PipeOptions.Asynchronous),
            second = new(name, PipeDirection.InOut, 2, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var accepted = Task.WhenAll(first.WaitForConnectionAsync(), second.WaitForConnectionAsync());
        using var cancel = new CancellationTokenSource(300);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => GameBridge.ExchangeAsync(Environment.ProcessId, "HELLO", cancel.Token));
        await Assert.ThrowsAsync<TimeoutException>(() => GameBridge.ExchangeAsync(Environment.ProcessId, "HELLO"));
        Assert.True(accepted.IsCompletedSuccessfully);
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

    /// <summary>As the window stops a client's login, then sends a character a command and waits for its ack id.</summary>
    [Fact]
    public async Task StopLoginAndCommand_AreTakenAndTheCommandIsAcknowledgedUnderTheIdItReturns()
    {
        await _client.StopLoginAsync(bridge.Pid, default);
        var id = await _client.CommandAsync(await _client.SnapshotAsync(bridge.Pid, default), "Stop", null, default);

        Assert.Equal(id, (await _client.SnapshotAsync(bridge.Pid, default)).AckId);
    }
}
