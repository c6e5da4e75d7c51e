using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

namespace FenriNor.Core.Tests;

/// <summary>Starts the backend stand-in (stubs/Backend) on a free loopback port for the tests of this class.</summary>
public sealed class BackendServer : IDisposable
{
    public readonly string Root = Directory.CreateTempSubdirectory("fenrinor-backend-").FullName;
    public readonly Uri BaseAddress;
    private readonly Process _process;

    public BackendServer()
    {
        var accounts = Path.Combine(Root, "accounts.json");
        File.WriteAllText(accounts, """
            [{"name":"ann","password":"pw-ann","enabled":true,"gameStatus":"active",
              "characters":[{"guid":"c0ffee00c0ffee00c0ffee00c0ffee00","level":80}],"policies":{"p":{"isVip":true}}}]
            """);
        var dll = typeof(BackendServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BackendDll").Value!;
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var arg in new[] { dll, "--port", "0", "--accounts", accounts, "--reports", Path.Combine(Root, "reports") })
        {
            start.ArgumentList.Add(arg);
        }

        _process = Process.Start(start)!;
        // Kestrel logs the address it bound ("Now listening on: http://127.0.0.1:<port>").
        var listening = new TaskCompletionSource<Uri>();
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data?.Trim() is { } line && line.StartsWith("Now listening on: "))
            {
                listening.TrySetResult(new Uri(line["Now listening on: ".Length..] + "/"));
            }
        };
        _process.BeginOutputReadLine();
        BaseAddress = listening.Task.Wait(TimeSpan.FromSeconds(30)) ? listening.Task.Result : throw new TimeoutException("The backend stand-in did not start.");
    }

    public ApiClient Client() => new(BaseAddress, null);

    public void Dispose()
    {
        _process.Kill(true);
        _process.Dispose();
        Directory.Delete(Root, true);
    }
}

public sealed class BackendTests(BackendServer server) : IClassFixture<BackendServer>
{
    private sealed class Recorder : IProgress<double>
    {
        public readonly List<double> Values = [];
        public void Report(double value) => Values.Add(value);
    }

    [Fact]
    public async Task SendAsync_UploadsEveryPartAndTheServerKeepsTheFiles()
    {
        using var api = server.Client();
        var session = await api.LoginAsync("ann", "pw-ann", "device-1");
        // 70000 bytes are two parts at the stand-in's 65536-byte chunk size.
        var png = new byte[70000];
        RandomNumberGenerator.Fill(png);
        new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }.CopyTo(png, 0);
        byte[] zip = [(byte)'P', (byte)'K', 3, 4, 1, 2];
        var prepared = BugReportUpload.Prepare(" It froze. ", [new BugUploadFile("image", "shot.png", png), new BugUploadFile("log", "x.zip", zip)]);
        var progress = new Recorder();

        var id = await BugReportUpload.SendAsync(api, session.AccessToken, " It froze. ", prepared, "c0ffee00c0ffee00c0ffee00c0ffee00", "Ann", "r1", progress);

        var folder = Path.Combine(server.Root, "reports", id);
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(folder, "image1.png")));
        Assert.Equal(zip, File.ReadAllBytes(Path.Combine(folder, "logs.zip")));
        Assert.Equal("It froze.", JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "report.json"))).RootElement.GetProperty("description").GetString());
        Assert.Equal(new[] { 65536.0 / 70006, 70000.0 / 70006, 1.0 }, progress.Values);
    }

    [Fact]
    public async Task SendAsync_WithoutSession_ThrowsTheServiceStatus()
    {
        using var api = server.Client();
        var prepared = BugReportUpload.Prepare("text", [new BugUploadFile("log", "x.zip", [(byte)'P', (byte)'K', 3, 4])]);

        var error = await Assert.ThrowsAsync<ApiException>(() => BugReportUpload.SendAsync(api, null, "text", prepared, null, "Ann", "r1"));

        Assert.Equal(HttpStatusCode.Unauthorized, error.Status);
    }

    [Fact]
    public async Task Login_Refresh_Logout_GiveSessionsUntilTheTokenIsSpent()
    {
        using var api = server.Client();
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<ApiException>(() => api.LoginAsync("ann", "wrong", "device-1"))).Status);

        var session = await api.LoginAsync("ann", "pw-ann", "device-1");
        Assert.Equal(2, session.SecurityVersion);
        Assert.Equal("ann", session.Account.Name);
        Assert.True(session.Account.Enabled);
        Assert.Equal(80, session.Account.Characters.Single().Level);
        Assert.True(session.Account.Policies["p"].IsVip);

        var renewed = await api.RefreshAsync(session.RefreshToken, "device-1");
        Assert.NotEqual(session.AccessToken, renewed.AccessToken);
        Assert.Equal("c0ffee00c0ffee00c0ffee00c0ffee00", renewed.Account.Characters.Single().Guid);
        // A refresh token is spent once it has been used.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<ApiException>(() => api.RefreshAsync(session.RefreshToken, "device-1"))).Status);

        await api.LogoutAsync(renewed.AccessToken);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<ApiException>(() => api.RefreshAsync(renewed.RefreshToken, "device-1"))).Status);
    }

    [Fact]
    public async Task SaveProfile_WithStaleRevision_IsAConflictAndKeepsTheStoredProfile()
    {
        using var api = server.Client();
        var token = (await api.LoginAsync("ann", "pw-ann", "device-1")).AccessToken;
        const string guid = "0123456789abcdef0123456789abcdef";

        var saved = await api.SaveProfileAsync(guid, new AutoProfile { Radius = 33 }, 0, token);
        Assert.Equal((guid, 1, 33), (saved.CharacterGuid, saved.Revision, saved.Profile.Radius));

        var error = await Assert.ThrowsAsync<ApiException>(() => api.SaveProfileAsync(guid, new AutoProfile { Radius = 44 }, 0, token));
        Assert.Equal(HttpStatusCode.Conflict, error.Status);
        var stored = await api.GetProfileAsync(guid, token);
        Assert.Equal((1, 33), (stored.Revision, stored.Profile.Radius));
    }
}
