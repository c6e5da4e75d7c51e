using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenriNor.App.Protocol;
using FenriNor.Core;
using Microsoft.Win32;
using Resources;

namespace FenriNor.App;

/// <summary>Layout helpers, row search and drag, the skill panel, settings and drafts, and the bug-report controls.</summary>
public partial class MainWindow
{
    /// <summary>
    /// The constructor's first step. The drafts layout is on, so controls load from and save to the
    /// drafts and the skill panel follows the selection. The settings tab gets the team boxes the
    /// schedules read and the classic options (BuildSettingsContent later moves that tab's content
    /// into its Expander); the schedule card goes into the jobs rail, the profile list into the
    /// preview host, and the classic search panel takes the sign-in inputs' place in the account tab;
    /// the first tab's panel list names what stays in that tab.
    /// </summary>
    void BuildSettingsPages()
    {
        isDraftEnabled = true;
        var settingsPage = (Panel)targetTab.Content;
        settingsPage.Children.Add(CreateListEditor(Texts.ScheduleTeam, Texts.ScheduleTeamTip, MainControlKind.Members));
        settingsPage.Children.Add(CreateListEditor(Texts.ScheduleTeam, Texts.ScheduleTeamTip, MainControlKind.Pairs));
        settingsPage.Children.Add(BuildOptionsPanel());
        _jobsRail.Child = BuildScheduleCard();
        previewHost.Content = BuildProfileList();
        var at = LoginPanel.Children.IndexOf(AccountIdentity);
        foreach (var element in new FrameworkElement[] { list, accountInput, classicPasswordInput, loginButton }) Detach(element);
        LoginPanel.Children.Insert(at, BuildSearchPanel());
        // The first tab's panel list names the panels that tab holds (PreviewClassicPanel selects one).
        tabPanelList.ItemsSource = ((Panel)_experimentTab.Content).Children.OfType<FrameworkElement>().Where(panel => panel != tabPanelList).Select(panel => panel.Name).ToArray();
        // The classic list shows the accounts (RefreshAccountLists refills it); its cells are not edited.
        list.IsReadOnly = true;
        if (!isPreview)
            foreach (var (key, value) in DraftStore.LoadDraftSettings(draftFolder, draftFile)) currentDraftValues.TryAdd(key, value);
        // The skill panel: the selected character's skill rows and its pet and party boxes (RefreshCharacter).
        foreach (var (key, combo) in new[] { (StringTable.LookupString196(), petCombo), (StringTable.LookupString247(), partyCombo), (StringTable.LookupString248(), kinCombo) }) RegisterControl(key, combo);
        // The chosen pet is kept under the key RefreshCharacter restores it from too.
        petCombo.SelectionChanged += (_, _) => { if (!isApplyingDraft && petCombo.SelectedItem is string pet) currentDraftValues[StringTable.LookupString422()] = pet; };
        skillGrid.ItemsSource = _skill_rows;
        // Edits save 350 ms after the last one and then reach the selected characters' runs.
        saveTimer.Tick += (_, _) => SaveOptions(true, false);
        ApplyOptions.Click += (_, _) => RunApplyOptions();
        modeSelector.SelectionChanged += (_, e) => { if (ReferenceEquals(e.Source, modeSelector)) ApplyModeSettings(); };
        _jobsToggle.Click += (_, _) => SyncPanelLayout();
        ait.Click += async (_, _) => await SubmitSupportReportAsync();
        // The add button's template is a table entry; one that does not parse leaves the image panel empty.
        try { RebuildThumbnails(); } catch (System.Windows.Markup.XamlParseException) { }
    }

    // Grid placement. Rows and columns missing for a cell are added as Auto, so a card grows with its content.
    static void Add(Grid grid, UIElement element, int row, int column, int rowSpan, int columnSpan)
    {
        while (grid.RowDefinitions.Count < row + rowSpan) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        while (grid.ColumnDefinitions.Count < column + columnSpan) grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        Grid.SetRow(element, row); Grid.SetColumn(element, column); Grid.SetRowSpan(element, rowSpan); Grid.SetColumnSpan(element, columnSpan);
        grid.Children.Add(element);
    }

