using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FenriNor.Core;
using MenuText = FenriNor.App.Localization.MenuText;

namespace FenriNor.App;

/// <summary>The window's helper types: closure classes and structs the other parts fill and hand on.</summary>
public partial class MainWindow
{
    private sealed partial class AppWorkflows
    {
        public MainWindow Window;
        /// <summary>The isolated store root, or null for the normal store.</summary>
        public string? IsolatedStore;
    }

    private sealed partial class DelegateCache
    {
        public static readonly DelegateCache Instance = new();
        public static Func<TextBlock, bool>? BlockTextPredicate;
        public static Func<DataGridColumn, bool>? CachedIsEdColumn, CachedIsFxColumn;
        public static Func<string, BridgeAction>? CachedMakeBridgeAction, CachedMakeBridgeActionFromName;
        public static Func<string, bool>? CachedIsNotBlankValue;
        public static Func<CharacterSummary, bool>? CachedIsValidEntry;
        public static Func<CharacterSummary, string>? CachedEntryIdOf, CachedEntryLabelOf;

        /// <summary>An entry without an id or a name rejects the whole list text.</summary>
        internal bool IsBlankEntry(CharacterSummary entry) => string.IsNullOrWhiteSpace(entry.Id) || string.IsNullOrWhiteSpace(entry.Name);
        internal string EntryIdOf(CharacterSummary entry) => entry.Id;
        internal string EntryKeyOf(CharacterSummary entry) => entry.Id;
        /// <summary>A numbered slot entry; the number is both its id and its name.</summary>
        internal CharacterSummary MakeSlotEntry(int slot) => new(slot.ToString(CultureInfo.InvariantCulture), slot.ToString(CultureInfo.InvariantCulture));
        /// <summary>"All" is the one mode that is never offered (see ScheduleRow.Modes).</summary>
        internal bool IsNotPlaceholderText(string mode) => mode != "All";
        internal long ChatSequenceOf(BridgeChatRow row) => row.Seq;
        /// <summary>An id that is not a number gives 0, which the positive filter drops.</summary>
        internal int ParseSlotIdOf(CharacterSummary entry) => int.TryParse(entry.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : 0;
    }

    private sealed partial record CharacterSummary
    {
        private string id = "", name = "";
        public CharacterSummary() { }
        public CharacterSummary(string id, string name) { this.id = id; this.name = name; }
    }

    private sealed class AckFailedException(string ackStatus) : Exception(ackStatus);

    /// <summary>Keys of the team-members box and of the leader⇥member pairs box in controlsByKey and in the drafts.</summary>
    private static class MainControlKind
    {
        public const string Members = "team.members";
        public const string Pairs = "team.pairs";
    }

    /// <summary>Hosts a grid, rules its rows and optionally frames it.</summary>
    private sealed class RuledGridHost : Border
    {
        public RuledGridHost(DataGrid grid, bool drawBorders)
        {
            grid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
            grid.HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            if (drawBorders) { BorderBrush = new SolidColorBrush(Color.FromRgb(197, 197, 197)); BorderThickness = new Thickness(1); }
            Child = grid;
        }

        public double ScrollBarWidth { set => ((DataGrid)Child).Resources[SystemParameters.VerticalScrollBarWidthKey] = value; }
    }

    /// <summary>Classic account list: search box, login inputs, row menu and the error hint.</summary>
    private sealed class SearchBoxHandlers
    {
        public MainWindow Window;
        public TextBox SearchBox;
        public TextBlock Placeholder;
        public ContextMenu Menu;
        public ToolTip Tip;
        public DispatcherTimer Timer;

        internal void ApplyFilter(object sender, TextChangedEventArgs e)
        {
            var term = SearchBox.Text.Trim();
            Window.list.Items.Filter = term.Length == 0 ? null
                : item => item is AccountRow row && (row.Account + " " + row.Character).Contains(term, StringComparison.CurrentCultureIgnoreCase);
        }

        internal void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) { Window.classicPasswordInput.Focus(); e.Handled = true; }
        }

