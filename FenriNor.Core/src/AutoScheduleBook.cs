/*
 * Holds a versioned set of teams, schedule entries and run records, stored as a JSON file. Load
 * returns an empty book when the file is missing and validates whatever it reads, and Save
 * validates before writing atomically. Runs are keyed by team, entry and start, and WithRun
 * returns a new book instead of changing this one.
 */
using System.Text.Json;

namespace FenriNor.Core;

public sealed record AutoScheduleBook
{
    public int Version { get; init; } = 2;
    public List<ScheduleTeam> Teams { get; init; } = new();
    public List<AutoSchedule> Entries { get; init; } = new();
    public List<ScheduleRun> Runs { get; init; } = new();

    public void Validate()
    {
        // Rejects any version other than 2, null lists, more than 200 entries or 100 teams, and
        // teams with blank fields. It also rejects duplicate team ids, duplicate (account, guid,
        // leader) triples and duplicate entry ids.
        if (Version != 2 || Teams == null || Entries == null || Runs == null || Entries.Count > 200 || Teams.Count > 100 ||
            Teams.Any(c => string.IsNullOrWhiteSpace(c.Id) || string.IsNullOrWhiteSpace(c.Leader) ||
                string.IsNullOrWhiteSpace(c.SourceAccount) || string.IsNullOrWhiteSpace(c.SourceGuid)) ||
            Teams.Select(c => c.Id).Distinct().Count() != Teams.Count ||
            Teams.Select(c => (c.SourceAccount, c.SourceGuid, c.Leader)).Distinct().Count() != Teams.Count ||
            Entries.Select(e => e.Id).Distinct().Count() != Entries.Count)
        {
            throw new ArgumentException("Invalid auto schedule");
        }
        foreach (var entry in Entries)
        {
            entry.Validate();
            if (!Teams.Any(c => c.Id == entry.TeamId))
            {
                throw new ArgumentException("Schedule references unknown team");
            }
        }
        // Two entries of one team at the same time conflict even when their ids differ.
        if (Entries.GroupBy(e => (e.TeamId, e.Time)).Any(g => g.Count() > 1))
        {
            throw new ArgumentException("Conflicting schedule");
        }
        if (Runs.Any(r => r.Receipts == null || r.Status == null) ||
            Runs.GroupBy(r => (r.TeamId, r.EntryId, r.Start)).Any(g => g.Count() > 1))
        {
            throw new ArgumentException("Invalid schedule run");
        }
    }
    public ScheduleRun? Progress(ScheduleWindow window) => Runs.FirstOrDefault(c =>
        c.TeamId == window.Entry.TeamId && c.EntryId == window.Entry.Id && c.Start == window.Start);
    /// <summary>
    /// Drops any run with the same key, appends the new one, and keeps only the 1,000 latest by
    /// start.
    /// </summary>
    public AutoScheduleBook WithRun(ScheduleRun run) => this with { Runs = Runs.Where(c =>
        !(c.TeamId == run.TeamId && c.EntryId == run.EntryId && c.Start == run.Start))
        .Append(run).OrderByDescending(c => c.Start).Take(1_000).ToList() };

    public static AutoScheduleBook Load(string path)
    {
        if (!File.Exists(path))
        {
            return new();
        }
        // A JSON "null" document becomes an IOException, so callers never receive a null book.
        var book = JsonSerializer.Deserialize<AutoScheduleBook>(File.ReadAllBytes(path)) ?? throw new IOException();
        book.Validate();
        return book;
    }
    public void Save(string path)
    {
        Validate();
        LocalStore.Atomic(path, JsonSerializer.SerializeToUtf8Bytes(this, new JsonSerializerOptions{WriteIndented=true}));
    }
}
