using System.Diagnostics;
using System.Net;
using System.Reflection;

namespace FenriNor.Core.Tests;

/// <summary>Starts the backend stand-in (stubs/Backend) on a free loopback port for the tests of this class.</summary>
public sealed class BackendServer : IDisposable
{
    /// <summary>
    /// Each fixture gets its own temporary folder for the accounts file and reports, removed again
    /// in Dispose.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("fenrinor-backend-").FullName;
    public readonly Uri BaseAddress;
    private readonly Process _process;

    public BackendServer()
    {
        var accounts = Path.Combine(Root, "accounts.json");
        // The seeded account "ann" provides everything the tests assert on: one character at level
        // 80, a VIP policy "p" and an available thief mission with id "m-7".
        File.WriteAllText(accounts, """
            [{"name":"ann","password":"pw-ann","enabled":true,"gameStatus":"active",
              "characters":[{"guid":"c0ffee00c0ffee00c0ffee00c0ffee00","level":80}],"policies":{"p":{"isVip":true}},
              "missions":{"thief":{"available":true,"id":"m-7"}}}]
            """);
        // Single throws unless the test assembly carries exactly one BackendDll metadata entry, so
        // a misconfigured build fails here and not mid-test.
        var dll = typeof(BackendServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BackendDll").Value!;
        // When the SDK host path is not set, the dotnet on the PATH runs the backend. Standard
        // output is redirected so the listening line can be read.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        // Port 0 lets the operating system pick a free port, which is why the real address has to
        // be read from the output.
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
                // The trailing slash makes relative request paths resolve under the base address
                // and not replace its last segment.
                listening.TrySetResult(new Uri(line["Now listening on: ".Length..] + "/"));
            }
        };
        _process.BeginOutputReadLine();
        // If the line does not arrive within 30 seconds the constructor throws, and every test in
        // the class fails.
        BaseAddress = listening.Task.Wait(TimeSpan.FromSeconds(30)) ? listening.Task.Result : throw new TimeoutException("The backend stand-in did not start.");
    }

    public ApiClient Client() => new(BaseAddress, null);

    public void Dispose()
    {
        // Kill(true) also ends child processes; the folder can be deleted only after the process
        // is gone.
        _process.Kill(true);
        _process.Dispose();
        Directory.Delete(Root, true);
    }
}

/// <summary>Sign-in, session refresh and logout through ApiClient as the window calls them, against the backend stand-in.</summary>
public sealed class BackendTests(BackendServer server) : IClassFixture<BackendServer>
{
    [Fact]
    public async Task LoginAndRefreshGiveTheSessionTheWindowReads()
    {
        using var api = server.Client();

        var session = await api.LoginAsync("ann", "pw-ann", "device-1");
        Assert.Equal((2, "ann", true), (session.SecurityVersion, session.Account.Name, session.Account.Enabled));
        Assert.Equal(80, session.Account.Characters.Single().Level);
        Assert.True(session.Account.Policies["p"].IsVip);

        // The refresh token from the login, together with the same device id, yields a new session
        // carrying the same account data.
        var renewed = await api.RefreshAsync(session.RefreshToken, "device-1");
        Assert.Equal("c0ffee00c0ffee00c0ffee00c0ffee00", renewed.Account.Characters.Single().Guid);
    }

    [Fact]
    public async Task LogoutLeavesTheAccessTokenDead()
    {
        using var api = server.Client();
        var token = (await api.LoginAsync("ann", "pw-ann", "device-1")).AccessToken;

        await api.LogoutAsync(token);

        // Any authorised call serves as a probe: after logout the backend answers 401, and
        // ApiClient raises it as ApiException.
        var refused = await Assert.ThrowsAsync<ApiException>(() => api.GetMissionCatalogAsync(token));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.Status);
    }
}