        internal void OnPasswordKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) { Window.OnSignInClicked(Window, new RoutedEventArgs()); e.Handled = true; }
        }

        internal void UpdatePlaceholder(object sender, RoutedEventArgs e) =>
            Placeholder.Visibility = Window.classicPasswordInput.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

        internal void OnInputChanged(object sender, TextChangedEventArgs e) => Window.UpdateLoginButton();

        internal void OnPasswordChanged(object sender, RoutedEventArgs e) => Window.UpdateLoginButton();

        internal void OnSelectAllClick(object sender, RoutedEventArgs e) => Window.list.SelectAll();

        /// <summary>A separator shows only between two visible items.</summary>
        internal void UpdateMenuSeparators(object sender, RoutedEventArgs e)
        {
            var items = Menu.Items.OfType<Control>().ToList();
            foreach (var separator in items.OfType<Separator>())
            {
                var at = items.IndexOf(separator);
                separator.Visibility = items.Take(at).Any(item => item is MenuItem { IsVisible: true }) && items.Skip(at + 1).Any(item => item is MenuItem { IsVisible: true })
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>A right click on an unselected row selects that row alone before the menu opens.</summary>
        internal void OnRowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(Window.list, source) is DataGridRow { IsSelected: false } row)
                Window.list.SelectedItem = row.Item;
        }

        internal void HideTooltip(object? sender, EventArgs e) { Timer.Stop(); Tip.IsOpen = false; }

        internal void ShowTooltip(object? sender, EventArgs e)
        {
            Timer.Stop();
            Tip.Content = Window.infLabel.Text;
            Tip.IsOpen = !string.IsNullOrEmpty(Window.infLabel.Text);
            if (Tip.IsOpen) Timer.Start();
        }
    }

    private sealed class SliderLabelUpdater
    {
        public string Format;
        public FrameworkElement Target;
        public Slider Slider;

        internal void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var text = string.Format(Format, (int)Math.Round(e.NewValue));
            if (Target is TextBlock label) label.Text = text;
            else if (Target is ContentControl box) box.Content = text;
        }
    }

    /// <summary>Row menu of the character grid; every command goes to OnMenuCommand under its header; Run restarts and Stop stops the selected characters, and the labels toggle as the top menu's quick actions do.</summary>
    private sealed class ContextMenuState
    {
        public MainWindow Window;
        public ContextMenu ContextMenu;
        public MenuItem ExpandMenuItem;
        public MenuItem HeaderMenuItem;

        internal void OnRowMenuOpening(object sender, ContextMenuEventArgs e) => Window.selectedRow = Window.RowsGrid.SelectedItem as CharacterRow;
        internal void OnSyncAllClick(object sender, RoutedEventArgs e) => Window.OnMenuCommand(MenuText.SyncAllLabel());
        internal void OnSyncSelectedClick(object sender, RoutedEventArgs e) => Window.OnMenuCommand(MenuText.SyncSelectedLabel());
        internal void OnExpandOpened(object sender, RoutedEventArgs e)
        {
            foreach (var item in ExpandMenuItem.Items.OfType<MenuItem>()) item.IsEnabled = Window.selectedRow is not null;
            Window.RefreshMenuCheckState(ExpandMenuItem);
        }
        /// <summary>Run: the selected clients are restarted (preview only logs the command).</summary>
        internal async void OnRunSelectedClick(object sender, RoutedEventArgs e)
        {
            Window.OnMenuCommand(MenuText.RunSelectedLabel());
            await Window.RestartSelectedClientsAsync();
        }
        /// <summary>Stop: the selected characters stop as the classic list's Stop does (preview only changes the row).</summary>
        internal async void OnStopClick(object sender, RoutedEventArgs e)
        {
            Window.OnMenuCommand(MenuText.StopLabel());
            if (!Window.isPreview) await Window.RunCharacterCommandAsync(Window.RowsGrid.SelectedItems.OfType<CharacterRow>().ToArray(), false, MenuText.StopLabel());
        }
        internal void OnRemoveClick(object sender, RoutedEventArgs e) => Window.OnMenuCommand(MenuText.RemoveLabel());
        internal void OnMenuOpened(object sender, RoutedEventArgs e) => HeaderMenuItem.IsEnabled = Window.selectedRow is not null;
    }

    private sealed class MenuCommandState
    {
        public ContextMenuState RowMenu;
        public string ServerName;

        internal void OnServerClick(object sender, RoutedEventArgs e) => RowMenu.Window.OnMenuCommand(ServerName);
    }

    private sealed class LabelMenuHandlers
    {
        public ContextMenuState RowMenu;
        public LabelItem Item;
        public MenuItem CheckMenuItem;

        /// <summary>A label toggles its quick action for the selected characters (ToggleQuickAction; preview only logs the command).</summary>
        internal void OnLabelClick(object sender, RoutedEventArgs e)
        {
            RowMenu.Window.OnMenuCommand(Item.Label);
            if (!RowMenu.Window.isPreview) RowMenu.Window.ToggleQuickAction(CheckMenuItem, Item.Label);
        }
    }

    /// <summary>Shows the hint text while the combo has no selection.</summary>
    private sealed class ComboBoxPair
    {
        public ComboBox selector;
        public TextBlock hintText;

        internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e) =>
            hintText.Visibility = selector.SelectedItem is null ? Visibility.Visible : Visibility.Collapsed;
    }

    private sealed class GemFilter
    {
        public Func<BridgeBagGem, bool> gemPredicate;
        internal bool IsEligible(BridgeBagGem gem) => gemPredicate(gem);
    }

    private sealed class CarveContext
    {
        public BagGemSource bag;
        public BridgeBagGem? gem;
        /// <summary>A hole counts as empty when it holds no gem id.</summary>
        internal bool IsEmptySlot(int hole) => gem!.GemIds.ElementAtOrDefault(hole) <= 0;
        internal BridgeItem? FindBagItem(int itemId) => bag.Bridge.Items.FirstOrDefault(item => item.Id == itemId && item.Count > 0);
    }

    private sealed class AmkimCarveContext
    {
        public int itemId;
        internal bool Matches(BridgeItem item) => item.Id == itemId && item.Count > 0;
    }

    private sealed class CarveCharmContext
    {
        public int itemId;
        internal bool Matches(BridgeItem item) => item.Id == itemId && item.Count > 0;
    }

    private sealed class BagItemFilter
    {
        public BridgeItem anchorItem;
        internal bool IsOtherSlot(BridgeBagGem gem) => gem.Slot != anchorItem.Slot;
    }

    /// <summary>Entries for the holes of one gem that hold a gem; Index is the hole.</summary>
    private sealed class HoleSlotBuilder
    {
        public ComboRowBuilder owner;
        public BridgeBagGem? gem;
        internal bool IsOpenHole((int Id, int Hole) hole) => hole.Hole < gem!.Holes && hole.Id > 0;
        internal BagGemItem CreateHoleEntry((int Id, int Hole) hole) => new(gem!.Slot, hole.Id, owner.Sheet.GetName(hole.Id), gem, hole.Hole);
    }

    private struct RowMatrixHolder { public MainWindow Window; public string[][] Matrix; }
    private struct LineBuffer { public List<string> Names; }
    private struct PendingItems { public int CheckCount; public bool IsDirty; public List<object> Items; }
    private struct ElementHandle { public IntPtr Handle; public FrameworkElement Element; }

    /// <summary>PDH_FMT_COUNTERVALUE: the status, then the value at offset 8.</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct PdhFmtCounterValue { [FieldOffset(0)] public uint CStatus; [FieldOffset(8)] public double DoubleValue; }

    /// <summary>MEMORYSTATUSEX, as GlobalMemoryStatusEx fills it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatus
    {
        public uint Length, MemoryLoad;
        public ulong TotalPhysical, AvailablePhysical, TotalPageFile, AvailPageFile, TotalVirtual, AvailVirtual, AvailExtendedVirtual;
    }
}
