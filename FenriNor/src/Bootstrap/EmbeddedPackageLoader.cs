using System.IO;
using FenriNor.Core;

namespace Bootstrap;

/// <summary>Opens the signed game-client package that the build embeds in the executable.</summary>
internal static class EmbeddedPackageLoader
{
    /// <summary>The logical name FenriNor.csproj gives the package resource.</summary>
    const string ResourceName = "client-package.zip";

    /// <summary>
    /// The package must carry a release signature that verifies. A build without the resource
    /// throws FileNotFoundException, which the callers report as they report any package error.
    /// </summary>
    public static ClientPackage Load()
    {
        var stream = typeof(EmbeddedPackageLoader).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new FileNotFoundException("Ứng dụng không có gói client đi kèm.", ResourceName);
        try { return new ClientPackage(stream, true); }
        catch { stream.Dispose(); throw; }
    }
}
