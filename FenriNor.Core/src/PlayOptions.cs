/*
 * Holds one profile of play settings as mutable fields behind plain get/set properties, and JSON
 * serialization covers only the properties not marked JsonIgnore. Setters accept any value. The
 * ranges in the summaries are enforced only when Validate runs, and it throws ArgumentException on
 * the first rule broken. Flags packs fourteen of the boolean switches into one int bit mask for
 * callers that need them as a single number. Clone copies the profile, gives the copy its own
 * Skills and Hotkeys lists, and leaves the arrays and Center shared with the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using FenriNor.Core.Protocol;

namespace FenriNor.Core
{
    public sealed class PlayOptions
    {
        private PlayCenter? center;
        /// <summary>
        /// Skills and Hotkeys start as empty lists, but their public setters accept null, and
        /// Validate throws when either list is null.
        /// </summary>
        private List<PlaySkill> skills = [];
        private List<PlayHotkey> hotkeys = [];
        /// <summary>
        /// Each numeric default here (radius 5, follow distance 5, idle 30, repair 20, revive town
        /// 186) lies inside the range Validate checks, so a freshly constructed instance passes
        /// Validate unchanged.
        /// </summary>
        private int centerRadius = 5;
        private bool shoutEnabled;
        private string shoutText = "";
        /// <summary>
        /// Kept out of JSON and not checked by Validate; nothing in this class reads it.
        /// </summary>
        private long shoutNotBefore;
        private bool followEnabled;
        private string followGuid = "";
        private int followDistance = 5;
        private bool assistEnabled;
        private string assistGuid = "";
        private bool teamBuff;
        private bool healSelectedPet;
        /// <summary>
        /// This is the only switch that defaults to true, so a fresh instance reports Flags == 0x1.
        /// </summary>
        private bool attack = true;
        private bool gather;
        private bool playersOnly;
        private bool autoPk;
        private bool returnAfterDeath;
        private bool canKhonHo;
        private bool doubleExp;
        private bool quadrupleExp;
        private bool openChest;
        private bool dismountWhenIdle;
        private int idleSeconds = 30;
        private bool repair;
        private int repairBelowPercent = 20;
        private bool stopSummonWhenDamaged;
        private bool resurrect;
        private bool noMount;
        /// <summary>
        /// Validate accepts only 0 and this default value.
        /// </summary>
        private int reviveTown = 186;
        private bool selfHeal;
        private int healTown;
        private int itemHpPercent;
        private int itemMpPercent;
        private int healBelowPercent;
        private bool acceptAllTeam;
        private bool acceptFriendTeam;
        private bool acceptAllInvites;
        private bool acceptFriendInvites;
        private bool sortBag;
        private bool autoLevelUp;
        private int levelUpTo;
        private bool eventChest;
        /// <summary>
        /// The array fields default to empty arrays rather than null. Validate checks none of them,
        /// and every one is JsonIgnore.
        /// </summary>
        private string[] skipNames = [];
        private string[] priorityNames = [];
        private bool priorityNgaMy;
        private bool autoConfirm;
        private bool skipImmune;
        private bool dismountArrow;
        private int[] healSkills = [];
        private int teamHealPercent;
        private int allyHealPercent;
        private int namedHealPercent;
        private string[] namedHealNames = [];
        private int stupefyPercent;
        private int manaSkillPercent;
        private bool petSkills;
        private int petFeedPercent;
        private int petRecallLevel;
        private int[] destroyItems = [];
        private string[] teamMembers = [];
        private string teamLeader = "";

        public PlayOptions()
        {
        }

        /// <summary>Chỉ giữ trong bộ nhớ; không ghi vào file.</summary>
        [JsonIgnore]
        public PlayCenter? Center
        {
            get => center;
            set => center = value;
        }

        /// <summary>
        /// Serialized. Validate allows at most 256 entries with distinct Id values, each Id in
        /// 1..1000000, Modes in 1..3 and DelayMs in 0..600000.
        /// </summary>
        public List<PlaySkill> Skills
        {
            get => skills;
            set => skills = value;
        }

        /// <summary>
        /// Validate allows at most 12 entries with distinct Slot values in 1..12, so a full list
        /// uses every slot exactly once.
        /// </summary>
        public List<PlayHotkey> Hotkeys
        {
            get => hotkeys;
            set => hotkeys = value;
        }

        /// <summary>1..100; mặc định 5.</summary>
        public int CenterRadius
        {
            get => centerRadius;
            set => centerRadius = value;
        }

        /// <summary>
        /// Inside this class it matters only to Validate, where it decides whether the shout text
        /// is run through GameText.EncodeHex.
        /// </summary>
        public bool ShoutEnabled
        {
            get => shoutEnabled;
            set => shoutEnabled = value;
        }

        /// <summary>Nội dung hô; tối đa 256 ký tự, không ký tự điều khiển, không bắt đầu bằng '/'.</summary>
        public string ShoutText
        {
            get => shoutText;
            set => shoutText = value;
        }

        [JsonIgnore]
        public long ShoutNotBefore
        {
            get => shoutNotBefore;
            set => shoutNotBefore = value;
        }

        public bool FollowEnabled
        {
            get => followEnabled;
            set => followEnabled = value;
        }

        /// <summary>GUID dạng số khác 0, tối đa 10 chữ số.</summary>
        public string FollowGuid
        {
            get => followGuid;
            set => followGuid = value;
        }

        /// <summary>1..100; mặc định 5.</summary>
        public int FollowDistance
        {
            get => followDistance;
            set => followDistance = value;
        }

        public bool AssistEnabled
        {
            get => assistEnabled;
            set => assistEnabled = value;
        }

        /// <summary>
        /// Validate checks it with the same rule as FollowGuid: it must be empty, or at most 10
        /// characters that parse as a nonzero uint.
        /// </summary>
        public string AssistGuid
        {
            get => assistGuid;
            set => assistGuid = value;
        }

        public bool TeamBuff
        {
            get => teamBuff;
            set => teamBuff = value;
        }

        public bool HealSelectedPet
        {
            get => healSelectedPet;
            set => healSelectedPet = value;
        }

        public bool Attack
        {
            get => attack;
            set => attack = value;
        }

        public bool Gather
        {
            get => gather;
            set => gather = value;
        }

        public bool PlayersOnly
        {
            get => playersOnly;
            set => playersOnly = value;
        }

        public bool AutoPk
        {
            get => autoPk;
            set => autoPk = value;
        }

        public bool ReturnAfterDeath
        {
            get => returnAfterDeath;
            set => returnAfterDeath = value;
        }

        public bool CanKhonHo
        {
            get => canKhonHo;
            set => canKhonHo = value;
        }

        public bool DoubleExp
        {
            get => doubleExp;
            set => doubleExp = value;
        }

        public bool QuadrupleExp
        {
            get => quadrupleExp;
            set => quadrupleExp = value;
        }

        public bool OpenChest
        {
            get => openChest;
            set => openChest = value;
        }

        public bool DismountWhenIdle
        {
            get => dismountWhenIdle;
            set => dismountWhenIdle = value;
        }

        /// <summary>1..3600 giây; mặc định 30.</summary>
        public int IdleSeconds
        {
            get => idleSeconds;
            set => idleSeconds = value;
        }

        public bool Repair
        {
            get => repair;
            set => repair = value;
        }

        /// <summary>1..100; mặc định 20.</summary>
        public int RepairBelowPercent
        {
            get => repairBelowPercent;
            set => repairBelowPercent = value;
        }

        public bool StopSummonWhenDamaged
        {
            get => stopSummonWhenDamaged;
            set => stopSummonWhenDamaged = value;
        }

        public bool Resurrect
        {
            get => resurrect;
            set => resurrect = value;
        }

        public bool NoMount
        {
            get => noMount;
            set => noMount = value;
        }

        /// <summary>0 hoặc 186; mặc định 186.</summary>
        public int ReviveTown
        {
            get => reviveTown;
            set => reviveTown = value;
        }

        /// <summary>
        /// From here down to TeamLeader every property is JsonIgnore, so these settings live only
        /// in memory and take their field defaults again when a profile is read back from JSON.
        /// </summary>
        [JsonIgnore]
        public bool SelfHeal
        {
            get => selfHeal;
            set => selfHeal = value;
        }

        [JsonIgnore]
        public int HealTown
        {
            get => healTown;
            set => healTown = value;
        }

        [JsonIgnore]
        public int ItemHpPercent
        {
            get => itemHpPercent;
            set => itemHpPercent = value;
        }

        [JsonIgnore]
        public int ItemMpPercent
        {
            get => itemMpPercent;
            set => itemMpPercent = value;
        }

        [JsonIgnore]
        public int HealBelowPercent
        {
            get => healBelowPercent;
            set => healBelowPercent = value;
        }

        [JsonIgnore]
        public bool AcceptAllTeam
        {
            get => acceptAllTeam;
            set => acceptAllTeam = value;
        }

        [JsonIgnore]
        public bool AcceptFriendTeam
        {
            get => acceptFriendTeam;
            set => acceptFriendTeam = value;
        }

        [JsonIgnore]
        public bool AcceptAllInvites
        {
            get => acceptAllInvites;
            set => acceptAllInvites = value;
        }

        [JsonIgnore]
        public bool AcceptFriendInvites
        {
            get => acceptFriendInvites;
            set => acceptFriendInvites = value;
        }

        [JsonIgnore]
        public bool SortBag
        {
            get => sortBag;
            set => sortBag = value;
        }

        [JsonIgnore]
        public bool AutoLevelUp
        {
            get => autoLevelUp;
            set => autoLevelUp = value;
        }

        [JsonIgnore]
        public int LevelUpTo
        {
            get => levelUpTo;
            set => levelUpTo = value;
        }

        [JsonIgnore]
        public bool EventChest
        {
            get => eventChest;
            set => eventChest = value;
        }

        [JsonIgnore]
        public string[] SkipNames
        {
            get => skipNames;
            set => skipNames = value;
        }

        [JsonIgnore]
        public string[] PriorityNames
        {
            get => priorityNames;
            set => priorityNames = value;
        }

        [JsonIgnore]
        public bool PriorityNgaMy
        {
            get => priorityNgaMy;
            set => priorityNgaMy = value;
        }

        [JsonIgnore]
        public bool AutoConfirm
        {
            get => autoConfirm;
            set => autoConfirm = value;
        }

        [JsonIgnore]
        public bool SkipImmune
        {
            get => skipImmune;
            set => skipImmune = value;
        }

        [JsonIgnore]
        public bool DismountArrow
        {
            get => dismountArrow;
            set => dismountArrow = value;
        }

        [JsonIgnore]
        public int[] HealSkills
        {
            get => healSkills;
            set => healSkills = value;
        }

        [JsonIgnore]
        public int TeamHealPercent
        {
            get => teamHealPercent;
            set => teamHealPercent = value;
        }

        [JsonIgnore]
        public int AllyHealPercent
        {
            get => allyHealPercent;
            set => allyHealPercent = value;
        }

        [JsonIgnore]
        public int NamedHealPercent
        {
            get => namedHealPercent;
            set => namedHealPercent = value;
        }

        [JsonIgnore]
        public string[] NamedHealNames
        {
            get => namedHealNames;
            set => namedHealNames = value;
        }

        [JsonIgnore]
        public int StupefyPercent
        {
            get => stupefyPercent;
            set => stupefyPercent = value;
        }

        [JsonIgnore]
        public int ManaSkillPercent
        {
            get => manaSkillPercent;
            set => manaSkillPercent = value;
        }

        [JsonIgnore]
        public bool PetSkills
        {
            get => petSkills;
            set => petSkills = value;
        }

        [JsonIgnore]
        public int PetFeedPercent
        {
            get => petFeedPercent;
            set => petFeedPercent = value;
        }

        [JsonIgnore]
        public int PetRecallLevel
        {
            get => petRecallLevel;
            set => petRecallLevel = value;
        }

        [JsonIgnore]
        public int[] DestroyItems
        {
            get => destroyItems;
            set => destroyItems = value;
        }

        [JsonIgnore]
        public string[] TeamMembers
        {
            get => teamMembers;
            set => teamMembers = value;
        }

        [JsonIgnore]
        public string TeamLeader
        {
            get => teamLeader;
            set => teamLeader = value;
        }

        /// <summary>
        /// Validate only reads the object and never modifies it. Checks run in a fixed order and
        /// the first failure throws, so a profile with several problems reports only the earliest
        /// one.
        /// </summary>
        public void Validate()
        {
            // ShoutText is checked even when shouting is off. TrimStart runs before the slash
            // test, so "  /cmd" is rejected too. The 256 limit counts UTF-16 chars.
            if (ShoutText.Length > 256 || ShoutText.Any(char.IsControl) || ShoutText.TrimStart().StartsWith('/'))
                throw new ArgumentException("ShoutText sai giới hạn chat.");
            // The encoded result is thrown away, so the call serves only as a check. Whatever
            // EncodeHex throws passes straight out of Validate, and text that is empty or all
            // whitespace skips the call.
            if (ShoutEnabled && ShoutText.Trim().Length > 0) GameText.EncodeHex(ShoutText);

            // Empty GUID strings skip the parse test. For example, "123" passes, "0" fails because
            // it is zero, "-5" fails to parse, and "4294967296" fits the 10-character limit but
            // overflows uint and fails.
            if (FollowDistance is < 1 or > 100 || FollowGuid.Length > 10 || AssistGuid.Length > 10 ||
                new[] { FollowGuid, AssistGuid }.Any(static value => value.Length > 0 &&
                    (!uint.TryParse(value, out uint guid) || guid == 0)))
                throw new ArgumentException("GUID hoặc khoảng cách bám/trợ không hợp lệ.");
            // All these ranges are inclusive: 1 and 100 pass, while 0 and 101 throw.
            if (CenterRadius is < 1 or > 100) throw new ArgumentException("CenterRadius phải từ 1 đến 100.");
            if (IdleSeconds is < 1 or > 3600) throw new ArgumentException("IdleSeconds phải từ 1 đến 3600.");
            if (RepairBelowPercent is < 1 or > 100) throw new ArgumentException("RepairBelowPercent phải từ 1 đến 100.");
            if (ReviveTown != 0 && ReviveTown != 186) throw new ArgumentException("ReviveTown chỉ hỗ trợ 0 hoặc 186.");

            // The local copy shadows the field of the same name. Instance may be -1, while the
            // other bounds start at 0. The IsFinite tests must come first: NaN compares false
            // against both bounds, so without them it would slip past the range patterns.
            PlayCenter? center = Center;
            if (center is not null && (
                center.Scene is < 0 or > 1000000 || center.Instance is < -1 or > 1000000 ||
                !double.IsFinite(center.X) || center.X is < 0 or > 1000000 ||
                !double.IsFinite(center.Z) || center.Z is < 0 or > 1000000))
                throw new ArgumentException("Toạ độ tỉ lệ yêu cầu ngoài phạm vi server cho phép.");
            // The null tests come first so that short-circuiting stops Count from being read on a
            // null list. Duplicates show up as a gap between the distinct count and the full
            // count. For example, Ids 5, 5, 7 give 2 distinct values against 3 entries, so the
            // call throws.
            if (Skills is null || Hotkeys is null || Skills.Count > 256 || Hotkeys.Count > 12 ||
                Skills.Select(static value => value.Id).Distinct().Count() != Skills.Count ||
                Hotkeys.Select(static value => value.Slot).Distinct().Count() != Hotkeys.Count)
                throw new ArgumentException("Danh sách skill/phím tắt trùng lặp hoặc quá kích thước.");
            // Per-entry bounds are checked only after the list-level rules have passed.
            foreach (PlaySkill skill in Skills)
                if (skill.Id is < 1 or > 1000000 || skill.Modes is < 1 or > 3 || skill.DelayMs is < 0 or > 600000)
                    throw new ArgumentException("Skill sai thông số.");
            // A slot in range here is already known to be unique, because of the Distinct check
            // above.
            foreach (PlayHotkey hotkey in Hotkeys)
                if (hotkey.Slot is < 1 or > 12 || hotkey.DelayMs is < 0 or > 600000)
                    throw new ArgumentException("Phím tắt sai thông số.");
        }

        /// <summary>
        /// Each switch gets one bit, in declaration order from 0x1 up to 0x2000, so bits above
        /// 0x2000 are always zero. For example, Attack, Gather and Repair on with the rest off give
        /// 0x1 | 0x2 | 0x400 = 0x403 (1027). The value is computed on every read and never stored
        /// or serialized.
        /// </summary>
        [JsonIgnore]
        public int Flags =>
            (Attack ? 0x00000001 : 0) |
            (Gather ? 0x00000002 : 0) |
            (PlayersOnly ? 0x00000004 : 0) |
            (AutoPk ? 0x00000008 : 0) |
            (ReturnAfterDeath ? 0x00000010 : 0) |
            (CanKhonHo ? 0x00000020 : 0) |
            (DoubleExp ? 0x00000040 : 0) |
            (QuadrupleExp ? 0x00000080 : 0) |
            (OpenChest ? 0x00000100 : 0) |
            (DismountWhenIdle ? 0x00000200 : 0) |
            (Repair ? 0x00000400 : 0) |
            (StopSummonWhenDamaged ? 0x00000800 : 0) |
            (Resurrect ? 0x00001000 : 0) |
            (NoMount ? 0x00002000 : 0);

        /// <summary>
        /// MemberwiseClone copies every field, including ShoutNotBefore and the JsonIgnore
        /// settings, so a clone keeps in-memory state that a JSON round trip would drop. Only the
        /// two lists are rebuilt, so adding to or removing from the clone's Skills leaves the
        /// original alone. The arrays stay shared: writing clone.SkipNames[0] changes the original,
        /// while assigning a new array to the clone does not.
        /// </summary>
        public PlayOptions Clone()
        {
            var clone = (PlayOptions)MemberwiseClone();
            clone.Skills = Skills.ToList();
            clone.Hotkeys = Hotkeys.ToList();
            return clone;
        }
    }
}
