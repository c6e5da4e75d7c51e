using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Loads the stored book before any control is built, because PopulateTeamList and
    /// RefreshScheduleView below read it. A load failure keeps the panel usable but sets the
    /// unavailable flag, which later disables Add and shows the unavailable notice.
    /// </summary>
    private FrameworkElement BuildScheduleCard()
    {
        try
        {
            // When isPreview is set, nothing is read from SchedulePath and the field keeps its
            // current book.
            if (!isPreview)
            {
                _autoSchedule = AutoScheduleBook.Load(SchedulePath);
            }
        }
        catch (Exception error)
        {
            _autoScheduleStorageUnavailable = true;
            AppendLog(Texts.ScheduleLoadPrefix + error.Message);
        }
        var group = SettingsCard(Texts.AutoSchedule, Texts.AutoScheduleTip);
        group.Margin = new Thickness(4, 0, 0, 0);
        _autoScheduleEnabled = new CheckBox { VerticalAlignment = VerticalAlignment.Center, ToolTip = Texts.AutoScheduleEnabledTip };
        _autoScheduleEnabled.Click += (_, _) => SaveSchedule();
        var teamColumn = SettingsCard(Texts.ScheduleTeam, Texts.ScheduleTeamTip);
        teamColumn.Width = 229;
        teamColumn.HorizontalAlignment = HorizontalAlignment.Left;
        Child(teamColumn, Label(Texts.ScheduleTeam), 0, 0, 1, 1);
        _autoScheduleTeam = new ComboBox { ToolTip = Texts.ScheduleTeamTip };
        StableDropDownWidth(_autoScheduleTeam);
        Child(teamColumn, _autoScheduleTeam, 0, 1, 1, 1);
        Child(group, teamColumn, 0, 0, 1, 1);
        // The team list is rebuilt each time the dropdown opens, so leaders typed into the members
        // box since the last build appear.
        _autoScheduleTeam.DropDownOpened += (_, _) => PopulateTeamList();
        _autoScheduleTeam.SelectionChanged += (_, _) =>
        {
            // PopulateTeamList raises this flag while it swaps ItemsSource and selection, then
            // refreshes once itself. This skip avoids refreshing on those intermediate selection
            // changes.
            if (!_autoScheduleSynchronizing)
            {
                RefreshScheduleView();
            }
        };

        var formColumn = SettingsCard(Texts.ScheduleNewEvent, Texts.ScheduleNewEventTip);
        formColumn.HorizontalAlignment = HorizontalAlignment.Left;
        Child(formColumn, Label(Texts.ScheduleTime), 0, 0, 1, 1);
        _autoScheduleTime = new ScheduleTimeBox
        {
            Height = 21,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11.5,
            TextAlignment = TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Padding = new Thickness(0),
            ToolTip = Texts.ScheduleTimeTip
        };
        Child(formColumn, _autoScheduleTime, 0, 1, 1, 1).Margin = new Thickness(0, 0, 6, 0);
        _autoScheduleAction = new ComboBox { ItemsSource = ScheduleActions };
        StableDropDownWidth(_autoScheduleAction);
        Child(formColumn, _autoScheduleAction, 0, 2, 1, 1).Margin = new Thickness(0, 0, 3, 0);
        _autoScheduleMode = new ComboBox { Width = 100, Margin = new Thickness(0, 0, 3, 0), Visibility = Visibility.Collapsed };
        StableDropDownWidth(_autoScheduleMode);
        _autoScheduleMode.ItemContainerStyle = WideDropDownItemStyle(_autoScheduleMode.ItemContainerStyle);
        Child(formColumn, _autoScheduleMode, 0, 3, 1, 1);
        // The handler is attached before SelectedIndex is set, so the mode box visibility already
        // matches the first action.
        _autoScheduleAction.SelectionChanged += (_, _) => UpdateAutoScheduleActionControls();
        _autoScheduleAction.SelectedIndex = 0;
        _autoScheduleSave = Button(Texts.Add, (_, _) => SaveSchedule());
        _autoScheduleSave.ToolTip = Texts.ScheduleAddTip;
        Child(formColumn, _autoScheduleSave, 0, 4, 1, 1);
        Child(group, formColumn, 1, 0, 1, 1);
        _autoScheduleTime.KeyDown += (_, args) =>
        {
            // Handled stops Enter from routing further after it has added the entry.
            if (args.Key == Key.Enter) { SaveSchedule(); args.Handled = true; }
        };
        var hint = new TextBlock
        {
            Text = Texts.AutoScheduleHint,
            FontSize = 10.5,
            FontStyle = FontStyles.Italic,
            Foreground = Brushes.Gray,
            VerticalAlignment = VerticalAlignment.Center
        };
        Child(group, hint, 2, 0, 1, 1);

        _autoScheduleGrid = CreateListGrid(new (string, string, double)[]
        {
            (Texts.ScheduleTime, Texts.ScheduleTimeHeaderTip, 56),
            (Texts.ScheduleActionsHeader, Texts.ScheduleActionsHeaderTip, -1)
        });
        _autoScheduleGrid.IsReadOnly = false;
        // NaN lets rows size themselves. The row style below fixes 17 normally and 25 while
        // editing so the editors fit.
        _autoScheduleGrid.RowHeight = double.NaN;
        _autoScheduleGrid.MinRowHeight = 17;
        _autoScheduleGrid.CanUserResizeColumns = false;
        _autoScheduleGrid.CanUserSortColumns = false;
        _autoScheduleGrid.SelectionMode = DataGridSelectionMode.Extended;
        _autoScheduleGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
        // Rebinds each text column on its own path as TwoWay with LostFocus, so a row object
        // changes only when its editor loses focus. The tooltip carries the full text that the
        // ellipsis cuts off.
        foreach (var column in _autoScheduleGrid.Columns.OfType<DataGridTextColumn>())
        {
            var path = ((Binding)column.Binding!).Path.Path;
            column.Binding = new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            column.ElementStyle = new Style(typeof(TextBlock))
            {
                Setters =
                {
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                    new Setter(ToolTipProperty, new Binding(path))
                }
            };
        }
        // The action column is replaced after the loop, so the loop's styling survives only on the
        // time column.
        _autoScheduleGrid.Columns[1] = ComboColumn(Texts.ScheduleActionsHeader, Texts.ScheduleActionsHeaderTip, Texts.ScheduleActionsEditHint, -1);
        _autoScheduleGrid.PreparingCellForEdit += AutoScheduleGridPreparingCellForEdit;
        var menu = new ContextMenu();
        var deleteMenuItem = new MenuItem { Header = Texts.ScheduleDelete };
        deleteMenuItem.Click += (_, _) => DeleteSelectedRows();
        menu.Items.Add(deleteMenuItem);
        // Delete stays disabled during grid updates, and also when every selected row is in edit.
        menu.Opened += (_, _) => deleteMenuItem.IsEnabled = !_autoScheduleGridUpdating && _autoScheduleGrid.SelectedItems.OfType<ScheduleRow>().Any(row => !row.IsEditing);
        _autoScheduleGrid.ContextMenu = menu;
        MenuPlacement.Attach(_autoScheduleGrid, menu);
        // Any pending edit is discarded before the context menu opens on a right click.
        _autoScheduleGrid.PreviewMouseRightButtonDown += (_, _) => _autoScheduleGrid.CancelEdit();
        var rowStyle = new Style(typeof(DataGridRow))
        {
            Setters =
            {
                new Setter(HeightProperty, 17d)
            }
        };
        var editingTrigger = new Trigger { Property = DataGridRow.IsEditingProperty, Value = true };
        editingTrigger.Setters.Add(new Setter(HeightProperty, 25d));
        rowStyle.Triggers.Add(editingTrigger);
        // For the same property, a later trigger wins, so the unsupported colors below override
        // the running background and the paused foreground.
        rowStyle.Triggers.Add(new DataTrigger
        {
            Binding = new Binding(nameof(ScheduleRow.IsRunning)),
            Value = true,
            Setters = { new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(216, 240, 221))) }
        });
        rowStyle.Triggers.Add(new DataTrigger
        {
            Binding = new Binding(nameof(ScheduleRow.IsPaused)),
            Value = true,
            Setters = { new Setter(Control.ForegroundProperty, Brushes.Gray) }
        });
        rowStyle.Triggers.Add(new DataTrigger
        {
            Binding = new Binding(nameof(ScheduleRow.Supported)),
            Value = false,
            Setters =
            {
                new Setter(Control.BackgroundProperty, Brushes.Firebrick),
                new Setter(Control.ForegroundProperty, Brushes.White)
            }
        });
        _autoScheduleGrid.RowStyle = rowStyle;
        // RefreshScheduleView clears and refills this same collection rather than assigning a new
        // source.
        _autoScheduleGrid.ItemsSource = _autoScheduleRows;
        _autoScheduleGrid.CellEditEnding += AutoScheduleGridCellEditEnding;
        _autoScheduleGrid.PreviewKeyDown += AutoScheduleGridPreviewKeyDown;
        ScrollViewer.SetVerticalScrollBarVisibility(_autoScheduleGrid, ScrollBarVisibility.Auto);
        // Without horizontal scrolling, the star-width action column takes the remaining width and
        // trims its text.
        ScrollViewer.SetHorizontalScrollBarVisibility(_autoScheduleGrid, ScrollBarVisibility.Disabled);
        MakePlainScheduleListScrollBar(_autoScheduleGrid);
        Child(group, new RuledGridHost(_autoScheduleGrid, true) { ScrollBarWidth = 8 }, 3, 0, 1, 1);
        var statusPanel = new StackPanel { Visibility = Visibility.Collapsed };
        _autoScheduleRunStatus = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        _autoScheduleEntryStatus = new TextBlock { FontSize = 10.5, Foreground = Brushes.Gray, TextTrimming = TextTrimming.CharacterEllipsis };
        _autoScheduleAttention = new TextBlock { FontSize = 10.5, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.DarkSlateGray };
        statusPanel.Children.Add(_autoScheduleRunStatus);
        statusPanel.Children.Add(_autoScheduleEntryStatus);
        statusPanel.Children.Add(_autoScheduleAttention);
        Child(group, statusPanel, 4, 0, 1, 1);

        // Runs only after every control exists, because RefreshScheduleView sets the checkbox, the
        // Add button and the status text.
        PopulateTeamList();
        // The storage failure notice takes precedence over the missing-file notice.
        if (_autoScheduleStorageUnavailable)
        {
            _autoScheduleAttention.Text = Texts.ScheduleUnavailable;
        }
        else if (!isPreview
            && !File.Exists(SchedulePath)
            && File.Exists(Path.Combine(DraftStore.Root, "auto-schedule.json")))
        {
            _autoScheduleAttention.Text = Texts.ScheduleStorageMissing;
        }
        // Reloads data whenever the card becomes visible, so it never shows a list that went stale
        // while hidden.
        group.IsVisibleChanged += (_, _) =>
        {
            if (group.IsVisible)
            {
                RefreshAutoSchedule();
                RefreshScheduleView();
            }
        };
        _autoScheduleRefreshTimer.Tick += (_, _) => RefreshAutoSchedule();
        // The refresh timer runs only between Loaded and Closed. The clock timer is wired here but
        // not started.
        Loaded += (_, _) => _autoScheduleRefreshTimer.Start();
        Closed += (_, _) => _autoScheduleRefreshTimer.Stop();
        _autoScheduleClockTimer.Tick += (_, _) => UpdateAutoScheduleClock();
        return group;
    }

}
