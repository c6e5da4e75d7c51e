// Stand-in for the bridge inside each game client (the native bridge that the patched client DLL and
// scripts run in the game process), so that GameBridge and the code above it run here against a real
// pipe. It serves GameBridge's pipe for its own process id and answers every line GameBridge sends
// from the snapshot file given on its command line, read again on each request:
//   { "Snapshot": <GameSnapshot>, "Login": <GameLoginState> }
// Its own pid, a fresh bridge clock and the last acknowledged request are written over the file's
// snapshot: a request or command it accepts is acknowledged in the next snapshot (AckId = its id,
// AckStatus = the file's AckStatus, Bridge.Sequence = the request's sequence). STOPLOGIN stops the served
// login: from then on the login state is no longer auto-owned nor armed to pick a role.
// It holds no licence key and verifies nothing: CLOCKPROOF, PERMIT and BIND are always refused, so a
// permit chain never completes against it.
// Start: dotnet run --project stubs/GameBridge -- stubs/GameBridge/snapshot.json
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using FenriNor.Core;

if (args.Length != 1) { Console.Error.WriteLine("Usage: GameBridge <snapshot.json>"); return 2; }
var file = Path.GetFullPath(args[0]);
var pid = Environment.ProcessId;
using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
var point = key.ExportParameters(false).Q;
var jwk = new Dictionary<string, string> { ["kty"] = "EC", ["crv"] = "P-256", ["x"] = System.Buffers.Text.Base64Url.EncodeToString(point.X), ["y"] = System.Buffers.Text.Base64Url.EncodeToString(point.Y) };
var bridgeId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
var ownerNonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
var gate = new object();
string? ackId = null; // the last request or command acknowledged
long sequence = 0;    // the highest request sequence accepted
var loginStopped = false;

JsonObject Document() => JsonNode.Parse(File.ReadAllText(file))!.AsObject();
string Line(object value) => JsonSerializer.SerializeToNode(value, ApiClient.Json)!.ToJsonString();

GameSnapshot Snapshot()
{
    var snapshot = Document()["Snapshot"].Deserialize<GameSnapshot>(ApiClient.Json) ?? throw new InvalidDataException("The file has no Snapshot.");
    lock (gate)
        return snapshot with
        {
            Pid = pid,
            AckId = ackId ?? snapshot.AckId,
            Bridge = snapshot.Bridge is null ? null : snapshot.Bridge with { Time = Environment.TickCount64, Sequence = Math.Max(snapshot.Bridge.Sequence, sequence) },
        };
}

string Hello() => Line(new BridgeSecurityInfo(3, pid, bridgeId, string.Empty, ownerNonce, jwk, DeviceIdentity.Thumbprint(jwk),
    string.Empty, string.Empty, string.Empty, 0, false, Attestation: FenriNorEnvironment.StrongAttestation));

string Login()
{
    var state = Document()["Login"] is JsonObject login
        ? login.Deserialize<GameLoginState>(ApiClient.Json)! with { Pid = pid }
        : new GameLoginState(1, pid, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, []);
    lock (gate) return Line(loginStopped ? state with { AutoOwned = false, RoleAutoArmed = false } : state);
}

string StopLogin()
{
    lock (gate) loginStopped = true;
    return Permit.ReplyOk;
}

string Request(string json)
{
    var request = JsonSerializer.Deserialize<BridgeRequest>(json, ApiClient.Json) ?? throw new InvalidDataException("Empty request.");
    var snapshot = Snapshot();
    lock (gate)
    {
        // A resend of the request already acknowledged is answered again and changes nothing.
        if (request.Id == ackId) return Permit.ReplyOk;
        if (snapshot.Bridge is null || request.Guid != snapshot.Guid || request.Epoch != snapshot.Bridge.Epoch
            || request.Sequence <= snapshot.Bridge.Sequence || request.Deadline < Environment.TickCount64) return "REFUSED";
        ackId = request.Id;
        sequence = request.Sequence;
        return Permit.ReplyOk;
    }
}

string Command(string json)
{
    var command = JsonSerializer.Deserialize<GameBridge.BridgeCommand>(json, ApiClient.Json) ?? throw new InvalidDataException("Empty command.");
    if (command.Guid != Snapshot().Guid) return "REFUSED";
    lock (gate) ackId = command.Id;
    return Permit.ReplyOk;
}

string Answer(string line)
{
    var space = line.IndexOf(' ');
    var (verb, rest) = space < 0 ? (line, string.Empty) : (line[..space], line[(space + 1)..]);
    return verb switch
    {
        "HELLO" => Hello(),
        "CLOCK" => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        "CLOCKPROOF" or "PERMIT" or "BIND" => "REFUSED",
        "SNAPSHOT" or "PROBE" => Line(Snapshot()),
        "API" => Request(rest),
        "COMMAND" => Command(rest),
        "LOGIN" => Login(),
        "STOPLOGIN" => StopLogin(),
        _ => "UNKNOWN " + verb,
    };
}

async Task ServeAsync(NamedPipeServerStream pipe)
{
    await using (pipe)
        try
        {
            using var reader = new StreamReader(pipe, Encoding.UTF8, false, 4096, true);
            await using var writer = new StreamWriter(pipe, new UTF8Encoding(false), 4096, true);
            if (await reader.ReadLineAsync() is not { } line) return;
            string reply;
            try { reply = Answer(line); }
            catch (Exception error) when (error is JsonException or IOException or InvalidDataException or InvalidOperationException or UnauthorizedAccessException)
            { reply = "ERROR " + error.Message.ReplaceLineEndings(" "); }
            await writer.WriteAsync(reply + "\n");
            await writer.FlushAsync();
        }
        catch (IOException) { }
}

var server = new NamedPipeServerStream(GameBridge.PipeName(pid), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
Console.WriteLine($"GameBridge stand-in: pid {pid}, pipe {GameBridge.PipeName(pid)}, file {file}");
while (true)
{
    await server.WaitForConnectionAsync();
    var connected = server;
    _ = Task.Run(() => ServeAsync(connected));
    server = new NamedPipeServerStream(GameBridge.PipeName(pid), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
}
