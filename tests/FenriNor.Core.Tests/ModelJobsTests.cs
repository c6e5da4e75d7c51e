/*
 * Runs one focused test per core component on in-memory data or files in a per-instance temporary
 * folder that Dispose deletes. It covers AXP archive rebuilding, daily schedules and the schedule
 * book, roster ordering, skill readiness and combat retries, bridge request and action encoding,
 * thief wire encoding, option validation, skill listing, character rows, bead memory and game
 * text. Snapshot, Bridge, Sha and WriteArchive are internal so the other test classes build their
 * inputs the same way. The class shares the "Model" collection because BeadMemory is static state.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text.Json;
using FenriNor.Core.Protocol;

namespace FenriNor.Core.Tests;

/// <summary>One test per Core job, through the first commit's own classes.</summary>
[Collection("Model")]
public sealed class ModelJobsTests : IDisposable
{
    /// <summary>
    /// A unique folder per instance keeps archive and bead files of parallel runs apart.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenrinor-model-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Starts from a pending row's snapshot and places a character "1001" in game in scene 3 at (x,
    /// z) with the given bridge.
    /// </summary>
    internal static GameSnapshot Snapshot(BridgeObservation? bridge, double x = 0, double z = 0) =>
        CharacterRow.Pending(7).Snapshot with { Guid = "1001", State = "game", Scene = 3, X = x, Z = z, Bridge = bridge };

    /// <summary>
    /// Epoch 9 and instance 2 reappear in the bridge request payload asserted below.
    /// </summary>
    internal static BridgeObservation Bridge(params string[] capabilities) =>
        new() { Time = 1000, Sequence = 5, Epoch = 9, Instance = 2, Capabilities = capabilities };

    /// <summary>
    /// Lowercase hex of SHA-256, the form used for the script hashes compared below.
    /// </summary>
    internal static string Sha(byte[] body) => Convert.ToHexString(SHA256.HashData(body)).ToLowerInvariant();

    /// <summary>Writes an AXPK archive: each block's name sits in index slot i and directory entry i.</summary>
    internal static void WriteArchive(string path, uint payloadSize, params (string Name, byte[] Body, uint Offset)[] blocks)
    {
        // The buffer covers the header plus the payload area. Every block offset is an absolute
        // file position, so it must fall in that area and leave room for the body.
        var h = new byte[AxpArchive.HeaderSize + payloadSize];
        "AXPK"u8.CopyTo(h);
        void W(int o, uint v) => BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(o, 4), v);
        // Offset 20 holds the block count, 28 the header size and 32 the payload size.
        W(20, (uint)blocks.Length); W(28, AxpArchive.HeaderSize); W(32, payloadSize);
        for (var i = 0; i < blocks.Length; i++)
        {
            var (name, body, offset) = blocks[i];
            // Each 12-byte hash slot holds the two name hashes and the block index with the top
            // bit set.
            W(AxpArchive.HashStart + i * 12, AxpArchive.NameHash(name, 1));
            W(AxpArchive.HashStart + i * 12 + 4, AxpArchive.NameHash(name, 2));
            W(AxpArchive.HashStart + i * 12 + 8, 0x8000_0000u | (uint)i);
            // Each 12-byte block entry holds the offset, the length and a flag word with the top
            // bit set.
            W(AxpArchive.BlockStart + i * 12, offset);
            W(AxpArchive.BlockStart + i * 12 + 4, (uint)body.Length);
            W(AxpArchive.BlockStart + i * 12 + 8, 0x8000_0000u);
            body.CopyTo(h, offset);
        }
        File.WriteAllBytes(path, h);
    }

    [Fact]
    public void AxpArchiveRebuildReplacesOneScriptAndReadsBack()
    {
        byte[] a = new byte[300], b = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10], patched = "hello"u8.ToArray();
        a.AsSpan().Fill(7);
        var source = Path.Combine(_dir, "source.axp");
        var destination = Path.Combine(_dir, "rebuilt.axp");
        // "a.lua" fills 300 bytes at the start of the payload and "b.lua" sits 512 bytes in,
        // inside a 768-byte payload.
        WriteArchive(source, 768, ("a.lua", a, AxpArchive.HeaderSize), ("b.lua", b, AxpArchive.HeaderSize + 512));
        // The expected hashes of the old and new content let Rebuild check "a.lua" before
        // replacing it with the payload named "a.payload".
        var script = new ClientScript("a.lua", AxpArchive.NameHash("a.lua", 1), AxpArchive.NameHash("a.lua", 2), Sha(a), Sha(patched), "a.payload");

        // The loader throws for any other name, so the rebuild may load only the one listed
        // payload.
        AxpArchive.Rebuild(source, destination, [script], name => name == "a.payload" ? patched : throw new FileNotFoundException());

        Assert.Equal(patched, AxpArchive.ReadNamed(destination, "a.lua", 1 << 20));
        // Asking for "B.LUA" still finds "b.lua", so lookup ignores case.
        Assert.Equal(b, AxpArchive.ReadNamed(destination, "B.LUA", 1 << 20));
        // The rebuilt file ends 512 bytes into the payload, shorter than the 768-byte source.
        Assert.Equal(AxpArchive.HeaderSize + 512, new FileInfo(destination).Length);
        Assert.Equal(Sha(patched), AxpArchive.ScriptHashes(destination, [script])["a.lua"]);
    }

    [Fact]
    public void DailySchedulePicksTheWindowContainingNow()
    {
        AutoSchedule morning = new() { TeamId = "t", Action = "Abyss", Time = "08:00" }, evening = morning with { Id = "e", Time = "20:00" };
        var day = new DateTime(2024, 5, 10);

        // The entries are passed out of order; at noon the 08:00 entry governs from 08:00 to
        // 20:00.
        var noon = DailySchedule.Current([evening, morning], day.AddHours(12));
        var early = DailySchedule.Current([evening, morning], day.AddHours(6));

        Assert.Equal(new ScheduleWindow(morning, day.AddHours(8), day.AddHours(20)), noon);
        // At 06:00 the 20:00 entry of the previous day still governs, so the window starts 4 hours
        // before midnight.
        Assert.Equal(new ScheduleWindow(evening, day.AddHours(-4), day.AddHours(8)), early);
        Assert.Null(DailySchedule.Current([], day));
    }

    [Fact]
    public void AutoScheduleBookKeepsOneRunPerKey()
    {
        var team = new ScheduleTeam { SourceAccount = "acc", SourceGuid = "1001", Leader = "Lead" };
        var entry = new AutoSchedule { TeamId = team.Id, Action = "Grinding", Time = "07:30" };
        var book = new AutoScheduleBook { Teams = [team], Entries = [entry] };
        // At 08:00 the 07:30 entry is current, so the run's start is 07:30 that day.
        var window = DailySchedule.Current(book.Entries, new DateTime(2024, 5, 10, 8, 0, 0))!;
        var run = new ScheduleRun { TeamId = team.Id, EntryId = entry.Id, Start = window.Start };

        // Both runs share the team, entry and start, so the second replaces the first.
        book = book.WithRun(run).WithRun(run with { Status = "done", Completed = true });
        book.Validate();

        Assert.Equal("done", Assert.Single(book.Runs).Status);
        // Progress returns the stored run instance for the window, not a copy.
        Assert.Same(book.Runs[0], book.Progress(window));
    }

    [Fact]
    public void RosterOrderMergesSavedOrderAndMovesSelectedRowsAsOneBlock()
    {
        // Saved order wins for known keys, "x" is dropped because it is gone, and "c" is appended.
        Assert.Equal(["b", "a", "c"], RosterOrder.Merge(["b", "x", "a"], ["a", "b", "c"]));
        // The moved block keeps list order (b before d), not selection order, and lands before
        // "a".
        Assert.Equal(["b", "d", "a", "c"], RosterOrder.Move(["a", "b", "c", "d"], ["d", "b"], "a", false));
        // With true the block lands after "c".
        Assert.Equal(["a", "c", "b", "d"], RosterOrder.Move(["a", "b", "c", "d"], ["d", "b"], "c", true));
    }

    [Fact]
    public void SkillReadinessTrackerWaitsForDelayAndForReissue()
    {
        var skill = new BridgeSkill(5, false, true, false, true, new BridgeSkillReadiness(true, true, 0, -1));
        var tracker = new SkillReadinessTracker();

        tracker.Observe([skill], 0);
        // The 500 ms delay counts from the first observation at 0: 499 is too early and 500 is
        // ready.
        Assert.False(tracker.Ready(skill, 500, 499));
        Assert.True(tracker.Ready(skill, 500, 500));
        tracker.Issued(5, 600);
        tracker.Observe([skill], 1100);
        // The skill was pressed at 600 and is still ready in the bridge at 1100, so the tracker
        // holds it back.
        Assert.False(tracker.Ready(skill, 0, 1100));
        // Issued but never seen on cooldown: ready again 600 ms after the press.
        tracker.Observe([skill], 1200);
        Assert.True(tracker.Ready(skill, 0, 1200));
    }

    [Fact]
    public void CombatEngagementRetriesOnlyAfterAStall()
    {
        var target = new BridgeObject(42, 2, "", 100, 5, 5);
        var engagement = new CombatEngagement();

        engagement.Observe(Snapshot(Bridge()), target, 0, 1000);
        // A target that has just been seen needs its first primary action.
        Assert.True(engagement.NeedsPrimary(1000));
        engagement.PrimaryIssued(1000);
        engagement.Observe(Snapshot(Bridge()), target, 0, 2000);
        // After the press at 1000, no retry is asked for until 2000 ms have passed, at 3000.
        Assert.False(engagement.NeedsPrimary(2999));
        Assert.True(engagement.NeedsPrimary(3000));
        engagement.Observe(Snapshot(Bridge() with { Logic = 6, Target = 42 }), target, 0, 3000);
        // Logic 6 with the bridge's target set to 42 counts as attacking, and no retry is asked
        // for even much later.
        Assert.True(engagement.Attacking);
        Assert.False(engagement.NeedsPrimary(9000));
    }

    [Fact]
    public void BridgeRequestCreateLaysOutThePayload()
    {
        var state = Snapshot(Bridge(BridgeCapability.Move));

        // Coordinates go into the payload multiplied by 1000: 1.5 becomes 1500 and 2.25 becomes
        // 2250.
        var request = BridgeRequest.Create(state, BridgeAction.Move(1.5, 2.25, 3), 6, 1500, new string('a', 32));

        Assert.Equal(new BridgeRequest(new string('a', 32), "1001", 9, 6, 3300,
            $"1,9,6,3300,3,2,{(int)BridgeOperation.Move},1500,2250,3,0,{BridgeActionKey.Empty}"), request);
    }

    [Fact]
    public void BridgeActionBuildsHexKeysAndCapabilities()
    {
        // Keys come out as lowercase hex text built from the action's arguments.
        Assert.Equal("312c3233", BridgeAction.Gem(7, 1, 23).Key);
        Assert.Equal("3132", BridgeAction.PetPress(3, 12).Key);
        // A cast with a fourth argument needs the team-cast capability, and a recall needs
        // teleport.
        Assert.Equal(BridgeCapability.TeamCast, new BridgeAction(BridgeOperation.Cast, Quaternary: 3).Capability);
        Assert.Equal(BridgeCapability.Teleport, new BridgeAction(BridgeOperation.Recall).Capability);
        // Ground coordinates are scaled by 1000 and rounded, so 12.3456 becomes 12346.
        Assert.Equal(12346, BridgeAction.Ground(9, 12.3456, 0).Tertiary);
    }

    [Fact]
    public void ThiefWireEncodesTheReplyCommandInOrder()
    {
        var zeros = ThiefWire.Encode(false, null);
        // The all-zero encoding has ten one-digit fields and nine separators, so the separator
        // length is (length - 10) / 9.
        var separator = zeros.Substring(1, (zeros.Length - 10) / 9);

        var encoded = ThiefWire.Encode(true, ModelRulesTests.Reply, 16, 17);

        // With true the first two fields are 1 and 2, then the reply's command fields, then the
        // two extra values 16 and 17.
        Assert.Equal(string.Join(separator, new[] { 1, 2, 7, 11, 12, 13, 14, 15, 16, 17 }), encoded);
        // With false the leading and trailing fields are zero, but the reply fields are still
        // written.
        Assert.Equal(string.Join(separator, new[] { 0, 0, 7, 11, 12, 13, 14, 15, 0, 0 }), ThiefWire.Encode(false, ModelRulesTests.Reply));
    }

    [Fact]
    public void ThiefOptionsValidateTakesOneToTwentyRuns()
    {
        new ThiefOptions { MaxRuns = 20 }.Validate();
        Assert.Throws<ArgumentOutOfRangeException>(new ThiefOptions { MaxRuns = 21 }.Validate);
        // The default MaxRuns falls outside 1 to 20 and is refused too.
        Assert.Throws<ArgumentOutOfRangeException>(new ThiefOptions().Validate);
    }

    [Fact]
    public void MissionDirectiveValidateAcceptsAFullDirectiveAndRefusesOneBadField()
    {
        var directive = new MissionDirective("talk", 12, 100, 200, Key: "k1", Legs: [new MissionLeg(12, 10, 10, 3, 1, 13)],
            Roam: [[1, 2]], Exit: new MissionExit(5, 5, 0, -1, 10), Beads: [[30008007, 4, 4]], Leash: 200,
            Talks: [new MissionTalk(3, 3, 1, 0, Path: [[0, 0, 1, 1]])], Rules: new MissionRules(Avoid: [[1, 1, 30]]));

        directive.Validate();
        // Changing a single field, X to 4096.5, is enough for Validate to refuse the otherwise
        // valid directive.
        Assert.Throws<InvalidDataException>(() => (directive with { X = 4096.5 }).Validate());
    }

    [Fact]
    public void PlayOptionsValidateAndFlags()
    {
        var options = new PlayOptions { Repair = true, Skills = [new PlaySkill(849, 3, 600000)], Hotkeys = [new PlayHotkey(12, 0)] };

        options.Validate();
        Assert.Equal(0x401, options.Flags);
        // A centre radius of 101 makes Validate throw.
        options.CenterRadius = 101;
        Assert.Throws<ArgumentException>(options.Validate);
    }

    [Fact]
    public void SkillPresentationListsUsableSkillsSchoolFirst()
    {
        SkillChoice common = new(1, "common", 300, false, true, true, "", -1), stealth = common with { Id = SkillPresentation.StealthSkill },
            school = common with { Id = 400, OwnerXinfa = 2 }, plain = common with { Id = 350, OwnerXinfa = int.MinValue },
            passive = school with { Id = 401, Passive = true }, unlearned = school with { Id = 402 };
        // The bridge lists 300, 248, 400, 350 and 401 as known, so 402 counts as unlearned.
        var bridge = new BridgeObservation { Skills = [.. new[] { 300, 248, 400, 350, 401 }.Select(id => new BridgeSkill(id, false, true, false, true, null))] };

        var usable = SkillPresentation.Usable([stealth, plain, common, passive, unlearned, school], bridge);

        // The result is the school skill 400 first, then 350 whose owner is int.MinValue, then the
        // stealth skill. Common 300 with owner -1, passive 401 and unlearned 402 are left out.
        Assert.Equal(new[] { 400, 350, 248 }, usable.Select(skill => skill.Id));
    }

    [Fact]
    public void CharacterRowBindingClearsTogglesOnlyForAnotherCharacterOrAccount()
    {
        var row = CharacterRow.Pending(7, "acc");
        row.BindCharacter(Snapshot(null) with { StopSequence = 4 }, "acc");
        // Binding copies the snapshot's stop sequence into the row.
        Assert.Equal(4, row.SeenStopSequence);
        row.AutoEnabled = row.ThiefEnabled = true;

        row.BindCharacter(Snapshot(null), "acc");
        // Rebinding under the same account keeps the toggles.
        Assert.True(row.AutoEnabled && row.ThiefEnabled);
        row.BindCharacter(Snapshot(null), "other");
        // A different account clears both toggles while the row still has a character.
        Assert.False(row.AutoEnabled || row.ThiefEnabled);
        Assert.True(row.HasCharacter);
    }

    [Fact]
    public void BeadMemoryGivesBackARememberedPasscode()
    {
        BeadMemory.Forget();
        var fresh = new BridgeItem(3, 30008007, 1, "abc1", [1, 2, 3, 4]);

        // An item with nonzero words is returned as the same instance, and its passcode is
        // remembered.
        Assert.Same(fresh, BeadMemory.Recall(fresh));
        var recalled = BeadMemory.Recall(fresh with { Words = [0, 0, 0, 0] });

        // All-zero words are filled from memory with a separate array, so later changes to one do
        // not reach the other.
        Assert.Equal([1u, 2u, 3u, 4u], recalled.Words!);
        Assert.NotSame(fresh.Words, recalled.Words);
    }

    /// <summary>As the window does on its first client refresh: the file is read again on the next start.</summary>
    [Fact]
    public void BeadMemoryKeepsPasscodesInItsFileForTheNextStartUpToFourHundred()
    {
        var file = Path.Combine(_dir, "beads.json");
        BeadMemory.Use(file);
        // 401 keys, k0 to k400, are stored, one more than the limit.
        for (var key = 0; key <= 400; key++) BeadMemory.Recall(new BridgeItem(3, 30008007, 1, "k" + key, [1, 2, 3, (uint)key + 1]));

        BeadMemory.Use(file);

        // After reloading the file the newest key is kept and the oldest, k0, is gone.
        Assert.Equal([1u, 2u, 3u, 401u], BeadMemory.Recall(new BridgeItem(3, 30008007, 1, "k400", [0, 0, 0, 0])).Words!);
        Assert.Equal([0u, 0u, 0u, 0u], BeadMemory.Recall(new BridgeItem(3, 30008007, 1, "k0", [0, 0, 0, 0])).Words!);
        BeadMemory.Forget();
    }

    [Fact]
    public void BeadMemoryKeepsAPasscodeUnderALongKeyForTheNextStart()
    {
        var file = Path.Combine(_dir, "beads.json");
        // A 40-character key must survive the save and reload unchanged.
        var key = new string('k', 40);
        BeadMemory.Use(file);
        BeadMemory.Recall(new BridgeItem(3, 30008007, 1, key, [1, 2, 3, 4]));

        BeadMemory.Use(file);

        Assert.Equal([1u, 2u, 3u, 4u], BeadMemory.Recall(new BridgeItem(3, 30008007, 1, key, [0, 0, 0, 0])).Words!);
        BeadMemory.Forget();
    }

    [Fact]
    public void GameTextRoundTripsVietnameseNames()
    {
        // The six characters become six bytes, and decoding gives back the same text.
        var hex = GameText.EncodeHex("Đạt ơi");

        Assert.Equal("d0d57420bd69", hex);
        Assert.Equal("Đạt ơi", GameText.DecodeHex(hex));
    }

    [Fact]
    public void AcBaAnnouncementNamesTheOneSectInAMarkedText()
    {
        // A marked text gives the sect name with a capital first letter; an unmarked one gives
        // "UNKNOWN_INCOMPATIBLE".
        Assert.Equal("Actos", AcBaAnnouncement.Sect("mls: actos wins"));
        Assert.Equal("UNKNOWN_INCOMPATIBLE", AcBaAnnouncement.Sect("Actos wins"));
    }

    [Fact]
    public void ClientUpdateCheckReadsTheLiveRelease()
    {
        using var channel = JsonDocument.Parse("""{"name":"live","release":{"version":"1.2.3"}}""");

        // The version is read from the channel's release object.
        Assert.Equal("1.2.3", ClientUpdateCheck.LiveRelease(channel.RootElement));
    }
}
