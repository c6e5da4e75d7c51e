/*
 * Plain field containers describing a published desktop release and an update staged for
 * installation.
 */
namespace FenriNor.Core;
public sealed class DesktopReleaseInfo
{
    public string Channel = "stable"; public int Sequence, MinimumSequence; public long Bytes;
    public string Version = "", Sha256 = "", Url = "", Manifest = "";
    public string[] Mirrors = Array.Empty<string>();
}
public sealed class StagedUpdate
{
    public int Sequence; public string Version = "", Executable = "", Signature = "";
}
