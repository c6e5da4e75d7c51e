using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// JSON over HTTP to the FenriNor backend. The base address is the FENRINOR_API_URL environment
/// variable, or http://localhost:5080/ when it is unset; plain http is accepted only on loopback.
/// A reply is {"ok":true,"data":...}, unwrapped for every typed call; a non-2xx reply
/// {"ok":false,"code":...,"message":...} becomes an ApiException. Launch calls (v1/launch/...)
/// also carry X-Device-Signature: the device key's JWS (typ = method, ctx = path) over the body's
/// SHA-256, the device, machine and app-instance ids, the public JWK and the time.
/// </summary>
public sealed class ApiClient : IDisposable
{
    public static JsonSerializerOptions Json { get; } = new(JsonSerializerDefaults.Web);
    const int MaxReply = 4 << 20;
    readonly HttpClient http;
    DeviceIdentity? identity;
    TimeSpan? serverOffset;

    public ApiClient() : this(null, null)
    {
    }

    /// <summary>Null arguments mean the default address and a default handler.</summary>
    public ApiClient(Uri? baseAddress, HttpMessageHandler? handler)
    {
        baseAddress ??= new Uri(Environment.GetEnvironmentVariable("FENRINOR_API_URL") is { Length: > 0 } url ? url : "http://localhost:5080/", UriKind.Absolute);
        if (!baseAddress.IsAbsoluteUri || baseAddress.Scheme != Uri.UriSchemeHttps && !(baseAddress.Scheme == Uri.UriSchemeHttp && baseAddress.IsLoopback))
            throw new ArgumentException("The API address must be https, or http on loopback.", nameof(baseAddress));
        SecureEndpoint = new Uri(baseAddress.AbsoluteUri.TrimEnd('/') + "/");
        http = new HttpClient(handler ?? new HttpClientHandler(), handler is null) { BaseAddress = SecureEndpoint };
    }

    /// <summary>The API base address; desktop downloads must come from its scheme, host and port.</summary>
    public Uri SecureEndpoint { get; }

    /// <summary>
    /// The device key named by the default store's settings (DeviceId, DeviceKeyMode), opened on
    /// first use.
    /// </summary>
    public DeviceIdentity Identity
    {
        get
        {
            lock (http)
            {
                if (identity is null)
                {
                    var settings = new LocalStore().LoadSettings();
                    identity = DeviceIdentity.Open(settings.DeviceId is { Length: > 0 } id ? id : "device", settings.DeviceKeyMode);
                }
                return identity;
            }
        }
    }

    /// <summary>The device changed (a new id after a refused login): its key signs from now on.</summary>
    public void UseDevice(string deviceId, string keyMode)
    {
        lock (http)
        {
            identity?.Dispose();
            identity = DeviceIdentity.Open(deviceId, keyMode);
        }
    }

    /// <summary>The clock corrected by the Date header of the last reply; null before any reply.</summary>
    public DateTimeOffset? ServerNow => serverOffset is { } offset ? DateTimeOffset.UtcNow + offset : null;

    public Task<T> SendAsync<T>(string path, object body, string? accessToken, CancellationToken ct = default) =>
        SendCoreAsync<T>(HttpMethod.Post, path, body, accessToken, ct);

