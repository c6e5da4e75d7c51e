namespace FenriNor.Core;

/// <summary>
/// Where the game client's files came from, as Windows recorded it: the Mark of the Web (the
/// Zone.Identifier stream) of each program and library at the top of the client folder. Elsewhere,
/// or without a readable folder, an object saying why. The bundle sanitizes it as JSON.
/// </summary>
public static class WindowsProvenanceArtifacts
{
    public static object Collect(string clientRoot)
    {
        if (!OperatingSystem.IsWindows()) return new { available = false, reason = "not Windows" };
        try
        {
            // At most 200 files are listed; a file without the stream has no recorded origin.
            return new { available = true, files = Directory.EnumerateFiles(clientRoot)
                .Where(path => path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                .Take(200).Select(path => new { name = Path.GetFileName(path),
                    zone = File.Exists(path + ":Zone.Identifier") ? File.ReadAllText(path + ":Zone.Identifier") : null }).ToArray() };
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return new { available = false, reason = error.GetType().Name };
        }
    }
}
