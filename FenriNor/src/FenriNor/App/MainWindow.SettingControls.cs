#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using FenriNor.Core;
using Resources;

#endregion

namespace FenriNor.App;

partial class MainWindow
{
    private FrameworkElement BuildProfileList()
    {
        ProfileListPanel panel = new();
        panel.Owner = this;

        Grid layout = CreateGrid(StringTable.LookupString81(), StringTable.LookupString157());

        layout.Margin = new(4, 0, 0, 0);

        // RefreshPreview places this grid in the preview host, so it must be assigned before any
        // preview refresh.
        contentGrid = layout;

        panel.JsonEditor = new TextBox { Text = StringTable.LookupString158() };

        // Registered under the same key that RefreshPreview looks up when it decides whether to
        // seed defaults.
        RegisterControl(StringTable.LookupString159(), panel.JsonEditor, StringTable.LookupString158());

        panel.Entries = new List<CharacterSummary>();

        panel.LoadFailed = false;

        // Non-preview sessions get an empty profile list.
        panel.Profiles = isPreview ? new[]
        {
            new CharacterSummary(StringTable.LookupString160(), StringTable.LookupString161()),
            new CharacterSummary(StringTable.LookupString162(), StringTable.LookupString163()),
            new CharacterSummary(StringTable.LookupString164(), StringTable.LookupString165()),
            new CharacterSummary(StringTable.LookupString166(), StringTable.LookupString167())

        } : [];

        Grid packageGrid = CreateGrid(StringTable.LookupString168(), StringTable.LookupString169());

        packageGrid.HorizontalAlignment = HorizontalAlignment.Left;

        panel.ProfileSelector = new ComboBox
        {
            Height = 22,
            VerticalAlignment = VerticalAlignment.Center,
            IsTextSearchEnabled = true,
            ToolTip = StringTable.LookupString170()
        };

        ConfigureDropdownScroll(panel.ProfileSelector);

        Grid packageHost = new();

        packageHost.Children.Add(panel.ProfileSelector);

        // Hit testing is off so clicks reach the ComboBox underneath. The right margin keeps the
        // text clear of the drop-down button.
        panel.PlaceholderText = new TextBlock
        {
            Text = StringTable.LookupString171(),
            Foreground = Brushes.Gray,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new(5, 0, 22, 0),
            IsHitTestVisible = false
        };

        packageHost.Children.Add(panel.PlaceholderText);

        Cell(packageGrid, packageHost, 0, 0).Margin = new(0, 0, 4, 0);

        panel.AddButton = Button(StringTable.LookupString172());

        panel.AddButton.ToolTip = StringTable.LookupString173();

        _ = Cell(packageGrid, panel.AddButton, 0, 1);

        _ = Cell(layout, packageGrid, 0, 0);

        // Extended full-row selection lets several entries be selected and removed together. The
        // grid is read-only, so entries change only through the add and remove handlers.
        panel.EntryGrid = MakeScanList(new (string, string, double)[] { (StringTable.LookupString174(), StringTable.LookupString175(), -1) }); panel.EntryGrid.SelectionMode = DataGridSelectionMode.Extended;
        panel.EntryGrid.SelectionUnit = DataGridSelectionUnit.FullRow; panel.EntryGrid.IsReadOnly = true; panel.EntryGrid.CanUserResizeColumns = false;
        panel.EntryGrid.CanUserSortColumns = false; panel.EntryGrid.CanUserReorderColumns = false;

        // Based on the grid's existing header style, so its setters are kept and only centering
        // and bold are added.
        Style scanHeaderStyle = new(typeof(DataGridColumnHeader),panel.EntryGrid.ColumnHeaderStyle);
        scanHeaderStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty,HorizontalAlignment.Center));
        scanHeaderStyle.Setters.Add(new Setter(Control.FontWeightProperty,FontWeights.Bold));
        panel.EntryGrid.Columns[0].HeaderStyle = scanHeaderStyle; panel.EntryGrid.Columns[0].CanUserSort = false; panel.EntryGrid.RowHeight = 17;
        panel.EntryGrid.ColumnHeaderHeight = 24;
        ScrollViewer.SetVerticalScrollBarVisibility(panel.EntryGrid, ScrollBarVisibility.Auto);
        ScrollViewer.SetHorizontalScrollBarVisibility(panel.EntryGrid, ScrollBarVisibility.Disabled);
        DisableColumnResize(panel.EntryGrid);
        _ = Cell(layout, new RuledGridHost(panel.EntryGrid, drawBorders: true) { ScrollBarWidth = 8 }, 1, 0);

        panel.StatusText = new TextBlock
        {
            Text = isPreview ? StringTable.LookupString177() : StringTable.LookupString176(),
            FontSize = 10.5,
            FontStyle = FontStyles.Italic,
            Foreground = Brushes.Gray,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed
        };

        panel.IsLoading = false;

        // Profiles load when the drop-down opens, not while the layout is being built.
        panel.ProfileSelector.DropDownOpened += panel.OnDropDownOpened;

        panel.ProfileSelector.SelectionChanged += panel.OnSelectionChanged;
        panel.AddButton.Click += panel.OnAddClicked;

        ContextMenu scanMenu = new();
        panel.RemoveMenuItem = new MenuItem { Header = StringTable.LookupString178() };
        panel.RemoveMenuItem.Click += panel.OnRemoveClicked;
        _ = scanMenu.Items.Add(panel.RemoveMenuItem);
        scanMenu.Opened += panel.OnMenuOpened;
        panel.EntryGrid.ContextMenu = scanMenu;
        MenuPlacement.Attach(panel.EntryGrid, scanMenu);
        panel.EntryGrid.PreviewMouseRightButtonDown += panel.OnPreviewMouseDown;
        panel.EntryGrid.PreviewKeyDown += panel.OnKeyDown;

        panel.JsonEditor.TextChanged += panel.OnJsonChanged;

        // Runs last, after the editor and every handler are wired, so the initial load sees a
        // fully built panel.
        panel.LoadFromJson();

        return layout;
    }

    internal void RefreshPreview(bool seedDefaults = false)
    {
        PreviewClassicTab(2);

        if (previewHost is not null)
            previewHost.Content = contentGrid;

        if (seedDefaults && isPreview)
        {
            // Seeding happens only while the editor still holds the default text registered for
            // it, so a user's saved list is never overwritten. isSerialized is set before Text
            // changes because assigning Text raises TextChanged at once.
            if (controlsByKey[StringTable.LookupString159()] is TextBox editor && editor.Text == StringTable.LookupString158())
            {
                isSerialized = true;
                // Four fixed entries followed by Range(1, 66), which yields 1 through 66
                // inclusive, so the seeded list has 4 + 66 = 70 entries.
                editor.Text = JsonSerializer.Serialize<IEnumerable<CharacterSummary>>(new[]
                {
                    new CharacterSummary(StringTable.LookupString160(), StringTable.LookupString161()),
                    new CharacterSummary(StringTable.LookupString162(), StringTable.LookupString163()),
                    new CharacterSummary(StringTable.LookupString179(), StringTable.LookupString180()),
                    new CharacterSummary(StringTable.LookupString181(), StringTable.LookupString182())
                }.Concat(Enumerable.Range(1, 66).Select(DelegateCache.Instance.MakeSlotEntry)));
            }
        }
    }

    /// <summary>
    /// True for any key with the first prefix. Keys with the second prefix also qualify, except the
    /// four exact keys listed below, which stay in the per-profile draft.
    /// </summary>
    private static bool IsAdvancedKey(string key)
    {       bool  isBaseKey = key.StartsWith(StringTable.LookupString183());
            if(!isBaseKey)
            {
                bool  isSkipDiffKey = key.StartsWith(StringTable.LookupString184());
                if (isSkipDiffKey)
                {
                    bool  isNoSkipDifficultyKey = key == StringTable.LookupString185() || key == StringTable.LookupString75() || key == StringTable.LookupString186() || key == StringTable.LookupString187();

                    isSkipDiffKey = !isNoSkipDifficultyKey;
                }
                isBaseKey = isSkipDiffKey;
            }
            return isBaseKey;
    }

    /// <summary>
    /// In preview this is a copy of draftSettings, so merging below never changes the field
    /// itself.
    /// </summary>
    private Dictionary<string, string> LoadSettings(Dictionary<string, string>? legacy = null)
    {
        Dictionary<string, string> current = isPreview
            ? new Dictionary<string, string>(draftSettings)
            : DraftStore.LoadDraftSettings(StringTable.LookupString188(), StringTable.LookupString189());

        // Only advanced keys are merged. TryAdd keeps the value already in current, so a duplicate
        // key from legacy is ignored.
        if (legacy is not null)
            foreach (KeyValuePair<string, string> kv in legacy)
                if (IsAdvancedKey(kv.Key))
                    _ = current.TryAdd(kv.Key, kv.Value);

        return current;
    }

    private void RegisterControl(string key,FrameworkElement ctrl,string current="")
    {
        SettingContext context = new();
        context.Owner = this;
        context.SettingKey = key;
        // This key returns before anything is recorded, so its control gets no tooltip, no stored
        // value and no change handlers.
        if (key == StringTable.LookupString78()) return;

        controlsByKey[key] = ctrl;
        defaultsByKey[key] = current;

        // The first matching arm wins, and several keys share one description. Any key not listed
        // gets the fallback text.
        string desc = key switch
        {
            _ when key == StringTable.LookupString190() => StringTable.LookupString250(),
            _ when key == StringTable.LookupString191() => StringTable.LookupString251(),
            _ when key == StringTable.LookupString192() => StringTable.LookupString252(),
            _ when key == StringTable.LookupString195() => StringTable.LookupString253(),
            _ when key == StringTable.LookupString193() => StringTable.LookupString254(),
            _ when key == StringTable.LookupString197() => StringTable.LookupString255(),
            _ when key == StringTable.LookupString201() => StringTable.LookupString256(),
            _ when key == StringTable.LookupString198() => StringTable.LookupString257(),
            _ when key == StringTable.LookupString202() => StringTable.LookupString258(),
            _ when key == StringTable.LookupString185() || key == StringTable.LookupString206() => StringTable.LookupString259(),
            _ when key == StringTable.LookupString208() || key == StringTable.LookupString211() => StringTable.LookupString260(),
            _ when key == StringTable.LookupString207() => StringTable.LookupString261(),
            _ when key == StringTable.LookupString215() || key == StringTable.LookupString216() => StringTable.LookupString262(),
            _ when key == StringTable.LookupString217() => StringTable.LookupString263(),
            _ when key == StringTable.LookupString228() || key == StringTable.LookupString223() => StringTable.LookupString264(),
            _ when key == StringTable.LookupString233() || key == StringTable.LookupString229() || key == StringTable.LookupString234() => StringTable.LookupString265(),
            _ when key == StringTable.LookupString230() => StringTable.LookupString266(),
            _ when key == StringTable.LookupString212() => StringTable.LookupString267(),
            _ when key == StringTable.LookupString218() => StringTable.LookupString268(),
            _ when key == StringTable.LookupString187() => StringTable.LookupString269(),
            _ when key == StringTable.LookupString213() => StringTable.LookupString270(),
            _ when key == StringTable.LookupString186() => StringTable.LookupString271(),
            _ when key == StringTable.LookupString75() => StringTable.LookupString272(),
            _ when key == StringTable.LookupString235() => StringTable.LookupString273(),
            _ when key == StringTable.LookupString239() => StringTable.LookupString274(),
            _ when key == StringTable.LookupString203() => StringTable.LookupString275(),
            _ when key == StringTable.LookupString236() || key == StringTable.LookupString240() => StringTable.LookupString276(),
            _ when key == StringTable.LookupString244() || key == StringTable.LookupString241() => StringTable.LookupString277(),
            _ when key == StringTable.LookupString224() => StringTable.LookupString278(),
            _ when key == StringTable.LookupString225() => StringTable.LookupString279(),
            _ when key == StringTable.LookupString226() => StringTable.LookupString280(),
            _ when key == StringTable.LookupString227() => StringTable.LookupString281(),
            _ when key == StringTable.LookupString204() => StringTable.LookupString282(),
            _ when key == StringTable.LookupString214() => StringTable.LookupString283(),
            _ when key == StringTable.LookupString209() => StringTable.LookupString284(),
            _ when key == StringTable.LookupString219() => StringTable.LookupString285(),
            _ when key == StringTable.LookupString220() => StringTable.LookupString286(),
            _ when key == StringTable.LookupString221() => StringTable.LookupString287(),
            _ when key == StringTable.LookupString237() || key == StringTable.LookupString242() => StringTable.LookupString288(),
            _ when key == StringTable.LookupString238() || key == StringTable.LookupString243() => StringTable.LookupString289(),
            _ when key == StringTable.LookupString199() || key == StringTable.LookupString245() => StringTable.LookupString290(),
            _ when key == StringTable.LookupString231() => StringTable.LookupString291(),
            _ when key == StringTable.LookupString232() => StringTable.LookupString292(),
            _ when key == StringTable.LookupString194() || key == StringTable.LookupString196() => StringTable.LookupString293(),
            _ when key == StringTable.LookupString222() => StringTable.LookupString294(),
            _ when key == StringTable.LookupString205() || key == StringTable.LookupString247() => StringTable.LookupString295(),
            _ when key == StringTable.LookupString248() => StringTable.LookupString296(),
            _ when key == StringTable.LookupString246() => StringTable.LookupString297(),
            _ when key == StringTable.LookupString200() || key == StringTable.LookupString210() => StringTable.LookupString298(),
            _ when key == StringTable.LookupString249() => StringTable.LookupString299(),
            _ => StringTable.LookupString300()
        };

        ctrl.ToolTip = desc;

        if (IsKnownLabel(key))
            ApplyErrorStyle(ctrl);

        // This runs after the generic tooltip, so its own text replaces it. ShowOnDisabled is
        // needed because the box starts disabled and a disabled control otherwise shows no
        // tooltip.
        if (key == StringTable.LookupString301())
        {   ctrl.ToolTip = StringTable.LookupString302();
            ToolTipService.SetShowOnDisabled(ctrl,true);
            ((CheckBox)ctrl).Checked += context.OnRefreshClicked;
            ctrl.IsEnabled = false;
        }

        if (isDraftEnabled)
        {
            // Advanced keys always come from the fixed store location. Other keys come from the
            // current draft folder and file. A missing key falls back to the control's initial
            // value.
            Dictionary<string,string> source = IsAdvancedKey(key)
                ? DraftStore.LoadDraftSettings(StringTable.LookupString188(), StringTable.LookupString189())
                : DraftStore.LoadDraftSettings(draftFolder, draftFile);
            // The previous flag is restored rather than cleared, so an outer caller that set it
            // stays suppressed. While it is set, RestartSaveTimer does nothing, so loading a value
            // does not schedule a save.
            bool oldSuppress = isApplyingDraft;  isApplyingDraft=true;  WriteControlValue(ctrl,source.GetValueOrDefault(key,current));  isApplyingDraft=oldSuppress;
        }

        ControlBinding binding = new();
        binding.Context = context;

        // Only the ComboBox case uses the binding object. The other control types attach directly
        // to the shared context.
        switch (ctrl)
        {
            case CheckBox cb:                                 cb.Click += context.OnCheckBoxClicked; break;
            case TextBox txt:                                 txt.TextChanged += context.OnTextChanged;   break;
            case ComboBox combo:                               binding.Combo = combo; combo.SelectionChanged += binding.OnSettingChanged;  break;
            case Slider slider:                                 slider.ValueChanged += context.OnValueChanged; break;
        }
    }

    private CheckBox CreateCheckBox(string key, string label, bool on = false)
    {
        CheckBox cb = new() { Content = label, IsChecked = on };
        RegisterControl(key, cb, on ? StringTable.LookupString76() : StringTable.LookupString303());
        return cb;
    }

    private TextBox CreateTextBox(string key, string hint, string text ="")
    {
        TextBox t = new() { Text = text , Tag= hint, MaxLength=256};
        RegisterControl(key, t, text);
        return t;
    }

    private ComboBox CreateComboBox(string key, string[] items, string value = "")
    {
        ComboBox cb = new() { ItemsSource = items, SelectedItem = value };
        RegisterControl(key, cb, value);
        return cb;
    }

    /// <summary>
    /// A checkbox that is unchecked or indeterminate (null) reads as the off value. A slider is
    /// truncated and written in invariant culture, so 3.7 reads as "3" on every locale.
    /// </summary>
    private static string ReadControlValue(FrameworkElement ctrl) => ctrl switch
    {
        CheckBox cb =>      cb.IsChecked == true ? StringTable.LookupString76() : StringTable.LookupString303(),
        TextBox  txt =>     txt.Text,
        ComboBox combo =>   combo.SelectedItem as string ?? StringTable.LookupString78(),
        Slider slider =>     ((int)slider.Value).ToString(System.Globalization.CultureInfo.InvariantCulture),
        _ =>                 StringTable.LookupString78()
    };

    /// <summary>
    /// Text that does not parse as an int leaves the slider unchanged. An out-of-range number is
    /// clamped, so "150" on a 0–100 slider becomes 100.
    /// </summary>
    private static void WriteControlValue(FrameworkElement ctrl, string value)
    {
        switch (ctrl)
        {
            case CheckBox cb:      cb.IsChecked = (value == StringTable.LookupString76()); break;
            case TextBox txt:      txt.Text = value; break;
            case ComboBox combo:   combo.SelectedItem = value; break;     case Slider slider:      if (int.TryParse(value, out int sv)) slider.Value = Math.Clamp(sv, slider.Minimum, slider.Maximum); break;
        }
    }

    private void RestartSaveTimer()
    {
        // Preview sessions never start the timer. The flags must all allow it, so edits made while
        // a draft is being applied are not saved back.
        if (!isDraftEnabled || !hasChanges || isApplyingDraft || isPreview) return;
        // Stopping before starting resets the countdown, so a burst of changes leads to a single
        // save after the last one.
        saveTimer.Stop(); saveTimer.Start();
    }

    private bool IsVipAccount(string account)
    {
        // Short-circuit order matters here. The session lookup and the policy check run only for
        // an active session.
        return IsSessionActive(account) && authSessions.TryGetValue(account, out AuthSession ses) && ResolvePolicy(ses, vipRules).IsVip;
    }
}
