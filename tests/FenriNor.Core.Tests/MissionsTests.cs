namespace FenriNor.Core.Tests;

public sealed class MissionsTests(BackendServer server) : IClassFixture<BackendServer>
{
    [Fact]
    public async Task GetMissionCatalogAsync_ReadsTheSignedInAccountsCatalog()
    {
        using var api = server.Client();
        var session = await api.LoginAsync("ann", "pw-ann", "device-1");

        var catalog = await api.GetMissionCatalogAsync(session.AccessToken);

        Assert.Equal(new MissionEntry(true, "", "m-7"), catalog.FindMenu("thief"));
    }
}
