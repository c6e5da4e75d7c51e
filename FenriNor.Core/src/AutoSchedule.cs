/*
 * Describes a recurring daily activity and finds which entry's window holds a given moment. Entry
 * times are sorted and placed on the day of now. The latest one at or before now opens the window,
 * which closes at the next entry's time or at the first entry's time the next day.
 */
using System.Text.Json.Serialization;

namespace FenriNor.Core;

/// <summary>One recurring time activity. Time is HH:mm in local time.</summary>
public sealed record AutoSchedule
{
    public string Id { get; init; } = Guid.NewGuid().ToString("D");
    public string TeamId { get; init; } = "";
    public string Action { get; init; } = "";
    public string Mode { get; init; } = "";
    public string Time { get; init; } = "00:00";

    /// <summary>Dungeon actions that count as supported.</summary>
    public static readonly HashSet<string> Dungeons = new(StringComparer.Ordinal)
    {
        "Zaniolol", "Ankou", "Godhelm", "Glom", "Macfadyen", "Gualg", "Mineria", "Fanatine",
        "Open_Kwamz", "Philgardo", "Fernier", "Arboram", "Swash", "Keegus", "Shaka"
    };

    [JsonIgnore] public bool Supported =>
        Action is "Abyss" or "Grinding" || Dungeons.Contains(Action);

    [JsonIgnore] public string Activity => Action + (Mode.Length > 0 ? "/" + Mode : "");

    public void Validate()
    {
        // Time must parse as exactly HH:mm, such as 07:30; Mode may be empty but not null.
        if (string.IsNullOrWhiteSpace(Id) || string.IsNullOrWhiteSpace(TeamId) ||
            string.IsNullOrWhiteSpace(Action) || Mode is null ||
            !TimeOnly.TryParseExact(Time, "HH:mm",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out _))
        {
            throw new ArgumentException("invalid schedule entry");
        }
    }
}

public sealed record ScheduleWindow(AutoSchedule Entry, DateTime Start, DateTime End);

public static class DailySchedule
{
    /// <summary>The daily window containing now: latest time at or before now, otherwise yesterday's last.</summary>
    public static ScheduleWindow? Current(IEnumerable<AutoSchedule> entries, DateTime now)
    {
        // Ordinal sorting of zero-padded HH:mm text matches time-of-day order.
        AutoSchedule[] ordered = entries.OrderBy(e => e.Time, StringComparer.Ordinal).ToArray();
        if (ordered.Length == 0)
        {
            return null;
        }

        (AutoSchedule Entry, DateTime At)[] times = ordered.Select(b =>
            (b, now.Date + TimeOnly.ParseExact(b.Time, "HH:mm").ToTimeSpan())).ToArray();
        int index = Array.FindLastIndex(times, e => e.At <= now);
        // With entries at 08:00 and 20:00, now 06:00 finds none, giving yesterday 20:00 to today
        // 08:00; now 21:00 gives today 20:00 to tomorrow 08:00.
        return index < 0
            ? new(times[^1].Entry, times[^1].At.AddDays(-1), times[0].At)
            : new(times[index].Entry, times[index].At,
                index + 1 < times.Length ? times[index + 1].At : times[0].At.AddDays(1));
    }

    /// <summary>
    /// A null left yields false; otherwise windows with the same entry id and start count as one.
    /// </summary>
    public static bool Same(ScheduleWindow left, ScheduleWindow right) =>
        left is not null && left.Entry.Id == right.Entry.Id && left.Start == right.Start;
}
