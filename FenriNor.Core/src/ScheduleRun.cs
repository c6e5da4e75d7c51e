/*
 * Records one team's run of a schedule entry from its start time, with per-member receipts and
 * flags marking it completed or skipped.
 */
namespace FenriNor.Core;

public sealed record ScheduleReceipt(string Account, string Guid, string State);

public sealed record ScheduleRun
{
    public string TeamId { get; init; } = "";
    public string EntryId { get; init; } = "";
    public DateTime Start { get; init; }
    public DateTime? BusySince { get; init; }
    public bool Completed { get; init; }
    public bool Skipped { get; init; }
    public string Status { get; init; } = "launching";
    public List<ScheduleReceipt> Receipts { get; init; } = new();
}
