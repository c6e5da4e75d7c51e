/*
 * Describes a team by its source account, GUID and leader; each new instance gets a random id and
 * starts enabled.
 */
namespace FenriNor.Core;

/// <summary>One configured team.</summary>
public sealed record ScheduleTeam
{
    public string Id { get; init; } = Guid.NewGuid().ToString("D");
    public string SourceAccount { get; init; } = "";
    public string SourceGuid { get; init; } = "";
    public string Leader { get; init; } = "";
    public bool Enabled { get; init; } = true;
}