    /// <summary>Unauthenticated GET; the document's JSON root, with no envelope.</summary>
    public async Task<JsonElement> GetPublicAsync(string path, IReadOnlyDictionary<string, string>? query, CancellationToken ct, int maxBytes)
    {
        if (query is { Count: > 0 })
            path += "?" + string.Join("&", query.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
        using var request = new HttpRequestMessage(HttpMethod.Get, path);
        return await ReadAsync(request, maxBytes, ct).ConfigureAwait(false);
    }

    /// <summary>A server-signed clock token for the nonce, checked by PermitVerifier.VerifyClock.</summary>
    public async Task<string> GetClockTicketAsync(string nonce, CancellationToken ct = default, string? accessToken = null) =>
        (await SendCoreAsync<ClockTicket>(HttpMethod.Post, "v1/clock/ticket", new { nonce }, accessToken, ct).ConfigureAwait(false)).Ticket
        ?? throw new InvalidDataException("The API returned no clock ticket.");

    public Task<AuthSession> LoginAsync(string account, string password, string deviceId, CancellationToken ct = default) =>
        SendCoreAsync<AuthSession>(HttpMethod.Post, "v1/auth/login", new { account, password, deviceId }, null, ct);

    public Task<AuthSession> RefreshAsync(string refreshToken, string deviceId, CancellationToken ct = default) =>
        SendCoreAsync<AuthSession>(HttpMethod.Post, "v1/auth/refresh", new { refreshToken, deviceId }, null, ct);

    public Task LogoutAsync(string accessToken, CancellationToken ct = default) =>
        SendCoreAsync<JsonElement>(HttpMethod.Post, "v1/auth/logout", null, accessToken, ct);

    public Task<CloudProfile> GetProfileAsync(string characterGuid, string accessToken, CancellationToken ct = default) =>
        SendCoreAsync<CloudProfile>(HttpMethod.Get, "v1/profiles/" + Uri.EscapeDataString(characterGuid), null, accessToken, ct);

    /// <summary>The server refuses a stale revision with 409.</summary>
    public Task<CloudProfile> SaveProfileAsync(string characterGuid, AutoProfile profile, int revision, string accessToken, CancellationToken ct = default) =>
        SendCoreAsync<CloudProfile>(HttpMethod.Put, "v1/profiles/" + Uri.EscapeDataString(characterGuid), new { revision, profile }, accessToken, ct);

    /// <summary>The signed-in account's mission catalog (see MissionCatalog).</summary>
    public async Task<MissionCatalog> GetMissionCatalogAsync(string accessToken, CancellationToken ct = default) =>
        MissionCatalog.Parse(await SendCoreAsync<JsonElement>(HttpMethod.Get, "v1/missions/catalog", null, accessToken, ct).ConfigureAwait(false));

    /// <summary>A streamed GET of an absolute address (desktop downloads); the caller checks the status.</summary>
    internal Task<HttpResponseMessage> DownloadAsync(Uri address, CancellationToken ct) =>
        http.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, ct);

    async Task<T> SendCoreAsync<T>(HttpMethod method, string path, object? body, string? accessToken, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, path);
        var bytes = body is null ? [] : JsonSerializer.SerializeToUtf8Bytes(body, Json);
        if (body is not null)
            request.Content = new ByteArrayContent(bytes) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } };
        if (accessToken is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        // A launch permit is bound to this device, so launch calls prove the device key and name
        // the ids the permit must carry.
        if (path.StartsWith("v1/launch/", StringComparison.Ordinal))
            request.Headers.Add("X-Device-Signature", Identity.SignRequest(method.Method, JsonSerializer.SerializeToUtf8Bytes(new
            {
                sha256 = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(), Identity.DeviceId, Identity.MachineId, Identity.AppInstanceId,
                jwk = Identity.PublicJwk, iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            }, Json), path));
        var envelope = (await ReadAsync(request, MaxReply, ct).ConfigureAwait(false)).Deserialize<ApiEnvelope<T>>(Json);
        return envelope is { Ok: true, Data: { } data } ? data : throw new InvalidDataException("The API reply carried no data.");
    }

    async Task<JsonElement> ReadAsync(HttpRequestMessage request, int maxBytes, CancellationToken ct)
    {
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        if (response.Headers.Date is { } date) serverOffset = date - DateTimeOffset.UtcNow;
        if (response.Content.Headers.ContentLength > maxBytes) throw new InvalidDataException("The API reply is too large.");
        using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var buffer = new MemoryStream();
        var chunk = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(chunk, ct).ConfigureAwait(false)) > 0)
        {
            if (buffer.Length + read > maxBytes) throw new InvalidDataException("The API reply is too large.");
            buffer.Write(chunk, 0, read);
        }
        JsonElement root = default;
        try
        {
            using var document = JsonDocument.Parse(buffer.ToArray());
            root = document.RootElement.Clone();
        }
        catch (JsonException) when (!response.IsSuccessStatusCode) { }
        // An error body of another shape still gives a code, "http_" and the status number.
        if (!response.IsSuccessStatusCode)
            throw new ApiException(Text(root, "code") ?? "http_" + (int)response.StatusCode,
                Text(root, "message") ?? $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}", response.StatusCode);
        return root;
    }

    static string? Text(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    public void Dispose()
    {
        http.Dispose();
        identity?.Dispose();
    }

    sealed record ClockTicket(string? Ticket);
}
