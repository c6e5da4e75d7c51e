namespace FenriNor.Core;

/// <summary>
/// Claim names a launch permit must carry, and the bridge's success reply.
/// </summary>
public static class Permit
{
    public const string MachineClaim = "machineId";
    public const string AppClaim = "appInstanceId";
    public const string DeviceClaim = "deviceId";
    /// <summary>The account the permit was issued to.</summary>
    public const string MicrosoftUserClaim = "account";
    public const string RealmClaim = "realm";
    public const string ReleaseClaim = "release";
    public const string KeyThumbprintClaim = "keyThumbprint";
    public const string SecurityClaim = "security";
    public const string InstanceClaim = "instance";
    /// <summary>Must equal the sequence of the managed release manifest.</summary>
    public const string SequenceClaim = "sequence";
    public const string ReplyOk = "OK";
}
