namespace FenriNor.Core;

/// <summary>
/// Persisted desktop settings (settings.json in the LocalStore root). Members missing from an
/// older file keep their defaults.
/// </summary>
public sealed class LocalSettings
{
    public string ClientRoot { get; set; } = "";
    public string LastAccount { get; set; } = "";
    public List<string> KnownAccounts { get; set; } = [];
    public bool RememberGamePassword { get; set; }
    /// <summary>Names the device key; sent at login and refresh.</summary>
    public string DeviceId { get; set; } = "";
    /// <summary>Where the device key lives (DeviceIdentity.KeyStorage); empty prefers the TPM.</summary>
    public string DeviceKeyMode { get; set; } = "";
    public bool TrimGameMemory { get; set; }
    /// <summary>Keys start with the account name.</summary>
    public Dictionary<string, string> LastCharacters { get; set; } = [];
    /// <summary>Keys start with the account name.</summary>
    public Dictionary<string, string> ForgottenSelections { get; set; } = [];
}
