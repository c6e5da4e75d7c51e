/*
 * Declares the nested data holders MainWindow uses: session state per bridge, character and
 * account, automation run state, and small records for bag gems, form fields, account rows and
 * grid drag payloads. Each class builds its own new controller, mission executor or login retry
 * object in its constructor and takes its initial token and text values from the shared string
 * table. The records only carry values, except BagGemSource, which adds name, detail and count
 * lookups over a bridge observation.
 */
using System.Windows.Controls;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow
{
    sealed partial class BridgeSession
    {
        /// <summary>
        /// The guid and profile are stored as given, and both tokens start from the same
        /// string-table value.
        /// </summary>
        public BridgeSession(string guid, AutoProfile profile)
        {
            Guid = guid;
            Profile = profile;
            Controller = new DesktopPlayController();
            PrimaryToken = global::Resources.StringTable.LookupInitialString();
            SecondaryToken = global::Resources.StringTable.LookupInitialString();
        }
    }

    sealed class CharacterContext2
    {
        public string Token; public bool IsActive; public string Guid, Name;
        public int[] Scenes; public int Action, Via; public double X, Z;
        public long StartTick, EndTick;
        public readonly ClientMissionExecutor Executor;
        public CharacterContext2(string guid, string name, int[] scenes, double x, double z, int action, int via)
        {
            Token = global::Resources.StringTable.LookupInitialString();
            Guid = guid;
            Name = name;
            Scenes = scenes;
            Action = action;
            Via = via;
            X = x;
            Z = z;
            // The tick comes from the monotonic Environment.TickCount64 at construction, so it is
            // unaffected by clock changes; EndTick keeps its default of 0.
            StartTick = Environment.TickCount64;
            Executor = new ClientMissionExecutor();
        }
    }

    /// <summary>
    /// Index defaults to -1 and Detail to null when no detailed gem entry is attached; ToString
    /// returns Text so list controls show it.
    /// </summary>
    sealed record BagGemItem(int Slot, int Id, string Text, BridgeBagGem? Detail = null, int Index = -1)
    {
        public override string ToString() => Text;
    }

    sealed record FieldSpec(string Key, string Label, string Kind = "check", string Default = "", string[]? Choices = null);
    sealed partial record AccountRow(string Account, string Character, string Status, string Level = "", string School = "", string Server = "", string Index = "", string Tag = "", string Gold = "");
    sealed record DragPayload(DataGrid Grid, string[] Keys);
    sealed record FormSpec(string Title, FieldSpec[] Fields);

    sealed record BagGemSource(CharacterRow Row, BridgeObservation Bridge, Dictionary<int, string> Names)
    {
        /// <summary>
        /// The mapped name is used unless the id is missing or its name equals the string-table
        /// initial value; otherwise a string-table prefix is joined with the id, so id 7 yields
        /// that prefix followed by 7.
        /// </summary>
        public string GetName(int id) => Names.TryGetValue(id, out var n) && n != global::Resources.StringTable.LookupInitialString() ? n : global::Resources.StringTable.LookupString412() + id;
        /// <summary>
        /// Gives an empty array when the bridge has no gem list, so callers can loop without a null
        /// check.
        /// </summary>
        public BridgeBagGem[] Details => Bridge.BagGems ?? Array.Empty<BridgeBagGem>();
        /// <summary>
        /// Only the first item with this id is counted; an absent id yields 0.
        /// </summary>
        public int CountById(int id) => Bridge.Items.FirstOrDefault(i => i.Id == id)?.Count ?? 0;
    }

    sealed class ClientSession
    {
        public string Account, Realm;
        public string SessionToken, RefreshToken;
        public DateTimeOffset LockedUntil;
        public LoginRetry Retry;
        public DateTimeOffset LastAttempt, Expiry;
        public bool IsLocked;
        public ClientSession(string account, string realm)
        {
            Account = account;
            Realm = realm;
            SessionToken = global::Resources.StringTable.LookupInitialString();
            RefreshToken = global::Resources.StringTable.LookupInitialString();
            Retry = new LoginRetry();
            // LastAttempt is stamped with the current UTC time, while LockedUntil, Expiry and
            // IsLocked keep their defaults.
            LastAttempt = DateTimeOffset.UtcNow;
        }
    }

    sealed class AutoRunState
    {
        public string Guid; public bool IsRunning, HasDirective, IsPolling, StopAcknowledged; public int HeartbeatSequence;
        public string MissionId, MissionName; public readonly ClientMissionExecutor Executor; public MissionDirective? Directive;
        public long StartedTick, NextPollTick; public string LastMessage, ServerToken;
        /// <summary>
        /// Directive stays null, every flag false and both ticks 0 until changed.
        /// </summary>
        public AutoRunState(string guid)
        {
            Guid = guid;
            MissionId = global::Resources.StringTable.LookupDeviceIdString();
            MissionName = global::Resources.StringTable.LookupString431();
            Executor = new ClientMissionExecutor();
            LastMessage = global::Resources.StringTable.LookupInitialString();
            ServerToken = global::Resources.StringTable.LookupInitialString();
        }
    }
}
