/*
 * Checks how the service client and the verifiers fail on bad, oversized or untrusted input, each
 * test ending in a specific exception or an empty result rather than a partial one. Every test
 * builds an API over a FakeHandler that answers with a canned status and body, drives one call and
 * asserts on the outcome. The only shared state is a per-instance temporary folder, made when the
 * instance is built and deleted in Dispose, so each test gets its own folder. Several tests also
 * check what did not happen: how many requests went out, or that trust state kept its starting
 * values.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core.Tests;

/// <summary>The rules and error paths the service jobs rest on.</summary>
public sealed class ServicesRulesTests : IDisposable
{
    /// <summary>
    /// The GUID suffix, formatted "N" as 32 hex digits without dashes, keeps this folder apart from
    /// those of other tests and runs.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-rules-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// The recursive delete also removes the files the tests wrote into the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The two cases cover both shapes of error body: a JSON envelope whose code and message pass
    /// through, and a non-JSON body whose code becomes "http_" plus the numeric status, so
    /// BadGateway gives "http_502".
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Conflict, """{"ok":false,"code":"revision_conflict","message":"stale"}""", "revision_conflict", "stale")]
    [InlineData(HttpStatusCode.BadGateway, "<html>down</html>", "http_502", null)]
    public async Task ApiErrorsBecomeApiExceptionsWithTheServiceCodeOrTheStatus(HttpStatusCode status, string body, string code, string? message)
    {
        // The handler ignores the request and always answers with the given status and body.
        using var api = ServicesJobsTests.Api(new FakeHandler((_, _) => FakeHandler.Reply(status, body)));

        var error = await Assert.ThrowsAsync<ApiException>(() => api.SendAsync<JsonElement>("api/Bug/UploadComplete", new { uploadId = "u" }, null));

        Assert.Equal((code, status), (error.Code, error.Status));
        // The HTML case passes a null message, so only its code and status are checked.
        if (message is not null) Assert.Equal(message, error.Message);
    }

    [Fact]
    public async Task TypedCallsUnwrapTheEnvelopeAndRefuseOneWithoutData()
    {
        // The queue hands out one reply per request in order: the first call gets the full
        // envelope and the second gets ok:false with no data. A third request would throw from
        // Dequeue on the empty queue.
        var replies = new Queue<string>(["""{"ok":true,"data":{"characterGuid":"g1","revision":4,"profile":{"radius":9}}}""", """{"ok":false}"""]);
        var handler = new FakeHandler((_, _) => FakeHandler.Reply(HttpStatusCode.OK, replies.Dequeue()));
        using var api = ServicesJobsTests.Api(handler);

        var profile = await api.SendAsync<CloudProfile>("v1/profiles/g1", new { }, null);

        // The radius check shows that the nested profile object is mapped as well, not just the
        // top-level fields.
        Assert.Equal(("g1", 4, 9), (profile.CharacterGuid, profile.Revision, profile.Profile.Radius));
        // The second reply has no data, so the typed call throws InvalidDataException instead of
        // returning a default value.
        await Assert.ThrowsAsync<InvalidDataException>(() => api.SendAsync<CloudProfile>("v1/profiles/g1", new { }, null));
    }

    [Fact]
    public async Task PublicDocumentsOverTheirLimitAreRefused()
    {
        // The body is 300 x characters plus 10 characters of JSON around them, 310 in all: over
        // the 256 limit used next and under the 4096 limit used after it.
        var handler = new FakeHandler((_, _) => FakeHandler.Reply(HttpStatusCode.OK, "{\"pad\":\"" + new string('x', 300) + "\"}"));
        using var api = ServicesJobsTests.Api(handler);

        await Assert.ThrowsAsync<InvalidDataException>(() => api.GetPublicAsync("v1/info", null, default, 256));
        // The same 310-character body passes at a limit of 4096, which shows the refusal depends
        // on the limit argument.
        Assert.Equal(JsonValueKind.Object, (await api.GetPublicAsync("v1/info", new Dictionary<string, string> { ["channel"] = "a b" }, default, 4096)).ValueKind);
        // The space in "a b" is sent as %20, not '+'; Seen[^1] is the latest recorded request.
        Assert.Equal("?channel=a%20b", handler.Seen[^1].Request.RequestUri!.Query);
    }

    /// <summary>
    /// The built-in keys are table entries, which read empty, so the built-in key set is empty and no key id names a
    /// built-in key: every trust root is refused there, before its signature is looked at.
    /// </summary>
    [Fact]
    public async Task TrustRootsAreRefusedByTheEmptyBuiltInKeySetAndACachedOneIsNotAdopted()
    {
        var coordinate = Base64Url.Encode(new byte[32]);
        var jwk = $$"""{"crv":"P-256","x":"{{coordinate}}","y":"{{coordinate}}"}""";
        // The token is three Base64Url parts joined by dots: a header, a payload with sequence 5
        // and one key named "k" in each key set, and a 64-byte signature.
        var token = string.Join(".", Base64Url.Encode(Encoding.UTF8.GetBytes(ServicesJobsTests.Header(App.Text.StringTable.Lv(), App.Text.StringTable.Lw()))),
            Base64Url.Encode(Encoding.UTF8.GetBytes($$$"""{"sequence":5,"runtimeKeys":{"k":{{{jwk}}}},"releaseKeys":{"k":{{{jwk}}}}}""")), Base64Url.Encode(new byte[64]));
        using var api = ServicesJobsTests.Api(new FakeHandler((_, _) => FakeHandler.Reply(HttpStatusCode.OK, $$"""{"token":"{{token}}"}""")));
        var cache = Path.Combine(_dir, "trusted-root.json");
        // The same token is written to the cache file, so UseCache has a candidate it could adopt.
        File.WriteAllText(cache, token);
        // The test builds its own store from Current's key sets, so a refresh on it cannot change
        // the shared Current instance.
        var trust = new TrustStore(TrustStore.Current.RuntimeKeys, TrustStore.Current.ReleaseKeys);

        Assert.Empty(TrustStore.Current.ReleaseKeys);
        trust.UseCache(cache);
        await Assert.ThrowsAsync<InvalidDataException>(() => trust.RefreshAsync(api));

        // Sequence stays 0 instead of the token's 5, and ReleaseKeys is still the very instance it
        // was built with, so neither the cached root nor the fetched one was adopted.
        Assert.Equal(0, trust.Sequence);
        Assert.Same(TrustStore.Current.ReleaseKeys, trust.ReleaseKeys);
    }

    [Fact]
    public void EmbeddedDesktopSignatureIsAbsentWithoutTrailerAndRefusedWhenMalformed()
    {
        var plain = Path.Combine(_dir, "plain.exe");
        // A file with no trailer yields null, meaning no embedded signature, not an error.
        File.WriteAllBytes(plain, new byte[100]);
        var broken = Path.Combine(_dir, "broken.exe");
        // The file ends with EmbeddedMagic, so a trailer is found, but only six bytes come before
        // it: two bytes and the four bytes BitConverter writes for 5000.
        File.WriteAllBytes(broken, [1, 2, .. BitConverter.GetBytes(5000), .. ReleaseVerifier.EmbeddedMagic]);

        Assert.Null(ReleaseVerifier.VerifyEmbeddedDesktop(plain));
        Assert.Throws<InvalidDataException>(() => ReleaseVerifier.VerifyEmbeddedDesktop(broken));
    }

    /// <summary>
    /// The staged executable's name is a table entry, which reads empty, so it is the folder itself and its signature
    /// sits beside the folder: the signature is written there, where FindStaged reads it.
    /// </summary>
    [Fact]
    public void FindStagedSkipsStagedReleasesThatDoNotVerify()
    {
        var staging = Path.Combine(_dir, "staging");
        var folder = Directory.CreateDirectory(Path.Combine(staging, "9")).FullName;
        // "a.b.c" has three dot-separated parts but is no valid signature, so this staged release
        // cannot verify.
        File.WriteAllText(ReleaseVerifier.DesktopSignaturePath(Path.Combine(folder, App.Text.StringTable.DesktopExecutableName())), "a.b.c");
        // The API is needed only to build the AutoUpdater; its handler returns an empty response.
        using var api = ServicesJobsTests.Api(new FakeHandler((_, _) => new HttpResponseMessage()));

        // FindStaged returns null instead of offering the folder whose signature failed.
        Assert.Null(new AutoUpdater(api, staging).FindStaged(1));
    }

    /// <summary>Without the refusal, the empty claims "e30" would fail on their missing issue time with another exception.</summary>
    [Theory]
    [InlineData(6.0, "e30.e30.e30")]
    [InlineData(1.0, "e30.e30")]
    public void ClockTokensAreRefusedForASlowRoundTripOrAMalformedToken(double seconds, string token)
    {
        // The verifier has no keys and the 32-character value is the same in both cases: a
        // 6-second round trip is refused as slow, and with a 1-second round trip the two-part
        // token is refused for its shape.
        Assert.Throws<InvalidDataException>(() => new PermitVerifier(new Dictionary<string, ECParameters>()).VerifyClock(token, new string('a', 32), TimeSpan.FromSeconds(seconds)));
    }

    /// <summary>Without the refusal, the empty header "e30" would fail on its missing algorithm with another exception.</summary>
    [Fact]
    public void PermitsOverTheSizeLimitAreRefusedBeforeParsing()
    {
        // "e30.e30." plus 8185 characters makes 8193 characters in all.
        Assert.Throws<InvalidDataException>(() => new PermitVerifier().Verify("e30.e30." + new string('a', 8185), "", "", new Dictionary<string, string>()));
    }

    [Fact]
    public async Task BugUploadStopsBeforeAnyPartWhenTheServiceOffersBadParameters()
    {
        // The service answers every request with a start reply whose Guid is not hex, so the
        // upload parameters are bad from the first call.
        var handler = new FakeHandler((_, _) => FakeHandler.Reply(HttpStatusCode.OK, """{"ok":true,"data":{"Guid":"not-hex","ChunkSize":100}}"""));
        using var api = ServicesJobsTests.Api(handler);
        var prepared = BugReportUpload.Prepare("text", [new BugUploadFile("log", "a.zip", [(byte)'P', (byte)'K', 0, 0])]);

        await Assert.ThrowsAsync<InvalidDataException>(() => BugReportUpload.SendAsync(api, null, "text", prepared, null, "", ""));
        // A single recorded request means only the start call went out: no part and no completion
        // followed.
        Assert.Single(handler.Seen);
    }

    /// <summary>
    /// Each case shows that only the secret is replaced and the text around it stays: the header
    /// prefix, the "%20" and "&amp;y=1" of a query, the JSON quotes and the next field, the words
    /// around a dotted token, and the "card=" before a long digit run.
    /// </summary>
    [Theory]
    [InlineData("Authorization: Bearer abc.def-123", "Authorization: Bearer [redacted]")]
    [InlineData("GET /x?h=Bearer%20abc123&y=1", "GET /x?h=Bearer%20[redacted]&y=1")]
    [InlineData("{\"refreshToken\":\"r-1\",\"n\":2}", "{\"refreshToken\":\"[redacted]\",\"n\":2}")]
    [InlineData("token eyJhbGciOi.eyJzdWIi.c2ln end", "token [redacted] end")]
    [InlineData("card=4111111111111111", "card=[redacted]")]
    public void SupportTextIsSanitizedBeforeItLeavesTheMachine(string text, string expected)
    {
        Assert.Equal(expected, SupportDiagnostics.Sanitize(text));
    }
}
