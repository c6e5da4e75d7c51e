/*
 * Holds one game process's row for a bound UI. The row keeps a GameSnapshot that the host swaps
 * whole, toggles for Auto and thief, scheduling times, a one-permit operation gate and a set of
 * alert keys, and works out display strings from them. A row starts from a snapshot, or from
 * Pending for a process with no character yet. SetProgress changes it only while no character is
 * bound, and BindCharacter attaches one, clearing the toggles when the character or the account
 * changes. The toggle and note setters raise PropertyChanged, but the plain scheduling and thief
 * fields raise none.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using App.Text;

namespace FenriNor.Core;

/// <summary>One character is one row: its snapshot, gates and summary.
/// The host updates the snapshot in place; the UI only ever reads these properties.</summary>
public sealed class CharacterRow : INotifyPropertyChanged
{
    public CharacterRow(GameSnapshot snapshot, string account)
    {
        _snapshot = snapshot;
        _account = account;
    }

    /// <summary>Account that owns the character.</summary>
    public string Account => _account;
    private string _account;
    /// <summary>
    /// Every snapshot change, whether from MarkUnavailable, SetProgress or BindCharacter, goes
    /// through this setter and raises a single notification whose name comes from StringTable.V(),
    /// not one per derived property.
    /// </summary>
    public GameSnapshot Snapshot { get => _snapshot; set { _snapshot = value; OnPropertyChanged(StringTable.V()); } }
    private GameSnapshot _snapshot;
    /// <summary>true = hidden, false = visible, null = unknown.</summary>
    public bool? GameHidden
    {
        get => _gameHidden;
        set
        {
            // An equal value returns early, so no notification fires. Otherwise two names are
            // raised: this property and a dependent one.
            if (_gameHidden == value) return;
            _gameHidden = value;
            OnPropertyChanged(StringTable.jm());
            OnPropertyChanged(StringTable.jN());
        }
    }

    private bool? _gameHidden;
    /// <summary>
    /// The three GameHidden states (true, false and null) each map to their own string.
    /// </summary>
    public string GameWindowText => GameHidden == true ? StringTable.jO() : GameHidden == false ? StringTable.jn() : StringTable.jo();

    /// <summary>Per-character thief toggle.</summary>
    public bool ThiefEnabled
    {
        // The jp name is also raised by the AutoEnabled and OperationNote setters, and Status
        // reads all three values.
        get => _thiefEnabled; set { if (_thiefEnabled == value) return; _thiefEnabled = value; OnPropertyChanged(StringTable.jP()); OnPropertyChanged(StringTable.jp()); }
    }

    private bool _thiefEnabled;
    /// <summary>
    /// Writing these thief properties raises no PropertyChanged, so a bound view only shows a new
    /// value when some other notification makes it read again.
    /// </summary>
    public ThiefReply ThiefStatus { get; set; }
    public int ThiefSequence { get; set; }
    public string ThiefLastProof { get; set; } = StringTable.V();
    public DateTimeOffset ThiefNextAt { get; set; }
    public bool ThiefBusy { get; set; }

    /// <summary>Per-character Auto toggle.</summary>
    public bool AutoEnabled
    {
        get => _autoEnabled;
        set { if (_autoEnabled == value) return; _autoEnabled = value; OnPropertyChanged(StringTable.jQ()); OnPropertyChanged(StringTable.jp()); OnPropertyChanged(StringTable.jq()); }
    }

    /// <summary>The batch panel's view of AutoEnabled.</summary>
    public bool SelectedForBatch
    {
        // Has no storage of its own. Reads and writes pass straight through AutoEnabled, including
        // its early return and its three notifications.
        get => AutoEnabled;
        set => AutoEnabled = value;
    }

    private bool _autoEnabled;

    public string OperationNote
    {
        // A change to the note raises only the jp name, which Status depends on.
        get => _operationNote; set { if (_operationNote == value) return; _operationNote = value; OnPropertyChanged(StringTable.jp()); }
    }

    private string _operationNote = StringTable.V();
    /// <summary>
    /// The gate has a single permit, so callers that wait on OperationGate run their operations for
    /// this row one at a time. The class itself never waits on it.
    /// </summary>
    private readonly SemaphoreSlim _operationGate = new SemaphoreSlim(1, 1);

    public SemaphoreSlim OperationGate => _operationGate;
    /// <summary>
    /// These scheduling values are plain fields and raise no notifications.
    /// </summary>
    public DateTimeOffset NextAttemptAt { get => _nextAttemptAt; set => _nextAttemptAt = value; }
    public DateTimeOffset LastSeenAt { get => _lastSeenAt; set => _lastSeenAt = value; }
    public DateTimeOffset? RunStartedAt { get => _runStartedAt; set => _runStartedAt = value; }
    /// <summary>Manual stop without disabling Auto.</summary>
    public bool SchedulePaused { get => _schedulePaused; set => _schedulePaused = value; }
    /// <summary>The Stop marker sequence this row has already processed.</summary>
    public int SeenStopSequence { get => _seenStopSequence; set => _seenStopSequence = value; }

    /// <summary>
    /// Exposes the live set, not a copy. BindCharacter clears it.
    /// </summary>
    public HashSet<string> ActiveAlerts => _activeAlerts;

    /// <summary>False while a character id is still unknown.</summary>
    public bool HasCharacter => !string.IsNullOrEmpty(Snapshot.Guid) && Snapshot.Guid != StringTable.dR();
    private string _progressDetail = StringTable.V();
    /// <summary>Last startup milestone detail.</summary>
    public string ProgressDetail { get => _progressDetail; private set => _progressDetail = value; }
    /// <summary>A row for a process that has no character yet.</summary>
    public static CharacterRow Pending(int pid, string account = "")
    {
        // The dR placeholder Guid keeps HasCharacter false until BindCharacter runs. The potion
        // and skill lists are new, empty instances.
        return new CharacterRow(new GameSnapshot(
            2, pid, StringTable.dR(), StringTable.V(), 0, -1, 0, 0, 0, 0, -1, 0, 0,
            false, StringTable.jR(), StringTable.V(), StringTable.V(), new List<PotionChoice>(), new List<PotionChoice>(), new List<SkillChoice>(), null, StringTable.V(), StringTable.V(), StringTable.V(), StringTable.V(), StringTable.V(), true, 2,
            null, null, null, 0, 0, StringTable.V(), StringTable.V(), null), account);
    }

    /// <summary>Marks a process that is there but cannot be played as it stands.</summary>
    public void MarkUnavailable(string state)
    {
        // The with expression builds a changed copy, and assigning it through Snapshot raises the
        // snapshot notification.
        Snapshot = Snapshot with { State = state, Running = false, Hp = 0, BlockReason = StringTable.V() };
    }

    /// <summary>Display-only update for a row without a character.</summary>
    public void SetProgress(string stage, string account = "", string detail = "")
    {
        // Once a character is bound, progress reports are ignored, so a late startup milestone
        // cannot overwrite a live snapshot's State.
        if (HasCharacter) return;
        if (account != StringTable.V())
        {
            // A different account does not carry the old Auto choice across.
            if (Account != StringTable.V() && Account != account) AutoEnabled = false;
            _account = account;
        }
        ProgressDetail = detail;
        // While the row is unbound, Status passes this State, together with ProgressDetail, to
        // ClientProgress.Describe.
        Snapshot = Snapshot with { State = stage, Running = false };
    }

    public void BindCharacter(GameSnapshot snapshot, string account)
    {
        // Resets when a bound character is replaced by a different Guid, or when a recorded
        // account differs from the new one. Rebinding the same character on the same account keeps
        // Auto and thief. Example: a row bound to Guid A on account X, given Guid B, resets.
        if ((HasCharacter && Guid != snapshot.Guid) || (Account != StringTable.V() && Account != account))
        {
            AutoEnabled = false;
            ThiefEnabled = false;
            ThiefStatus = null;
            ThiefLastProof = StringTable.V();
        }
        _account = account;
        ProgressDetail = StringTable.V();
        OperationNote = StringTable.V();
        // Marks the snapshot's current Stop marker as already seen, so a Stop issued before
        // binding is not acted on after it.
        SeenStopSequence = snapshot.StopSequence;
        RunStartedAt = null;
        SchedulePaused = false;
        ActiveAlerts.Clear();
        // Assigned last, so the snapshot notification fires after every reset above.
        Snapshot = snapshot;
    }

    private int _seenStopSequence;
    private DateTimeOffset _lastSeenAt = DateTimeOffset.UtcNow;
    private DateTimeOffset _nextAttemptAt;
    private DateTimeOffset? _runStartedAt;
    private bool _schedulePaused;
    private readonly HashSet<string> _activeAlerts = new HashSet<string>();

    public int Pid => Snapshot.Pid;
    public string Guid => Snapshot.Guid;

    /// <summary>
    /// The mark needs a bound character, a Bridge whose Team has Leader true, and a Party with
    /// Length above zero.
    /// </summary>
    public string LeaderMark =>
        HasCharacter && Snapshot.Bridge is { Team: { Leader: true }, Party: { Length: > 0 } }
            ? StringTable.jr()
            : StringTable.V();

    /// <summary>
    /// An unbound row shows a prefix string followed by its pid.
    /// </summary>
    public string Name => !HasCharacter ? StringTable.jS() + Pid.ToString() : Snapshot.Name;
    public string LevelText => !HasCharacter ? StringTable.jo() : Snapshot.Level.ToString();
    public int Level => Snapshot.Level;
    public string ClassName => !HasCharacter ? StringTable.jo() : SchoolNames.Get(Snapshot.ClassId);

    private string Percent(double value, double max)
    {
        // The js and jT states hide percentages, the same pair that Status treats as special.
        bool shown = HasCharacter && !(Snapshot.State == StringTable.js() || Snapshot.State == StringTable.jT());
        // The !(max > 0) test also rejects a NaN max, and a zero or negative max returns the
        // placeholder instead of dividing.
        if (!shown || !double.IsFinite(value) || !double.IsFinite(max) || !(max > 0)) return StringTable.jo();
        // Example: Hp 45 and MaxHp 60 gives 75, and Hp 150 and MaxHp 100 gives 150, clamped to
        // 100. The result is formatted with dR and then jt is appended.
        return Math.Clamp(value / max * 100, 0, 100).ToString(StringTable.dR()) + StringTable.jt();
    }

    /// <summary>A bound character whose game reports ready, so it can be started or asked for data.</summary>
    public bool CanStart => HasCharacter && Snapshot.Ready;
    /// <summary>What the row is doing now (its Status), or null without a character.</summary>
    public string? CurrentTodo => HasCharacter ? Status : null;
    /// <summary>True when the character has no HP or no MP potion left to pick.</summary>
    public bool BuyRecommended => HasCharacter && (Snapshot.HpPotions is not { Count: > 0 } || Snapshot.MpPotions is not { Count: > 0 });

    public string Health => Percent(Snapshot.Hp, Snapshot.MaxHp);
    public string Mana => Percent(Snapshot.Mp, Snapshot.MaxMp);

    public string Location => !HasCharacter
        ? StringTable.jo()
        : StringTable.jU() + Snapshot.Scene + StringTable.Bj() + Snapshot.X.ToString(StringTable.dR()) + StringTable.ju() + Snapshot.Z.ToString(StringTable.dR());

    public string Status
    {
        get
        {
            // The checks run in a fixed priority: progress text, the js and jT states, the au
            // state, thief mode, the note, a running play status, a block reason, and then idle
            // text. Reordering them changes which message wins when several apply.
            if (!HasCharacter) return ClientProgress.Describe(Snapshot.State, ProgressDetail);
            string state = Snapshot.State;
            if (state == StringTable.js() || state == StringTable.jT()) return AutoEnabled ? StringTable.jZ() : StringTable.jy();
            if (Snapshot.State == StringTable.au()) return StringTable.jY();
            // In thief mode the note wins, then the reply's Message, then a fallback used when the
            // reply or its Message is null.
            if (ThiefEnabled) return OperationNote != StringTable.V() ? OperationNote : ThiefStatus?.Message ?? StringTable.jx();
            if (!string.IsNullOrEmpty(OperationNote)) return OperationNote;
            if (Snapshot.Running) return Snapshot.PlayStatus != StringTable.V() ? PlayMessages.Describe(Snapshot.PlayStatus) : StringTable.jX();
            if (!string.IsNullOrEmpty(Snapshot.BlockReason))
                return (AutoEnabled ? StringTable.jw() : StringTable.V()) + CombatMessages.Describe(Snapshot.BlockReason);
            // The idle text is chosen first by Auto, then by Ready.
            return AutoEnabled ? StringTable.jW() : Snapshot.Ready ? StringTable.jv() : StringTable.jV();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Every caller in this class passes an explicit name, so CallerMemberName only applies if one
    /// is ever left out.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
