/*
 * Refreshes the per-character panels, the tab header state and the menu bar of the main window.
 * RefreshCharacter rebuilds the skill automation rows only when the account, guid or usable skill
 * names change, or when forced. It then refreshes hotkey hints and three selection boxes, raising
 * isApplyingDraft around every programmatic update. BuildMenu walks _menus and hands nested groups
 * to the recursive BuildSubmenu, which reads them from _menuActions. AttachMenuHandlers then makes
 * each click mark the clicked item's path through UpdateCheckedState. RefreshCharacter,
 * RefreshHeaders and SyncPanelLayout do nothing while isDraftEnabled is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using FenriNor.Core;
using FenriNor.App.Protocol;
using Resources;

namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// With force set, the power display is re-rendered and the skill rows are rebuilt even when
    /// the signature is unchanged. Without it, rows are rebuilt only on a signature change.
    /// </summary>
    void RefreshCharacter(CharacterRow ch, bool force = false)
    {
        if (!isDraftEnabled) return;
        UpdateSquadAndPetPanels();
        UpdateGraphicsOptions(ch);
        RefreshSkillPanel();
        if (force) RenderPower();
        // Only skills that SkillPresentation.Usable returns become rows, and their order fixes
        // both the row order and the signature.
        var skills = SkillPresentation.Usable(ch.Snapshot.Skills, ch.Snapshot.Bridge).ToArray();
        // Only skill names enter the signature, so a change of skill ids under the same names does
        // not trigger a rebuild.
        var signature = ch.Account + StringTable.LookupString417() + ch.Guid + StringTable.LookupString418()
            + string.Join(',', skills.Select(s => s.Name));
        if (force || signature != _skillSignature)
        {
            // Runs only on an unforced change, and before the old rows are cleared and the new
            // signature stored.
            if (!force) AdoptSelections(false, false);
            _skillSignature = signature;
            // Stays raised for the whole rebuild and is lowered in the finally block even if a
            // row's setup throws.
            isApplyingDraft = true;
            try
            {
                _automationControls.Clear();
                foreach (var skill in skills)
                {
                    // The Key is lookup 419 followed by the skill id. The hint loop below slices
                    // it from index 7, so that prefix must be exactly seven characters long.
                    var item = new SkillRow
                    {
                        Name = skill.Name, Key = StringTable.LookupString419() + skill.Id, SkillId = skill.Id,
                        Icon = JobIcon(skill.Id), Enabled = skill.CanAuto, MobEnabled = SkillPresentation.IsBasic(skill.Id),
                        Changed = RestartSaveTimer,
                        Edited = OnSkillRowEdited,
                    };
                    // Applies the stored _options to the new row before it joins the collection.
                    SetUp(item, _options);
                    _automationControls.Add(item);
                }
                LayoutAutomationControls();
            }
            finally { isApplyingDraft = false; }
        }
        // Runs on every call, even when the rows were not rebuilt, so hints follow hotkey changes
        // in each snapshot. Only the rows exposed by LayoutAutomationControls are touched.
        foreach (var item in _visibleAutomationControls)
        {
            // With a seven-character prefix followed by "12", this yields slot 12. A suffix that
            // is not an integer makes int.Parse throw.
            var key = int.Parse(item.Key[7..]);
            // A missing bridge or hotkey list leaves hotkey null, so the row gets the no-hotkey
            // hint.
            var hotkey = ch.Snapshot.Bridge?.Hotkeys?.FirstOrDefault(value => value.Slot == key);
            // When a hotkey is bound, the hint names the bound skill from the snapshot. If the
            // skill id is not in the snapshot, it shows lookup 420 followed by the raw id.
            item.Hint = hotkey is not null
                ? item.Name + StringTable.LookupString100() + (ch.Snapshot.Skills.FirstOrDefault(value => value.Id == hotkey.Skill)?.Name ?? StringTable.LookupString420() + hotkey.Skill) : item.Name + StringTable.LookupString421();
        }
        isApplyingDraft = true;
        try
        {
            // Three boxes, keyed by lookups 196, 247 and 248. The party is split on the Kin flag:
            // non-Kin members go to 247 and Kin members to 248, each shown as "[slot] name · level
            // · life/max".
            var selects = new[]
            {
                (StringTable.LookupString196(),
                    ch.Snapshot.Pets?.Select(Pet).ToArray() ?? Array.Empty<string>()),
                (StringTable.LookupString247(), (ch.Snapshot.Bridge?.Party ?? Array.Empty<BridgePartyMember>()).Where(member => !member.Kin).Select(member => $"[{member.Slot}] {member.Name} · {member.Level} · {member.Life}/{member.MaxLife}").ToArray()),
                (StringTable.LookupString248(), (ch.Snapshot.Bridge?.Party ?? Array.Empty<BridgePartyMember>()).Where(member => member.Kin).Select(member => $"[{member.Slot}] {member.Name} · {member.Level} · {member.Life}/{member.MaxLife}").ToArray()),
            };
            foreach (var (key, values) in selects)
            {
                var show = (ComboBox)controlsByKey[key];
                // Falls back to lookup 78 when no option is stored under the key.
                var current = _options.GetValueOrDefault(key, StringTable.LookupString78());
                if (key == StringTable.LookupString196())
                {
                    // For the pet box, the stored option under lookup 422 starts with a pet id and
                    // the middot separator. The first pet matching that prefix replaces current
                    // with its display text.
                    var petKey = _options.GetValueOrDefault(StringTable.LookupString422(), StringTable.LookupString78());
                    var selectedPet = (ch.Snapshot.Pets ?? new List<PetChoice>()).FirstOrDefault(item => petKey.StartsWith(item.Id + OptionKeySeparators.Middot, StringComparison.Ordinal));
                    if (selectedPet is not null) current = Pet(selectedPet);
                }
                // The party boxes always list lookups 78 and 423 first, then the members, then
                // current. Distinct keeps first occurrences, so current is always selectable even
                // after that member leaves. The pet box uses the pet list alone.
                show.ItemsSource = key == StringTable.LookupString247() || key == StringTable.LookupString248()
                    ? new[] { StringTable.LookupString78(), StringTable.LookupString423() }.Concat(values).Concat(new[] { current }).Distinct().ToArray()
                    : values;
                show.SelectedItem = current;
            }
        }
        finally { isApplyingDraft = false; }
    }
    /// <summary>
    /// Blinks the tab header while there are no rows and the tab is not selected. Work happens only
    /// when that state differs from the cached _squadExperimentMissing.
    /// </summary>
    void UpdateTabHighlight()
    {
        var tab = _experimentTab; if (tab is null) return;
        var missing = Rows.Count == 0 && !tab.IsSelected;
        if (missing == _squadExperimentMissing) return;
        // ApplyTemplate makes the template parts available before looking up the header by lookup
        // 424. If no Border is found, the cache stays unchanged, so the next call tries again.
        tab.ApplyTemplate(); if (tab.Template?.FindName(StringTable.LookupString424(), tab) is not Border header) return;
        _squadExperimentMissing = missing;
        // Clearing the local value drops the animated brush and restores whatever background the
        // template or style gives.
        if (!missing) { header.ClearValue(Border.BackgroundProperty); return; }
        var background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
        header.Background = background;
        // Discrete keyframes hold white from 0 to 500 ms and orange (255, 152, 0) from 500 ms to
        // the end of each one-second cycle, so the header flips colour every half second, forever.
        var animation = new ColorAnimationUsingKeyFrames { Duration = TimeSpan.FromSeconds(1), RepeatBehavior = RepeatBehavior.Forever };
        animation.KeyFrames.Add(new DiscreteColorKeyFrame(System.Windows.Media.Colors.White, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        animation.KeyFrames.Add(new DiscreteColorKeyFrame(System.Windows.Media.Color.FromRgb(255, 152, 0), KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))));
        background.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, animation);
    }
    void UpdateSelectionVisibility()
    {
        var selectedRole = _table.SelectedItem as CharacterRow;
        // The team controls show only when the selected row has a non-empty account that passes
        // IsVipAccount.
        var visible = selectedRole is { Account.Length: > 0 } && IsVipAccount(selectedRole.Account) ? Visibility.Visible : Visibility.Collapsed;
        foreach (var item in _teamRequestControls)
            if (item.Visibility != visible) item.Visibility = visible;
    }
    void RefreshHeaders()
    {
        if (!isDraftEnabled) return;
        UpdateTabHighlight();
        UpdateSelectionVisibility();
        // NaN resets the table to automatic height after the row count changed.
        _table.Height = double.NaN;
        // The first column header and the sessions tab tag both embed the current row count
        // between two lookup strings.
        _table.Columns[0].Header = StringTable.LookupString425() + Rows.Count + StringTable.LookupString142();
        _sessionsTab.Tag = StringTable.LookupString426() + Rows.Count + StringTable.LookupString142();
        UpdateWindowTitle();
    }
    void SyncPanelLayout()
    {
        if (!isDraftEnabled) return;
        // IsChecked is nullable, so an indeterminate toggle counts as narrow.
        var wide = _jobsToggle.IsChecked == true;
        _jobsRail.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
        // Wide mode shows a 250-pixel rail and a 6-pixel second shell column. Narrow mode
        // collapses both to zero.
        _jobsColumn.Width = new GridLength(wide ? 250 : 0);
        _shell.ColumnDefinitions[1].Width = new GridLength(wide ? 6 : 0);
        _table.Height = double.NaN;
    }
    /// <summary>
    /// first is the settings tab index to select. A second call while the window is open only
    /// activates it and switches tabs.
    /// </summary>
    void OpenSettingsWindow(int first = 0)
    {
        if (_console is null) return;
        if (_floatingConsole is not null) { _floatingConsole.Activate(); _tabs.SelectedIndex = first; return; }
        // The console must leave its current parent before it can become the new window's Content,
        // since a WPF element has only one logical parent.
        Detach(_console);
        _console.Visibility = Visibility.Visible;
        _console.Margin = new Thickness(8);
        _console.Padding = new Thickness(10);
        _tabs.SelectedIndex = first;
        _floatingConsole = new Window
        {
            Title = StringTable.LookupString427(), Owner = this, Width = 850, Height = 670, MinWidth = 650, MinHeight = 500,
            Content = _console, WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = FindBrush(StringTable.LookupString80()), Foreground = Foreground, FontFamily = FontFamily, FontSize = 12,
        };
        // ReattachTools runs when the floating window closes.
        _floatingConsole.Closed += ReattachTools;
        _floatingConsole.Show();
    }
    /// <summary>
    /// Builds one level of items from _menuActions[group] and recurses for labels that are
    /// themselves group keys. The branch order decides each label's role: separator, nested group,
    /// remove (groups 428/429), switch (six groups), reset, and otherwise copy.
    /// </summary>
    void BuildSubmenu(MenuItem parent, string group)
    {
        foreach (var label in _menuActions[group])
        {
            if (label == StringTable.LookupString118()) { parent.Items.Add(CreateSeparator()); continue; }
            var item = new MenuItem { Header = label };
            if (_menuActions.ContainsKey(label))
            {
                BuildSubmenu(item, label);
                AttachSubmenuTimers(item);
            }
            else if ((group == StringTable.LookupString428() || group == StringTable.LookupString429()) && IsRemovable(label))
            {
                item.Click += (_, _) => RemoveMenuEntry(group, label);
                item.ToolTip = GetTooltipText(StringTable.LookupString430(), label);
            }
            else if (group == StringTable.LookupString431() || group == StringTable.LookupString146() || group == StringTable.LookupString432()
                || group == StringTable.LookupString433() || group == StringTable.LookupString434() || group == StringTable.LookupString435())
            {
                item.Click += (_, _) => SwitchMenuEntry(group, label);
                // The group's tooltip comes from the group 436 table. Groups 432 and 433 then
                // override it with text built from the label, with a fixed text for label 437.
                var tip = GetTooltipText(StringTable.LookupString436(), group);
                if (tip is not null) item.ToolTip = tip;
                if (group == StringTable.LookupString432() || group == StringTable.LookupString433())
                    item.ToolTip = label == StringTable.LookupString437()
                        ? StringTable.LookupString440()
                        : StringTable.LookupString438() + label + StringTable.LookupString439();
            }
            else if (IsResetEntry(group, label))
            {
                item.Click += (_, _) => ResetMenuEntry(group, label);
                // Label 443 maps to 446, label 441 to 445, and the remaining reset label 442 to
                // 444.
                item.ToolTip = label == StringTable.LookupString443()
                    ? StringTable.LookupString446() : label == StringTable.LookupString441()
                    ? StringTable.LookupString445() : StringTable.LookupString444();
            }
            else item.Click += (_, _) => CopyMenuEntry(group, label);
            parent.Items.Add(item);
        }
        // Added after the loop, so the update item always ends group 146's submenu.
        if (group == StringTable.LookupString146()) AddUpdateMenuItem(parent);
    }
    /// <summary>The labels 441, 442 and 443 of group 436 reset their option (ResetMenuEntry), in a submenu or as a root's leaves.</summary>
    static bool IsResetEntry(string group, string label) => group == StringTable.LookupString436()
        && (label == StringTable.LookupString441() || label == StringTable.LookupString442() || label == StringTable.LookupString443());
    /// <summary>
    /// Root 394 keeps its entries in a ContextMenu opened on click instead of in Items. Other roots
    /// get leaves whose role depends on the root name and label, in the order tested below.
    /// </summary>
    Menu BuildMenu()
    {
        var menu = new Menu();
        foreach (var (name, roots) in _menus)
        {
            var title = new TextBlock
            {
                Text = name == StringTable.LookupString436() ? StringTable.LookupString478() : name == StringTable.LookupString124() ? StringTable.LookupString479() : name,
                Width = 70, TextAlignment = TextAlignment.Center,
            };
            var root = new MenuItem { Header = title, Tag = name, Padding = new Thickness(0, 3, 0, 3) };
            // Declared per root, so the ??= below attaches at most one SubmenuOpened handler to
            // each root, however many labels match.
            RoutedEventHandler? refreshRoot = null;
            if (name == StringTable.LookupString394())
            {
                root.ContextMenu = BuildContextMenu(root, roots.Select(item => item.Label));
                root.Click += OpenPerformanceMenu;
                AttachContextMenuTimers(root);
                menu.Items.Add(root);
            }
            else
            {
                foreach (var item in roots)
                {
                    if (item.Label == StringTable.LookupString118()) { root.Items.Add(CreateSeparator()); continue; }
                    var leaf = new MenuItem { Header = item.Label, FontWeight = item.Bold ? FontWeights.Bold : FontWeights.Normal };
                    if (name == StringTable.LookupString124() && item.Label == StringTable.LookupString125())
                    {
                        leaf.ToolTip = StringTable.LookupString480();
                        leaf.Click += OnOpenSettingsClick;
                    }
                    else if (name == StringTable.LookupString124())
                    {
                        leaf.IsCheckable = true;
                        if (item.Label.StartsWith(StringTable.LookupString406(), StringComparison.Ordinal))
                            root.SubmenuOpened += refreshRoot ??= (_, _) => RefreshQuickActions(root);
                        leaf.Click += (_, _) => ToggleQuickAction(leaf, item.Label);
                    }
                    else if (item.Label == StringTable.LookupString481())
                    {
                        // The initial check state mirrors _config.TrimGameMemory.
                        leaf.IsCheckable = true; leaf.IsChecked = _config.TrimGameMemory;
                        leaf.ToolTip = StringTable.LookupString482();
                        leaf.Click += OnTrimGameMemoryClick;
                    }
                    else if (item.Children && _menuActions.ContainsKey(item.Label)) { BuildSubmenu(leaf, item.Label); AttachSubmenuTimers(leaf); }
                    else if (item.Children)
                    {
                        // A Children entry without its own action group gets one child item:
                        // header 484 for label 431, 483 otherwise.
                        var backup = new MenuItem { Header = item.Label == StringTable.LookupString431() ? StringTable.LookupString484() : StringTable.LookupString483() };
                        backup.Click += (_, _) => HandleLabelClick(item.Label); leaf.Items.Add(backup); AttachSubmenuTimers(leaf);
                    }
                    else if (IsResetEntry(name, item.Label)) leaf.Click += (_, _) => ResetMenuEntry(name, item.Label);
                    else
                    {
                        leaf.Click += (_, _) => HandleMenuAction(item.Label);
                        var tip = GetTooltipText(name, item.Label);
                        if (tip is not null) leaf.ToolTip = tip;
                    }
                    root.Items.Add(leaf);
                }
                AttachContextMenuTimers(root);
                menu.Items.Add(root);
            }
        }
        foreach (var root in menu.Items.OfType<MenuItem>())
            AttachMenuHandlers((ItemsControl?)root.ContextMenu ?? root);
        ApplyMenuStyle(menu, StringTable.LookupString78());
        // Opens the context menu only when the click starts on the root, on its title TextBlock,
        // or on a TextBlock nested in a TextBlock under the root tagged 394. It marks the event
        // handled.
        void OpenPerformanceMenu(object sender, RoutedEventArgs e)
        {
            var root = (MenuItem)sender;
            if (ReferenceEquals(e.OriginalSource, root) || ReferenceEquals(e.OriginalSource, root.Header as TextBlock)
                || e.OriginalSource is TextBlock { Parent: TextBlock { Parent: MenuItem { Tag: string tag } } } && tag == StringTable.LookupString394())
            { root.ContextMenu.PlacementTarget = root; root.ContextMenu.IsOpen = true; e.Handled = true; }
        }
        return menu;
    }
    /// <summary>
    /// Returns whether clicked is this item or lies below it, and sets IsChecked to that on every
    /// non-checkable MenuItem. The non-short-circuit | visits all children, so other branches are
    /// cleared. For a click on C under B under A, A, B and C are checked and their siblings
    /// unchecked.
    /// </summary>
    static bool UpdateCheckedState(ItemsControl parent, MenuItem clicked)
    {
        var found = ReferenceEquals(parent, clicked);
        foreach (var child in parent.Items.OfType<MenuItem>())
            found = UpdateCheckedState(child, clicked) | found;
        if (parent is MenuItem { IsCheckable: false } item) item.IsChecked = found;
        return found;
    }
    static void AttachMenuHandlers(ItemsControl host)
    {
        // Checkable items are skipped, so their own toggle state is left alone. A click bubbles
        // to the ancestors' handlers too; only the clicked item's own one marks the path.
        var items = EnumerateMenuItems(host).Where(item => !item.IsCheckable).ToArray();
        foreach (var item in items)
            item.Click += (_, e) => { if (ReferenceEquals(e.OriginalSource, item)) UpdateCheckedState(host, item); };
    }
    /// <summary>
    /// Returns null when no text applies, and callers then leave the tooltip unset. Group 430
    /// tries, in order, KnownActions, labels 450 and 451, then ActionTimings, using the timing's
    /// fourth element. Actions starting with 454 are shown lowercased after lookup 455.
    /// </summary>
    static string? GetTooltipText(string group, string action)
    {
        if (group == StringTable.LookupString447()) return StringTable.LookupString448() + action + StringTable.LookupString449();
        if (group == StringTable.LookupString430())
            return KnownActions.ContainsKey(action)
                ? StringTable.LookupString459() + action + StringTable.LookupString460() : action == StringTable.LookupString450()
                ? StringTable.LookupString458() : action == StringTable.LookupString451()
                ? StringTable.LookupString457() : ActionTimings.TryGetValue(action, out var timing)
                ? StringTable.LookupString452() + timing.Item4 + StringTable.LookupString453()
                    + (action.StartsWith(StringTable.LookupString454(), StringComparison.Ordinal) ? StringTable.LookupString455() + action.ToLowerInvariant() : action)
                    + StringTable.LookupString456()
                : null;
        // Past this point only group 436 has per-label texts.
        if (group != StringTable.LookupString436()) return null;
        if (action == StringTable.LookupString443()) return StringTable.LookupString467();
        if (action == StringTable.LookupString441()) return StringTable.LookupString468();
        if (action == StringTable.LookupString442()) return StringTable.LookupString469();
        if (action == StringTable.LookupString434()) return StringTable.LookupString470();
        if (action == StringTable.LookupString461()) return StringTable.LookupString471();
        if (action == StringTable.LookupString462()) return StringTable.LookupString472();
        if (action == StringTable.LookupString463()) return StringTable.LookupString473();
        if (action == StringTable.LookupString464()) return StringTable.LookupString474();
        if (action == StringTable.LookupString465()) return StringTable.LookupString475();
        if (action == StringTable.LookupString466()) return StringTable.LookupString476();
        if (action == StringTable.LookupString435()) return StringTable.LookupString477();
        return null;
    }
    /// <summary>
    /// The separator is a single 1-pixel light grey Border indented 25 pixels on the left. It is
    /// not hit-test visible, so clicks do not land on it.
    /// </summary>
    static Separator CreateSeparator()
    {
        var separator = new FrameworkElementFactory(typeof(Border));
        separator.SetValue(Border.BackgroundProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 220)));
        separator.SetValue(HeightProperty, 1d);
        separator.SetValue(MarginProperty, new Thickness(25, 3, 4, 3));
        separator.SetValue(SnapsToDevicePixelsProperty, true);
        return new Separator { Template = new ControlTemplate(typeof(Separator)) { VisualTree = separator }, IsHitTestVisible = false };
    }
}
