/*
 * Nested closure classes in MainWindow that hold captured state for WPF event handlers and LINQ
 * predicates over character rows, schedule teams, runs and receipts. ProfileListPanel links a JSON
 * text editor, a data grid and a combo box around one Entries list. Editor text is parsed, checked
 * and de-duplicated by Id into Entries. The grid shows Entries, and the selector offers only
 * profiles whose Id is not yet listed. Add and remove change Entries, then write them back to the
 * editor and save options. HwndHookInstaller attaches the window's message hook once the handle
 * exists, defers the ready callback to Loaded priority, and removes the hook on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow
{
    private sealed partial class DataGridDragHandler
    {
        /// <summary>
        /// Accepts only a DragPayload that started in this same grid. The target key comes from the
        /// row under the pointer, or from the grid's last item with a non-blank key when the drop
        /// lands on empty space.
        /// </summary>
        internal void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(DragPayload)))
            {
                return;
            }

            var keys = e.Data.GetData(typeof(DragPayload)) as DragPayload;
            if (keys == null || keys.Grid != Grid)
            {
                return;
            }

            // ContainerFromElement walks up from the hit element to its row, and gives null when
            // the drop lands outside every row, for example below the last one.
            DataGridRow target = e.OriginalSource is DependencyObject source ? ItemsControl.ContainerFromElement(Grid, source) as DataGridRow : null;
            // The IsNotDefaultText delegate is built once and kept in a static cache field. If no
            // item qualifies, the aN text is used, and the next check treats that as "no target".
            string targetName = target != null
                ? KeySelector(target.Item)
                : Grid.Items.Cast<object>().Select(KeySelector).LastOrDefault(DelegateCache.CachedIsNotBlankValue ?? (DelegateCache.CachedIsNotBlankValue = new(DelegateCache.Instance.IsNotDefaultText))) ?? Localization.MenuText.aN();
            // When no target key could be found, no callback fires, but the event is still marked
            // handled below.
            if (targetName != Localization.MenuText.aN())
            {
                // The last argument is true when there is no target row or the pointer is in the
                // row's lower half. Example: ActualHeight 30 and Y 20 gives 20 > 15, so true.
                DropCallback(keys.Keys, targetName, target == null || e.GetPosition(target).Y > target.ActualHeight / 2);
            }

            e.Handled = true;
        }
    }

    /// <summary>
    /// Captures one key so that Matches can serve as a predicate comparing each row's GetRowKey
    /// result with it.
    /// </summary>
    private sealed class NameFilter
    {
        public string Key;
        internal bool Matches(CharacterRow row) => GetRowKey(row) == Key;
    }

    private sealed class ScheduleTeamClosure
    {
        public ScheduleTeam Team;
        /// <summary>
        /// A team matches only if it has the captured team's Id and is itself enabled.
        /// </summary>
        internal bool MatchesEnabledTeam(ScheduleTeam team) => team.Id == Team.Id && team.Enabled;
        internal bool BelongsToTeam(AutoSchedule schedule) => schedule.TeamId == Team.Id;
    }

    /// <summary>
    /// Team, Members and Owner are set before these predicates run. Each predicate also requires
    /// HasCharacter.
    /// </summary>
    private sealed class CharacterFilter
    {
        public ScheduleTeam Team;
        public string[] Members;
        public MainWindow Owner;
        public Func<CharacterRow, bool> Predicate;
        internal bool IsLeader(CharacterRow row) => row.HasCharacter && row.Name == Team.Leader;
        /// <summary>
        /// All four must hold: a named team member, auto not already on, snapshot ready, and the
        /// owner reporting the row's account session ready.
        /// </summary>
        internal bool IsReadyAutoMember(CharacterRow row) => row.HasCharacter && Members.Contains(row.Name) && !row.AutoEnabled && row.Snapshot.Ready && Owner.IsSessionReady(row.Account);
        internal bool IsReadyMember(CharacterRow row) => row.HasCharacter && Members.Contains(row.Name) && row.Snapshot.Ready;
    }

    private sealed class TeamGroupClosure
    {
        public int Value;
        /// <summary>
        /// Zero never matches, even when Value is zero. Otherwise an entry matches when its value
        /// equals Value.
        /// </summary>
        internal bool HasValue(KeyValuePair<string, int> entry) => entry.Value != 0 && entry.Value == Value;
    }

    /// <summary>
    /// Shared context that ScheduleCandidateFilter reaches through Context for the team and the
    /// owning window.
    /// </summary>
    private sealed class TeamScheduleFilter
    {
        public ScheduleTeam Team;
        public MainWindow Owner;
        internal bool BelongsToTeamSchedule(AutoSchedule schedule) => schedule.TeamId == Team.Id;
    }

    private sealed class ScheduleCandidateFilter
    {
        public ScheduleWindow Window;
        public string[] Members;
        public CharacterRow[] Characters;
        public string KeyPrefix;
        public TeamScheduleFilter Context;
        /// <summary>
        /// Start must be strictly later than Window.Start, so a run starting exactly at the window
        /// start is excluded.
        /// </summary>
        internal bool IsInWindow(ScheduleRun run) => run.TeamId == Context.Team.Id && run.Start > Window.Start;
        internal bool IsNamed(CharacterRow row) => row.HasCharacter && Members.Contains(row.Name);
        /// <summary>
        /// Returns true when the name occurs zero times or two or more times among Characters.
        /// Example: two rows named "A" gives a count of 2, so true.
        /// </summary>
        internal bool IsUniqueName(string name)
        {
            var matcher = new NameMatcher();
            matcher.Name = name;
            return Characters.Count(matcher.MatchesName) != 1;
        }

        internal bool IsEligibleTeam(ScheduleTeam team)
        {
            // A fresh closure per candidate lets Any test schedule entries against that candidate
            // team rather than Context.Team.
            var filter = new TeamIdFilter();
            filter.Team = team;
            // Eligible means: another team, enabled, with at least one schedule entry, and sharing
            // at least one member name with Members.
            return filter.Team.Id != Context.Team.Id && filter.Team.Enabled && Context.Owner.scheduleStore.Entries.Any(filter.BelongsToSelectedTeam) && Context.Owner.GetTeamMembers(filter.Team).Intersect(Members).Any();
        }

        /// <summary>
        /// The key is KeyPrefix, account and guid joined by the jg separator. IsKeyStoredFor builds
        /// the same shape, so a tuple and a row with equal account and guid produce equal keys.
        /// </summary>
        internal string BuildKey(CharacterRow row) => KeyPrefix + Localization.MenuText.jg() + row.Account + Localization.MenuText.jg() + row.Guid;
        internal bool IsKeyStored(CharacterRow row) => Context.Owner.startedKeys.Contains(BuildKey(row));
        /// <summary>
        /// &amp;&amp; binds tighter than ||. The result is true when the gate's count is zero, or
        /// when the entry action equals RT and the row has thief enabled.
        /// </summary>
        internal bool CanStart(CharacterRow row) => row.OperationGate.CurrentCount == 0 || Window.Entry.Action == Localization.MenuText.RT() && row.ThiefEnabled;
        internal bool IsKeyStoredFor((CharacterRow character, string account, string guid, string name) i) => Context.Owner.startedKeys.Contains(KeyPrefix + Localization.MenuText.jg() + i.account + Localization.MenuText.jg() + i.guid);
    }

    private sealed class NameMatcher
    {
        public string Name;
        internal bool MatchesName(CharacterRow row) => row.Name == Name;
    }

    private sealed class TeamIdFilter
    {
        public ScheduleTeam Team;
        internal bool BelongsToSelectedTeam(AutoSchedule schedule) => schedule.TeamId == Team.Id;
    }

    private sealed class ReceiptKeyFilter
    {
        public (CharacterRow character, string account, string guid, string name) Key;
        /// <summary>
        /// True when either account or guid differs, so a receipt is kept only if it is not the one
        /// for Key.
        /// </summary>
        internal bool DiffersFromKey(ScheduleReceipt receipt) => receipt.Account != Key.account || receipt.Guid != Key.guid;
    }

    private sealed class ReceiptStateUpdater
    {
        public bool Succeeded;
        public ReceiptKeyFilter KeyFilter;
        /// <summary>
        /// Receipts for other characters are returned unchanged. The matching receipt is returned
        /// as a `with` copy whose State is RU on success or Rt on failure.
        /// </summary>
        internal ScheduleReceipt ApplyState(ScheduleReceipt receipt)
        {
            return receipt.Account != KeyFilter.Key.account || receipt.Guid != KeyFilter.Key.guid
                ? receipt
                : receipt with { State = Succeeded ? Localization.MenuText.RU() : Localization.MenuText.Rt() };
        }
    }

    private sealed class ProfileListPanel
    {
        public System.Windows.Controls.ComboBox ProfileSelector;
        public CharacterSummary[] Profiles;
        public List<CharacterSummary> Entries;
        public bool LoadFailed;
        public MainWindow Owner;
        public System.Windows.Controls.Button AddButton;
        public bool IsLoading;
        public System.Windows.Controls.TextBox JsonEditor;
        public System.Windows.Controls.TextBlock StatusText;
        public System.Windows.Controls.DataGrid EntryGrid;
        public System.Windows.Controls.TextBlock PlaceholderText;
        public System.Windows.Controls.MenuItem RemoveMenuItem;
        public Func<CharacterSummary, bool> FilterPredicate;

        /// <summary>
        /// Clears the selection before swapping ItemsSource, and disables Add because nothing is
        /// selected afterwards.
        /// </summary>
        internal void RefreshItems()
        {
            ProfileSelector.SelectedItem = null;
            // Offers only profiles whose Id is not already in Entries.
            ProfileSelector.ItemsSource = Profiles.Where(HasNewId).ToArray();
            // The selector stays disabled after a parse failure. In preview mode it is also
            // disabled while no profiles are loaded.
            ProfileSelector.IsEnabled = !LoadFailed && (Profiles.Length != 0 || !Owner.isPreview);
            AddButton.IsEnabled = false;
        }

        internal bool HasNewId(CharacterSummary entry)
        {
            var filter = new CandidateIdFilter();
            filter.Candidate = entry;
            // All returns true on an empty Entries list, so every profile is offered when nothing
            // is listed.
            return Entries.All(filter.HasDifferentId);
        }

        internal async void OnDropDownOpened(object sender, EventArgs e)
        {
            // IsLoading stops a second DropDownOpened from starting an overlapping load, since this
            // async void handler returns at its first await.
            if (Owner.isPreview || IsLoading)
            {
                return;
            }

            IsLoading = true;
            try
            {
                CharacterSummary[] summaries = await Owner.LoadBagItemsAsync();
                // An empty result keeps the previous Profiles and selector items as they were.
                if (summaries.Length != 0)
                {
                    Profiles = summaries;
                    // The predicate is cached in FilterPredicate and applies the same
                    // Id-not-present test as HasNewId.
                    ProfileSelector.ItemsSource = Profiles.Where(FilterPredicate ?? (FilterPredicate = new Func<CharacterSummary, bool>(HasUniqueEntryId))).ToArray();
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        internal bool HasUniqueEntryId(CharacterSummary entry)
        {
            var filter = new ReplacedIdFilter();
            filter.Replaced = entry;
            return Entries.All(filter.IsNotReplaced);
        }

        /// <summary>
        /// Parse failures and blank entries both take the catch path. Either way the panel ends up
        /// with an empty list, LoadFailed set, and a disabled selector through RefreshItems.
        /// </summary>
        internal void LoadFromJson()
        {
            try
            {
                // The JSON literal null deserializes to null, which becomes an empty list rather
                // than a failure.
                Entries = JsonSerializer.Deserialize<List<CharacterSummary>>(JsonEditor.Text) ?? new List<CharacterSummary>();
                if (Entries.Any(DelegateCache.CachedIsValidEntry ?? (DelegateCache.CachedIsValidEntry = new(DelegateCache.Instance.IsBlankEntry))))
                {
                    // A blank entry is thrown as a JsonException on purpose, so it takes the same
                    // failure path as malformed text.
                    throw new JsonException();
                }

                // DistinctBy keeps the first entry for each Id and drops later ones.
                Entries = Entries.DistinctBy(DelegateCache.CachedEntryIdOf ?? (DelegateCache.CachedEntryIdOf = new(DelegateCache.Instance.EntryIdOf))).ToList();
                LoadFailed = false;
                StatusText.Text = Owner.isPreview ? Localization.MenuText.bk() : Localization.MenuText.bK();
            }
            catch (JsonException)
            {
                LoadFailed = true;
                Entries = new List<CharacterSummary>();
                StatusText.Text = Localization.MenuText.Ru();
            }

            EntryGrid.ItemsSource = Entries.ToArray();
            // The first column header shows the entry count. Example: three entries gives RV + "3"
            // + BR.
            EntryGrid.Columns[0].Header = Localization.MenuText.RV() + $"{Entries.Count}" + Localization.MenuText.BR();
            RefreshItems();
        }

        /// <summary>
        /// Only the editor text is written here. The grid and selector are rebuilt from it through
        /// OnJsonChanged, which calls LoadFromJson. SaveOptions(false, true) then persists the
        /// options.
        /// </summary>
        internal void SaveToJson()
        {
            JsonEditor.Text = JsonSerializer.Serialize(Entries);
            Owner.SaveOptions(false, true);
        }

        internal void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PlaceholderText.Visibility = ProfileSelector.SelectedItem == null ? Visibility.Visible : Visibility.Collapsed;
            // Adding is allowed only after a successful parse and while a profile is selected.
            AddButton.IsEnabled = !LoadFailed && ProfileSelector.SelectedItem is CharacterSummary;
        }

        internal void OnAddClicked(object sender, RoutedEventArgs e)
        {
            var filter = new EntryIdRemovalFilter();
            filter.Entry = ProfileSelector.SelectedItem as CharacterSummary;
            // An Id already present in Entries is ignored, so the same profile is never added
            // twice.
            if (filter.Entry != null && Entries.All(filter.IsNotSelectedEntry))
            {
                Entries.Add(filter.Entry);
                SaveToJson();
                EntryGrid.ScrollIntoView(filter.Entry);
            }
        }

        internal void RemoveSelected()
        {
            var filter = new IdSetFilter();
            // The selected rows' keys come from a cached EntryKeyOf delegate. RemoveAll then drops
            // every entry whose Id is in this set.
            filter.SelectedIds = EntryGrid.SelectedItems.OfType<CharacterSummary>().Select(DelegateCache.CachedEntryLabelOf ?? (DelegateCache.CachedEntryLabelOf = new(DelegateCache.Instance.EntryKeyOf))).ToHashSet();
            // With no selection nothing is removed and nothing is saved.
            if (filter.SelectedIds.Count == 0)
            {
                return;
            }

            Entries.RemoveAll(filter.IsSelected);
            SaveToJson();
        }

        internal void OnRemoveClicked(object sender, RoutedEventArgs e) => RemoveSelected();
        internal void OnMenuOpened(object sender, RoutedEventArgs e) => RemoveMenuItem.IsEnabled = EntryGrid.SelectedItems.Count > 0;
        /// <summary>
        /// A press on an unselected row makes it the only selection. A press on an already selected
        /// row keeps a multi-selection intact for the context menu. The event is marked handled in
        /// both cases.
        /// </summary>
        internal void OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is DependencyObject source) || !(ItemsControl.ContainerFromElement(EntryGrid, source) is DataGridRow dataGridRow))
            {
                return;
            }

            if (!dataGridRow.IsSelected)
            {
                EntryGrid.UnselectAll();
                dataGridRow.IsSelected = true;
            }

            e.Handled = true;
        }

        internal void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Delete is handled. Every other key passes on to the grid.
            if (e.Key != System.Windows.Input.Key.Delete)
            {
                return;
            }

            RemoveSelected();
            e.Handled = true;
        }

        internal void OnJsonChanged(object sender, TextChangedEventArgs e) => LoadFromJson();
    }

    private sealed class CandidateIdFilter
    {
        public CharacterSummary Candidate;
        internal bool HasDifferentId(CharacterSummary entry) => entry.Id != Candidate.Id;
    }

    private sealed class ReplacedIdFilter
    {
        public CharacterSummary Replaced;
        internal bool IsNotReplaced(CharacterSummary entry) => entry.Id != Replaced.Id;
    }

    private sealed class EntryIdRemovalFilter
    {
        public CharacterSummary Entry;
        internal bool IsNotSelectedEntry(CharacterSummary other) => other.Id != Entry.Id;
    }

    private sealed class IdSetFilter
    {
        public HashSet<string> SelectedIds;
        internal bool IsSelected(CharacterSummary entry) => SelectedIds.Contains(entry.Id);
    }

    private sealed class CharacterContext
    {
        public string Guid;
        internal bool HasGuid(CharacterRow row) => row.HasCharacter && row.Guid == Guid;
        /// <summary>
        /// Matches bridge objects whose Kind is 2 and whose Guid equals the captured one.
        /// </summary>
        internal bool IsBridgeWithGuid(BridgeObject item) => item.Kind == 2 && item.Guid == Guid;
    }

    private sealed class CharacterNameRowFilter
    {
        public CharacterRow Character;
        /// <summary>
        /// Reads pair[1], so every pair needs at least two elements or the indexer throws.
        /// </summary>
        internal bool MatchesCharacterName(string[] pair) => pair[1] == Character.Name;
    }

    private sealed class HwndHookInstaller
    {
        public System.Windows.Interop.HwndSource Source;
        public MainWindow Owner;
        public Action Callback;
        internal void OnSourceInitialized(object sender, EventArgs e)
        {
            // The window handle exists by SourceInitialized, so FromHwnd can find the source here.
            Source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Owner).Handle);
            // Hooking and OnWindowReady are deferred to Loaded priority. The delegate is cached in
            // Callback.
            Owner.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, Callback ?? (Callback = new(AttachHookAndInit)));
        }

        internal void AttachHookAndInit()
        {
            // Skips the hook if the source is missing or already disposed. OnWindowReady still
            // runs.
            if (Source != null && !Source.IsDisposed)
            {
                Source.AddHook(Owner.WndProc);
            }

            Owner.OnWindowReady();
        }

        /// <summary>
        /// The null-conditional covers a window that closes before SourceInitialized set Source.
        /// </summary>
        internal void OnClosed(object sender, EventArgs e) => Source?.RemoveHook(Owner.WndProc);
    }

    private sealed class CharacterHolder
    {
        public CharacterRow Reference;
        /// <summary>
        /// Reference equality excludes the captured row itself. A row matches when it shares the
        /// account and is either auto-enabled or running.
        /// </summary>
        internal bool IsOtherSameAccount(CharacterRow row) => row != Reference && row.Account == Reference.Account && (row.AutoEnabled || row.Snapshot.Running);
    }

    private sealed class ClientHeaderUpdater
    {
        public MainWindow Owner;
        public System.Windows.Controls.MenuItem HeaderItem;

        /// <summary>
        /// As an async void handler, any exception from CheckClientUpdate is raised on the
        /// dispatcher rather than returned to the caller.
        /// </summary>
        internal async void OnHeaderLoadedAsync(object sender, RoutedEventArgs e)
        {
            await Owner.CheckClientUpdate(true);
        }

        internal void UpdateHeader(object sender, RoutedEventArgs e)
        {
            // Sequence 0 shows only the version with the RY suffix. Otherwise the header adds the
            // sequence and then Rx when the license's KeyStorage equals mY, or RX otherwise,
            // including when licenseInfo is null.
            HeaderItem.Header = ClientBuild.Sequence == 0
                ? Localization.MenuText.Rv() + ClientBuild.Version + Localization.MenuText.RY()
                : Localization.MenuText.Rv() + ClientBuild.Version + Localization.MenuText.RW() + ClientBuild.Sequence + Localization.MenuText.Rw() +
                  (Owner.licenseInfo?.KeyStorage == Localization.MenuText.mY() ? Localization.MenuText.Rx() : Localization.MenuText.RX());
        }
    }

    /// <summary>
    /// Captures one setting key so that each control's handler reports which setting changed.
    /// </summary>
    private sealed class SettingContext
    {
        public MainWindow Owner;
        public string SettingKey;

        internal void OnRefreshClicked(object sender, RoutedEventArgs e) => Owner.RefreshSettings();

        internal void OnCheckBoxClicked(object sender, RoutedEventArgs e) => Owner.MarkSettingChanged(SettingKey);

        internal void OnTextChanged(object sender, TextChangedEventArgs e) => Owner.MarkSettingChanged(SettingKey);

        internal void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => Owner.MarkSettingChanged(SettingKey);
    }

    private sealed class ControlBinding
    {
        public System.Windows.Controls.ComboBox Combo;
        public SettingContext Context;

        internal void OnSettingChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // For the Ct and CU keys only, the combo's selected string is stored (aN when it is
            // not a string). This is skipped while a draft is being applied. MarkSettingChanged
            // runs in every case.
            if (!Context.Owner.isApplyingDraft && (Context.SettingKey == Localization.MenuText.Ct() || Context.SettingKey == Localization.MenuText.CU()))
            {
                Context.Owner.settingValues[Context.SettingKey] = Combo.SelectedItem as string ?? Localization.MenuText.aN();
            }

            Context.Owner.MarkSettingChanged(Context.SettingKey);
        }
    }

    private sealed class SettingValueMatcher
    {
        public MainWindow Owner;
        public Dictionary<string, string> Defaults;

        /// <summary>
        /// True when the control's current value differs from the default. A key with no default is
        /// compared against aN.
        /// </summary>
        internal bool MatchesSetting(string key) => MainWindow.ReadControlValue(Owner.controlsByKey[key]) != Defaults.GetValueOrDefault(key, Localization.MenuText.aN());
    }

    private sealed class PidFilter3
    {
        public int Pid;
        /// <summary>
        /// Matches rows whose process id equals the captured Pid.
        /// </summary>
        internal bool HasPid(CharacterRow row) => row.Pid == Pid;
    }
}
