using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenriNor.Core;
using Microsoft.Win32;
using MenuText = FenriNor.App.Localization.MenuText;
using SessionExport = Bootstrap.SessionSnapshot<int, string, string, string, bool, string, bool, bool, string, string, bool, string, string, int, double, double, int, string, string, int, Bootstrap.MissionEnvelope<string, bool, bool, int, string, string>, Bootstrap.StateSnapshot<int, int, string[], long, long, int, int, int, int, int, bool, bool, FenriNor.Core.BridgeTeam, string, FenriNor.Core.BridgeGraphics, System.Collections.Generic.IEnumerable<Bootstrap.SceneObjectKey<string, string, bool>>, System.Collections.Generic.IEnumerable<Bootstrap.EnemyRecord<int, string, bool, double, double, double>>, System.Collections.Generic.Dictionary<string, int>, double, double, FenriNor.Core.BridgePet[], Bootstrap.EntityRecord<int, int, int, double, int, int>[], int, int, Bootstrap.TransactionReceipt<long, int, int, Bootstrap.ScriptStep<int, int, int, string>[]>, FenriNor.Core.BridgeSocial, Bootstrap.ReceiptRecord<long, int, string>, Bootstrap.EnrollmentRecord<int, string, int, string, bool>[], System.Nullable<long>, int[]>, System.Collections.Generic.Dictionary<string, string>>;

namespace FenriNor.App;

