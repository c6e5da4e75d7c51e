/*
 * Locates the game install folder. Find tries three sources in order and returns the first
 * non-null result: the launcher's settings file, folders of running game processes, and a
 * breadth-first search bounded by depth and time over user folders and fixed drives. Valid checks
 * for the game file and an optional realm marker. Managed also requires one of two managed-install
 * files, and results from processes and the search must pass it. Pick orders several candidates
 * newest first by GetWriteTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.Json;
using System.Threading;
using App.Text;

namespace FenriNor.Core;

/// <summary>
/// Finds the game install: launcher settings first, then running processes, then a
/// time-limited folder search.
/// </summary>
public static class ClientLocator
{
    // The vendor launcher's file name.
    public const string Launcher = "TLBBVN_LACANHKIEM.exe";

    /// <summary>
    /// True when `root` holds the game files and, if a marker file is present, that marker names
    /// the expected realm.
    /// </summary>
    public static bool Valid(string root)
    {
        // Rejects null or blank paths, including the null FromLauncher passes when the setting is
        // missing.
        if (string.IsNullOrWhiteSpace(root))
        {
            return false;
        }

        try
        {
            // Paths whose full form starts with the excluded prefix fail before any file check.
            if (Path.GetFullPath(root).StartsWith(StringTable.Et(), StringComparison.OrdinalIgnoreCase)
                || !File.Exists(Path.Combine(root, StringTable.Er(), StringTable.ES())))
            {
                return false;
            }

            var marker = Path.Combine(root, StringTable.EU());
            // With no marker file, the game file alone is enough.
            if (!File.Exists(marker))
            {
                return true;
            }

            using var doc = JsonDocument.Parse(File.ReadAllText(marker));
            // The marker must be a JSON object whose property holds the expected string; any other
            // shape, or unreadable JSON via the catch, gives false.
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty(StringTable.Eu(), out var realm)
                && realm.ValueKind == JsonValueKind.String
                && realm.GetString() == StringTable.EV();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// A valid install that also carries one of the managed-install files.
    /// </summary>
    public static bool Managed(string root)
    {
        try
        {
            // Either of the two managed-install files is enough; listed errors give false instead
            // of propagating.
            return Valid(root) && (File.Exists(Path.Combine(root, StringTable.Ev(), StringTable.EW())) || File.Exists(Path.Combine(root, StringTable.Ew())));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return false;
        }
    }

    public static string FromLauncher(string file = null)
    {
        try
        {
            // Without an explicit file, reads the launcher's settings under the local application
            // data folder.
            file ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.EX(), StringTable.Ex());
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            // A missing or non-string property yields null, which Valid rejects.
            var path = doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty(StringTable.EY(), out var v) && v.ValueKind == JsonValueKind.String
                ? v.GetString() : null;
            // Returned as a full path; a missing settings file raises FileNotFoundException, an
            // IOException, so the result is null.
            return Valid(path) ? Path.GetFullPath(path) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    public static List<string> FromProcesses()
    {
        var found = new List<string>();
        // Up is the number of folders to climb from the executable's directory to reach the
        // install root.
        foreach (var (name, strip) in new (string Process, int Up)[] { (StringTable.Ey(), 0), (StringTable.EZ(), 1) })
        {
            Process[] processes;
            try
            {
                processes = Process.GetProcessesByName(name);
            }
            catch (InvalidOperationException)
            {
                // A lookup failure drops only this name; the other name is still tried.
                continue;
            }

            foreach (var process in processes)
            {
                try
                {
                    // Reading another process's MainModule can throw Win32Exception, for example
                    // on denied access; the catch below skips such processes.
                    var path = Path.GetDirectoryName(process.MainModule?.FileName);
                    if (strip == 1 && path != null)
                    {
                        // With Up 1, the executable must sit in the game subfolder:
                        // X\<subfolder>\app.exe gives root X, and any other parent folder name
                        // discards the process.
                        path = string.Equals(Path.GetFileName(path), StringTable.Er(), StringComparison.OrdinalIgnoreCase) ? Path.GetDirectoryName(path) : null;
                    }

                    // Only managed installs are kept; two processes in one folder add it twice,
                    // and Pick removes the duplicate.
                    if (path != null && Managed(path))
                    {
                        found.Add(path);
                    }
                }
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or NotSupportedException)
                {
                }
                finally
                {
                    // Every Process object is disposed, including those that threw.
                    process.Dispose();
                }
            }
        }
        return found;
    }

    /// <summary>
    /// Directory names Search never descends into, compared case-insensitively.
    /// </summary>
    private static readonly HashSet<string> skippedNames = new(StringComparer.OrdinalIgnoreCase)
    {
        StringTable.eA(), StringTable.ea(), StringTable.eB(), StringTable.eb(), StringTable.eC(), StringTable.ec(), StringTable.eD(), StringTable.ed()
    };

    /// <summary>
    /// Breadth-first search for managed installs, limited by depth and by `budget` wall time.
    /// </summary>
    public static List<string> Search(IEnumerable<string> roots, int depth, TimeSpan budget, CancellationToken ct = default)
    {
        var found = new List<string>();
        var watch = Stopwatch.StartNew();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var queue = new Queue<(string Path, int Level)>();
        foreach (var root in roots)
        {
            // Roots are deduplicated on their form without a trailing separator; blank entries are
            // dropped.
            if (!string.IsNullOrWhiteSpace(root) && seen.Add(Path.TrimEndingDirectorySeparator(root)))
            {
                queue.Enqueue((root, 0));
            }
        }

        // Time and cancellation are checked only between directories, so one slow enumeration can
        // overrun the budget; stopping early returns partial results without throwing.
        while (queue.Count > 0 && watch.Elapsed < budget && !ct.IsCancellationRequested)
        {
            var (dir, level) = queue.Dequeue();
            // A managed folder is recorded and not descended into, so installs nested beneath it
            // are not reported.
            if (Managed(dir))
            {
                found.Add(Path.GetFullPath(dir));
                continue;
            }

            // With depth 4, roots are level 0, and folders four levels down are checked but not
            // enumerated.
            if (level >= depth)
            {
                continue;
            }

            try
            {
                // Enumeration is lazy, so an error partway through keeps the children already
                // queued and skips the rest.
                foreach (var child in new DirectoryInfo(dir).EnumerateDirectories())
                {
                    if (child.Name.StartsWith('.') || child.Name.StartsWith('$') || skippedNames.Contains(child.Name))
                    {
                        continue;
                    }

                    // Skips the excluded path prefix and reparse points, so links and junctions
                    // cannot cause loops or revisits.
                    if (child.FullName.StartsWith(StringTable.Ez(), StringComparison.OrdinalIgnoreCase) || (child.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        continue;
                    }

                    // A folder reached twice is queued only once.
                    if (seen.Add(child.FullName))
                    {
                        queue.Enqueue((child.FullName, level + 1));
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException)
            {
                // Protected or deleted directory; skip it and keep searching.
            }
        }

        return found;
    }

    /// <summary>
    /// The managed-install file's write time, or the game file's write time pushed back 50 years
    /// when there is none.
    /// </summary>
    internal static DateTime GetWriteTime(string root)
    {
        try
        {
            var marker = new FileInfo(Path.Combine(root, StringTable.Ev(), StringTable.EW()));
            // Without the managed-install file, the game file's year Y counts as Y − 50, so in
            // Pick's newest-first order an install that has the file normally ranks ahead.
            return marker.Exists ? marker.LastWriteTimeUtc : new FileInfo(Path.Combine(root, StringTable.Er(), StringTable.ES())).LastWriteTimeUtc.AddYears(-50);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentOutOfRangeException)
        {
            // A failed lookup sorts last.
            return DateTime.MinValue;
        }
    }

    public static string Pick(IEnumerable<string> candidates)
    {
        // Drops invalid paths and merges case-insensitive duplicates; equal write times fall back
        // to path order, so the pick is deterministic. Returns null when nothing remains.
        return candidates.Where(Valid).Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(GetWriteTime).ThenBy(b => b, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
    }

    public static string Find(CancellationToken ct = default)
    {
        // A launcher path only has to pass Valid, not Managed.
        var configured = FromLauncher();
        if (configured != null)
        {
            return configured;
        }

        var running = Pick(FromProcesses());
        if (running != null)
        {
            return running;
        }

        var places = new List<string>();
        foreach (var special in new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.UserProfile })
        {
            var dir = Environment.GetFolderPath(special);
            // Folders equal to StringTable.V() are left out of the search.
            if (dir != StringTable.V())
            {
                places.Add(dir);
            }
        }

        try
        {
            // Only ready fixed drives are added; if drive listing fails, the user folders are
            // still searched.
            places.AddRange(DriveInfo.GetDrives().Where(b => b.DriveType == DriveType.Fixed && b.IsReady).Select(b => b.RootDirectory.FullName));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        // Searches four levels deep for at most 20 seconds; cancellation via ct returns whatever
        // was found.
        return Pick(Search(places, 4, TimeSpan.FromSeconds(20), ct));
    }
}
