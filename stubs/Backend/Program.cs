// Stand-in for the FenriNor backend server (sign-in and sessions, cloud profiles, each account's mission
// catalog from the accounts file, bug-report upload, launch slot release), so that ApiClient and the code above
// it run here against a real HTTP server.
// Start: dotnet run --project stubs/Backend -- --port 5080 --accounts accounts.json --reports /tmp/fenrinor-bug-reports
// (dotnet run works in stubs/Backend, so relative paths start there; --port 0 takes a free port, and the address
// is logged as "Now listening on: ...").
// It holds and makes no key: licence, permit and signature calls (launch attestation, clock ticket, trust root)
// are always refused, and paths it does not know (signed update offer, compatibility catalog...) answer 404.
// Where the client tells errors apart by a code from its hidden string table, this stand-in answers the HTTP
// status with a code of its own. Tokens, sessions, profiles and uploads live in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration["port"] ?? "5080"}");
var accountsFile = builder.Configuration["accounts"] ?? throw new ArgumentException("--accounts <file> is required.");
var reportsFolder = builder.Configuration["reports"] ?? throw new ArgumentException("--reports <folder> is required.");
var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(accountsFile), JsonSerializerOptions.Web)!;
var sessions = new ConcurrentDictionary<string, Session>(); // access token -> session
var profiles = new Dictionary<string, (int Revision, JsonElement Profile)>();
var uploads = new ConcurrentDictionary<string, Upload>();
var slots = new ConcurrentDictionary<string, string>(accounts.SelectMany(a => (a.Slots ?? []).Select(s => KeyValuePair.Create(s, a.Name))));
var app = builder.Build();

IResult Ok(object? data) => Results.Json(new { ok = true, data });
IResult Error(int status, string code, string message) => Results.Json(new { ok = false, code, message }, statusCode: status);
IResult Denied() => Error(401, "unauthorized", "Sign in first.");
Session? Caller(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && sessions.TryGetValue(header[7..], out var session) ? session : null;
}
IResult NewSession(Account account)
{
    var session = new Session(account, Token(), Token());
    sessions[session.AccessToken] = session;
    var info = new { id = accounts.IndexOf(account) + 1, name = account.Name, enabled = account.Enabled, gameStatus = account.GameStatus, characters = account.Characters, policies = account.Policies };
    return Ok(new { securityVersion = 2, accessToken = session.AccessToken, refreshToken = session.RefreshToken, account = info });
}
static string Token() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

app.MapPost("v1/auth/login", (LoginRequest body) =>
    accounts.Find(a => a.Name == body.Account && a.Password == body.Password) is { } account ? NewSession(account) : Error(401, "invalid_credentials", "Wrong account or password."));
app.MapPost("v1/auth/refresh", (RefreshRequest body) =>
{
    var old = sessions.Values.FirstOrDefault(s => s.RefreshToken == body.RefreshToken);
    return old != null && sessions.TryRemove(old.AccessToken, out _) ? NewSession(old.Account) : Error(401, "invalid_refresh_token", "Sign in again.");
});
app.MapPost("v1/auth/logout", (HttpRequest request) =>
    Caller(request) is { } session && sessions.TryRemove(session.AccessToken, out _) ? Results.Json(new { ok = true }) : Denied());

app.MapGet("v1/profiles/{characterGuid}", (string characterGuid, HttpRequest request) =>
{
    if (Caller(request) == null) return Denied();
    lock (profiles)
        return profiles.TryGetValue(characterGuid, out var stored) ? Ok(new { characterGuid, revision = stored.Revision, profile = stored.Profile }) : Error(404, "profile_not_found", "No profile stored for this character.");
});
app.MapPut("v1/profiles/{characterGuid}", (string characterGuid, ProfileSave body, HttpRequest request) =>
{
    if (Caller(request) == null) return Denied();
    lock (profiles)
    {
        var revision = profiles.TryGetValue(characterGuid, out var stored) ? stored.Revision : 0;
        if (body.Revision != revision)
            return Results.Json(new { ok = false, code = "revision_conflict", message = "The profile was changed elsewhere.", revision }, statusCode: 409);
        profiles[characterGuid] = (revision + 1, body.Profile.Clone());
        return Ok(new { characterGuid, revision = revision + 1, profile = body.Profile });
    }
});

