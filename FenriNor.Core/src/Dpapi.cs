using System.Security.Cryptography;

namespace FenriNor.Core;

/// <summary>
/// Windows DPAPI for the current user. Other platforms throw PlatformNotSupportedException.
/// </summary>
public static class Dpapi
{
    public static byte[] Protect(byte[] data) => ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);

    public static byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
}
