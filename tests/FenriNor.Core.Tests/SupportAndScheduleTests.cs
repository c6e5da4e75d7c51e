/*
 * Builds support bundles from in-memory artifacts, checks their layout and redaction, then checks
 * the rules on AutoScheduleBook's run history. The bundle tests read parts back by name:
 * report.json comes first, screenshots go under images/, the log under logs/, object artifacts
 * become artifacts/N.json numbered by position from 1, and named byte tuples keep their own name.
 * The schedule test grows a book one run at a time through WithRun and then checks that Validate
 * rejects a repeated run.
 */
using System.Text;
using System.Text.Json;

namespace FenriNor.Core.Tests;

/// <summary>The bug report's in-memory bundle and the Core rules the schedule runner rests on.</summary>
public sealed class SupportAndScheduleTests : IDisposable
{
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-support-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void BugReportBundleCarriesTheCollectedArtifacts()
    {
        // The artifacts as SubmitSupportReportAsync collects them. The diagnostics log is started in the run's temporary
        // data root (TestDataRoot), so the timeline reads it there, never the shared fallback folder under the temp path.
        SupportDiagnostics.Starting();
        List<object> artifacts = [WindowsProvenanceArtifacts.Collect(_dir)];
        var timeline = SupportTimeline.Export(Environment.ProcessPath!);
        // The timeline log is added only when Export produced one, so the expected count later
        // follows the list's actual size.
        if (timeline.Log != default) artifacts.Add(timeline.Log);
        artifacts.AddRange(LocalSupportArtifacts.Collect());
        artifacts.AddRange(LogExport.Export("12:00 sign-in Authorization: Bearer abc123secret ok"));
        // These nine bytes serve only to show that the image data reaches the bundle unchanged.
        byte[] png = [137, 80, 78, 71, 13, 10, 26, 10, 1];

        var export = SupportBundle.Export(null, "acc", null, null, [new("Window screenshot", "window.png", png)], artifacts, "");

        Assert.Equal("report.json", export.Artifacts[0].Name);
        Assert.Equal(png, export.Artifacts.Single(part => part.Name == "images/window.png").Data);
        // The log line passed to LogExport held a bearer secret, which must be redacted inside the
        // bundle.
        var log = Encoding.UTF8.GetString(export.Artifacts.Single(part => part.Name == "logs/window.log").Data);
        Assert.DoesNotContain("abc123secret", log);
        Assert.Contains("[redacted]", log);
        // Files counts every artifact plus two: the report and the one screenshot.
        Assert.Equal(artifacts.Count + 2, export.Files);
    }

    [Fact]
    public void BundleSanitizesObjectArtifactsAsJsonAndKeepsNamedPartsAsTheyAre()
    {
        byte[] raw = Encoding.UTF8.GetBytes("access_token=kept-as-is");
        // A folder that does not exist yields a provenance artifact whose "available" is false.
        var provenance = WindowsProvenanceArtifacts.Collect(Path.Combine(_dir, "missing"));

        // By position, the provenance object becomes artifacts/1.json and the anonymous object
        // artifacts/2.json, while the raw tuple keeps its own name "raw.bin".
        var export = SupportBundle.Export(null, "Bearer summarysecret", null, null, null, [provenance, new { note = "refresh_token=hidden1" }, ("raw.bin", raw)], "notice");

        var report = Encoding.UTF8.GetString(export.Artifacts[0].Data);
        var note = Encoding.UTF8.GetString(export.Artifacts.Single(part => part.Name == "artifacts/2.json").Data);
        using var provenanceJson = JsonDocument.Parse(export.Artifacts.Single(part => part.Name == "artifacts/1.json").Data);
        // The account summary "Bearer summarysecret" is redacted in the report, and the object
        // artifact is redacted once it is serialized as JSON.
        Assert.DoesNotContain("summarysecret", report);
        Assert.DoesNotContain("hidden1", note);
        Assert.False(provenanceJson.RootElement.GetProperty("available").GetBoolean());
        // Named byte parts pass through unchanged, even though they contain the text
        // "access_token=".
        Assert.Equal(raw, export.Artifacts.Single(part => part.Name == "raw.bin").Data);
        // A log of only whitespace yields no parts at all.
        Assert.Empty(LogExport.Export("  \n "));
    }

    [Fact]
    public void BookKeepsTheNewestThousandRunsAndRefusesARepeatedRun()
    {
        var team = new ScheduleTeam { SourceAccount = "acc", SourceGuid = "g", Leader = "Lead" };
        var entry = new AutoSchedule { TeamId = team.Id, Action = "Abyss", Time = "08:00" };
        var book = new AutoScheduleBook { Teams = [team], Entries = [entry] };
        var first = new DateTime(2024, 1, 1, 8, 0, 0);

        // The loop adds 1001 runs, one per day from day 0 to day 1000, each through WithRun, which
        // returns a new book.
        for (var day = 0; day <= 1000; day++) book = book.WithRun(new ScheduleRun { TeamId = team.Id, EntryId = entry.Id, Start = first.AddDays(day) });

        Assert.Equal(1000, book.Runs.Count);
        // The book keeps the 1000 newest runs, so only the first run, the oldest, was dropped.
        Assert.DoesNotContain(book.Runs, run => run.Start == first);
        // The copy made with "with" holds the same run twice, and Validate, passed as a method
        // group, throws ArgumentException for it.
        Assert.Throws<ArgumentException>((book with { Runs = [book.Runs[0], book.Runs[0]] }).Validate);
    }
}