    static FrameworkElement Child(Grid grid, FrameworkElement element, int row, int column, int rowSpan, int columnSpan) { Add(grid, element, row, column, rowSpan, columnSpan); return element; }

    static FrameworkElement AddToGrid(Grid grid, FrameworkElement element, int row, int column, int columnSpan, int rowSpan) => Child(grid, element, row, column, rowSpan, columnSpan);

    static FrameworkElement Cell(Grid grid, FrameworkElement element, int row, int column) => Child(grid, element, row, column, 1, 1);

    /// <summary>A grid from comma-separated row and column sizes such as "Auto,*,2*,24".</summary>
    static Grid CreateGrid(string rows, string columns)
    {
        var grid = new Grid();
        var sizes = new GridLengthConverter();
        foreach (var size in rows.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            grid.RowDefinitions.Add(new() { Height = (GridLength)sizes.ConvertFromInvariantString(size)! });
        foreach (var size in columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            grid.ColumnDefinitions.Add(new() { Width = (GridLength)sizes.ConvertFromInvariantString(size)! });
        return grid;
    }

    static TextBlock Text(string text) => new() { Text = text, VerticalAlignment = VerticalAlignment.Center };

    static TextBlock Label(string text) => new() { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) };

    Button Button(string text, RoutedEventHandler? click = null)
    {
        var button = new Button { Content = text, Padding = new Thickness(8, 1, 8, 1), VerticalAlignment = VerticalAlignment.Center };
        if (click is not null) button.Click += click;
        return button;
    }

    /// <summary>A card the caller fills cell by cell; the tip explains it and the title names it for screen readers.</summary>
    static Grid SettingsCard(string title, string tip)
    {
        var card = new Grid { ToolTip = tip, Margin = new Thickness(0, 0, 0, 6) };
        System.Windows.Automation.AutomationProperties.SetName(card, title);
        return card;
    }

    static Border ClassicFrame() => new() { BorderBrush = new SolidColorBrush(Color.FromRgb(197, 197, 197)), BorderThickness = new Thickness(1), Background = Brushes.White };

    /// <summary>Check boxes tagged with their ids; they answer to check all and uncheck all.</summary>
    GroupBox CheckBoxGroupSection(string title, string tip, (int Id, string Label, bool Checked)[] items)
    {
        var panel = new StackPanel();
        foreach (var (id, label, isChecked) in items)
        {
            var box = new CheckBox { Content = label, IsChecked = isChecked, Tag = id, Margin = new Thickness(0, 2, 0, 2) };
            settingChecks.Add(box);
            panel.Children.Add(box);
        }
        return new GroupBox { Header = title, ToolTip = tip, Content = panel };
    }

    /// <summary>A multi-line box registered under the setting key, one list entry per line.</summary>
    FrameworkElement CreateListEditor(string title, string tip, string key)
    {
        var editor = CreateTextBox(key, title);
        editor.AcceptsReturn = true;
        editor.AcceptsTab = true;
        editor.MaxLength = 0;
        editor.MinHeight = 60;
        editor.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        if (tip.Length > 0) editor.ToolTip = tip;
        return editor;
    }

    static ScrollViewer CreateScrollViewer(UIElement content) => new() { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };

    /// <summary>A read-only list grid; a width below 0 makes a star column. Its columns bind in order to ScheduleRow.Time and ScheduleRow.Activity.</summary>
    static DataGrid CreateListGrid((string Header, string Tip, double Width)[] columns)
    {
        var grid = NewListGrid();
        string[] paths = [nameof(ScheduleRow.Time), nameof(ScheduleRow.Activity)];
        for (var i = 0; i < columns.Length; i++)
            grid.Columns.Add(new DataGridTextColumn { Header = new TextBlock { Text = columns[i].Header, ToolTip = columns[i].Tip }, Binding = new Binding(paths[i]), Width = ColumnWidth(columns[i].Width) });
        return grid;
    }

    static DataGrid MakeScanList((string Header, string Binding, double Width)[] columns)
    {
        var grid = NewListGrid();
        foreach (var (header, binding, width) in columns) grid.Columns.Add(new DataGridTextColumn { Header = header, Binding = new Binding(binding), Width = ColumnWidth(width) });
        return grid;
    }

    static DataGrid NewListGrid() => new() { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, CanUserDeleteRows = false, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 20 };

    static DataGridLength ColumnWidth(double width) => width < 0 ? new DataGridLength(1, DataGridLengthUnitType.Star) : new DataGridLength(width);

    /// <summary>
    /// The schedule action column: the activity text, and while editing an action combo and, for
    /// actions with modes, a mode combo, both bound two-way to the ScheduleRow.
    /// </summary>
    static DataGridColumn ComboColumn(string header, string tip, string hint, double width)
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(nameof(ScheduleRow.Activity)));
        text.SetBinding(ToolTipProperty, new Binding(nameof(ScheduleRow.Activity)));
        text.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
        var editor = new FrameworkElementFactory(typeof(StackPanel));
        editor.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        editor.SetValue(ToolTipProperty, hint);
        foreach (var (items, selected, visibility) in new[] { (nameof(ScheduleRow.Actions), nameof(ScheduleRow.Action), (string?)null), (nameof(ScheduleRow.Modes), nameof(ScheduleRow.Mode), nameof(ScheduleRow.ModeVisibility)) })
        {
            var combo = new FrameworkElementFactory(typeof(ComboBox));
            combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items));
            combo.SetBinding(Selector.SelectedItemProperty, new Binding(selected) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            if (visibility is not null) combo.SetBinding(VisibilityProperty, new Binding(visibility));
            editor.AppendChild(combo);
        }
        return new DataGridTemplateColumn
        {
            Header = new TextBlock { Text = header, ToolTip = tip }, Width = ColumnWidth(width),
            CellTemplate = new DataTemplate { VisualTree = text }, CellEditingTemplate = new DataTemplate { VisualTree = editor }
        };
    }

    static void DisableColumnResize(DataGrid grid)
    {
        grid.CanUserResizeColumns = false;
        foreach (var column in grid.Columns) column.CanUserResize = false;
    }

    /// <summary>Long lists scroll inside a bounded drop-down.</summary>
    static void ConfigureDropdownScroll(ComboBox combo)
    {
        combo.MaxDropDownHeight = 260;
        ScrollViewer.SetVerticalScrollBarVisibility(combo, ScrollBarVisibility.Auto);
        ScrollViewer.SetCanContentScroll(combo, true);
    }

    /// <summary>Once opened, the combo keeps at least that width, so a shorter selection does not shrink it.</summary>
    static void StableDropDownWidth(ComboBox combo) => combo.DropDownOpened += (_, _) => combo.MinWidth = Math.Max(combo.MinWidth, combo.ActualWidth);

    static Style WideDropDownItemStyle(Style? baseStyle) => new(typeof(ComboBoxItem), baseStyle) { Setters = { new Setter(MinWidthProperty, 160d) } };

    static void MakePlainScheduleListScrollBar(DataGrid grid) =>
        grid.Resources[typeof(ScrollBar)] = new Style(typeof(ScrollBar)) { Setters = { new Setter(Control.BackgroundProperty, Brushes.Transparent), new Setter(Control.BorderThicknessProperty, new Thickness(0)) } };

    static void ApplyClassicStyle(Control control)
    {
        control.FontSize = 12;
        control.BorderBrush = new SolidColorBrush(Color.FromRgb(197, 197, 197));
        control.BorderThickness = new Thickness(1);
    }

    /// <summary>Marks a label or control of a flagged setting.</summary>
    static void ApplyErrorStyle(FrameworkElement element)
    {
        if (element is TextBlock text) text.Foreground = Brushes.Firebrick;
        else if (element is Control control) control.Foreground = Brushes.Firebrick;
    }

    /// <summary>Advanced keys (the shared store's) are the flagged ones.</summary>
    static bool IsKnownLabel(string key) => IsAdvancedKey(key);

    Brush? FindBrush(string key) => FindResource(key) as Brush;

    void ApplyMenuStyle(Menu menu, string key)
    {
        if (TryFindResource(key) is Style style) menu.Style = style;
        menu.FontFamily = FontFamily;
    }

    /// <summary>The top-level items of the windows' main menus.</summary>
    static List<MenuItem> RootMenuItems() => [.. Application.Current.Windows.OfType<MainWindow>().SelectMany(window => window.mainMenu.Items.OfType<MenuItem>())];

    static void AddMenuItem(ContextMenu menu, string header, RoutedEventHandler click)
    {
        var item = new MenuItem { Header = header };
        item.Click += click;
        menu.Items.Add(item);
    }

    static void Detach(FrameworkElement element)
    {
        switch (element.Parent)
        {
            case Panel panel: panel.Children.Remove(element); break;
            case ContentControl host: host.Content = null; break;
            case Decorator decorator: decorator.Child = null; break;
        }
    }

    /// <summary>The floating settings window closed: the console goes back into the first column of the shell.</summary>
    void ReattachTools(object? sender, EventArgs e)
    {
        if (sender is Window window) window.Content = null;
        _floatingConsole = null;
        _console.Margin = _console.Padding = new Thickness(0);
        _shell.Children.Insert(0, _console);
    }

    /// <summary>Drag reorder for a grid: rows picked by their drag handle move as one block onto the row they are dropped on.</summary>
    void AttachRowDrag(DataGrid grid, Func<object, string?> key, Action<string[], string, bool> drop)
    {
        var handler = new DataGridDragHandler { Grid = grid, KeySelector = item => key(item) ?? StringTable.aN(), Owner = this, DropCallback = drop };
        grid.AllowDrop = true;
        grid.PreviewMouseLeftButtonDown += handler.OnPreviewMouseDown;
        grid.PreviewMouseLeftButtonUp += handler.ResetDragOnMouseUp;
        grid.MouseMove += handler.OnMouseMoveStartDrag;
        grid.MouseLeave += handler.ResetDragOnMouseLeave;
        grid.LostMouseCapture += handler.ResetDragOnLostMouseCapture;
        grid.LostKeyboardFocus += handler.ResetDragOnLostFocus;
        grid.QueryContinueDrag += handler.OnQueryContinueDrag;
        grid.DragOver += handler.OnDragOver;
        grid.Drop += handler.OnDrop;
    }

    /// <summary>The classic account list's drop: the known accounts take the new order, which is saved.</summary>
    void ApplyRowAction(string[] keys, string target, bool after)
    {
        settings.KnownAccounts = [.. RosterOrder.Move(RosterOrder.Merge(settings.KnownAccounts, list.Items.OfType<AccountRow>().Select(row => row.Account)), keys, target, after)];
        if (_persist) _store.SaveSettings(settings);
        RefreshAccountLists();
    }

    /// <summary>A press on an element tagged as drag handle, or inside one, up to its row.</summary>
    static bool IsRowDragOrigin(DependencyObject? source)
    {
        for (var current = source; current is not null and not DataGridRow; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            if (current is FrameworkElement { Tag: string tag } && tag == StringTable.DragHandleTag()) return true;
        return false;
    }

    static string GetRowKey(CharacterRow row) => row.Name;

    /// <summary>The selected character's squad and pet boxes are usable only when it has a party or pets.</summary>
    void UpdateSquadAndPetPanels()
    {
        var snapshot = (_table.SelectedItem as CharacterRow)?.Snapshot;
        foreach (var (key, usable) in new[] { (StringTable.LookupString196(), snapshot?.Pets is { Count: > 0 }), (StringTable.LookupString247(), snapshot?.Bridge?.Party is { Length: > 0 }), (StringTable.LookupString248(), snapshot?.Bridge?.Party is { Length: > 0 }) })
            if (controlsByKey.TryGetValue(key, out var control)) control.IsEnabled = usable;
    }

    /// <summary>The visible skill rows are laid out again from the built ones.</summary>
    void RefreshSkillPanel() => LayoutAutomationControls();

    /// <summary>A forced refresh redraws the character rows, so their health and mana show at once.</summary>
    void RenderPower() => CharacterGrid.Items.Refresh();

    /// <summary>Keeps the shown skill rows' choices in the options before the rows are rebuilt.</summary>
    void AdoptSelections(bool save, bool apply)
    {
        foreach (var row in _visibleAutomationControls) OnSkillRowEdited(row, string.Empty);
        if (save) SaveOptions(apply, true);
    }

    ImageSource? JobIcon(int skillId)
    {
        // The catalog loads in the background once per client folder; rows built before it arrives get their icons then.
        var root = settings.ClientRoot;
        if (root.Length > 0 && root != skillIconPath)
        {
            skillIconPath = root;
            skillIconCatalog = null;
            _icon_cache.Clear();
            _thumbnails.Clear();
            var loader = new SkillIconLoader { Path = root, Window = this };
            Task.Run(loader.LoadCatalog).ContinueWith(loader.OnCatalogLoaded, TaskScheduler.FromCurrentSynchronizationContext());
        }
        return GetSkillIcon(skillId);
    }

    /// <summary>The skill's region cut from its atlas; null without a catalog, a region or a decodable atlas.</summary>
    ImageSource? GetSkillIcon(int skillId)
    {
        if (_thumbnails.TryGetValue(skillId, out var cached)) return cached;
        if (skillIconCatalog?.Find(skillId) is not { } icon) return null;
        if (!_icon_cache.TryGetValue(icon.Texture, out var atlas))
        {
            try { atlas = skillIconCatalog.Texture(icon.Texture) is { } bytes ? BitmapFrame.Create(new MemoryStream(bytes), BitmapCreateOptions.None, BitmapCacheOption.OnLoad) : null; }
            catch (Exception error) when (error is NotSupportedException or FileFormatException or ArgumentException) { atlas = null; }
            _icon_cache[icon.Texture] = atlas!;
        }
        if (atlas is null || icon.X + icon.Width > atlas.PixelWidth || icon.Y + icon.Height > atlas.PixelHeight) return null;
        var image = new CroppedBitmap(atlas, new Int32Rect(icon.X, icon.Y, icon.Width, icon.Height));
        image.Freeze();
        return _thumbnails[skillId] = image;
    }

    /// <summary>A skill row's flags and delay live in the options under its key plus the field name.</summary>
    static void SetUp(SkillRow row, Dictionary<string, string> options)
    {
        bool Flag(string field, bool value) => options.TryGetValue(row.Key + field, out var text) && bool.TryParse(text, out var flag) ? flag : value;
        row.Enabled = Flag(nameof(SkillRow.Enabled), row.Enabled);
        row.PvpEnabled = Flag(nameof(SkillRow.PvpEnabled), row.PvpEnabled);
        row.MobEnabled = Flag(nameof(SkillRow.MobEnabled), row.MobEnabled);
        row.Delay = options.GetValueOrDefault(row.Key + nameof(SkillRow.Delay), row.Delay);
    }

    /// <summary>
    /// The skill panel's choices saved for the row's character, read as RefreshCharacter fills its
    /// rows: the usable skills whose auto flag is on, with their target flags (monsters 1, players 2)
    /// and delay in milliseconds.
    /// </summary>
    PlayOptions SavedChoices(CharacterRow row)
    {
        var drafts = DraftStore.LoadDraftSettings(StringTable.CharacterDraftPrefix() + row.Account, row.Guid);
        var skills = new List<FenriNor.Core.Protocol.PlaySkill>();
        foreach (var skill in SkillPresentation.Usable(row.Snapshot.Skills, row.Snapshot.Bridge))
        {
            var item = new SkillRow { Key = StringTable.LookupString419() + skill.Id, SkillId = skill.Id, Enabled = skill.CanAuto, MobEnabled = SkillPresentation.IsBasic(skill.Id) };
            SetUp(item, drafts);
            if (item.Enabled) skills.Add(new(skill.Id, (item.MobEnabled ? 1 : 0) | (item.PvpEnabled ? 2 : 0), int.TryParse(item.Delay, out var delay) ? delay : 0));
        }
        return new PlayOptions { Skills = skills };
    }

    /// <summary>An edit goes into the options; rows being built or filled from them are not written back.</summary>
    void OnSkillRowEdited(SkillRow row, string property)
    {
        if (isApplyingDraft) return;
        _options[row.Key + nameof(SkillRow.Enabled)] = row.Enabled.ToString();
        _options[row.Key + nameof(SkillRow.PvpEnabled)] = row.PvpEnabled.ToString();
        _options[row.Key + nameof(SkillRow.MobEnabled)] = row.MobEnabled.ToString();
        _options[row.Key + nameof(SkillRow.Delay)] = row.Delay;
        hasChanges = true;
        RestartSaveTimer();
    }

    void LayoutAutomationControls()
    {
        _skill_rows.Clear();
        foreach (var row in _automationControls) _skill_rows.Add(row);
    }

    /// <summary>The saved pet key: the pet's id, a middot and its name.</summary>
    static string Pet(PetChoice pet) => pet.Id + OptionKeySeparators.Middot + pet.Name;

    /// <summary>
    /// A control's change: its value becomes the current draft value (not while a draft is being
    /// applied) and the save timer restarts.
    /// </summary>
    void MarkSettingChanged(string key)
    {
        if (!isApplyingDraft && controlsByKey.TryGetValue(key, out var control)) currentDraftValues[key] = ReadControlValue(control);
        hasChanges = true;
        RestartSaveTimer();
    }

    /// <summary>Reloads every control from the drafts, the way RegisterControl fills it.</summary>
    void RefreshSettings()
    {
        var shared = DraftStore.LoadDraftSettings(StringTable.LookupString188(), StringTable.LookupString189());
        var drafts = DraftStore.LoadDraftSettings(draftFolder, draftFile);
        var applying = isApplyingDraft;
        isApplyingDraft = true;
        try
        {
            foreach (var (key, control) in controlsByKey)
                WriteControlValue(control, (IsAdvancedKey(key) ? shared : drafts).GetValueOrDefault(key, defaultsByKey.GetValueOrDefault(key, string.Empty)));
        }
        finally { isApplyingDraft = applying; }
    }

    /// <summary>
    /// Saves the controls, then the option values that belong to no control (pending changes only,
    /// unless now is set); apply
    /// then hands them to the selected characters' runs without a log line.
    /// </summary>
    void SaveOptions(bool apply, bool now)
    {
        if (isPreview || !now && !hasChanges) return;
        saveTimer.Stop();
        hasChanges = false;
        SaveSettingsFromControls();
        var (folder, file) = GetSelectedAccount();
        var drafts = DraftStore.LoadDraftSettings(folder, file);
        foreach (var (key, value) in currentDraftValues) if (!controlsByKey.ContainsKey(key)) drafts[key] = value;
        DraftStore.SaveDraftSettings(folder, file, drafts);
        if (apply) RunApplyOptionsSilently();
    }

    /// <summary>
    /// The selected characters' (all characters' with all) saved profiles go to their run sessions,
    /// the form's profile (ReadProfileFromForm) to the character it shows, after any pending option
    /// change is saved; log names the characters.
    /// </summary>
    async Task ApplyOptionsAsync(bool all, bool log)
    {
        SaveOptions(false, false);
        var rows = (all ? Rows : CharacterGrid.SelectedItems.OfType<CharacterRow>()).Where(row => row.HasCharacter && _runSessions.ContainsKey(row.Pid)).ToArray();
        foreach (var row in rows)
        {
            await row.OperationGate.WaitAsync(_lifecycle.Token);
            try
            {
                if (!_runSessions.TryGetValue(row.Pid, out var session)) continue;
                session.Profile = SessionProfileFor(row, ReferenceEquals(row, CharacterGrid.SelectedItem) ? ReadProfileFromForm() : _storage.LoadProfile(row.Account, row.Guid));
                session.Controller.Choices = SavedChoices(row);
            }
            finally { row.OperationGate.Release(); }
        }
        if (log) AppendLog(string.Join(StringTable.ListSeparator(), rows.Select(row => row.Name)) + StringTable.AppliedSuffix());
    }

    async Task ApplySettingsAsync(string reason)
    {
        await ApplyOptionsAsync(true, false);
        AppendLog(reason);
    }

    /// <summary>The draft store the window's controls save to.</summary>
    (string Folder, string File) GetSelectedAccount() => (draftFolder, draftFile);

    /// <summary>A list that was cleared holds the none value.</summary>
    bool HasDraftValue(string key) => currentDraftValues.TryGetValue(key, out var value) && value.Length > 0 && value != StringTable.None();

    /// <summary>The live control's text, else the draft value.</summary>
    static string ReadSettingText(string key, ref RowMatrixHolder holder) =>
        holder.Window.controlsByKey.TryGetValue(key, out var control) ? ReadControlValue(control) : holder.Window.currentDraftValues.GetValueOrDefault(key, string.Empty);

    /// <summary>The first field of the first pair whose second field is the row's character name, else none.</summary>
    static string ResolveRowSetting(CharacterRow row, ref RowMatrixHolder holder) =>
        holder.Matrix.FirstOrDefault(new CharacterNameRowFilter { Character = row }.MatchesCharacterName) is { } pair ? DelegateCache.Instance.GetFirstField(pair) : StringTable.None();

    /// <summary>The names of the last characters remembered for the selected row's account, else for the last account.</summary>
    void UpdateLastCharacterText()
    {
        var account = (CharacterGrid.SelectedItem as CharacterRow)?.Account ?? settings.LastAccount;
        selectionInfo?.Text = string.Join(StringTable.ListSeparator(), settings.LastCharacters.Where(pair => pair.Key.StartsWith(account, StringComparison.Ordinal)).Select(pair => System.Text.Json.JsonSerializer.Deserialize<RememberedCharacter>(pair.Value)?.DisplayName));
    }

    /// <summary>The check box adds this program to, or removes it from, the user's Windows start-up programs.</summary>
    void ToggleAutoStartup(object sender, RoutedEventArgs e)
    {
        if (isPreview || !OperatingSystem.IsWindows() || Environment.ProcessPath is not { } program) return;
        using var run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
        var name = Path.GetFileNameWithoutExtension(program);
        if (autoStartupCheck.IsChecked == true) run.SetValue(name, "\"" + program + "\"");
        else run.DeleteValue(name, false);
    }

    /// <summary>The upload's fraction of bytes sent, as a whole percentage.</summary>
    void OnUploadProgress(double value) => aiv.Text = StringTable.ProgressPrefix() + Math.Clamp((int)(value * 100), 0, 100) + StringTable.LookupString621();

    void OnAddImageClick(object sender, RoutedEventArgs e) => PromptForImages();

    /// <summary>
    /// The support ZIP from the window: the file chosen in the save dialog gets SupportBundle.Create's
    /// bundle with the report text and the attached images, then the rows' JSON as one more entry.
    /// </summary>
    async void OnExportSupportClicked(object sender, RoutedEventArgs e)
    {
        var request = new ExportRequest { Dialog = new SaveFileDialog { FileName = SupportBundle.DefaultOutput(), Filter = "ZIP|*.zip" }, Owner = this,
            Executable = Environment.ProcessPath ?? string.Empty, ClientRoot = settings.ClientRoot, Description = ais.Text, Images = [.. attachedImages.Select(image => new SupportImage(image.Name, image.Data))] };
        if (request.Dialog.ShowDialog(this) != true) return;
        aiv.Visibility = Visibility.Visible;
        try
        {
            var job = new ExportJob { Data = ExportRowsAsJson(), Owner = new BugReportDraft { Owner = new ReportData { Path = request.Dialog.FileName, Owner = this } } };
            aiv.Text = (await Task.Run(request.CreateSupportExport)).Path;
            await Task.Run(job.WriteZipEntry);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            aiv.Text = DescribeError(error);
        }
    }

    [DllImport("user32.dll")] static extern nint SendMessage(nint window, int message, nint wParam, nint lParam);

    /// <summary>
    /// Asks the window what is under the point (WM_NCHITTEST: 1 client, 2 caption); a different
    /// answer records the point's name as an error. Every checked point is counted.
    /// </summary>
    static void CheckHitPoint(Point point, int expected, string name, ref PendingItems report, ref ElementHandle layout, ref LineBuffer errors)
    {
        report.CheckCount++;
        var screen = layout.Element.PointToScreen(point);
        if ((int)SendMessage(layout.Handle, 0x84, 0, ((int)screen.Y << 16) | ((int)screen.X & 0xFFFF)) != expected) errors.Names.Add(name);
    }
}
