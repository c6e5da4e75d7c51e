using System.Net;

namespace FenriNor.Core.Tests;

/// <summary>
/// Sign-in, session restore, logout and profile sync as the window drives them (W1, W2, W3, W9),
/// through ApiClient against the backend stand-in and LocalStore, and the rules they rest on.
/// </summary>
public sealed class AccountsTests(BackendServer server) : IClassFixture<BackendServer>, IDisposable
{
    private const string Character = "c0ffee00c0ffee00c0ffee00c0ffee00";
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-accounts-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task SignedInSessionIsStoredAndRefreshedAfterARestart()
    {
        using var api = server.Client();
        var store = new LocalStore(_dir);
        var settings = store.LoadSettings();
        settings.DeviceId = "device-1";
        var session = await api.LoginAsync("ann", "pw-ann", settings.DeviceId);
        settings.KnownAccounts.Add(session.Account.Name);
        settings.LastAccount = session.Account.Name;
        store.SaveSettings(settings);
        store.SaveSessions([session]);

        var restarted = new LocalStore(_dir);
        var stored = Assert.Single(restarted.LoadSessions());
        var refreshed = await api.RefreshAsync(stored.RefreshToken, restarted.LoadSettings().DeviceId);

        Assert.Equal(("ann", "ann"), (restarted.LoadSettings().LastAccount, refreshed.Account.Name));
        Assert.NotEqual(stored.AccessToken, refreshed.AccessToken);
        Assert.Equal(Character, refreshed.Account.Characters.Single().Guid);
    }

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
    public async Task AfterLogoutTheTokenIsRefusedForProfilesAndASecondLogout()
    {
        using var api = server.Client();
        var token = (await api.LoginAsync("ann", "pw-ann", "device-1")).AccessToken;

        await api.LogoutAsync(token);

        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<ApiException>(() => api.LogoutAsync(token))).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<ApiException>(() => api.SaveProfileAsync(Character, new AutoProfile(), 0, token))).Status);
    }

    [Fact]
    public async Task ACharacterWithoutACloudProfileIsNotFound()
    {
        using var api = server.Client();
        var token = (await api.LoginAsync("ann", "pw-ann", "device-1")).AccessToken;

        var error = await Assert.ThrowsAsync<ApiException>(() => api.GetProfileAsync("00000000000000000000000000000000", token));

        Assert.Equal((HttpStatusCode.NotFound, "profile_not_found"), (error.Status, error.Code));
    }

    [Fact]
    public void SettingsFromAnOlderFileKeepTheDefaultsTheSignInReads()
    {
        File.WriteAllText(Path.Combine(_dir, "settings.json"), """{"clientRoot":"D:\\Game","retired":true}""");

        var settings = new LocalStore(_dir).LoadSettings();

        Assert.Equal(("D:\\Game", "", "", ""), (settings.ClientRoot, settings.DeviceId, settings.DeviceKeyMode, settings.LastAccount));
        Assert.Empty(settings.KnownAccounts);
        Assert.Empty(settings.LastCharacters);
        Assert.Empty(settings.ForgottenSelections);
    }

    [Fact]
    public void StoredProfileOfAnUnknownCharacterIsADefaultProfileAndProfilesAreKeptPerAccount()
    {
        var store = new LocalStore(_dir);
        store.SaveProfile("ann", Character, new AutoProfile { Radius = 7, Thief = new ThiefOptions { MaxRuns = 3 } });

        Assert.Equal((0, 0), (store.LoadProfile("bob", Character).Radius, store.LoadProfile("bob", Character).Thief.MaxRuns));
        Assert.Equal((7, 3), (store.LoadProfile("ann", Character).Radius, store.LoadProfile("ann", Character).Thief.MaxRuns));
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

    [Fact]
    public void DeviceKeyIsCreatedOnceAndReopenedUnderItsId()
    {
        var id = "test-" + Guid.NewGuid().ToString("N");
        var file = Path.Combine(new LocalStore().Root, "device-keys", id + ".key");
        try
        {
            string thumbprint;
            using (var created = DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage))
            {
                thumbprint = created.KeyThumbprint;
                Assert.Equal((id, DeviceIdentity.SoftwareStorage), (created.DeviceId, created.KeyStorage));
            }

            using var reopened = DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage);
            Assert.Equal(thumbprint, reopened.KeyThumbprint);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Theory]
    [InlineData("")]
    [InlineData("../escape")]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa")]
    public void DeviceIdsOutsideLettersDigitsAndHyphensUpTo64AreRefused(string id)
    {
        Assert.Throws<ArgumentException>(() => DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage));
    }
}
