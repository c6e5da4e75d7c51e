/*
 * Builds the main window's classic-style menus and two side panels: the search and login column
 * with its account grid, and the options column. BuildContextMenu turns labels into items whose
 * clicks go to HandleMenuAction, which either acts on the window or falls back to RunMenuCommand.
 * Hover timers keep a submenu or dropdown open while the pointer stays over its header or popup.
 * The Preview methods act only in preview mode, switching tabs or drawing a mock dropdown on
 * _classicOverlay. The panel builders take existing fields such as accountInput,
 * classicPasswordInput, loginButton and list, restyle them, and wire their events to one shared
 * SearchBoxHandlers object.
 */
using System; using System.Collections.Generic; using System.ComponentModel; using System.Linq; using System.Windows; using System.Windows.Controls; using System.Windows.Controls.Primitives; using System.Windows.Input; using System.Windows.Media; using System.Windows.Shapes; using System.Windows.Threading; using FenriNor.Core; using FenriNor.Runtime; using FenriNor.Runtime.Game; using FenriNor.Runtime.Inventory; using FenriNor.Runtime.Ui; using Resources;

namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Each label becomes one MenuItem. The font is copied from the window so the menu matches it,
    /// and FindResource throws if either style key is missing.
    /// </summary>
    private ContextMenu BuildContextMenu(MenuItem owner, IEnumerable<string> labels)
    {
        var menu = new ContextMenu { Style = (Style)FindResource(StringTable.LookupString485()), ItemContainerStyle = (Style)FindResource(StringTable.LookupString486()), FontFamily = FontFamily, FontSize = FontSize };
        foreach (var label in labels)
        {
            var item = new MenuItem { Header = label };
            // Each foreach iteration has its own label variable, so every item sends
            // HandleMenuAction the text it shows.
            item.Click += (_, _) => HandleMenuAction(label);
            menu.Items.Add(item);
        }
        return menu;
    }

    /// <summary>
    /// The pointer position is taken in the element's own coordinates and tested against the box
    /// from 0,0 to ActualWidth by ActualHeight. For an element 100 by 20, a pointer at (50, 25)
    /// gives false, and a hidden element always gives false.
    /// </summary>
    private static bool IsPointerOver(FrameworkElement element) =>
        element.IsVisible && new Rect(0, 0, element.ActualWidth, element.ActualHeight).Contains(Mouse.GetPosition(element));

    /// <summary>
    /// The search goes down only through submenus that are open. It is true when the pointer is
    /// over the item, over its popup content, or over any open descendant, so a pointer deep in a
    /// nested popup still counts for the root item.
    /// </summary>
    private static bool HasOpenSubmenuUnderPointer(MenuItem item)
    {
        if (IsPointerOver(item)) return true;
        if (!item.IsSubmenuOpen) return false;
        // If the template has no part with this name, or the popup's child is not a
        // FrameworkElement, the check falls through to the child items.
        if (item.Template?.FindName(StringTable.LookupString487(), item) is Popup { Child: FrameworkElement content } && IsPointerOver(content)) return true;
        return item.Items.OfType<MenuItem>().Any(HasOpenSubmenuUnderPointer);
    }

    private static void AttachSubmenuTimers(MenuItem item)
    {
        // When the submenu closes, a 250 ms grace period starts. When it ends, the submenu is
        // reopened only if the pointer is over the item or its open popup chain. Reopening in the
        // meantime cancels the timer.
        var close = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        // Stopping first makes the tick run once per close.
        close.Tick += (_, _) => { close.Stop(); item.IsSubmenuOpen = HasOpenSubmenuUnderPointer(item); };
        item.SubmenuOpened += (_, _) => close.Stop();
        item.SubmenuClosed += (_, _) => close.Start();
    }

    /// <summary>
    /// An item that has a ContextMenu uses it as its dropdown. Any other item uses its own submenu.
    /// In both cases, entering a root item updates every other root item so that only the hovered
    /// one stays open.
    /// </summary>
    private static void AttachContextMenuTimers(MenuItem item)
    {
        if (item.ContextMenu is { } menu)
        {
            var close = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            // This tests only the item header, so after a close the menu comes back only if the
            // pointer has returned to the header.
            close.Tick += (_, _) => { close.Stop(); menu.IsOpen = IsPointerOver(item); };
            menu.Opened += (_, _) => close.Stop();
            menu.Closed += (_, _) => close.Start();
            // The null-conditional assignment skips root items that have no ContextMenu. Every
            // other item's menu ends up open only if the pointer is over that item, which is
            // normally false, so the others close.
            item.MouseEnter += (_, _) => { foreach (var other in RootMenuItems()) if (!ReferenceEquals(other, item)) other.ContextMenu?.IsOpen = IsPointerOver(other); };
            // Returning here stops items with a context menu from also getting submenu handlers.
            return;
        }
        item.MouseEnter += (_, _) => RootMenuItems().ForEach(other => { if (!ReferenceEquals(other, item)) other.IsSubmenuOpen = IsPointerOver(other); });
        AttachSubmenuTimers(item);
    }

    /// <summary>
    /// The label is matched against a fixed list in order, and the first match wins. Some checks
    /// are exact and some use StartsWith, so a label that matches a prefix earlier in the list
    /// never reaches a later check. Any label that matches nothing goes to RunMenuCommand.
    /// </summary>
    private void HandleMenuAction(string label)
    {
        // Both labels call ApplyComboSelection. The alternate selection key is chosen when the
        // label starts with the LookupString406 prefix, and the default key otherwise.
        if (label == StringTable.LookupString488() || label == StringTable.LookupString489()) { ApplyComboSelection(label.StartsWith(StringTable.LookupString406()) ? StringTable.AlternateSelectionKey() : StringTable.DefaultSelectionKey()); return; }
        if (label.StartsWith(StringTable.LookupString490())) { OnSignInClicked(this, new RoutedEventArgs()); return; }
        if (label.StartsWith(StringTable.LookupString491())) { dataGridTaiKhoan.SelectAll(); return; }
        if (label.StartsWith(StringTable.LookupString492())) { OnShowGameWindowsAsync(this, new RoutedEventArgs()); return; }
        if (label.StartsWith(StringTable.LookupString493())) { OnHideGameWindowsAsync(this, new RoutedEventArgs()); return; }
        // Index 4 is the fifth tab.
        if (label == StringTable.LookupString494()) { tabControl.SelectedIndex = 4; return; }
        RunMenuCommand(label);
    }

    public void PreviewClassicMenu(string name)
    {
        // Does nothing unless in preview and the menu name is known.
        if (!isPreview || !classicMenus.TryGetValue(name, out var items)) return;
        // The mock dropdown is drawn over the first tab.
        tabControl.SelectedIndex = 0;
        // The left offset adds up the widths of the top-level items before the named one, counting
        // any unmeasured item (ActualWidth 0) as 46. With items measuring 40 and 0 before the
        // target, left is 86. If no Tag matches, left becomes the width of the whole bar.
        var left = 0d;
        foreach (MenuItem top in _menu.Items)
        {
            if (top.Tag as string == name) break;
            left += top.ActualWidth > 0 ? top.ActualWidth : 46;
        }

        var panel = new StackPanel();
        foreach (var current in items)
        {
            // A separator is drawn as a one-pixel top border. Its left margin of 25 moves it clear
            // of the shaded gutter.
            if (current.Label == StringTable.SeparatorLabel())
                panel.Children.Add(new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(220, 220, 220)), BorderThickness = new Thickness(0, 1, 0, 0), Margin = new Thickness(25, 3, 4, 3), SnapsToDevicePixels = true });
            else
            {
                // Each row is a white grid with a light grey gutter border, the label, and an
                // arrow when the entry has children.
                var grid = CreateGrid(StringTable.LookupString495(), StringTable.LookupString357());
                grid.Background = Brushes.White;
                Add(grid, new Border { Background = new SolidColorBrush(Color.FromRgb(246, 246, 246)) }, 0, 0, 1, 1);
                var text = Text(current.Label);
                // The error style goes on every label except LookupString481, and in the file menu
                // also except LookupString496.
                if (current.Label != StringTable.LookupString481() && !(name == StringTable.FileMenuName() && current.Label == StringTable.LookupString496())) ApplyErrorStyle(text);
                text.FontWeight = current.Bold ? FontWeights.Bold : FontWeights.Normal;
                Add(grid, text, 0, 1, 1, 1);
                // For the LookupString481 entry, an extra text is added to the gutter cell only
                // while CurrentSettings.TrimGameMemory is on.
                if (current.Label == StringTable.LookupString481() && CurrentSettings.TrimGameMemory) Add(grid, Text(StringTable.LookupString497()), 0, 0, 1, 1);
                if (current.Children)
                {
                    var arrow = new Path { Data = Geometry.Parse(StringTable.LookupString498()), Fill = Foreground, Width = 4, Height = 6, Stretch = Stretch.None, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, SnapsToDevicePixels = true };
                    Add(grid, arrow, 0, 2, 1, 1);
                }

                panel.Children.Add(grid);
            }
        }

        // The tray is 260 wide for one named menu and 190 for the others. A top margin of 22
        // places it under the bar, and a z-index of 100 lifts it above the overlay's other
        // children. Each call appends one more tray to _classicOverlay.
        var tray = new Border { Child = panel, Width = name == StringTable.LookupString430() ? 260 : 190, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(left, 22, 0, 0) };
        Grid.SetRowSpan(tray, 2);
        Panel.SetZIndex(tray, 100);
        _classicOverlay.Children.Add(tray);
    }

    /// <summary>
    /// Math.Clamp keeps the index within the tab range, so a request for 9 with five tabs selects
    /// 4.
    /// </summary>
    public void PreviewClassicTab(int index) { if (isPreview) tabControl.SelectedIndex = Math.Clamp(index, 0, tabControl.Items.Count - 1); }
    public void PreviewClassicPanel(int index)
    { if (isPreview) { tabControl.SelectedIndex = 0; tabPanelList.SelectedIndex = Math.Clamp(index, 0, tabPanelList.Items.Count - 1); } }

    /// <summary>
    /// SearchBoxHandlers holds the controls its handlers work on. Each property is assigned before
    /// the event that uses it is wired: SearchBox before TextChanged, Placeholder before
    /// PasswordChanged, and Tip and Timer before the label watch at the end.
    /// </summary>
    private UIElement BuildSearchPanel()
    {
        var handlers = new SearchBoxHandlers { Window = this };
        var grid = CreateGrid(StringTable.FillSize(), StringTable.LookupString499());
        grid.Margin = new Thickness(6, 4, 5, 3);

        var rows = CreateGrid(StringTable.LookupString500(), StringTable.LookupString501());
        Add(grid, rows, 0, 0, 1, 1);

        handlers.SearchBox = CreateTextBox(StringTable.BlankText(), StringTable.LookupString502(), StringTable.BlankText());
        Add(rows, handlers.SearchBox, 0, 0, 1, 1);
        handlers.SearchBox.TextChanged += handlers.ApplyFilter;
        // The existing account, password, launcher and login controls are restyled and stacked
        // into successive slots of rows.
        ApplyClassicStyle(accountInput);
        accountInput.Height = 21;
        accountInput.Tag = StringTable.LookupString503();
        Add(rows, accountInput, 0, 1, 1, 1);
        accountInput.PreviewKeyDown += handlers.OnSearchKeyDown;
        classicPasswordInput.PreviewKeyDown += handlers.OnPasswordKeyDown;

        var passwordPanel = CreateGrid(StringTable.FillSize(), StringTable.FillSize());
        ApplyClassicStyle(classicPasswordInput);
        classicPasswordInput.Height = 21;
        Add(passwordPanel, classicPasswordInput, 0, 0, 1, 1);
        handlers.Placeholder = Text(StringTable.LookupString504()); handlers.Placeholder.Foreground = FindBrush(StringTable.HintBrushKey()); handlers.Placeholder.Margin = new Thickness(3, 0, 0, 0); handlers.Placeholder.IsHitTestVisible = false;
        Add(passwordPanel, handlers.Placeholder, 0, 0, 1, 1);
        // PasswordChanged gets two handlers here: this one and OnPasswordChanged further down.
        // They run in the order they are subscribed.
        classicPasswordInput.PasswordChanged += handlers.UpdatePlaceholder;
        Add(rows, passwordPanel, 0, 2, 1, 1);

        var launcherInput = CreateComboBox(StringTable.LookupString505(), new[] { StringTable.DefaultLauncherOption() }, StringTable.BlankText()); Add(rows, launcherInput, 0, 3, 1, 1);
        ApplyClassicStyle(loginButton);
        loginButton.Content = StringTable.LookupString506(); loginButton.Height = 21; loginButton.Padding = new Thickness(3, 0, 3, 0); Add(rows, loginButton, 0, 4, 1, 1);
        // This runs after each ApplyClassicStyle call, so its uniform height of 21, zero margin
        // and centring replace whatever the style set.
        foreach (var control in new Control[] { handlers.SearchBox, accountInput, classicPasswordInput, launcherInput, loginButton }) { control.Height = 21; control.MinHeight = 0; control.Margin = new Thickness(0); control.VerticalAlignment = VerticalAlignment.Center; control.VerticalContentAlignment = VerticalAlignment.Center; }
        accountInput.TextChanged += handlers.OnInputChanged;
        classicPasswordInput.PasswordChanged += handlers.OnPasswordChanged;

        // Called once the input handlers are attached, so the button starts in the state that
        // matches the current inputs.
        UpdateLoginButton();

        ApplyClassicStyle(list);
        list.Height = double.NaN;
        list.Style = (Style)FindResource(StringTable.AccountGridStyleKey());
        list.RowHeight = 20;
        list.MinRowHeight = 20;
        list.CanUserResizeColumns = false;
        ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
        list.ColumnHeaderHeight = 26;
        list.Columns.Clear();
        // The width sign picks the column kind. A negative value makes a star column whose
        // MinWidth is the absolute value, so -90 gives 1* with a minimum of 90. A positive value
        // is a fixed width that is also the minimum, so 26 gives exactly 26.
        var columns = new (string Header, string Binding, double Width)[]
        {
            (StringTable.BlankText(), StringTable.LookupString507(), 26),
            (StringTable.LookupString508(), StringTable.LookupString509(), -90),
            (StringTable.LookupString510(), StringTable.LookupString511(), -80),
            (StringTable.LookupString512(), StringTable.LookupString513(), -124),
            (StringTable.PathColumnHeader(), StringTable.LookupString514(), 30),
            (StringTable.TotalColumnHeader(), StringTable.LookupString515(), -70),
            (StringTable.LookupString516(), StringTable.LookupString516(), -74)
        };
        foreach (var (header, binding, width) in columns)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.NoWrap));
            style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            style.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, new System.Windows.Data.Binding(binding)));
            // The column bound to LookupString507 is the drag handle. It gets the handle tag, a
            // move cursor and its own tooltip text.
            if (binding == StringTable.LookupString507())
            {
                style.Setters.Add(new Setter(FrameworkElement.TagProperty, StringTable.DragHandleTag()));
                style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.SizeAll));
                style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, StringTable.LookupString517()));
            }
            // Resizing is turned off per column as well as for the grid.
            list.Columns.Add(new DataGridTextColumn { Header = header, Binding = new System.Windows.Data.Binding(binding), Width = width < 0 ? new DataGridLength(1, DataGridLengthUnitType.Star) : new DataGridLength(width), MinWidth = Math.Abs(width), ElementStyle = style, CanUserResize = false });
        }
        // AttachRowDrag maps each row item to its Account, with null for anything that is not an
        // AccountRow, and reports drags to ApplyRowAction.
        AttachRowDrag(list, item => (item as AccountRow)?.Account, ApplyRowAction);
        loginButton.ToolTip = StringTable.LookupString518();
        list.MouseDoubleClick += OnRowDoubleClickAsync;

        handlers.Menu = new ContextMenu();
        AddMenuItem(handlers.Menu, StringTable.LookupString519(), ExecuteSelectedAsync);
        AddMenuItem(handlers.Menu, StringTable.LookupString520(), OnBrowseClientClicked);
        AddMenuItem(handlers.Menu, StringTable.LookupString521(), OnStartClickAsync);
        AddMenuItem(handlers.Menu, StringTable.LookupString522(), handlers.OnSelectAllClick);
        handlers.Menu.Items.Add(new Separator());
        AddMenuItem(handlers.Menu, StringTable.LookupString523(), OnStopClickAsync);
        list.ContextMenu = handlers.Menu;
        MenuPlacement.Attach(list, handlers.Menu);
        handlers.Menu.Opened += handlers.UpdateMenuSeparators;
        list.SelectionMode = DataGridSelectionMode.Extended;
        // The preview event lets the handlers see the right-click before the DataGrid handles the
        // button itself.
        list.PreviewMouseRightButtonDown += handlers.OnRowMouseDown;
        Add(grid, new RuledGridHost(list, true), 1, 0, 1, 1);

        // The template replaces the default tooltip chrome with a white box that has a grey border
        // and padding around a ContentPresenter.
        var tipBorder = new FrameworkElementFactory(typeof(Border));
        tipBorder.SetValue(Border.BackgroundProperty, Brushes.White);
        tipBorder.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(197, 197, 197)));
        tipBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        tipBorder.SetValue(Border.PaddingProperty, new Thickness(6, 3, 6, 3));
        tipBorder.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        handlers.Tip = new ToolTip
        {
            PlacementTarget = classicPasswordInput,
            Placement = PlacementMode.Top,
            VerticalOffset = -2,
            HasDropShadow = false,
            MaxWidth = 320,
            FontFamily = FontFamily,
            FontSize = 11.0,
            Foreground = Brushes.Firebrick,
            Template = new ControlTemplate(typeof(ToolTip)) { VisualTree = tipBorder }
        };
        // The timer hides the tooltip five seconds after it starts.
        handlers.Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        handlers.Timer.Tick += handlers.HideTooltip;
        // TextBlock has no text-changed event, so the property descriptor is used to run
        // ShowTooltip whenever infLabel's Text changes.
        DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock)).AddValueChanged(infLabel, handlers.ShowTooltip);

        return grid;
    }

    /// <summary>
    /// Builds a padded grid that holds a classic frame and a scroll viewer. The scroll viewer
    /// stacks three groups: slider actions, class options, and quick actions. The helpers register
    /// each slider, check box, combo box and list editor under its key.
    /// </summary>
    private UIElement BuildOptionsPanel()
    {
        var grid = CreateGrid(StringTable.FillSize(), StringTable.FillSize());
        grid.Margin = new Thickness(5, 4, 5, 4);
        var divided = CreateGrid(StringTable.LookupString524(), StringTable.FillSize());
        Add(grid, divided, 0, 0, 1, 1);

        Add(divided, ClassicFrame(), 0, 0, 1, 1);

        var optionsStack = new StackPanel();
        // Every slider here runs from 0 to 100 and starts at 50. A null enabled value gives a
        // plain text label, while true or false gives a check box in that starting state.
        optionsStack.Children.Add(CreateSliderRow(StringTable.LookupString525(), StringTable.LookupString526(), 50, 0, 100, default(bool?), StringTable.LookupString527()));
        var sliderMeta = new (string Key, string Format, int Value, bool? Enabled)[]
        { (StringTable.LookupString528(), StringTable.LookupString529(), 50, null), (StringTable.LookupString530(), StringTable.LookupString531(), 50, null), (StringTable.LookupString532(), StringTable.LookupString533(), 50, false), (StringTable.LookupString534(), StringTable.LookupString535(), 50, null) };
        foreach (var m in sliderMeta)
            optionsStack.Children.Add(CreateSliderRow(m.Key, m.Format, m.Value, 0, 100, m.Enabled, StringTable.LookupString527()));
        optionsStack.Children.Add(CreateSliderRow(StringTable.LookupString536(), StringTable.LookupString537(), 50, 0, 100, default(bool?), StringTable.LookupString527()));
        // CreateSliderRow wraps each row in a Border. Only those borders are cleared, so the rows
        // sit flush inside the group box.
        foreach (var border in optionsStack.Children.OfType<Border>()) border.BorderThickness = new Thickness(0);

        var actionsGroup = new GroupBox { Header = StringTable.LookupString538(), Content = optionsStack };
        var rootPanel = new StackPanel();
        rootPanel.Children.Add(actionsGroup);
        var classOptionGroup = CheckBoxGroupSection(StringTable.LookupString539(), StringTable.LookupString540(), new[] { (0, StringTable.LookupString541(), false), (1, StringTable.LookupString542(), false) });
        var classOptionPanel = (StackPanel)classOptionGroup.Content;
        foreach (var row in new UIElement[] { CreateSliderRow(StringTable.LookupString543(), StringTable.LookupString544(), 50, 0, 100, default(bool?), StringTable.LookupString527()), CreateSliderRow(StringTable.LookupString545(), StringTable.LookupString546(), 50, 0, 100, false, StringTable.LookupString527()), CreateSliderRow(StringTable.LookupString547(), StringTable.LookupString548(), 50, 0, 100, false, StringTable.LookupString527()) })
        {
            // The cast depends on CreateSliderRow returning a Border. Padding is also removed here
            // so the rows line up with the check boxes above them.
            var border = (Border)row;
            border.BorderThickness = new Thickness(0);
            border.Padding = new Thickness(0);
            classOptionPanel.Children.Add(row);
        }
        var listEditor = CreateListEditor(StringTable.BlankText(), StringTable.BlankText(), StringTable.ListEditorKey());
        listEditor.Height = 92;
        classOptionPanel.Children.Add(listEditor);
        rootPanel.Children.Add(classOptionGroup);
        var quickGroup = CheckBoxGroupSection(StringTable.LookupString479(), StringTable.LookupString549(), new[] { (3, StringTable.LookupString550(), false), (4, StringTable.LookupString551(), false), (5, StringTable.LookupString552(), false), (6, StringTable.LookupString553(), false) });
        // The quick actions' lists (each key once), toggle and name pairs, which the menus set
        // (ApplySelectionToggle, HandleMenuAction) and ApplyComboSelection resolves from.
        var quickPanel = (StackPanel)quickGroup.Content;
        foreach (var key in new[] { StringTable.PrimaryListKey(), StringTable.SecondaryListKey(), StringTable.AlternateSelectionKey(), StringTable.DefaultSelectionKey() }.Distinct())
            quickPanel.Children.Add(CreateComboBox(key, [StringTable.None(), StringTable.LookupString423()]));
        quickPanel.Children.Add(CreateCheckBox(StringTable.ToggleSettingKey(), StringTable.LookupString496()));
        quickPanel.Children.Add(CreateListEditor(StringTable.BlankText(), StringTable.BlankText(), StringTable.PairListKey()));
        rootPanel.Children.Add(quickGroup);
        Add(divided, CreateScrollViewer(rootPanel), 0, 2, 1, 1);
        return grid;
    }

    /// <summary>
    /// The label shows string.Format(format, value), so a format of {0}% with a value of 50 reads
    /// 50%. The slider is registered under prefix + key with its starting value as text, and the
    /// optional check box under that key plus the enabled suffix. SliderLabelUpdater keeps the
    /// label in step as the slider moves.
    /// </summary>
    private UIElement CreateSliderRow(string key, string format, int value, int minimum, int maximum, bool? enabled, string prefix = "global.setting.")
    {
        var updater = new SliderLabelUpdater { Format = format };
        var panel = new StackPanel { Margin = new Thickness(0) };
        var text = string.Format(updater.Format, value);
        if (!enabled.HasValue)
            updater.Target = Text(text);
        else
            updater.Target = CreateCheckBox(prefix + key + StringTable.EnabledKeySuffix(), text, enabled.Value);
        panel.Children.Add(updater.Target);
        updater.Slider = new Slider { Minimum = minimum, Maximum = maximum, Value = value, Height = 12 };
        // The handler is attached after Value is set, so setting the starting value does not
        // trigger a label update.
        updater.Slider.ValueChanged += updater.OnValueChanged;
        RegisterControl(prefix + key, updater.Slider, value.ToString());
        // The error style is applied to the label or check box, not to the slider.
        if (IsKnownLabel(prefix + key)) ApplyErrorStyle(updater.Target);
        panel.Children.Add(updater.Slider);
        // The Border's Tag holds the label or check box, so code with only the row can reach it.
        return new Border { BorderBrush = FindBrush(StringTable.LookupString554()), BorderThickness = new Thickness(1), Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(0, 0, 0, 1), Tag = updater.Target, Child = panel };
    }
}
