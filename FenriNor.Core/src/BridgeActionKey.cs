namespace FenriNor.Core;

/// <summary>Key values of bridge actions.</summary>
public static class BridgeActionKey
{
    /// <summary>
    /// The "no key" value of Move, Ground and PetPress actions. BridgeRequest.Create refuses an empty
    /// or non-hex key, so this is the record's default key "0".
    /// </summary>
    public const string Empty = "0";
}