// An account without "missions" has an empty catalog.
app.MapGet("v1/missions/catalog", (HttpRequest request) =>
    Caller(request) is { } session ? Ok(session.Account.Missions ?? JsonSerializer.SerializeToElement(new { })) : Denied());

app.MapPost("v1/launch/attest", () => Error(403, "attestation_refused", "This stand-in issues no launch permits."));
app.MapPost("v1/clock/ticket", () => Error(403, "clock_ticket_refused", "This stand-in issues no clock tickets."));
app.MapGet("v1/trust/root", () => Error(403, "trust_root_refused", "This stand-in holds no trust root."));
app.MapPost("v1/launch/release", (SlotRequest body, HttpRequest request) =>
    Caller(request) is not { } session ? Denied()
    : slots.TryGetValue(body.SlotId, out var owner) && owner == session.Account.Name && slots.TryRemove(body.SlotId, out _) ? Ok(new { slotId = body.SlotId })
    : Error(404, "slot_not_found", "No such launch slot."));

// The client reads "Guid" and "ChunkSize" with case-sensitive lookups, so these keys keep their case.
app.MapPost("api/Bug/Report", (BugReport body, HttpRequest request) =>
{
    if (Caller(request) == null) return Denied();
    var id = Guid.NewGuid().ToString("N");
    uploads[id] = new Upload(body, body.Files.Select(_ => new MemoryStream()).ToArray());
    return Ok(new Dictionary<string, object> { ["Guid"] = id, ["ChunkSize"] = 65536 });
});
app.MapPost("api/Bug/UploadPart", (BugPart body, HttpRequest request) =>
{
    if (Caller(request) == null) return Denied();
    if (!uploads.TryGetValue(body.UploadId, out var upload)) return Error(404, "upload_not_found", "No such upload.");
    var data = Convert.FromBase64String(body.Data);
    if (body.FileIndex < 0 || body.FileIndex >= upload.Parts.Length || body.Offset < 0 || body.Offset + data.Length > upload.Report.Files[body.FileIndex].Length)
        return Error(400, "part_out_of_range", "The part lies outside the announced file.");
    lock (upload)
    {
        upload.Parts[body.FileIndex].Position = body.Offset;
        upload.Parts[body.FileIndex].Write(data);
    }
    return Ok(new { received = data.Length });
});
app.MapPost("api/Bug/UploadComplete", (UploadRequest body, HttpRequest request) =>
{
    if (Caller(request) == null) return Denied();
    if (!uploads.TryGetValue(body.UploadId, out var upload)) return Error(404, "upload_not_found", "No such upload.");
    var files = upload.Report.Files;
    for (var i = 0; i < files.Length; i++)
        if (upload.Parts[i].Length != files[i].Length || Convert.ToHexStringLower(SHA256.HashData(upload.Parts[i].ToArray())) != files[i].Sha256)
            return Error(422, "file_mismatch", $"File {i} does not match its length or sha256.");
    var folder = Directory.CreateDirectory(Path.Combine(reportsFolder, body.UploadId)).FullName;
    for (var i = 0; i < files.Length; i++)
        File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(files[i].Name)), upload.Parts[i].ToArray());
    File.WriteAllText(Path.Combine(folder, "report.json"), JsonSerializer.Serialize(upload.Report, JsonSerializerOptions.Web));
    uploads.TryRemove(body.UploadId, out _);
    return Ok(new { uploadId = body.UploadId });
});

app.MapFallback(() => Error(404, "not_found", "This stand-in has no such path."));
app.Run();

sealed record Account(string Name, string Password, bool Enabled, string GameStatus, JsonElement Characters, JsonElement Policies, List<string>? Slots, JsonElement? Missions);
sealed record Session(Account Account, string AccessToken, string RefreshToken);
sealed record LoginRequest(string Account, string Password, string? DeviceId);
sealed record RefreshRequest(string RefreshToken, string? DeviceId);
sealed record ProfileSave(int Revision, JsonElement Profile);
sealed record SlotRequest(string SlotId);
sealed record BugFile(string Kind, string Name, long Length, string Sha256);
sealed record BugReport(string Description, string? CharacterGuid, string? CharacterName, string? Version, long? Sequence, string? ClientRelease, BugFile[] Files);
sealed record BugPart(string UploadId, int FileIndex, int Offset, string Data);
sealed record UploadRequest(string UploadId);
sealed record Upload(BugReport Report, MemoryStream[] Parts);
