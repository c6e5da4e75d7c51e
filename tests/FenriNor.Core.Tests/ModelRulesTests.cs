/*
 * Checks the refusal paths and boundary rules of the model types: archive patching and hashing,
 * bridge requests, skill and combat timing, thief replies, mission directives, play options,
 * schedules, text encoding and a few small readers. Shared helpers such as WriteArchive, Sha,
 * Snapshot and Bridge come from ModelJobsTests through the static import. Each test builds its own
 * inputs from the valid Reply baseline or fresh records, and one wrong field at a time is enough
 * to trigger each refusal. Tests in the "Model" collection do not run in parallel, which matters
 * because BeadMemory keeps static state.
 */
using System.Text.Json;
using FenriNor.Core.Protocol;
using static FenriNor.Core.Tests.ModelJobsTests;

namespace FenriNor.Core.Tests;

/// <summary>The rules and error paths the model jobs rest on, related cases grouped.</summary>
[Collection("Model")]
public sealed class ModelRulesTests : IDisposable
{
    /// <summary>
    /// A ThiefReply that passes Validate; the thief tests derive each bad case from it with a
    /// single with-expression, so a failure points at exactly one field.
    /// </summary>
    internal static readonly ThiefReply Reply = new("room1", "run", "", "thief", 1, 2, 3, 4, 5, 7, 1000, new ThiefCommand(2, 11, 12, 13, 14, 15), []);

    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own uniquely named folder (Guid
    /// "N" is 32 hex digits without hyphens).
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-rules-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Recursive delete runs after each test and removes every archive and file the test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void AxpArchiveRebuildRefusesUnknownDigestsAndWritesNothing()
    {
        // The patch delegates always return patched, so a script's after digest matches only when
        // it is Sha(patched).
        byte[] a = [1, 2, 3], patched = [4, 5];
        var source = Path.Combine(_dir, "source.axp");
        var destination = Path.Combine(_dir, "rebuilt.axp");
        // One entry, a.lua, whose data starts right after the header.
        WriteArchive(source, 256, ("a.lua", a, AxpArchive.HeaderSize));
        // Builds a ClientScript for a.lua with both name hashes (kinds 1 and 2) and the given
        // before and after digests.
        ClientScript Script(string before, string after) => new("a.lua", AxpArchive.NameHash("a.lua", 1), AxpArchive.NameHash("a.lua", 2), before, after, "p");

        // The before digest does not match the stored bytes of a.lua, so the entry cannot be
        // identified.
        Assert.Throws<InvalidDataException>(() => AxpArchive.Rebuild(source, destination, [Script(Sha(patched), Sha(patched))], _ => patched));
        // The before digest matches, but the after digest Sha(a) disagrees with the patched bytes
        // the delegate returns.
        Assert.Throws<InvalidDataException>(() => AxpArchive.Rebuild(source, destination, [Script(Sha(a), Sha(a))], _ => patched));
        // Each script is valid alone; listing the same script twice is still refused.
        Assert.Throws<InvalidDataException>(() => AxpArchive.Rebuild(source, destination, [Script(Sha(a), Sha(patched)), Script(Sha(a), Sha(patched))], _ => patched));
        // All three refusals happen before the destination file is created.
        Assert.False(File.Exists(destination));
    }

    [Fact]
    public void AxpArchiveRefusesMalformedArchivesAndOversizedEntries()
    {
        // Every check below reads the same on-disk archive, which the test corrupts in two steps.
        var source = Path.Combine(_dir, "source.axp");
        WriteArchive(source, 256, ("a.lua", [1, 2, 3], AxpArchive.HeaderSize));
        var bytes = File.ReadAllBytes(source);

        // An absent name yields null rather than an exception.
        Assert.Null(AxpArchive.ReadNamed(source, "missing.lua", 100));
        // The limit of 2 is below the entry's 3 bytes, so reading it is refused rather than
        // truncated.
        Assert.Throws<InvalidDataException>(() => AxpArchive.ReadNamed(source, "a.lua", 2));
        // Dropping the final byte leaves an entry that points past the end of the file.
        File.WriteAllBytes(source, bytes[..^1]);
        Assert.Throws<InvalidDataException>(() => AxpArchive.ReclaimableBytes(source));
        // bytes still holds the full, untruncated copy, so this case changes only the first byte.
        bytes[0] = (byte)'X';
        File.WriteAllBytes(source, bytes);
        Assert.Throws<InvalidDataException>(() => AxpArchive.ReclaimableBytes(source));
    }

    [Fact]
    public void AxpArchiveCountsDeadSpaceWithTheRebuildPadding()
    {
        // Blocks of 300 and 10 bytes pack to P+768; a file of length P+1024 reports 256.
        var source = Path.Combine(_dir, "gap.axp");
        // b sits at P+768 rather than right after a, which leaves dead space that only the packed
        // layout reveals.
        WriteArchive(source, 1024, ("a.lua", new byte[300], AxpArchive.HeaderSize), ("b.lua", new byte[10], AxpArchive.HeaderSize + 768));

        // The count compares the file with the layout a rebuild would write, so it uses the padded
        // block sizes rather than the raw 310 bytes of data.
        Assert.Equal(256, AxpArchive.ReclaimableBytes(source));
    }

    [Fact]
    public void AxpArchiveNameHashIgnoresCaseAndRefusesBadInput()
    {
        // Case folding covers the whole path, backslash separators included.
        Assert.Equal(AxpArchive.NameHash("Script\\A.lua", 2), AxpArchive.NameHash("script\\a.LUA", 2));
        // The kind argument changes the hash, so the two hashes in a ClientScript differ for the
        // same name.
        Assert.NotEqual(AxpArchive.NameHash("a.lua", 1), AxpArchive.NameHash("a.lua", 2));
        // Kinds 1 and 2 are accepted; 4 is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => AxpArchive.NameHash("a.lua", 4));
        // A control character such as a tab is refused rather than hashed.
        Assert.Throws<ArgumentException>(() => AxpArchive.NameHash("a\tlua", 1));
    }

    [Fact]
    public void BridgeRequestCreateRefusesBadStateAndFields()
    {
        // The bridge advertises only the Move capability, which the Gem case below relies on.
        var state = Snapshot(Bridge(BridgeCapability.Move));
        var move = BridgeAction.Move(1, 1, 3);

        // A snapshot without a bridge gives nothing to address, so Create refuses it as a state
        // error.
        Assert.Throws<InvalidOperationException>(() => BridgeRequest.Create(state with { Bridge = null }, move, 6, 1500));
        // 1500 is accepted while 999 and 2801 are refused, so the accepted window lies between
        // those two values.
        Assert.Throws<InvalidOperationException>(() => BridgeRequest.Create(state, move, 6, 999));
        Assert.Throws<InvalidOperationException>(() => BridgeRequest.Create(state, move, 6, 2801));
        // Gem needs a capability this bridge does not advertise.
        Assert.Throws<InvalidOperationException>(() => BridgeRequest.Create(state, BridgeAction.Gem(1, 2), 6, 1500));
        // A negative epoch from the bridge is treated as bad data (InvalidDataException), unlike
        // the argument errors that follow.
        Assert.Throws<InvalidDataException>(() => BridgeRequest.Create(state with { Bridge = state.Bridge! with { Epoch = -1 } }, move, 6, 1500));
        Assert.Throws<ArgumentException>(() => BridgeRequest.Create(state, move, 5, 1500));
        Assert.Throws<ArgumentException>(() => BridgeRequest.Create(state, move with { Key = "xyz" }, 6, 1500));
        Assert.Throws<ArgumentException>(() => BridgeRequest.Create(state, move with { Primary = -1 }, 6, 1500));
        // The optional last argument must be hex; any other text is refused.
        Assert.Throws<ArgumentException>(() => BridgeRequest.Create(state, move, 6, 1500, "not-a-hex-id"));
    }

    [Fact]
    public void SkillReadinessTrackerRestartsTheDelayAfterACooldown()
    {
        // Both readiness flags are true and the range is 0 with max -1, so only the timing can
        // hold the skill back.
        var ready = new BridgeSkill(5, false, true, false, true, new BridgeSkillReadiness(true, true, 0, -1));
        var cooling = ready with { Readiness = ready.Readiness! with { CooldownReady = false } };
        var tracker = new SkillReadinessTracker();

        // Trace: seen at 0, issued at 100, cooling at 200, ready again at 5000; with a 300 ms
        // delay it becomes usable at 5300, not at 400.
        tracker.Observe([ready], 0);
        tracker.Issued(5, 100);
        tracker.Observe([cooling], 200);
        tracker.Observe([ready], 5000);
        // 5299 is one millisecond before 5000 + 300.
        Assert.False(tracker.Ready(ready, 300, 5299));
        Assert.True(tracker.Ready(ready, 300, 5300));
        // Timing alone is not enough: missing resources keep the skill unready.
        Assert.False(tracker.Ready(ready with { Readiness = ready.Readiness with { ResourcesReady = false } }, 300, 5300));
        // Passive skills are never reported ready.
        Assert.False(tracker.Ready(ready with { Passive = true }, 300, 5300));
    }

    [Fact]
    public void SkillReadinessTrackerIgnoresPetSkillsAndForgetsVanishedOnes()
    {
        var skill = new BridgeSkill(5, false, true, false, true, new BridgeSkillReadiness(true, true, 0, -1));
        var tracker = new SkillReadinessTracker();

        // Pet skills are not tracked, so a 0 ms delay at 1000 still reports false.
        tracker.Observe([skill with { Pet = true }], 0);
        Assert.False(tracker.Ready(skill, 0, 1000));
        tracker.Observe([skill], 0);
        // The skill vanishes at 500; its return at 1000 is treated as a fresh sighting.
        tracker.Observe([], 500);
        tracker.Observe([skill], 1000);
        // The delay now counts from 1000, so 1099 is one short of 1000 + 100; the sighting at 0 no
        // longer counts.
        Assert.False(tracker.Ready(skill, 100, 1099));
    }

    [Theory]
    [InlineData(2, -1, 1.9, false)]
    [InlineData(2, -1, 1e9, true)]
    [InlineData(-5, 10, 0, true)]
    [InlineData(0, 10, 10.1, false)]
    [InlineData(0, 10, double.NaN, false)]
    public void SkillReadinessTrackerRangeBand(double min, double max, double distance, bool inRange) =>
        Assert.Equal(inRange, SkillReadinessTracker.InRange(new BridgeSkill(5, false, true, false, true, new BridgeSkillReadiness(true, true, min, max)), distance));

    [Fact]
    public void CombatEngagementCountsMovementAndDamageAsProgress()
    {
        var target = new BridgeObject(42, 2, "", 100, 5, 5);
        var engagement = new CombatEngagement();
        // Observe takes the snapshot, the target and a timestamp in milliseconds as its last
        // argument; the first observation at 0 sets the baseline.
        engagement.Observe(Snapshot(Bridge()), target, 0, 0);
        engagement.PrimaryIssued(0);

        // Moving to (0.2, 0) at 1000 counts as progress, so a new primary is not needed until 2000
        // ms later.
        engagement.Observe(Snapshot(Bridge(), 0.2, 0), target, 0, 1000);
        Assert.False(engagement.NeedsPrimary(2999));
        // The position is unchanged, but the drop in Hp from 100 to 90 at 2500 counts as progress
        // and moves the deadline to 4500.
        engagement.Observe(Snapshot(Bridge(), 0.2, 0), target with { Hp = 90 }, 0, 2500);
        Assert.False(engagement.NeedsPrimary(4499));
        // At exactly 4500 no progress has been seen for 2000 ms, so the primary is needed again.
        Assert.True(engagement.NeedsPrimary(4500));
        // A different target id (43) resets the engagement: nothing is issued yet and the new id
        // is taken.
        engagement.Observe(Snapshot(Bridge() with { Logic = 2 }, 0.2, 0), target with { Id = 43 }, 0, 4500);
        Assert.True(engagement.Moving);
        Assert.False(engagement.HasIssued);
        Assert.Equal(43, engagement.TargetId);
    }

    [Fact]
    public void ThiefReplyValidateRefusesEachOutOfBoundsField()
    {
        // The baseline must pass; otherwise every bad case below would throw for the wrong reason.
        Reply.Validate();
        ThiefReply[] bad =
        [
            Reply with { Total = 7 }, Reply with { Sequence = 0 }, Reply with { Ready = 3 }, Reply with { Progress = 32 }, Reply with { Run = 21 },
            Reply with { LeaseMs = 499 }, Reply with { LeaseMs = 3001 }, Reply with { Command = null! },
            Reply with { Members = [.. Enumerable.Repeat(new ThiefMember("1", "61", true, true, true, 0), 7)] },
            Reply with { Command = Reply.Command with { X = -1 } }, Reply with { Command = Reply.Command with { Op = 4 } },
        ];

        // Validate refuses bad replies with InvalidDataException, the same type used for received
        // data.
        foreach (var reply in bad) Assert.Throws<InvalidDataException>(reply.Validate);
    }

    [Fact]
    public void ThiefWireRefusesNegativeExtrasAndInvalidRepliesAndReadsNoMalformedProof()
    {
        // A negative extras count is an argument error and is checked separately from the reply.
        Assert.Throws<ArgumentException>(() => ThiefWire.Encode(true, Reply, -1));
        // Encode validates the reply first, so an invalid reply surfaces as InvalidDataException.
        Assert.Throws<InvalidDataException>(() => ThiefWire.Encode(true, Reply with { Run = 0 }));
        // Non-hex text, an empty value and text over 8192 characters all give 0 rather than an
        // exception.
        Assert.Equal(0, ThiefWire.ProofSequence("zz.sig", "1001", "acc"));
        Assert.Equal(0, ThiefWire.ProofSequence("", "1001", "acc"));
        Assert.Equal(0, ThiefWire.ProofSequence(new string('a', 8193), "1001", "acc"));
    }

    /// <summary>
    /// Each directive breaks exactly one rule; every other field keeps its default.
    /// </summary>
    public static TheoryData<MissionDirective> BadDirectives => new()
    {
        new MissionDirective(""),
        new MissionDirective("go", Key: "12345678901"),
        new MissionDirective("go", Point: 1001),
        new MissionDirective("go", Action: int.MinValue),
        new MissionDirective("go", Legs: [new MissionLeg(1, 1, 1, 1, 1, 1, -2)]),
        new MissionDirective("go", Roam: [[1, 2, 3]]),
        new MissionDirective("go", Scripts: [0]),
        new MissionDirective("go", Exit: new MissionExit(1, 1, 0, 0, 9)),
        new MissionDirective("go", Talks: [new MissionTalk(1, 1, 0, 0)]),
        new MissionDirective("go", Rules: new MissionRules(Avoid: [[1, 1, 31]])),
        new MissionDirective("go", Rules: new MissionRules(Spread: [.. Enumerable.Range(1, 9)])),
        new MissionDirective("go", Leash: double.NaN),
        new MissionDirective("go", Beads: [[3.5, 1, 1]]),
        new MissionDirective("go", Plan: new MissionPlan("k", [1], [1, 1])),
        new MissionDirective("go", Dest: new MissionPoint(1, double.PositiveInfinity, 1)),
    };

    /// <summary>
    /// Directives count as received data, so the refusals are InvalidDataException, unlike the
    /// ArgumentException from PlayOptions.
    /// </summary>
    [Theory]
    [MemberData(nameof(BadDirectives))]
    public void MissionDirectiveValidateRefuses(MissionDirective directive) =>
        Assert.Throws<InvalidDataException>(directive.Validate);

    /// <summary>
    /// Each entry changes one property of a fresh default PlayOptions; an Action is used because
    /// the options are set through properties, not a constructor.
    /// </summary>
    public static TheoryData<Action<PlayOptions>> BadPlayOptions => new()
    {
        o => o.ShoutText = "  /quit",
        o => o.ShoutText = "a\tb",
        o => o.FollowGuid = "0",
        o => o.AssistGuid = "4294967296",
        o => o.FollowDistance = 0,
        o => o.IdleSeconds = 3601,
        o => o.RepairBelowPercent = 0,
        o => o.ReviveTown = 5,
        o => o.Center = new PlayCenter(1, -1, double.NaN, 1),
        o => o.Center = new PlayCenter(1, -2, 1, 1),
        o => o.Skills = [new PlaySkill(3, 1, 0), new PlaySkill(3, 2, 0)],
        o => o.Skills = [new PlaySkill(3, 4, 0)],
        o => o.Hotkeys = [new PlayHotkey(13, 0)],
        o => o.Hotkeys = [new PlayHotkey(1, 600001)],
    };

    [Theory]
    [MemberData(nameof(BadPlayOptions))]
    public void PlayOptionsValidateRefuses(Action<PlayOptions> spoil)
    {
        // A new instance per case, so one case's change cannot carry into the next.
        var options = new PlayOptions();
        spoil(options);
        Assert.Throws<ArgumentException>(options.Validate);
    }

    [Fact]
    public void PlayOptionsCloneDoesNotShareItsLists()
    {
        // Deserializing gives Skills a list created by the serializer, the case Clone has to copy
        // rather than share.
        var options = JsonSerializer.Deserialize<PlayOptions>("""{"Attack":false,"Skills":[{"Id":5,"Modes":1,"DelayMs":0}]}""")!;
        var clone = options.Clone();
        // Adding to the clone must leave the original with its single skill.
        clone.Skills.Add(new PlaySkill(6, 1, 0));

        Assert.Single(options.Skills);
    }

    [Fact]
    public void ScheduleRulesRefuseConflictsAndMalformedTimes()
    {
        var team = new ScheduleTeam { SourceAccount = "acc", SourceGuid = "1001", Leader = "Lead" };
        var entry = new AutoSchedule { TeamId = team.Id, Action = "Ankou", Time = "07:30" };

        // The time needs a two-digit hour; "7:30" is refused.
        Assert.Throws<ArgumentException>(() => (entry with { Time = "7:30" }).Validate());
        // Two entries with the same team, action and time conflict even though their Ids differ.
        Assert.Throws<ArgumentException>(new AutoScheduleBook { Teams = [team], Entries = [entry, entry with { Id = "2" }] }.Validate);
        // An entry must name a team that the book holds.
        Assert.Throws<ArgumentException>(new AutoScheduleBook { Teams = [team], Entries = [entry with { TeamId = "other" }] }.Validate);
        // A second team with the same source account, guid and leader conflicts even under another
        // Id.
        Assert.Throws<ArgumentException>(new AutoScheduleBook { Teams = [team, team with { Id = "2" }] }.Validate);
        Assert.True(entry.Supported);
        // Supported matches the action name case-sensitively.
        Assert.False((entry with { Action = "ankou" }).Supported);
        // Current picks the entry for a given moment; 08:00 and 23:00 on the same day give the
        // same schedule, the next day does not.
        var today = DailySchedule.Current([entry], new DateTime(2024, 5, 10, 8, 0, 0))!;
        Assert.False(DailySchedule.Same(today, DailySchedule.Current([entry], new DateTime(2024, 5, 11, 8, 0, 0))!));
        Assert.True(DailySchedule.Same(today, DailySchedule.Current([entry], new DateTime(2024, 5, 10, 23, 0, 0))!));
    }

    [Fact]
    public void AutoScheduleBookSavesAndLoadsOnlyValidBooks()
    {
        var path = Path.Combine(_dir, "schedule.json");
        var team = new ScheduleTeam { SourceAccount = "acc", SourceGuid = "1001", Leader = "Lead" };
        var book = new AutoScheduleBook { Teams = [team], Entries = [new AutoSchedule { TeamId = team.Id, Action = "Abyss", Time = "21:00" }] };

        // A missing file loads as an empty book rather than throwing.
        Assert.Empty(AutoScheduleBook.Load(path).Entries);
        book.Save(path);
        // A save and a load round-trip the entry's time.
        Assert.Equal("21:00", Assert.Single(AutoScheduleBook.Load(path).Entries).Time);
        // Save validates first, and Version 1 is refused.
        Assert.Throws<ArgumentException>(() => (book with { Version = 1 }).Save(path));
    }

    [Fact]
    public void RosterOrderLeavesTheOrderForAnAbsentOrSelectedTarget()
    {
        string[] order = ["a", "b", "c"];

        // The target z is not in the order, so nothing moves.
        Assert.Equal(order, RosterOrder.Move(order, ["a"], "z", true));
        // The target b is itself selected, so the order stays as it is.
        Assert.Equal(order, RosterOrder.Move(order, ["a", "b"], "b", false));
        // The input repeats "a", yet the result equals the three-name order, so each name appears
        // once.
        Assert.Equal(order, RosterOrder.Move([.. order, "a"], ["x"], "c", false));
    }

    [Fact]
    public void GameTextRefusesWhatItCannotCarry()
    {
        // A newline cannot be carried.
        Assert.Throws<ArgumentException>(() => GameText.EncodeHex("a\nb"));
        // A non-ASCII character is refused rather than replaced.
        Assert.Throws<ArgumentException>(() => GameText.EncodeHex("中"));
        // 257 characters exceeds the length limit.
        Assert.Throws<ArgumentException>(() => GameText.EncodeHex(new string('a', 257)));
        // Odd-length hex cannot form whole bytes.
        Assert.Throws<InvalidDataException>(() => GameText.DecodeHex("abc"));
        Assert.Throws<InvalidDataException>(() => GameText.DecodeHex("zz"));
        // 41 and 42 decode to A and B; the control bytes 09 and 01 are left out of the result.
        Assert.Equal("AB", GameText.DecodeHex("41094201"));
    }

    [Theory]
    [InlineData("MLG Autocheque Xosor", "Xosor")]
    [InlineData("MLG Xosor", "UNKNOWN_INCOMPATIBLE")]
    [InlineData("MLS Xosor Actos", "UNKNOWN_INCOMPATIBLE")]
    [InlineData("MLS Birmənalıların Ləğvi", "Birmənalıların Ləğvi")]
    public void AcBaAnnouncementNeedsMarkersAndExactlyOneSect(string text, string sect) =>
        Assert.Equal(sect, AcBaAnnouncement.Sect(text));

    [Theory]
    [InlineData("""{"name":"beta","release":{"version":"1.2.3"}}""")]
    [InlineData("""{"name":"live","release":{"version":"1.2.3/../x"}}""")]
    [InlineData("""{"name":"live","release":"1.2.3"}""")]
    [InlineData("""[]""")]
    public void ClientUpdateCheckIgnoresBrokenChannels(string json)
    {
        using var channel = JsonDocument.Parse(json);
        // A non-live channel, a version containing a path segment, a release that is not an object
        // and a non-object root all give null.
        Assert.Null(ClientUpdateCheck.LiveRelease(channel.RootElement));
    }

    [Fact]
    public void BeadMemoryRemembersOnlyDecodableItemsUnderTheirOwnId()
    {
        // BeadMemory is static, so it is cleared before the test to drop anything earlier tests
        // left behind.
        BeadMemory.Forget();
        BeadMemory.Recall(new BridgeItem(3, 30008008, 1, "abc1", [1, 2, 3, 4]));
        BeadMemory.Recall(new BridgeItem(3, 30505216, 1, "000", [1, 2, 3, 4]));
        BeadMemory.Recall(new BridgeItem(3, 30008007, 1, "ef56", [5, 6, 7, 8]));

        // Each returned item keeps the zeros passed in; no earlier words are substituted, whether
        // the same id, the key "000" or a key seen under another id.
        Assert.Equal([0u, 0u, 0u, 0u], BeadMemory.Recall(new BridgeItem(3, 30008008, 1, "abc1", [0, 0, 0, 0])).Words!);
        Assert.Equal([0u, 0u, 0u, 0u], BeadMemory.Recall(new BridgeItem(3, 30505216, 1, "000", [0, 0, 0, 0])).Words!);
        Assert.Equal([0u, 0u, 0u, 0u], BeadMemory.Recall(new BridgeItem(3, 30505216, 1, "ef56", [0, 0, 0, 0])).Words!);
    }

    [Fact]
    public void SkillPresentationRidesTheGenericSkillOnlyWhenLearned()
    {
        // A single ride skill whose learned flag the case chooses.
        BridgeObservation Learned(bool learned) => new() { Mount = -1, Skills = [new BridgeSkill(SkillPresentation.RideSkill, false, learned, false, true, null)] };

        Assert.Equal(SkillPresentation.RideSkill, SkillPresentation.Ride(Learned(true)));
        // An unlearned ride skill, a null observation and an observation without skills all give
        // 0.
        Assert.Equal(0, SkillPresentation.Ride(Learned(false)));
        Assert.Equal(0, SkillPresentation.Ride(null));
        Assert.Equal(0, SkillPresentation.Ride(new BridgeObservation { Mount = -1 }));
    }
}
