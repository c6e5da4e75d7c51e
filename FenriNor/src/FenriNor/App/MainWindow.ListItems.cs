/*
 * Defines the private row, command and record types that MainWindow binds into its lists and
 * grids: skill and schedule rows, chat and label items, file probes, position snapshots and a
 * bridge session holder. SkillRow and ScheduleRow raise PropertyChanged so bound controls refresh.
 * SkillRow's toggle and delay setters also pass through one helper that calls the owner's Changed
 * and Edited callbacks. ScheduleRow works out its mode list, display text and mode visibility from
 * the static action tables on MainWindow.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private sealed partial record CharacterSummary
    {
        public string Id { get => id; init => id = value; }
        public string Name { get => name; init => name = value; }
        /// <summary>
        /// Returning Name lets a combo box or list without an item template show the character's
        /// name.
        /// </summary>
        public override string ToString() => Name;
    }
    private sealed class SkillRow : INotifyPropertyChanged
    {
        private int skillId;
        public string Name { get; set; } = "";
        public string Key { get; set; } = "";
        public int SkillId
        {
            get => skillId;
            set => skillId = value;
        }
        public Action? Changed { get; set; }
        public Action<SkillRow, string>? Edited { get; set; }
        /// <summary>
        /// An empty stored hint falls back to Name. Setting the same value returns early, so no
        /// change notification is raised. Hint and Icon notify listeners directly and do not
        /// trigger Changed or Edited.
        /// </summary>
        public string Hint { get => field.Length != 0 ? field : Name; set { if (field == value) return; field = value; PropertyChanged?.Invoke(this, new(nameof(Hint))); } } = "";
        public ImageSource? Icon { get; set { field = value; PropertyChanged?.Invoke(this, new(Messages.StringTable.LookupString698())); } }
        public bool Enabled { get; set { field = value; RaisePropertyChanged(Messages.StringTable.LookupString415()); } }
        public bool PvpEnabled { get; set { field = value; RaisePropertyChanged(Messages.StringTable.LookupString395()); } }
        public bool MobEnabled { get; set { field = value; RaisePropertyChanged(Messages.StringTable.LookupString397()); } }
        /// <summary>
        /// A null value is stored as an empty string, and longer text is cut to its first 12
        /// characters, so a 15-character entry keeps only characters 1 to 12.
        /// </summary>
        public string Delay { get; set { field = value switch { null => "", var text => text[..Math.Min(text.Length, 12)] }; RaisePropertyChanged(Messages.StringTable.LookupString386()); } } = Messages.StringTable.Db();
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Bound listeners are notified first, then the parameterless Changed callback, then Edited
        /// with this row and the property name.
        /// </summary>
        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new(name));
            Changed?.Invoke();
            Edited?.Invoke(this, name);
        }
    }
    /// <summary>
    /// Always executable, so the CanExecuteChanged accessors do nothing; there is never a state
    /// change to announce.
    /// </summary>
    private sealed class DelegateCommand : ICommand
    {
        private readonly Action action;
        public DelegateCommand(Action action) => this.action = action;
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? p) => true;
        public void Execute(object? p) => action();
    }
    private sealed record LabelItem(string Label, bool Children = false, bool Bold = false);
    private sealed record ChatMessage(string Time, string From, string To, string Message);
    private sealed record FileProbe(ScheduleTeam Team, bool Exists)
    {
        /// <summary>
        /// The leader's name gets " (offline)" appended when the probed file does not exist.
        /// </summary>
        public override string ToString() => Team.Leader + (Exists ? "" : " (offline)");
    }
    private sealed class ScheduleRow(AutoSchedule entry, string[] actions) : INotifyPropertyChanged
    {
        private string mode = entry.Mode;
        public AutoSchedule Entry { get; } = entry;
        public string Time { get; set; } = entry.Time;
        /// <summary>
        /// A new Action resets the mode to the first mode listed for that action, or to an empty
        /// string if there is none. Every dependent property is then announced so bindings re-read
        /// the mode list, the activity text and the visibility.
        /// </summary>
        public string Action { get => field; set { if (field != value) { field = value; mode = Modes.FirstOrDefault() ?? ""; RaisePropertyChanged(Messages.StringTable.LookupString661()); RaisePropertyChanged(nameof(Mode)); RaisePropertyChanged(nameof(Modes)); RaisePropertyChanged(nameof(Activity)); RaisePropertyChanged(nameof(ModeVisibility)); } } } = entry.Action;
        /// <summary>
        /// A null value is stored as an empty string, so Activity's length check never sees null.
        /// </summary>
        public string Mode { get => mode; set { mode = value ?? ""; RaisePropertyChanged(nameof(Mode)); RaisePropertyChanged(nameof(Activity)); } }
        public string[] Actions => actions;
        /// <summary>
        /// For example, Action "A" with a visible mode "B" gives "A / B". A collapsed or empty mode
        /// leaves just "A".
        /// </summary>
        public string Activity => Action + (ModeVisibility == Visibility.Visible && Mode.Length > 0 ? " / " + Mode : "");
        public Visibility ModeVisibility => MainWindow.ActionUsesMode(Action) ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// The "All" entry is filtered out. An action missing from the table yields an empty array,
        /// so an Action change sets the mode to "".
        /// </summary>
        public string[] Modes => MainWindow.ActionModes.TryGetValue(Action, out var matches) ? matches.Where(item => item != "All").ToArray() : [];
        public bool Current { get => field; set { if (field != value) { field = value; RaisePropertyChanged(Messages.StringTable.LookupString664()); } } }
        public bool Past { get => field; set { if (field != value) { field = value; RaisePropertyChanged(Messages.StringTable.LookupString665()); } } }
        public string Status { get => field; set { if (field != value) { field = value; RaisePropertyChanged(Messages.StringTable.LookupString513()); } } } = "";
        public bool IsEditing { get => field; set { if (field != value) { field = value; RaisePropertyChanged(nameof(IsEditing)); } } }
        public bool IsRunning { get => field; set { if (field != value) { field = value; RaisePropertyChanged(nameof(IsRunning)); } } }
        public bool IsPaused { get => field; set { if (field != value) { field = value; RaisePropertyChanged(nameof(IsPaused)); } } }
        public bool Supported { get => field; set { if (field != value) { field = value; RaisePropertyChanged(nameof(Supported)); } } } = entry.Supported;
        public event PropertyChangedEventHandler? PropertyChanged;
        private void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new(name));
    }
    private sealed record PositionSnapshot(int Scene, double X, double Z, int PreviousRadius = 20, int Instance = -1);
    private sealed partial class BridgeSession
    {
        public string? Guid;
        public AutoProfile? Profile;
        public DesktopPlayController? Controller;
        public BridgeRequest? request;
        public BridgeOperation? operation;
        public long startTicks;
        public long endTicks;
        public long elapsedTicks;
        public string PrimaryToken = "";
        public string SecondaryToken = "";
        public long createdTicks;
        public long updatedTicks;
    }
}
