/*
 * Keeps the window's setting controls in step with the draft store, and lets list and toggle
 * settings be pushed onto the character rows selected in the grid. ApplyDraftSettings and
 * SaveSettingsFromControls move values between the controls in draftControls and two stores: a
 * per-account store and a shared one chosen by key prefix. The row handlers write each row's own
 * draft entry, reset its NextAttemptAt, then call RemoveEntriesForLeaders and RefreshRowStates.
 * When isPreview is set, controls and currentDraftValues still change but no draft is written. The
 * file also reads a PDH performance counter, composes the window title and builds the settings
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Loads both stores, then gives each control in draftControls its stored value. The store is
    /// chosen by the id prefix: ids starting with GlobalFeaturePrefix use the shared store and the
    /// rest use the selected account's store. A key missing from the store falls back to the
    /// FieldSpec default kept in the control's Tag. Returns without changes while draftStore is
    /// null.
    /// </summary>
    void ApplyDraftSettings()
    {
        if (draftStore == null) return;
        var (folder, fileName) = GetSelectedAccount();
        var accountDrafts = draftStore.LoadDraftSettings(folder, fileName);
        var worldDrafts = draftStore.LoadDraftSettings(StringTable.BridgeAccountName(), StringTable.AllBots());
        foreach ((string id, FrameworkElement control) in draftControls)
        {
            var metadata = (FieldSpec)control.Tag!;
            var drafts = id.StartsWith(StringTable.GlobalFeaturePrefix()) ? worldDrafts : accountDrafts;
            string value = drafts.GetValueOrDefault(id, metadata.Default);
            switch (control)
            {
                // A check box is ticked only when the value equals DraftTrue exactly; any other
                // text clears it.
                case CheckBox check: check.IsChecked = value == StringTable.DraftTrue(); break;
                case TextBox text: text.Text = value; break;
                case ComboBox combo: combo.SelectedItem = value; break;
            }
        }
    }

    /// <summary>
    /// Inverse of ApplyDraftSettings, using the same prefix split; a slider keeps its number
    /// (ReadControlValue) and the stored values of keys without a control (the skill rows') are
    /// kept. With isPreview set, nothing is written. draftStore is assumed to be non-null here.
    /// </summary>
    void SaveSettingsFromControls()
    {
        if (isPreview) return;
        var (folder, fileName) = GetSelectedAccount();
        var accountDrafts = draftStore.LoadDraftSettings(folder, fileName);
        var worldDrafts = draftStore.LoadDraftSettings(StringTable.BridgeAccountName(), StringTable.AllBots());
        foreach ((string id, FrameworkElement control) in draftControls)
        {
            // Controls other than check boxes, text boxes and combo boxes go through
            // ReadControlValue. A combo box with no string selected stores None.
            var value = control switch
            {
                CheckBox check => check.IsChecked == true ? StringTable.DraftTrue() : StringTable.DraftFalse(),
                TextBox text => text.Text,
                ComboBox combo => combo.SelectedItem as string ?? StringTable.None(),
                _ => ReadControlValue(control),
            };
            (id.StartsWith(StringTable.GlobalFeaturePrefix()) ? worldDrafts : accountDrafts)[id] = value;
        }
        // Both stores are written only after the loop, so one save per store covers every control.
        draftStore.SaveDraftSettings(folder, fileName, accountDrafts);
        draftStore.SaveDraftSettings(StringTable.BridgeAccountName(), StringTable.AllBots(), worldDrafts);
    }

    void OnSaveClicked(object sender, RoutedEventArgs e) { SaveOptions(false, true); AppendLog(StringTable.DraftSaved()); }

    /// <summary>
    /// When isDraftEnabled is set, the layout is left to SyncPanelLayout. Otherwise the grid height
    /// follows the row count only while roleCheck is ticked. For example, 3 rows give 70 + 96 =
    /// 166, 0 rows give 70 and are raised to 140, and 10 rows give 390 and are capped at 276. NaN
    /// hands sizing back to WPF.
    /// </summary>
    void UpdateAdvancedPanel(object sender, RoutedEventArgs e)
    {
        if (isDraftEnabled) { SyncPanelLayout(); return; }
        roleEditor.Visibility = roleCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        characterGrid.Height = roleCheck.IsChecked == true ? Math.Clamp(70 + Rows.Count * 32, 140, 276) : double.NaN;
    }

    void ResetPanelDefaults(object sender, RoutedEventArgs e) { roleDrafCombo.SelectedIndex = 0; roleCheck.IsChecked = true; roleEditor.Visibility = Visibility.Visible; }
    /// <summary>
    /// Both presets first run ResetPanelDefaults, so the role combo, check box and editor are reset
    /// before the target index is set.
    /// </summary>
    void ApplyPresetEight(object sender, RoutedEventArgs e) { ResetPanelDefaults(sender, e); targetCombo.SelectedIndex = 8; }
    void ApplyPresetSix(object sender, RoutedEventArgs e) { ResetPanelDefaults(sender, e); targetCombo.SelectedIndex = 6; }
    void SelectModeTwo(object sender, RoutedEventArgs e) => roleDrafCombo.SelectedIndex = 2;

    void OpenButtonContextMenu(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.ContextMenu is { } menu)
        {
            menu.PlacementTarget = button;
            menu.IsOpen = true;
        }
    }

    /// <summary>
    /// SelectionChanged bubbles up from nested selectors, so the ReferenceEquals check drops events
    /// that did not come from roleDrafCombo itself.
    /// </summary>
    void OnModeSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!ReferenceEquals(e.Source, roleDrafCombo) || draftStore == null) return;
        if (roleDrafCombo.SelectedIndex == 4)
            UpdateLastCharacterText();
    }

    void UpdatePresetDescription(object sender, SelectionChangedEventArgs e)
    {
        if (!ReferenceEquals(e.Source, targetCombo) || presetDescription == null) return;
        // Indices 5 and 7, and any index from 10 up, get the other hint. The presets applied above
        // (6 and 8) both count as standard.
        bool standardPreset = targetCombo.SelectedIndex is 0 or 1 or 2 or 3 or 4 or 6 or 8 or 9;
        presetDescription.Text = standardPreset ? StringTable.PresetHintStandard() : StringTable.PresetHintOther();
    }

    void CheckAllEnabledBoxes(object sender, RoutedEventArgs e)
    {
        // Disabled check boxes keep their state; the same rule holds for the unchecking handler
        // below.
        foreach (CheckBox check in settingChecks)
            if (check.IsEnabled)
                check.IsChecked = true;
    }

    void UncheckAllEnabledBoxes(object sender, RoutedEventArgs e)
    {
        foreach (CheckBox check in settingChecks)
            if (check.IsEnabled)
                check.IsChecked = false;
    }

    void SubscribeEvents()
    {
        pollTimer.Tick += OnPollTimerTick;
        Loaded += OnWindowLoaded;
        Closed += OnClosedAsync;
    }

    /// <summary>
    /// Creates the PDH query and counter lazily, on the first call or after ReleaseHandles has
    /// zeroed sensorQuery. If opening, adding or collecting fails, the handles are released, so the
    /// next call starts over. The first successful collection only sets sensorPrimed and returns
    /// null, so a number can come at the earliest from the second call.
    /// </summary>
    double? ReadSensorValue()
    {
        if (sensorQuery == 0)
        {
            if (PdhOpenQuery(null, 0, out sensorQuery) != 0) return null;
            if (PdhAddEnglishCounter(sensorQuery, StringTable.SensorCounterPath(), 0, out sensorCounter) != 0)
            {
                ReleaseHandles();
                return null;
            }
        }
        if (PdhCollectQueryData(sensorQuery) != 0)
        {
            ReleaseHandles();
            return null;
        }
        if (!sensorPrimed)
        {
            sensorPrimed = true;
            return null;
        }
        // A nonzero return, a CStatus value above 1 or a non-finite number all count as no reading.
        if (PdhGetFormattedCounterValue(sensorCounter, 33280u, out uint _, out PdhFmtCounterValue value) != 0
            || value.CStatus > 1u || !double.IsFinite(value.DoubleValue))
            return null;
        return value.DoubleValue;
    }

    /// <summary>
    /// Closing the query also releases the counter added to it. Zeroing both handles and clearing
    /// sensorPrimed makes ReadSensorValue rebuild and re-prime on its next call.
    /// </summary>
    void ReleaseHandles()
    {
        if (sensorQuery != 0)
            PdhCloseQuery(sensorQuery);
        sensorQuery = sensorCounter = 0;
        sensorPrimed = false;
    }

    void UpdateWindowTitle()
    {
        // While titleLocked is set, the current title is kept. A titleNotice other than None
        // replaces the header and detail form of the title.
        if (titleLocked) return;
        string title = titleNotice != StringTable.None()
            ? $"{StringTable.TitleNoticePrefix()}{ClientBuild.Version}{StringTable.TitleNoticeSeparator()}{titleNotice}{StringTable.TitleNoticeSuffix()}"
            : $"{StringTable.TitlePrefix()}{titleHeader}{StringTable.TitleSeparator()}{titleDetail}{StringTable.TitleVersionSeparator()}{ClientBuild.Version}";
        Title = title;
    }

    /// <summary>
    /// Returns the GUID of the first party member only when the row's team is not the leader, the
    /// party has at least two members and the row is not that first member. In every other case,
    /// including a missing bridge, it returns None. For example, a party [A, B] seen from B returns
    /// A's GUID, and seen from A returns None.
    /// </summary>
    static string GetPartyLeaderGuid(CharacterRow row)
    {
        var bridge = row.Snapshot.Bridge;
        var party = bridge?.Party;
        var team = bridge?.Team;
        if (team == null || team.Leader || party == null || party.Length <= 1 || party[0].Guid == row.Guid)
            return StringTable.None();
        return party[0].Guid;
    }

    /// <summary>
    /// Only items whose header matches one of the three patterns become checkable and get a state:
    /// the two list items are checked when a draft value exists, and the toggle item when its check
    /// box is ticked. All other items are left untouched. The parent is marked only when it is a
    /// top-level MenuItem inside a Menu, and it is checked if any child is.
    /// </summary>
    void RefreshMenuCheckState(ItemsControl menu)
    {
        bool anyChecked = false;
        foreach (var item in menu.Items.OfType<MenuItem>())
        {
            string header = item.Header as string ?? StringTable.None();
            bool? isChecked =
                header.StartsWith(StringTable.LookupString406(), StringComparison.Ordinal) ? HasDraftValue(StringTable.PrimaryListKey()) :
                header.StartsWith(StringTable.LookupString403(), StringComparison.Ordinal) ? HasDraftValue(StringTable.SecondaryListKey()) :
                header == StringTable.LookupString496()
                    ? controlsByKey.TryGetValue(StringTable.ToggleSettingKey(), out FrameworkElement? element) && element is CheckBox { IsChecked: true }
                    : (bool?)null;
            if (isChecked is bool value)
            {
                item.IsCheckable = true;
                item.IsChecked = value;
                anyChecked |= value;
            }
        }
        if (menu is MenuItem parentItem && menu.Parent is Menu)
            parentItem.IsChecked = anyChecked;
    }

    void ApplySelectionToggle(string header, bool enable)
    {
        // The key comes from the header prefix: headers starting with LookupString406 map to
        // PrimaryListKey and the rest to SecondaryListKey. Enabling hands off to
        // ApplyComboSelection, and disabling clears the combo box and writes None for each slotted
        // row.
        if (header == StringTable.LookupString488() || header == StringTable.LookupString489())
        {
            string key = header.StartsWith(StringTable.LookupString406()) ? StringTable.PrimaryListKey() : StringTable.SecondaryListKey();
            if (enable)
            {
                ApplyComboSelection(key);
                return;
            }
            ((ComboBox)controlsByKey[key]).SelectedItem = null;
            currentDraftValues[key] = StringTable.None();
            var rows = characterGrid.SelectedItems.OfType<CharacterRow>().Where(DelegateCache.Instance.IsSlottedRow).ToArray();
            if (!isPreview)
            {
                foreach (var row in rows)
                {
                    var drafts = draftStore.LoadDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid);
                    drafts[key] = StringTable.None();
                    draftStore.SaveDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid, drafts);
                    row.NextAttemptAt = default;
                }
            }
            RemoveEntriesForLeaders(rows);
            RefreshRowStates(false, false);
            return;
        }
        // The toggle is written only to rows that pass IsHeldRow, and the result is logged only if
        // at least one row matched.
        if (header == StringTable.LookupString496())
        {
            var rows = characterGrid.SelectedItems.OfType<CharacterRow>().Where(DelegateCache.Instance.IsHeldRow).ToArray();
            string value = enable ? StringTable.DraftTrue() : StringTable.DraftFalse();
            ((CheckBox)controlsByKey[StringTable.ToggleSettingKey()]).IsChecked = enable;
            currentDraftValues[StringTable.ToggleSettingKey()] = value;
            if (!isPreview)
            {
                foreach (var row in rows)
                {
                    var drafts = draftStore.LoadDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid);
                    drafts[StringTable.ToggleSettingKey()] = value;
                    draftStore.SaveDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid, drafts);
                    row.NextAttemptAt = default;
                }
            }
            RemoveEntriesForLeaders(rows);
            RefreshRowStates(false, false);
            if (rows.Length != 0)
                AppendLog(string.Join(StringTable.ListSeparator(), rows.Select(DelegateCache.Instance.GetRowName))
                    + (enable ? StringTable.EnabledSuffix() : StringTable.DisabledSuffix()));
        }
    }

    /// <summary>
    /// Like enabling the toggle through the menu, but rows are filtered by IsKnownRow, and an empty
    /// selection is logged and leaves everything unchanged.
    /// </summary>
    void EnableSelectedRows()
    {
        var rows = characterGrid.SelectedItems.OfType<CharacterRow>().Where(DelegateCache.Instance.IsKnownRow).ToArray();
        if (rows.Length == 0)
        {
            AppendLog(StringTable.NoEligibleRows());
            return;
        }
        ((CheckBox)controlsByKey[StringTable.ToggleSettingKey()]).IsChecked = true;
        currentDraftValues[StringTable.ToggleSettingKey()] = StringTable.DraftTrue();
        if (!isPreview)
        {
            foreach (var row in rows)
            {
                var drafts = draftStore.LoadDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid);
                drafts[StringTable.ToggleSettingKey()] = StringTable.DraftTrue();
                draftStore.SaveDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid, drafts);
                row.NextAttemptAt = default;
            }
        }
        RemoveEntriesForLeaders(rows);
        RefreshRowStates(false, false);
        AppendLog(string.Join(StringTable.ListSeparator(), rows.Select(DelegateCache.Instance.GetRowNameAlt)) + StringTable.EnabledSuffix());
    }

    /// <summary>
    /// The holder is passed by ref, so ReadSettingText and ResolveRowSetting share one Window and
    /// Matrix. Matrix is built from the pair-list text split into trimmed, non-empty lines;
    /// TrimEntries also strips a trailing carriage return. The combo box shows the value resolved
    /// for the grid's current row (or the first eligible row), while each eligible row is saved
    /// with its own resolved value.
    /// </summary>
    void ApplyComboSelection(string key)
    {
        var holder = default(RowMatrixHolder);
        holder.Window = this;
        var rows = characterGrid.SelectedItems.OfType<CharacterRow>().Where(DelegateCache.Instance.IsIndexedRow).ToArray();
        if (rows.Length == 0)
        {
            AppendLog(StringTable.NoSelectedRows());
            return;
        }
        holder.Matrix = ReadSettingText(StringTable.PairListKey(), ref holder)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(DelegateCache.Instance.SplitTabFields)
            .Where(DelegateCache.Instance.HasTwoFields)
            .ToArray();
        var current = characterGrid.SelectedItem as CharacterRow ?? rows[0];
        string value = ResolveRowSetting(current, ref holder);
        var combo = (ComboBox)controlsByKey[key];
        currentDraftValues[key] = value;
        // The shown value is merged into the item list together with None and LookupString423,
        // with duplicates removed, so that setting SelectedItem next finds a matching item.
        combo.ItemsSource = (combo.ItemsSource ?? Array.Empty<string>()).Cast<string>()
            .Concat(new[] { StringTable.None(), StringTable.LookupString423(), value })
            .Distinct()
            .ToArray();
        combo.SelectedItem = value;
        if (!isPreview)
        {
            foreach (var row in rows)
            {
                var drafts = draftStore.LoadDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid);
                drafts[key] = ResolveRowSetting(row, ref holder);
                draftStore.SaveDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid, drafts);
                row.NextAttemptAt = default;
            }
        }
        RemoveEntriesForLeaders(rows);
        RefreshRowStates(false, false);
        AppendLog(string.Join(StringTable.ListSeparator(), rows.Select(DelegateCache.Instance.GetRowNameCopy))
            + StringTable.Separator()
            + (key == StringTable.PrimaryListKey() ? StringTable.LookupString406() : StringTable.LookupString403())
            + StringTable.AppliedSuffix());
    }

    /// <summary>
    /// The tab's original content is detached first and then placed inside the Advanced expander,
    /// since a WPF element cannot have two parents. The new panel is wrapped in a ScrollViewer that
    /// scrolls vertically only when needed.
    /// </summary>
    void BuildSettingsContent()
    {
        object originalContent = targetTab.Content;
        targetTab.Content = null;
        var settingsPanel = new StackPanel();
        settingsPanel.Margin = new(2, 12, 2, 12);
        settingsPanel.Children.Add(new TextBlock { Text = StringTable.SettingsTitle(), Style = (Style)FindResource(StringTable.SectionStyleKey()) });
        settingsPanel.Children.Add(new TextBlock { Text = StringTable.SettingsDescription(), TextWrapping = TextWrapping.Wrap, Foreground = FindBrush(StringTable.MutedBrushKey()), Margin = new(0, 8, 0, 12) });

        var launchControls = new StackPanel { Orientation = Orientation.Horizontal };
        autoStartupCheck = new() { Content = StringTable.AutoStartupLabel(), Margin = new(0, 5, 24, 5) };
        autoStartupCheck.Click += ToggleAutoStartup;
        launchControls.Children.Add(autoStartupCheck);
        launchControls.Children.Add(new TextBlock { Text = StringTable.DelayLabel(), VerticalAlignment = VerticalAlignment.Center, Margin = new(0, 0, 8, 0) });
        // MaxLength keeps the typed delay to at most two characters.
        staggerBox = new() { Text = StringTable.DefaultDelay(), Width = 55, MaxLength = 2 };
        launchControls.Children.Add(staggerBox);
        settingsPanel.Children.Add(launchControls);

        engineHeading = new()
        {
            Text = StringTable.HeadingText(),
            FontSize = 17,
            FontWeight = FontWeights.SemiBold,
            Foreground = FindBrush(StringTable.TextBrushKey()),
            Margin = new(0, 16, 0, 8),
        };
        settingsPanel.Children.Add(engineHeading);

        selectionInfo = new()
        {
            Text = StringTable.InfoText(),
            TextWrapping = TextWrapping.Wrap,
            Margin = new(0, 0, 0, 12),
        };
        settingsPanel.Children.Add(selectionInfo);

        usageGrid = new()
        {
            Style = (Style)FindResource(StringTable.GridStyleKey()),
            RowHeight = 30,
            MinColumnWidth = 130,
            AutoGenerateColumns = false,
            IsReadOnly = true,
            CanUserAddRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            MinHeight = 110,
            MaxHeight = 220,
        };
        usageGrid.Columns.Add(new DataGridTextColumn
        {
            Header = StringTable.LookupString566(),
            Binding = new Binding(StringTable.NameBindingPath()),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        usageGrid.Columns.Add(new DataGridTextColumn
        {
            Header = StringTable.LookupString512(),
            Binding = new Binding(StringTable.LookupString513()),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        // The value column has a fixed width of 95, while the name and second columns split the
        // remaining width equally.
        usageGrid.Columns.Add(new DataGridTextColumn
        {
            Header = StringTable.ValueColumnHeader(),
            Binding = new Binding(StringTable.ValueBindingPath()) { StringFormat = StringTable.ValueFormat() },
            Width = 95,
            MinWidth = 95,
        });
        settingsPanel.Children.Add(usageGrid);
        settingsPanel.Children.Add(new TextBlock { Text = StringTable.FooterText(), TextWrapping = TextWrapping.Wrap, Foreground = FindBrush(StringTable.MutedBrushKey()), Margin = new(0, 12, 0, 12) });
        settingsPanel.Children.Add(new Expander { Header = StringTable.AdvancedHeader(), Content = originalContent, Margin = new(0, 10, 0, 0) });

        targetTab.Content = new ScrollViewer
        {
            Content = settingsPanel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
    }
}
