using System.Net;

namespace FenriNor.Core.Tests;

/// <summary>
/// Profile sync as the window drives it, through ApiClient against the backend stand-in and LocalStore,
/// and the rules the sign-in rests on.
/// </summary>
public sealed class AccountsTests(BackendServer server) : IClassFixture<BackendServer>, IDisposable
{
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-accounts-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task ProfileSyncAfterAConflictSavesOnTheLatestRevisionAndStoresIt()
    {
        using var api = server.Client();
        var token = (await api.LoginAsync("ann", "pw-ann", "device-1")).AccessToken;
        var store = new LocalStore(_dir);
        const string guid = "5a5a5a5a5a5a5a5a5a5a5a5a5a5a5a5a";
        await api.SaveProfileAsync(guid, new AutoProfile { Radius = 10 }, 0, token);

        // This desktop still holds revision 0, so its save is refused and the latest one is read.
        var conflict = await Assert.ThrowsAsync<ApiException>(() => api.SaveProfileAsync(guid, new AutoProfile { Radius = 20 }, store.LoadCloudRevision("ann", guid), token));
        var latest = await api.GetProfileAsync(guid, token);
        var saved = await api.SaveProfileAsync(guid, new AutoProfile { Radius = 20 }, latest.Revision, token);
        store.SaveCloudRevision("ann", guid, saved.Revision);

        Assert.Equal(HttpStatusCode.Conflict, conflict.Status);
        Assert.Equal((2, 20), (saved.Revision, (await api.GetProfileAsync(guid, token)).Profile.Radius));
        Assert.Equal(2, new LocalStore(_dir).LoadCloudRevision("ann", guid));
    }

    [Fact]
    public void ProfileCloneSentToTheCloudIsNotChangedByLaterEdits()
    {
        var profile = new AutoProfile { Radius = 5, Thief = new ThiefOptions { MaxRuns = 2 }, Automation = new AutomationOptions { Safety = { LowHpPercent = 30 } } };

        var clone = profile.Clone();
        profile.Thief.MaxRuns = 9;
        profile.Automation.Safety.LowHpPercent = 80;

        Assert.Equal((5, 2, 30), (clone.Radius, clone.Thief.MaxRuns, clone.Automation!.Safety.LowHpPercent));
    }

    /// <summary>The key goes under the run's temporary data root (TestDataRoot).</summary>
    [Fact]
    public void DeviceKeyIsCreatedOnceAndReopenedUnderItsId()
    {
        var id = "test-" + Guid.NewGuid().ToString("N");
        string thumbprint;
        using (var created = DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage))
            thumbprint = created.KeyThumbprint;

        using var reopened = DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage);
        Assert.Equal(thumbprint, reopened.KeyThumbprint);
        Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, SupportDiagnostics.DefaultRoot);
    }

    [Fact]
    public void DeviceIdsOutsideLettersDigitsAndHyphensAreRefused()
    {
        Assert.Throws<ArgumentException>(() => DeviceIdentity.Open("../escape", DeviceIdentity.SoftwareStorage));
    }
}
