namespace FenriNor.Core;

/// <summary>
/// Verbs signed with the device key for the game bridge; each is also the bridge command it
/// authorises.
/// </summary>
public static class BridgeControlVerb
{
    public const string Bind = "BIND";
}
