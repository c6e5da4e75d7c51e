namespace FenriNor.Core.Tests;

/// <summary>
/// Profile sync through ApiClient against the backend stand-in, and the rules the sign-in rests on.
/// </summary>
public sealed class AccountsTests(BackendServer server) : IClassFixture<BackendServer>
{
    [Fact]
    public async Task ProfileSavedToTheCloudIsReadBack()
    {
        using var api = server.Client();
        var token = (await api.LoginAsync("ann", "pw-ann", "device-1")).AccessToken;
        const string guid = "5a5a5a5a5a5a5a5a5a5a5a5a5a5a5a5a";

        // The save call uses the access token from the login above; without it the backend would
        // have no session to attach the profile to.
        await api.SaveProfileAsync(guid, new AutoProfile { Radius = 10 }, 0, token);

        Assert.Equal(10, (await api.GetProfileAsync(guid, token)).Profile.Radius);
    }

    [Fact]
    public void ProfileCloneSentToTheCloudIsNotChangedByLaterEdits()
    {
        var profile = new AutoProfile { Radius = 5, Thief = new ThiefOptions { MaxRuns = 2 }, Automation = new AutomationOptions { Safety = { LowHpPercent = 30 } } };

        // The edits below reach the nested Thief and Automation.Safety objects, so the assertion
        // passes only if Clone copies those objects and not just their references.
        var clone = profile.Clone();
        profile.Thief.MaxRuns = 9;
        profile.Automation.Safety.LowHpPercent = 80;

        Assert.Equal((5, 2, 30), (clone.Radius, clone.Thief.MaxRuns, clone.Automation!.Safety.LowHpPercent));
    }

    /// <summary>The key goes under the run's temporary data root (TestDataRoot).</summary>
    [Fact]
    public void DeviceKeyIsCreatedOnceAndReopenedUnderItsId()
    {
        // A fresh Guid keeps the key apart from other runs, and the "N" format gives only hex
        // digits, which keeps the id inside the allowed letters, digits and hyphens.
        var id = "test-" + Guid.NewGuid().ToString("N");
        string thumbprint;
        using (var created = DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage))
            thumbprint = created.KeyThumbprint;

        // Opening the same id a second time must load the stored key and not create a new one, so
        // the thumbprints match.
        using var reopened = DeviceIdentity.Open(id, DeviceIdentity.SoftwareStorage);
        Assert.Equal(thumbprint, reopened.KeyThumbprint);
    }

    [Fact]
    public void DeviceIdsOutsideLettersDigitsAndHyphensAreRefused()
    {
        // "../escape" contains dots and slashes, so Open refuses it with an ArgumentException
        // before it touches storage.
        Assert.Throws<ArgumentException>(() => DeviceIdentity.Open("../escape", DeviceIdentity.SoftwareStorage));
    }
}
