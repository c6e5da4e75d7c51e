using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// The channel into the bridge inside each game client: one named pipe per game process id (on
/// Linux .NET carries it over a Unix socket), one connection per exchange, one line of text out and
/// one line back. Verbs answer in text (OK, BUSY, ...); snapshots, login states and requests travel
/// as one-line JSON. A request is only delivered here; its result is the AckId/AckStatus of a later
/// snapshot.
/// </summary>
public sealed class GameBridge
{
    /// <summary>The pipe the bridge of game process <paramref name="pid"/> serves.</summary>
    public static string PipeName(int pid) => $"FenriNor.GameBridge.{pid}";

    /// <summary>
    /// Sends one line to the bridge in process <paramref name="pid"/> and returns its one-line reply.
    /// A bridge that does not accept within 2 s or answer within 5 s gives TimeoutException.
    /// </summary>
    public static async Task<string> ExchangeAsync(int pid, string command, CancellationToken ct = default)
    {
        if (command.AsSpan().IndexOfAny('\r', '\n') >= 0) throw new ArgumentException("A bridge command is one line.", nameof(command));
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(5000);
        try
        {
            await using var pipe = new NamedPipeClientStream(".", PipeName(pid), PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(2000, limit.Token).ConfigureAwait(false);
            using var reader = new StreamReader(pipe, Encoding.UTF8, false, 4096, true);
            await using var writer = new StreamWriter(pipe, new UTF8Encoding(false), 4096, true);
            await writer.WriteAsync((command + "\n").AsMemory(), limit.Token).ConfigureAwait(false);
            await writer.FlushAsync(limit.Token).ConfigureAwait(false);
            return await reader.ReadLineAsync(limit.Token).ConfigureAwait(false) ?? throw new IOException("The game bridge closed the channel without a reply.");
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new TimeoutException("The game bridge did not answer in time.");
        }
    }

    /// <summary>Ids of the running processes whose executable lies inside the install at <paramref name="clientRoot"/>.</summary>
    public static IEnumerable<int> Discover(string clientRoot)
    {
        if (string.IsNullOrWhiteSpace(clientRoot)) return [];
        var root = Path.GetFullPath(clientRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var found = new List<int>();
        foreach (var process in Process.GetProcesses())
            using (process)
                try
                {
                    if (process.Id != Environment.ProcessId && process.MainModule?.FileName is { } file && file.StartsWith(root, StringComparison.OrdinalIgnoreCase)) found.Add(process.Id);
                }
                catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException) { }
        return found;
    }

    public async Task<GameSnapshot> SnapshotAsync(int pid, CancellationToken ct) =>
        Read<GameSnapshot>(await ExchangeAsync(pid, "SNAPSHOT", ct).ConfigureAwait(false));

    /// <summary>Delivers a request; the bridge acknowledges it in a later snapshot (AckId = request.Id).</summary>
    public async Task SendApiAsync(int pid, BridgeRequest request, CancellationToken ct) =>
        Expect(await ExchangeAsync(pid, "API " + JsonSerializer.Serialize(request, ApiClient.Json), ct).ConfigureAwait(false));

    /// <summary>
    /// Sends a named command to the character of <paramref name="snapshot"/> and returns the ack id
    /// a later snapshot reports for it.
    /// </summary>
    public async Task<string> CommandAsync(GameSnapshot snapshot, string command, string? argument, CancellationToken ct)
    {
        var id = Guid.NewGuid().ToString("N");
        Expect(await ExchangeAsync(snapshot.Pid, "COMMAND " + JsonSerializer.Serialize(new BridgeCommand(id, snapshot.Guid, command, argument), ApiClient.Json), ct).ConfigureAwait(false));
        return id;
    }

    /// <summary>The in-game login state machine; <paramref name="reset"/> is passed to the bridge as is.</summary>
    public async Task<GameLoginState> LoginStateAsync(int pid, CancellationToken ct, bool reset) =>
        Read<GameLoginState>(await ExchangeAsync(pid, reset ? "LOGIN 1" : "LOGIN 0", ct).ConfigureAwait(false));

    public async Task StopLoginAsync(int pid, CancellationToken ct) =>
        Expect(await ExchangeAsync(pid, "STOPLOGIN", ct).ConfigureAwait(false));

    /// <summary>
    /// Probes every client at once. Each bridge is told whether this app holds a live permit for it
    /// and which characters and accounts are signed in, and answers its snapshot; a client that does
    /// not answer within a second comes back with a null snapshot.
    /// </summary>
    public async Task<IReadOnlyList<BridgeProbe>> ProbeManyAsync(IReadOnlyList<int> pids, ISet<string> characterGuids, CancellationToken ct, ISet<string> readyAccounts, IReadOnlySet<int> activePids)
    {
        async Task<BridgeProbe> ProbeAsync(int pid)
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(1000);
            try
            {
                var context = JsonSerializer.Serialize(new { Active = activePids.Contains(pid), Characters = characterGuids, Accounts = readyAccounts }, ApiClient.Json);
                return new(pid, Read<GameSnapshot>(await ExchangeAsync(pid, "PROBE " + context, limit.Token).ConfigureAwait(false)));
            }
            catch (Exception error) when (!ct.IsCancellationRequested && error is IOException or TimeoutException or OperationCanceledException or JsonException or InvalidDataException)
            {
                return new(pid, null);
            }
        }
        return await Task.WhenAll(pids.Select(ProbeAsync)).ConfigureAwait(false);
    }

    private static T Read<T>(string reply) where T : class =>
        JsonSerializer.Deserialize<T>(reply, ApiClient.Json) ?? throw new InvalidDataException("The game bridge returned an empty " + typeof(T).Name + ".");

    private static void Expect(string reply)
    {
        if (reply != Permit.ReplyOk) throw new IOException("The game bridge refused: " + reply);
    }

    /// <summary>A named command on the wire; the bridge acknowledges <see cref="Id"/> for character <see cref="Guid"/>.</summary>
    public sealed record BridgeCommand(string Id, string Guid, string Command, string? Argument);
}
