using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

/// <summary>Start-up, timers and lifecycle of the window, the in-window update, the client status and the preview modes.</summary>
public partial class MainWindow
{
    Window? reportWindow;
    Grid? titleBar;

    /// <summary>The title's detail: free CPU and free memory, as RefreshUsage last sampled them.</summary>
    string titleDetail => cpuFreeText + StringTable.TitleSeparator() + memoryFreeText;

    private sealed partial class AppWorkflows
    {
        /// <summary>
        /// Deactivated: the hover timers reopen submenus under the pointer, so the menus are closed
        /// once the window loses the focus.
        /// </summary>
        internal void OnWindowDeactivated(object? sender, EventArgs e)
        {
            foreach (var item in Window._menu.Items.OfType<MenuItem>())
            {
                item.IsSubmenuOpen = false;
                if (item.ContextMenu is { } menu) menu.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs once, 300 ms after the watchers start: the start-up update check. A build with
        /// sequence 0 never self-updates (as AutoUpdateFlow), so it gets no updater. The 30-minute
        /// update timer starts here.
        /// </summary>
        internal async void OnStartupAsync(object? sender, EventArgs e)
        {
            Window._refresh_timer.Stop();
            if (Window.startupUpdateChecked || Window.isClosing) return;
            if (ClientBuild.Sequence != 0) Window.updater = new AutoUpdater(Window.api, Path.Combine(Window._store.Root, "staging"));
            Window.startupUpdateChecked = true;
            Window._update_timer.Start();
            await Window.CheckClientUpdate(false);
        }

        /// <summary>
        /// Every second after sign-in: the texts that depend on time (the 60-second session window,
        /// the 60-minute sect announcement of the update item).
        /// </summary>
        internal void OnTimerTick(object? sender, EventArgs e)
        {
            Window.UpdateStatusText();
            Window.RefreshUpdateMenuHeader();
        }

        /// <summary>Every 20 seconds after sign-in: the sessions are refreshed within their 60-second window.</summary>
        internal async void OnPeriodicRefreshAsync(object? sender, EventArgs e)
        {
            if (Window.isPreview || Window.isClosing || Window.isRefreshingSessions) return;
            try { await Window.RefreshSessionsAsync(); }
            catch (OperationCanceledException) { }
        }
    }

    /// <summary>
    /// The update downloaded in this session, found again (and verified again) in the staging
    /// folder; App applies it after the window has closed.
    /// </summary>
    public StagedUpdate? PendingUpdate => lastInstalledUpdate > 0 ? updater?.FindStaged(ClientBuild.Sequence) : null;

    /// <summary>The bug-report view, as the Content of its own window (see ShowPreviewReport).</summary>
    public FrameworkElement BugReportContent
    {
        get
        {
            if (reportWindow is null) ShowPreviewReport(false);
            return (FrameworkElement)reportWindow!.Content;
        }
    }

    /// <summary>
    /// --write-diagnostics: a preview window on its own temporary store is built, filled and laid
    /// out off screen (tabs, account list, team schedule, report), and a second instance on the
    /// same store builds the menu; every check that passes is counted. A failed check throws, and
    /// App writes the error instead.
    /// </summary>
    public static object RunPreviewScenario()
    {
        var context = new RunContext { IsolatedStore = Path.Combine(Path.GetTempPath(), "FenriNor-scenario-" + System.Guid.NewGuid().ToString("N")), Windows = new List<MainWindow>() };
        try
        {
            var state = new ScenarioState { Window = context.OpenWindow(true) };
            state.Owner = state.Host = state.Window;
            state.Window.ShowPreviewDashboard();
            context.EnsureCondition(state.Window.Rows.Count == 3, "dashboard rows");
            state.CharacterRow = state.Window.Rows[0];
            state.Element = (FrameworkElement)state.Window.Content;
            state.MeasureAndArrange();
            context.EnsureCondition(state.Element.ActualWidth > 0, "window layout");
            for (var tab = 0; tab < state.Window.MainTabs.Items.Count; tab++)
            {
                state.Window.SetPreviewTab(tab);
                state.MeasureAndArrange();
                context.EnsureCondition(state.Window.MainTabs.SelectedIndex == tab, "tab " + tab);
            }
            // The account list holds the sample character's account, and selecting that row selects it.
            var account = state.Window.list.Items.Cast<object>().FirstOrDefault(state.MatchesAccountObject);
            context.EnsureCondition(account is not null, "account row");
            state.Window.list.SelectedItem = account;
            context.EnsureCondition(state.Window.list.SelectedItems.OfType<AccountRow>().Any(state.MatchesAccount), "account selected");
            // The character leads a team: its lines name it, and an entry at the first slot lands in
            // the owner's schedule book.
            ((TextBox)state.Owner.controlsByKey[MainControlKind.Members]).Text = state.CharacterRow.Name;
            state.Owner.PopulateTeamList();
            var team = state.Owner.SelectedScheduleTeam;
            context.EnsureCondition(team is not null && state.HasTeamLines(team) && state.GetTeamLines(team).Contains(state.CharacterRow.Name), "team lines");
            state.Owner._autoScheduleTime.Text = StringTable.FirstSlotTime();
            state.Owner._autoScheduleAction.SelectedIndex = 0;
            state.Owner.SaveSchedule();
            context.EnsureCondition(state.Owner._autoSchedule.Entries.Any(state.IsSelectedSlot), "schedule slot");
            // A second instance on the same store hosts the menu; every root is found by its tag.
            state.Host = new MainWindow(true, context.IsolatedStore, true);
            state.Host.Closed += context.TrackWindowClosed;
            context.Windows.Add(state.Host);
            state.Host.OnMainMenuLoaded(state.Host.mainMenu, new RoutedEventArgs());
            foreach (var name in state.Host._menus.Keys) context.EnsureCondition(state.FindMenuItem(name).Tag as string == name, "menu " + name);
            state.Window.ShowPreviewReport(false);
            state.Element = state.Window.BugReportContent;
            state.MeasureAndArrange();
            context.EnsureCondition(state.Element.ActualHeight > 0, "report layout");
            // Queued work (bindings, layout) runs in a nested frame before the windows close.
            state.FirstStopFrame = new DispatcherFrame();
            state.Window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(state.StopFrame));
            Dispatcher.PushFrame(state.FirstStopFrame);
            foreach (var window in context.Windows) window.Close();
            // The Closed handlers run before the count is compared.
            state.SecondStopFrame = new DispatcherFrame();
            state.Window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(state.StopSecondFrame));
            Dispatcher.PushFrame(state.SecondStopFrame);
            context.EnsureCondition(context.Count == context.Windows.Count, "windows closed");
            return new { status = "passed", checks = context.PassedChecks };
        }
        finally
        {
            try { if (Directory.Exists(context.IsolatedStore)) Directory.Delete(context.IsolatedStore, true); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        }
    }

