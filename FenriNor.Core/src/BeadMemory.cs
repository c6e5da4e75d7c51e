namespace FenriNor.Core;

using System.Text.Json;

/// <summary>Persists growth-item passcodes across restarts.</summary>
/// <remarks>
/// Codes are keyed by the item's id and key; a live entry whose code reads as
/// all zeros gets the remembered one back. File failures only disable
/// durability.
/// </remarks>
public static class BeadMemory
{
    private static readonly object Gate = new();
    /// <summary>
    /// Ordinal comparison makes keys match character for character.
    /// </summary>
    private static readonly Dictionary<string, uint[]> Codes = new(StringComparer.Ordinal);
    private static string? File;

    /// <summary>
    /// Only these item ids have passcodes that are remembered.
    /// </summary>
    internal static bool Decodable(int id) => id is 30008007 or 30008030 or 30505216;

    public static void Use(string file)
    {
        lock (Gate)
        {
            File = file;
            // Clearing before loading means switching files never mixes codes from two files.
            Codes.Clear();
            try
            {
                // Files over 256 KiB are ignored. Entries are filtered to the same key length,
                // word count and 400-entry limit that Recall keeps.
                if (System.IO.File.Exists(file) && new FileInfo(file).Length <= 256 * 1024)
                {
                    var old = JsonSerializer.Deserialize<Dictionary<string, uint[]>>(System.IO.File.ReadAllText(file));
                    if (old is not null)
                        foreach (var p in old.Where(p => p.Key[(p.Key.IndexOf('\t') + 1)..].Length is > 0 and <= 40 && p.Value?.Length == 4).Take(400))
                            Codes[p.Key] = p.Value!;
                }
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
            {
                /* Memory stays empty. */
            }
        }
    }

    public static void Forget()
    {
        lock (Gate)
        {
            // With no file, later codes are held in memory only.
            File = null;
            Codes.Clear();
        }
    }

    /// <summary>One rendering point: recall a persisted passcode or remember the one just decoded.</summary>
    public static BridgeItem Recall(BridgeItem item)
    {
        // Only decodable ids with a four-word code and a short key that is not
        // all zero digits are remembered.
        if (!Decodable(item.Id) || item.Words is not { Length: 4 } || item.Key is not { Length: > 0 and <= 40 } ||
            item.Key.All(static c => c == '0'))
            return item;
        // A tab joins id and key, so the same key under another id is a separate entry.
        var wire = item.Id + "\t" + item.Key;
        lock (Gate)
        {
            // Any nonzero word marks a fresh decode, which is stored while the item passes through
            // unchanged.
            if (item.Words.Any(static w => w != 0))
            {
                if (!Codes.TryGetValue(wire, out var old) || !old.SequenceEqual(item.Words))
                {
                    // One entry is evicted when the map is full and the key is new, so it never
                    // exceeds 400.
                    if (Codes.Count >= 400 && old is null) Codes.Remove(Codes.Keys.First());
                    Codes[wire] = item.Words.ToArray();
                    if (File is not null)
                        try { LocalStore.Atomic(File, JsonSerializer.SerializeToUtf8Bytes(Codes)); }
                        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
                }
                return item;
            }
            // Hand out a copy so the stored array is never shared with the caller.
            return Codes.TryGetValue(wire, out var words)
                ? item with { Words = [.. words] } : item;
        }
    }
}
