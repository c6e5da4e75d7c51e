namespace FenriNor.Core;

/// <summary>
/// A signed-in account session, as returned by login and refresh and stored by LocalStore.
/// </summary>
public sealed class AuthSession
{
    /// <summary>2 is required for an attested launch.</summary>
    public int SecurityVersion { get; set; }
    public string AccessToken { get; set; } = "";
    public string RefreshToken { get; set; } = "";
    public AccountInfo Account { get; set; } = new();
}

public sealed class AccountInfo
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>A disabled account counts as a failed sign-in.</summary>
    public bool Enabled { get; set; }
    public string GameStatus { get; set; } = "";
    public List<CharacterInfo> Characters { get; set; } = [];
    public Dictionary<string, AccountPolicy> Policies { get; set; } = [];
}

public sealed record CharacterInfo(string Guid, int Level);

public sealed record AccountPolicy(bool IsVip);