    public void SetPreviewTab(int index) => MainTabs.SelectedIndex = Math.Clamp(index, 0, MainTabs.Items.Count - 1);

    /// <summary>Preview: the tutorial tab of the classic layout, where the video is, or back to the first tab.</summary>
    public void ShowPreviewClassicVideo(bool show) { if (isPreview) PreviewClassicTab(show ? 2 : 0); }

    /// <summary>
    /// Preview has no sessions or clients, so the dashboard shows three sample characters; their
    /// account counts as known, so the account lists offer it.
    /// </summary>
    public void ShowPreviewDashboard()
    {
        if (!isPreview) return;
        for (var i = Rows.Count; i < 3; i++)
        {
            var row = CharacterRow.Pending(1000 + i, "preview");
            row.Snapshot = row.Snapshot with { Guid = "preview-" + i, Name = "Preview " + (i + 1), Level = 80 + i, Hp = 1, MaxHp = 1, Mp = 1, MaxMp = 1 };
            Rows.Add(row);
            if (!settings.KnownAccounts.Contains(row.Account)) settings.KnownAccounts.Add(row.Account);
        }
        RefreshAccountLists();
        MainTabs.SelectedItem = _sessionsTab;
        UpdateStatusText();
    }

    /// <summary>Preview: the state while stored sessions are being restored.</summary>
    public void ShowPreviewLoading()
    {
        if (!isPreview) return;
        isRefreshingSessions = true;
        UpdateLoginButton();
        LoginStatus.Text = statusText.Text = StringTable.RestoringSessions();
    }

    /// <summary>
    /// The bug-report panel leaves its tab for a window of its own; the window is shown only when
    /// asked, and it has no owner, because a window never shown cannot own one.
    /// </summary>
    public void ShowPreviewReport(bool show)
    {
        if (reportWindow is null)
        {
            var panel = (FrameworkElement)ait.Parent;
            if (panel.Parent is ContentControl tab) tab.Content = null;
            reportWindow = new Window { Title = Title, Content = panel, Width = Width, Height = Height, Background = Background };
        }
        if (show) reportWindow.Show();
    }

