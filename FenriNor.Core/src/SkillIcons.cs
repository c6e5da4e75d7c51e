/*
 * Maps numeric skill ids to icon regions inside the client's texture atlases, and serves the atlas
 * bytes on demand. Load first validates the client root. It then reads a tab-separated header
 * table and an XML descriptor index, and for each skill name follows its slot's descriptor to a
 * texture name and its named Square regions. Every read goes through ReadPackage, which rejects
 * unsafe package paths and looks in loose family directories before the family's archives. The
 * resulting catalog is immutable except for a texture cache, which Texture fills lazily under a
 * lock.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using App.Text;

namespace FenriNor.Core;

/// <summary>One-cell atlas region for a skill image.</summary>
public sealed record SkillIcon(string Texture, int X, int Y, int Width, int Height);

/// <summary>
/// Resolver from numeric skill ids to their icon regions in the client's
/// texture atlases.  Texture bytes are cached per package path.
/// </summary>
public sealed class SkillIconCatalog
{
    /// <summary>
    /// Size cap for any single read, loose or archived: 32 × 1024 × 1024 = 33,554,432 bytes.
    /// </summary>
    private const long MaxAtlasBytes = 32L * 1024 * 1024;
    /// <summary>
    /// A header line needs at least five tab fields, because the name is read from column 4.
    /// </summary>
    private const int TabFields = 5;
    private const int IdColumn = 0;
    private const int NameColumn = 4;
    private readonly string _data;
    private readonly Dictionary<int, SkillIcon> _icons;
    /// <summary>
    /// Null results are cached too, so a missing or rejected path is never read a second time.
    /// </summary>
    private readonly Dictionary<string, byte[]?> _atlases = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The whole lookup-and-read runs inside this lock, so concurrent callers asking for the same
    /// path trigger one read, but all texture reads are serialized.
    /// </summary>
    private readonly Lock _atlasGate = new();

    private SkillIconCatalog(string root, string data,
        Dictionary<int, SkillIcon> icons)
    {
        Root = root; _data = data; _icons = icons;
    }

    private static string Data => StringTable.Nm();
    private static string Icons => StringTable.NM();
    private static string HeaderFamily => StringTable.NN();
    private static string Header => StringTable.Nn();
    private static string Descriptors => StringTable.No();
    private static string Information => StringTable.NP();
    /// <summary>
    /// Sentinel that Attribute returns when an attribute is missing or empty; callers compare
    /// against it rather than checking for null.
    /// </summary>
    private static string Absent => StringTable.V();
    private static string Marker => StringTable.EU();
    private static string MarkerApplication => StringTable.Eu();
    private static string MarkerValue => StringTable.EV();

    public string Root { get; }
    public int Count => _icons.Count;

    /// <summary>Region for a locatable skill id, or <see langword="null"/>.</summary>
    public SkillIcon? Find(int skillId) =>
        _icons.GetValueOrDefault(skillId);

    /// <summary>Texture bytes for a package path, or <see langword="null"/> when
    /// the path is invalid or does not resolve inside the client.</summary>
    public byte[]? Texture(string path)
    {
        lock (_atlasGate)
        {
            if (_atlases.TryGetValue(path, out var cached)) return cached;
            byte[]? value;
            // Only InvalidDataException, such as a rejected path, becomes a cached null; I/O
            // errors propagate and leave nothing cached, so a later call retries.
            try { value = ReadPackage(_data, Icons, path); }
            catch (InvalidDataException) { value = null; }
            return _atlases[path] = value;
        }
    }

    /// <summary>Validate a client root and map skill ids to icon regions from
    /// its header table and atlas descriptors.</summary>
    public static SkillIconCatalog Load(string clientRoot)
    {
        var root = Validate(clientRoot);
        var data = Path.Combine(root, Data);
        // Both the header and the descriptor index are required; a missing one fails the whole
        // load, whereas a missing per-slot descriptor only drops that slot.
        var header = ReadPackage(data, HeaderFamily, Header)
            ?? throw new InvalidDataException("skill icon header is unavailable");
        var informations = ReadPackage(data, Descriptors, Information)
            ?? throw new InvalidDataException("skill icon descriptor is unavailable");
        var positions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // The text is decoded as Latin-1 so every byte maps to one character. When a Name is
        // duplicated, TryAdd keeps the first File.
        foreach (Match match in
            Regex.Matches(Encoding.Latin1.GetString(informations), @"<Information\b[^>]*/>"))
        {
            var id = Attribute(match.Value, "Name");
            var path = Attribute(match.Value, "File");
            if (id != Absent && path != Absent) positions.TryAdd(id, path);
        }
        // Failed slots are cached as null, so a slot whose descriptor is absent or unusable is
        // looked up only once.
        var atlases = new Dictionary<string, (string Texture, Dictionary<string, SkillIcon> Regions)?>(
            StringComparer.OrdinalIgnoreCase);
        var icons = new Dictionary<int, SkillIcon>();
        // Each line is split on '\n', which can leave a trailing '\r'; the Trim on the name field
        // removes it.
        foreach (var line in Encoding.Latin1.GetString(header).Split('\n'))
        {
            var fields = line.Split('\t');
            if (fields.Length < TabFields ||
                !int.TryParse(fields[IdColumn], out var skillId) || skillId < 0)
                continue;
            var name = fields[NameColumn].Trim();
            // For example, "Blade_3" gives separator 5 and slot "Blade". "_3" gives 0 and a name
            // with no underscore gives -1; both are skipped.
            var separator = name.LastIndexOf('_');  // {skill}_{index}
            // The first header line for a skill id wins; later lines for the same id are ignored.
            if (separator <= 0 || icons.ContainsKey(skillId)) continue;
            var slot = name[..separator];
            if (!atlases.TryGetValue(slot, out var atlas))
            {
                atlases[slot] = atlas = positions.TryGetValue(slot, out var position)
                    ? Atlas(data, position) : null;
            }
            // The region is matched by the full name, so "Blade_3" must appear as a Square Name in
            // the Blade atlas, compared case-insensitively.
            if (atlas is not null && atlas.Value.Regions.TryGetValue(name, out var icon))
                icons[skillId] = icon;
        }
        return new SkillIconCatalog(root, data, icons);
    }

    /// <summary>
    /// Reads one slot's descriptor. The first Information tag gives the texture name and each valid
    /// Square becomes a region; null means the slot cannot yield icons.
    /// </summary>
    private static (string Texture, Dictionary<string, SkillIcon> Regions)?
        Atlas(string data, string position)
    {
        byte[]? positionBytes;
        try { positionBytes = ReadPackage(data, Descriptors, position); }
        catch (InvalidDataException) { return null; }  // malformed only for this slot
        if (positionBytes is null) return null;
        var xml = Encoding.Latin1.GetString(positionBytes);
        var texture = Regex.Match(xml, @"<Information\b[^>]*/>");
        var image = texture.Success ? Attribute(texture.Value, "UITexture") : Absent;
        if (image == Absent) return null;
        var regions = new Dictionary<string, SkillIcon>(StringComparer.OrdinalIgnoreCase);
        foreach (Match match in Regex.Matches(xml, @"<Square\b[^>]*/>"))
        {
            var name = Attribute(match.Value, "Name");
            if (name == Absent
                || !int.TryParse(Attribute(match.Value, "Left"), out var x)
                || !int.TryParse(Attribute(match.Value, "Top"), out var y)
                || !int.TryParse(Attribute(match.Value, "Width"), out var width)
                || !int.TryParse(Attribute(match.Value, "Height"), out var height)
                || x < 0 || y < 0 || width is < 1 or > 512 || height is < 1 or > 512)
                continue;
            regions.TryAdd(name, new SkillIcon(image, x, y, width, height));
        }
        return (image, regions);
    }

    private static string Attribute(string tag, string name)
    {
        // The name is inserted into the pattern unescaped, which works here because every caller
        // passes a plain literal. The pattern requires a non-empty value, so Name="" also yields
        // Absent.
        var match = Regex.Match(tag, "\\b" + name + "=\"([^\"]+)\"");
        return match.Success ? match.Groups[1].Value : Absent;
    }

    /// <summary>Read one package path from a family's loose directories or
    /// archives.  Empty, rooted, traversing or overlong paths throw
    /// <see cref="InvalidDataException"/>; a missing entry yields
    /// <see langword="null"/>.</summary>
    private static byte[]? ReadPackage(string data, string family, string path)
    {
        // Backslashes are normalized first, so "a\..\b" is rejected like "a/../b". Paths are also
        // refused when empty, longer than 260 characters, rooted, containing ':', or holding an
        // empty segment, as in "a//b".
        path = path.Replace('\\', '/');
        var length = path.Length;
        if (length > 260 || length == 0 || path.StartsWith('/')
            || path.Contains(':') || path.Split('/').Any(value => value is "" or ".." or "."))
            throw new InvalidDataException("icon package path");
        // Loose family directories are checked before the family's archives.
        foreach (var directory in Directory.GetDirectories(data, family + "??")
            .Order(StringComparer.OrdinalIgnoreCase))
        {
            // The resolved path must stay under the data directory. Reparse points and files over
            // the cap are skipped, so the next directory or an archive is tried instead.
            var full = Path.GetFullPath(Path.Combine(directory, path));
            if (!full.StartsWith(data + Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase) || !File.Exists(full)
                || (File.GetAttributes(full) & FileAttributes.ReparsePoint) != 0
                || new FileInfo(full).Length > MaxAtlasBytes) continue;
            return File.ReadAllBytes(full);
        }
        // Archives are tried only after every loose directory misses. They are taken in the same
        // order, with reparse-point files skipped and the same size cap passed through.
        foreach (var archive in Directory.GetFiles(data, family + "*.axp")
            .Order(StringComparer.OrdinalIgnoreCase))
        {
            if ((File.GetAttributes(archive) & FileAttributes.ReparsePoint) != 0) continue;
            var bytes = AxpArchive.ReadNamed(archive, path, MaxAtlasBytes);
            if (bytes is not null) return bytes;
        }
        return null;
    }

    /// <summary>The client root must not be unsafe, its data path must hold no
    /// reparse points and a present marker must be trusted.</summary>
    private static string Validate(string clientRoot)
    {
        if (string.IsNullOrWhiteSpace(clientRoot)) throw new ArgumentException("missing client root");
        // The root is made absolute and any trailing separator is stripped before the prefix
        // checks below.
        var root = Path.GetFullPath(clientRoot).TrimEnd(Path.DirectorySeparatorChar);
        if (root.StartsWith(StringTable.Et(), StringComparison.OrdinalIgnoreCase)
            || root.StartsWith(StringTable.iS(), StringComparison.Ordinal))
            throw new InvalidOperationException("refused unsafe client root");
        // The walk runs from the data directory up to the filesystem root. Any existing ancestor
        // that is a reparse point aborts the load.
        for (var current = new DirectoryInfo(Path.Combine(root, Data));
             current is not null; current = current.Parent)
            if (current.Exists && (current.Attributes & FileAttributes.ReparsePoint) != 0)
                throw new IOException("refused unsafe skill icon data directory");
        // The marker file is optional. When present it must parse as JSON whose named property
        // equals the expected string; malformed JSON or a non-string value throws from
        // System.Text.Json.
        var marker = Path.Combine(root, Marker);
        if (File.Exists(marker))
        {
            using var document = System.Text.Json.JsonDocument.Parse(File.ReadAllText(marker));
            if (!document.RootElement.TryGetProperty(MarkerApplication, out var value)
                || value.GetString() != MarkerValue)
                throw new InvalidOperationException("skill icon marker is not trusted");
        }
        // Existence is checked last, after the reparse-point walk, which skips directories that do
        // not exist.
        if (!Directory.Exists(Path.Combine(root, Data)))
            throw new DirectoryNotFoundException("skill icon data directory is unavailable");
        return root;
    }
}