public partial class MainWindow
{
    private void PromptForImages()
    {
        var dialog = new OpenFileDialog
        {
            Title = MenuText.ScheduleTitle(),
            Filter = MenuText.ScheduleFilter(),
            Multiselect = true
        };
        if (dialog.ShowDialog(dialogOwner) != true)
            return;
        var errors = new List<string>();
        foreach (var path in dialog.FileNames)
        {
            // The limit is checked before each file. With 1 image cached and 5 selected, 2 are
            // added, then one warning is shown and the rest are skipped.
            if (attachedImages.Count >= BugReportUpload.MaxImages)
            {
                errors.Add(MenuText.ScheduleLimitWarning());
                break;
            }
            try
            {
                var file = new FileInfo(path);
                // MaxImageBytes is 10,485,760 bytes. Checking the length first avoids reading an
                // oversized file into memory.
                if (file.Length > BugReportUpload.MaxImageBytes)
                    throw new IOException(MenuText.ImageTooLarge());
                var bytes = File.ReadAllBytes(path);
                // Checked again on the bytes actually read, since the file can change after the
                // first check.
                if (bytes.Length > BugReportUpload.MaxImageBytes)
                    throw new IOException(MenuText.ImageTooLarge());
                using var stream = new MemoryStream(bytes);
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes during EndInit, so the stream can be disposed at the end of this
                // iteration.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // Only the 320-pixel-wide preview is decoded. The full bytes are kept separately
                // for the report.
                image.DecodePixelWidth = 320;
                image.StreamSource = stream;
                image.EndInit();
                // Frozen so the bitmap is immutable and usable from any thread.
                image.Freeze();
                attachedImages.Add((Path.GetFileName(path), bytes, image));
            }
            catch (Exception exc)
            {
                // A failing file is reported and the remaining files are still tried.
                errors.Add(Path.GetFileName(path) + MenuText.Colon() + exc.Message);
            }
        }
        RebuildThumbnails();
        if (errors.Count > 0)
            _ = MessageBox.Show(dialogOwner, string.Join(MenuText.Newline(), errors), MenuText.ScheduleWarningTitle(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void RebuildThumbnails()
    {
        // The panel is rebuilt from scratch on every change, with the add button always first.
        ScheduleImagesPanel.Children.Clear();
        var add = new Button
        {
            Content = MenuText.AddImage(),
            Width = 72,
            Height = 72,
            Margin = new Thickness(0, 8, 8, 4),
            IsEnabled = attachedImages.Count < BugReportUpload.MaxImages,
            ToolTip = MenuText.AppendImage()
        };
        add.Template = (ControlTemplate)XamlReader.Parse(MenuText.AddImageTemplate());
        add.Content = new TextBlock { Text = MenuText.AddImage(), TextAlignment = TextAlignment.Center, LineHeight = 22 };
        add.Click += OnAddImageClick;
        ScheduleImagesPanel.Children.Add(add);
        // Iterates a copy, so a remove handler changing the list cannot disturb this loop.
        var images = attachedImages.ToArray();
        for (var i = 0; i < images.Length; i++)
        {
            // Each tile gets its own remover holding that tile's entry.
            var remover = new ImageEntryRemover();
            remover.Owner = this;
            remover.Entry = images[i];
            var tile = new Grid { Width = 80, Height = 84, ToolTip = remover.Entry.Item1 };
            tile.Children.Add(new Border
            {
                Width = 72,
                Height = 72,
                Margin = new Thickness(0, 8, 8, 4),
                Background = Brushes.White,
                BorderBrush = Brushes.Silver,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Child = new Image { Source = remover.Entry.Item3, Stretch = Stretch.Uniform, Margin = new Thickness(2) }
            });
            var remove = new Button
            {
                Content = MenuText.RemoveGlyph(),
                Width = 20,
                Height = 20,
                FontSize = 14,
                Padding = new Thickness(0),
                Foreground = Brushes.White,
                Background = new SolidColorBrush(Color.FromRgb(160, 45, 25)),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                ToolTip = MenuText.RemoveImage()
            };
            remove.Template = (ControlTemplate)XamlReader.Parse(MenuText.RemoveImageTemplate());
            remove.Click += remover.OnRemoveClick;
            tile.Children.Add(remove);
            ScheduleImagesPanel.Children.Add(tile);
        }
    }

    private byte[] ExportRowsAsJson()
    {
        // Rows is copied before projecting, so the export reflects one point in time.
        SessionExport[] exportedRows = Rows.ToArray().Select(ToSessionSnapshot).ToArray();
        return JsonSerializer.SerializeToUtf8Bytes(
            new global::Bootstrap.ReleaseSyncSnapshot<DateTimeOffset, string, int, string, string, IEnumerable<global::Bootstrap.AccountAuthorization<string, bool>>, SessionExport[]>(
                DateTimeOffset.Now,
                ClientBuild.Version,
                ClientBuild.Sequence,
                sessionId.ToString(),
                sessionTag,
                authSessions.Keys.Select(ToAccountAuthorization),
                exportedRows),
            new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }

    private void OnRowPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject source || ItemsControl.ContainerFromElement(RowsGrid, source) is not DataGridRow row)
            return;
        // Only checkboxes between the clicked element and its row container count.
        for (DependencyObject current = source; current != null && current != row; current = VisualTreeHelper.GetParent(current))
        {
            if (current is CheckBox checkBox)
            {
                // Toggling on preview and marking the event handled stops the grid from taking the
                // first click for selection or edit mode. Setting IsChecked does not raise Click,
                // so it is raised by hand for the bound handlers.
                checkBox.IsChecked = !checkBox.IsChecked.GetValueOrDefault();
                checkBox.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                e.Handled = true;
                return;
            }
        }
    }

    private static bool IsAutomated(CharacterRow row)
    {
        // A row counts as automated if either mode is on.
        return row.AutoEnabled || row.ThiefEnabled;
    }

    private bool CanRunRowCommand(DependencyObject source, bool useSelection)
    {
        if (useSelection)
        {
            var selected = RowsGrid.SelectedItem as CharacterRow;
            // Contains rejects a selection that still points at a row already removed from Rows.
            return selected != null && Rows.Contains(selected);
        }
        if (source != null
            && ItemsControl.ContainerFromElement(RowsGrid, source) is DataGridRow gridRow
            && gridRow.Item is CharacterRow row)
            return Rows.Contains(row);
        return false;
    }

    private ContextMenu BuildContextMenu()
    {
        var state = new ContextMenuState();
        state.Window = this;
        state.ContextMenu = new ContextMenu();
        RowsGrid.ContextMenuOpening += state.OnRowMenuOpening;
        AddMenuItem(state.ContextMenu, MenuText.LoadLabel(), OnLoadClickedAsync);
        AddMenuItem(state.ContextMenu, MenuText.CloseLabel(), OnClosedAsync);
        state.ContextMenu.Items.Add(CreateSeparator());
        var syncAll = new MenuItem { Header = MenuText.SyncAllLabel(), ToolTip = MenuText.SyncAllTip() };
        syncAll.Click += state.OnSyncAllClick;
        state.ContextMenu.Items.Add(syncAll);
        var syncSelected = new MenuItem { Header = MenuText.SyncSelectedLabel(), ToolTip = MenuText.SyncSelectedTip() };
        syncSelected.Click += state.OnSyncSelectedClick;
        state.ContextMenu.Items.Add(syncSelected);
        var serverMenu = new MenuItem { Header = MenuText.ServerMenuLabel() };
        string[] servers =
        {
            MenuText.ServerName1(), MenuText.ServerName2(), MenuText.SeparatorMarker(), MenuText.ServerName3(),
            MenuText.ServerName4(), MenuText.SeparatorMarker(), MenuText.ServerName5(), MenuText.ServerName6()
        };
        for (var i = 0; i < servers.Length; i++)
        {
            var command = new MenuCommandState();
            command.RowMenu = state;
            command.ServerName = servers[i];
            // Marker entries become separators instead of servers.
            if (command.ServerName == MenuText.SeparatorMarker())
            {
                serverMenu.Items.Add(CreateSeparator());
            }
            else
            {
                var serverItem = new MenuItem { Header = command.ServerName, ToolTip = MenuText.ServerTip() };
                serverItem.Click += command.OnServerClick;
                serverMenu.Items.Add(serverItem);
            }
        }
        AttachSubmenuTimers(serverMenu);
        state.ContextMenu.Items.Add(serverMenu);
        state.ExpandMenuItem = new MenuItem { Header = MenuText.LabelMenuKey() };
        state.ExpandMenuItem.SubmenuOpened += state.OnExpandOpened;
        LabelItem[] labels = menuLabels[MenuText.LabelMenuKey()];
        for (var i = 0; i < labels.Length; i++)
        {
            var handlers = new LabelMenuHandlers();
            handlers.RowMenu = state;
            handlers.Item = labels[i];
            if (handlers.Item.Label == MenuText.SeparatorMarker())
            {
                handlers.RowMenu.ExpandMenuItem.Items.Add(CreateSeparator());
            }
            else
            {
                handlers.CheckMenuItem = new MenuItem
                {
                    Header = handlers.Item.Label,
                    IsCheckable = handlers.Item.Label != MenuText.ClearLabel()
                };
                handlers.CheckMenuItem.Click += handlers.OnLabelClick;
                handlers.RowMenu.ExpandMenuItem.Items.Add(handlers.CheckMenuItem);
            }
        }
        state.ContextMenu.Items.Add(state.ExpandMenuItem);
        // The PK mode of the selected characters: Dl() is mode 1, DL() mode 2, the peace entry 0.
        var pkMenu = new MenuItem { Header = MenuText.PkMenuLabel() };
        foreach (var mode in new[] { MenuText.PkPeaceLabel(), MenuText.Dl(), MenuText.DL() })
        {
            var pkItem = new MenuItem { Header = mode };
            pkItem.Click += new AsyncModeHandler { Mode = mode, Window = this }.OnModeClick;
            pkMenu.Items.Add(pkItem);
        }
        state.ContextMenu.Items.Add(pkMenu);
        state.HeaderMenuItem = new MenuItem { Header = MenuText.RunSelectedLabel() };
        state.HeaderMenuItem.Click += state.OnRunSelectedClick;
        // Inserted at index 0 after the rest are built, so it appears as the first menu entry.
        state.ContextMenu.Items.Insert(0, state.HeaderMenuItem);
        state.ContextMenu.Items.Add(CreateSeparator());
        var stop = new MenuItem { Header = MenuText.StopLabel(), ToolTip = MenuText.StopTip() };
        stop.Click += state.OnStopClick;
        state.ContextMenu.Items.Add(stop);
        var remove = new MenuItem { Header = MenuText.RemoveLabel(), ToolTip = MenuText.RemoveTip() };
        remove.Click += state.OnRemoveClick;
        state.ContextMenu.Items.Add(remove);
        state.ContextMenu.Opened += state.OnMenuOpened;
        return state.ContextMenu;
    }

    private void OnMenuCommand(string command)
    {
        // Does nothing outside preview or without a selected row.
        if (!isPreview || selectedRow is not { } row)
            return;
        StatusTextBlock.Text = MenuText.CommandLogPrefix() + row.Name + MenuText.Colon() + command;
        AppendLog(StatusTextBlock.Text);
        // Commands are compared with the menu header text, so the labels double as command keys.
        if (command == MenuText.RemoveLabel())
            Rows.Remove(row);
        if (command == MenuText.StopLabel())
        {
            // Clearing both flags makes IsAutomated false for this row.
            row.AutoEnabled = false;
            row.ThiefEnabled = false;
            row.Snapshot = row.Snapshot with { Running = false };
            row.OperationNote = MenuText.StoppedNote();
        }
    }

    private void AddUpdateMenuItem(MenuItem menu)
    {
        menu.Items.Add(CreateSeparator());
        updateMenuItem = new MenuItem
        {
            Header = MenuText.UpdateMenuLabel(),
            IsEnabled = false,
            ToolTip = MenuText.UpdateMenuTip()
        };
        updateMenuItem.Click += OnUpdateMenuItemClick;
        menu.Items.Add(updateMenuItem);
        menu.SubmenuOpened += OnUpdateSubmenuOpened;
        // The menu holding the item shows the running version; each time it loads, an interactive
        // update check runs.
        var header = new ClientHeaderUpdater { Owner = this, HeaderItem = menu };
        menu.Loaded += header.UpdateHeader;
        menu.Loaded += header.OnHeaderLoadedAsync;
    }

    private void RefreshUpdateMenuHeader()
    {
        if (updateMenuItem == null)
            return;
        // An announcement counts for 60 minutes. After that the header reverts and the item is
        // disabled again.
        bool hasRecent = announcedSect != MenuText.NoSect() && DateTime.Now - announcedAt < TimeSpan.FromMinutes(60);
        updateMenuItem.Header = hasRecent
            ? MenuText.SectPrefix() + announcedSect + MenuText.SectTimePrefix() + announcedAt.ToString(MenuText.SectTimeFormat()) + MenuText.SectSuffix()
            : MenuText.UpdateMenuLabel();
        updateMenuItem.IsEnabled = hasRecent;
    }

    private void ProcessBridgeChat(CharacterRow row, GameSnapshot snapshot)
    {
        var chatState = new ChatState();
        BridgeChat? chat = snapshot.Bridge?.Chat;
        if (chat == null || chat.Rows == null)
            return;
        // -1 marks a character whose chat sequence has never been recorded.
        chatState.Seq = chatSeqByPid.GetValueOrDefault(row.Pid, -1L);
        if (chatState.Seq < 0 || chat.Seq < chatState.Seq)
        {
            chatSeqByPid[row.Pid] = chat.Seq;
            // On first sight only the current position is stored, so chat already on screen is not
            // replayed as new.
            if (chatState.Seq < 0)
                return;
            // After a reset every row belongs to the new sequence.
            chatState.Seq = -1;
        }
        foreach (BridgeChatRow chatRow in chat.Rows.Where(chatState.IsNewer).OrderBy(DelegateCache.Instance.ChatSequenceOf))
        {
            var decoder = new ChatArgDecoder();
            decoder.Row = chatRow;
            // Diagnostic counters are never reset here, so at most 40 raw chat lines and 80 tip
            // lines are logged per window lifetime.
            if (chatDiagnosticCount < 40)
            {
                chatDiagnosticCount++;
                DraftStore.AppendDiagnostic(MenuText.ChatLogPrefix() + row.Name + MenuText.ChatOpen() + string.Join(MenuText.ChatFieldSeparator(), Enumerable.Range(0, 5).Select(decoder.DecodeArg)) + MenuText.ChatClose());
            }
            if (decoder.DecodeArg(0) == MenuText.TipChannel())
            {
                if (tipDiagnosticCount < 80)
                {
                    tipDiagnosticCount++;
                    DraftStore.AppendDiagnostic(MenuText.TipLogPrefix() + row.Name + MenuText.Colon() + decoder.DecodeArg(2));
                }
                GetAutoRunState(row)?.Executor.NoteTip(decoder.DecodeArg(2));
            }
            else
            {
                string joined = string.Join(MenuText.ChatJoinSeparator(), Enumerable.Range(0, 5).Select(decoder.DecodeArg));
                if (joined.IndexOf(MenuText.SectKeyword(), StringComparison.OrdinalIgnoreCase) >= 0 || joined.Contains(MenuText.SectKeywordAlt(), StringComparison.OrdinalIgnoreCase))
                {
                    DraftStore.AppendDiagnostic(MenuText.SectChatLogPrefix() + row.Name + MenuText.ChatOpen() + string.Join(MenuText.ChatFieldSeparator(), Enumerable.Range(0, 5).Select(decoder.DecodeArg)) + MenuText.ChatClose());
                    string sect = AcBaAnnouncement.Sect(joined);
                    if (sect != AcBaAnnouncement.Unknown)
                    {
                        // The same sect repeated within a minute is ignored. A different sect, or
                        // the same one more than a minute later, re-stamps the time and logs
                        // again.
                        if (sect != announcedSect || DateTime.Now - announcedAt > TimeSpan.FromMinutes(1))
                        {
                            announcedSect = sect;
                            announcedAt = DateTime.Now;
                            RefreshUpdateMenuHeader();
                            AppendLog(MenuText.SectLogPrefix() + sect + MenuText.SectLogSuffix());
                        }
                    }
                }
                // Trimmed and lower-cased, so it matches only when the trade channel names are
                // lower-case.
                string channel = decoder.DecodeArg(0).Trim().ToLowerInvariant();
                bool isTrade = channel == MenuText.TradeChannel1() || channel == MenuText.TradeChannel2() || channel == MenuText.TradeChannel3();
                // Argument 2 holds the message text. Trade lines with blank text are not kept.
                if (isTrade && decoder.DecodeArg(2).Trim().Length > 0)
                {
                    chatMessages.Add(new ChatMessage(DateTime.Now.ToString(MenuText.ChatTimeFormat()), decoder.DecodeArg(1).Trim(), row.Name, decoder.DecodeArg(2).Trim()));
                    // Keeps the 300 newest messages, dropping the oldest first.
                    while (chatMessages.Count > 300)
                        chatMessages.RemoveAt(0);
                }
            }
        }
        // Max keeps the stored position from moving backwards once rows have been handled.
        chatSeqByPid[row.Pid] = Math.Max(chatState.Seq, chat.Seq);
    }

    internal static void OpenHiddenWindow(string outputPath, string path)
    {
        var exporter = new ReportExporter();
        exporter.OutputPath = outputPath;
        // The file name prefix is checked before any window is created. Otherwise an
        // ArgumentException is thrown.
        if (!Path.GetFileName(path).StartsWith(MenuText.HiddenWindowFilePrefix(), StringComparison.Ordinal))
            throw new ArgumentException(MenuText.HiddenWindowFileError());
        exporter.Window = new MainWindow(true, path, false) { ShowActivated = false, ShowInTaskbar = false };
        exporter.Window.Show();
        // Queued at ApplicationIdle so the export runs after the hidden window has finished
        // loading.
        exporter.Window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(exporter.ExportAsync));
    }

    private static int[] ParseIdList(string json)
    {
        try
        {
            // A JSON null gives an empty list. Ids are kept only if positive, and are
            // de-duplicated in first-seen order.
            return (JsonSerializer.Deserialize<List<CharacterSummary>>(json) ?? new List<CharacterSummary>())
                .Select(DelegateCache.Instance.ParseSlotIdOf)
                .Where(DelegateCache.Instance.IsPositiveNumber)
                .Distinct()
                .ToArray();
        }
        catch (JsonException)
        {
            // Only malformed JSON is swallowed. Other exceptions reach the caller.
            return Array.Empty<int>();
        }
    }
}