    /// <summary>First step after InitializeComponent: the window's own events, the message hook, the characters' row menu and the timers' ticks.</summary>
    void SetupWindow()
    {
        SubscribeEvents();
        BuildTitleBar();
        var hook = new HwndHookInstaller { Owner = this };
        SourceInitialized += hook.OnSourceInitialized;
        Closed += hook.OnClosed;
        RowsGrid.ContextMenu = BuildContextMenu();
        // Every 4 s once the sessions are loaded: CPU and memory in the title, and the client status.
        statusTimer.Tick += (_, _) => { RefreshUsage(); _ = RefreshClientStatusAsync(); };
        _update_timer.Tick += async (_, _) => await CheckClientUpdate(false);
    }

    /// <summary>
    /// The custom title bar on top of rootPanel: the title, then the factory's minimize and close
    /// buttons. The chrome's caption (its height below the top resize border) ends with the bar, so
    /// the menu under it stays client; WndProc answers the bar's hit test.
    /// </summary>
    void BuildTitleBar()
    {
        titleBar = new Grid { Height = 30, Background = Brushes.White };
        titleBar.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        var factory = new TitleBarButtonFactory { TitleBar = titleBar, Owner = this };
        var title = new TextBlock { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Title)) { Source = this });
        titleBar.Children.Add(title);
        titleBar.MouseLeftButtonDown += factory.OnTitleBarMouseDown;
        // Add sizes the button columns as Auto; each button is 40 wide.
        factory.CreateTitleButton("\u2013", 1, factory.OnMinimizeClick).Width = 40;
        factory.CreateTitleButton("\u2715", 2, factory.OnCloseClick).Width = 40;
        DockPanel.SetDock(titleBar, Dock.Top);
        rootPanel.Children.Insert(0, titleBar);
        System.Windows.Shell.WindowChrome.SetWindowChrome(this, new System.Windows.Shell.WindowChrome { CaptionHeight = titleBar.Height - SystemParameters.WindowResizeBorderThickness.Top, GlassFrameThickness = new Thickness(0), UseAeroCaptionButtons = false });
    }

    /// <summary>The values the title and the update item compare against start as the table's "none" entries; the window owns its dialogs, and the chat tab lists the trade chat.</summary>
    void InitializeState()
    {
        titleNotice = StringTable.None();
        announcedSect = StringTable.NoSect();
        cpuFreeText = memoryFreeText = StringTable.UnknownValue();
        sessionId = System.Guid.NewGuid();
        dialogOwner = this;
        chatList.ItemsSource = chatMessages;
    }

    /// <summary>
    /// The security runtime holds the launch permits; it needs the embedded package's signed
    /// manifest, and a manifest that does not verify leaves it unset, so no client can be launched.
    /// Both are disposed when the window closes.
    /// </summary>
    void InitializeServices()
    {
        if (isPreview) return;
        agent = _client;
        try { bridgeHost = loginQueue = new SecurityRuntime(_client, _release_api_key, null, diagnostics.AppendDiagnostic); }
        catch (Exception error) { AppendLog(error.Message); }
    }

    /// <summary>The start-up update check, 300 ms after load (AppWorkflows.OnStartupAsync).</summary>
    void StartWatchers() => _refresh_timer.Start();

    void RefreshView(bool force)
    {
        if (force) RowsView.Refresh();
        UpdateStatusText();
        RefreshDisplay();
        UpdateWindowTitle();
    }

    /// <summary>
    /// Closing: timers stop, restart waits are cancelled, and a roster refresh, schedule pass or
    /// update check already running gets up to 5 s to notice isClosing and end.
    /// </summary>
    async Task StopAllWorkersAsync()
    {
        closing = _shutdown = true;
        foreach (var timer in new[] { _refresh_timer, _update_timer, _keepalive_timer, _background_timer }) timer.Stop();
        foreach (var source in restartSources.Values) source.Cancel();
        for (var wait = 0; wait < 100 && (isRefreshingClients || isRunningSchedules || updateBusy); wait++) await Task.Delay(50);
    }

    /// <summary>Waits for the start-up session refresh that the loaded workflow keeps in sessionsTask.</summary>
    Task WaitForStartupAsync() => sessionsTask ?? Task.CompletedTask;

    /// <summary>One refresh at a time: clients, client status and the view.</summary>
    async Task RefreshAsync()
    {
        await _refresh_lock.WaitAsync();
        try
        {
            await RefreshClientsAsync();
            await RefreshClientStatusAsync();
            RefreshView(true);
        }
        finally { _refresh_lock.Release(); }
    }

    void OnPollTimerTick(object? sender, EventArgs e) => _ = RefreshClientsAsync();

    void OnWindowLoaded(object sender, RoutedEventArgs e) => UpdateWindowTitle();

    /// <summary>
    /// Two jobs under one handler: the row menu's Close item closes the selected client; the
    /// window's Closed event ends the usage sampling and the report window.
    /// </summary>
    async void OnClosedAsync(object? sender, EventArgs e)
    {
        if (e is RoutedEventArgs)
        {
            if (selectedRow is not { } row || !clientSessions.TryGetValue(row.Pid, out var session)) return;
            try
            {
                await CloseClientAsync(row.Pid, session);
                clientSessions.Remove(row.Pid);
            }
            catch (Exception error) { AppendLog(row.Name + StringTable.ErrorSeparator() + DescribeError(error)); }
            return;
        }
        isClosed = usageStopped = true;
        if (!isSampling) ReleaseHandles();
        reportWindow?.Close();
    }

    /// <summary>
    /// WM_NCHITTEST (0x84): the title bar is caption (2) except its buttons. Every other message,
    /// and every other point, goes on to WPF.
    /// </summary>
    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg != 0x84 || titleBar is not { IsVisible: true }) return IntPtr.Zero;
        var position = lParam.ToInt64();
        var probe = new PointInRectChecker { Point = rootPanel.PointFromScreen(new Point((short)(position & 0xFFFF), (short)((position >> 16) & 0xFFFF))) };
        var buttons = new ButtonBoundsProvider { Element = rootPanel };
        if (!probe.ContainsPoint(new Rect(0, 0, rootPanel.ActualWidth, titleBar.ActualHeight)) || titleButtons.Select(buttons.GetButtonBounds).Any(probe.ContainsPoint)) return IntPtr.Zero;
        handled = true;
        return 2;
    }

    /// <summary>The first usage sample only primes the CPU counter, so it is taken as soon as the window exists.</summary>
    void OnWindowReady() { if (!isPreview) RefreshUsage(); }

    void TraceEvent(string text) => Trace.WriteLine(text);

    /// <summary>The update errors reported to the user (cf. AutoUpdateFlow.IsActionable); others reach the dispatcher.</summary>
    static bool IsUpdateModeError(Exception error) =>
        error is ApiException or HttpRequestException or InvalidDataException or JsonException or IOException or UnauthorizedAccessException;

    void OnUpdateMenuItemClick(object sender, RoutedEventArgs e) => _ = CheckClientUpdate(true);

    void OnUpdateSubmenuOpened(object sender, RoutedEventArgs e) => RefreshUpdateMenuHeader();

    /// <summary>The client status goes under the game path; the live-release check follows (at most every 5 min).</summary>
    async Task RefreshClientStatusAsync()
    {
        try
        {
            LoginStatus.Text = await Task.Run(GetClientStatus);
            await CheckClientDelivery(false);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>The client release the live channel expects is offered on the website.</summary>
    void ShowReleaseBrowser()
    {
        try { OpenUrl(StringTable.LookupString1124()); }
        catch (Exception error) when (error is System.ComponentModel.Win32Exception or InvalidOperationException) { AppendLog(error.Message); }
    }

    [DllImport("pdh.dll", CharSet = CharSet.Unicode)] static extern uint PdhOpenQuery(string? dataSource, nint userData, out nint query);
    [DllImport("pdh.dll", CharSet = CharSet.Unicode)] static extern uint PdhAddEnglishCounter(nint query, string path, nint userData, out nint counter);
    [DllImport("pdh.dll")] static extern uint PdhCollectQueryData(nint query);
    [DllImport("pdh.dll")] static extern uint PdhGetFormattedCounterValue(nint counter, uint format, out uint type, out PdhFmtCounterValue value);
    [DllImport("pdh.dll")] static extern uint PdhCloseQuery(nint query);
    /// <summary>kernel32 GlobalMemoryStatusEx; MemoryStatus is its MEMORYSTATUSEX.</summary>
    [DllImport("kernel32.dll")] static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);
}
