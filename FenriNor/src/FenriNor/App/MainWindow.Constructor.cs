/*
 * Builds and runs the main window. The constructor fills the window's collections, timers and
 * caches, then loads settings from a LocalStore and reads a login hash and release key from the
 * embedded package. It then builds the settings pages and connects timers and window events to an
 * AppWorkflows object that holds the isolated store path. Character rows live in Rows and are
 * shown through a filtered view. Adding or removing rows, or changing one, refreshes the summary
 * text and the panels for the selected character. Other members handle session bookkeeping, saving
 * state, the log list, choosing the client folder, and a client status check cached for five
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bootstrap;
using FenriNor.Core;
using Microsoft.Win32;
using static FenriNor.App.Localization.MenuText;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rows starts empty and is only watched after the constructor hooks OnRowsChanged, so every
    /// row added later gets its PropertyChanged handler through that method.
    /// </summary>
    public ObservableCollection<CharacterRow> Rows { get; } = [];
    public ICollectionView RowsView { get; }
    /// <summary>
    /// In preview mode the store lives in a temp folder, nothing is marked for persistence, and
    /// AppendLog and PersistState skip the store. A non-null isolatedStore replaces the store root.
    /// secondaryInstance stops PersistState from saving or forgetting sessions.
    /// </summary>
    public MainWindow(bool preview = false, string? isolatedStore = null, bool secondaryInstance = false)
    {
        _tracked_pids = new HashSet<int>();
        _account_timestamps = new Dictionary<string, DateTimeOffset>();
        _pid_counters = new Dictionary<int, long>();
        _images = new List<(string, byte[], BitmapSource)>();
        _visible_rows = Array.Empty<CharacterRow>();
        _pid_ticks = new Dictionary<int, long>();
        _last_status = LookupString78();
        _setting_values = new Dictionary<string, string>();
        draftSettings = new Dictionary<string, string>();
        draftFolder = LookupString312();
        draftFile = LookupString313();
        _saved_values = new Dictionary<string, string>();
        _selected_key = LookupString78();
        _skill_rows = new ObservableCollection<SkillRow>();
        _all_skill_rows = new List<SkillRow>();
        controlsByKey = new Dictionary<string, FrameworkElement>();
        defaultsByKey = new Dictionary<string, string>();
        saveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        _option_boxes = new List<CheckBox>();
        _option_elements = new List<FrameworkElement>();
        // Five menus, each mapped to an ordered array of labels. LookupString118 appears several
        // times inside one menu, so entries can repeat and position matters.
        _menu_labels = new Dictionary<string, LabelItem[]>
        {
            [LookupString394()] = new[] { new LabelItem(LookupString863(), false, false), new LabelItem(LookupString864(), false, false), new LabelItem(LookupString865(), false, false), new LabelItem(LookupString866(), false, false) },
            [LookupString436()] = new[] { new LabelItem(LookupString432(), true, false), new LabelItem(LookupString433(), true, false), new LabelItem(LookupString431(), true, false), new LabelItem(LookupString146(), true, false), new LabelItem(LookupString118(), false, false), new LabelItem(LookupString434(), true, false), new LabelItem(LookupString461(), false, false), new LabelItem(LookupString442(), false, false), new LabelItem(LookupString441(), false, false), new LabelItem(LookupString118(), false, false), new LabelItem(LookupString443(), false, false), new LabelItem(LookupString462(), false, false), new LabelItem(LookupString463(), false, false), new LabelItem(LookupString118(), false, false), new LabelItem(LookupString464(), false, false), new LabelItem(LookupString465(), false, false), new LabelItem(LookupString466(), false, false), new LabelItem(LookupString435(), true, false) },
            [LookupString447()] = new[] { new LabelItem(LookupString877(), false, false), new LabelItem(LookupString878(), false, false), new LabelItem(LookupString879(), false, false), new LabelItem(LookupString880(), false, false), new LabelItem(LookupString118(), false, false), new LabelItem(LookupString881(), false, false), new LabelItem(LookupString882(), false, false) },
            [LookupString124()] = new[] { new LabelItem(LookupString488(), false, false), new LabelItem(LookupString489(), false, false), new LabelItem(LookupString496(), false, false), new LabelItem(LookupString118(), false, false), new LabelItem(LookupString125(), false, false) },
            [LookupString430()] = new[] { new LabelItem(LookupString451(), false, false), new LabelItem(LookupString892(), false, false), new LabelItem(LookupString893(), false, false), new LabelItem(LookupString603(), false, false), new LabelItem(LookupString604(), false, false), new LabelItem(LookupString118(), false, false), new LabelItem(LookupString450(), false, false), new LabelItem(LookupString428(), true, false) }
        };
        _chat_messages = new ObservableCollection<ChatMessage>();
        _pid_names = new Dictionary<int, string>();
        _key_counters = new Dictionary<string, long>();
        _key_times = new Dictionary<string, DateTimeOffset>();
        _seen_keys = new HashSet<string>();
        _schedule_book = new AutoScheduleBook();
        _schedule_rows = new ObservableCollection<ScheduleRow>();
        // The schedule, status, keepalive, background, schedule clock and update timers tick every
        // 5 s, 4 s, 1 s, 20 s, 1 s and 30 min.
        _schedule_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _status_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        // Keys are compared ignoring case, so names that differ only in letter case share one
        // cached bitmap.
        _icon_cache = new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);
        _thumbnails = new Dictionary<int, ImageSource>();
        _positions = new Dictionary<CharacterRow, PositionSnapshot>();
        _tab_buttons = new List<Button>();
        _bridge_sessions = new Dictionary<int, BridgeSession>();
        // Ticks every 300 ms and is wired to workflows.OnStartupAsync at the end of the
        // constructor.
        _refresh_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        _character_contexts = new Dictionary<int, CharacterContext2>();
        _game_windows = new GameWindows();
        _flags = new Dictionary<string, bool>();
        _hidden_pids = new HashSet<int>();
        _row_tasks = new Dictionary<int, CancellationTokenSource>();
        _aliases = new Dictionary<string, string>();
        _client = new ApiClient(null, null);
        _bridge = new GameBridge();
        _cts = new CancellationTokenSource();
        _login_password_sha = LookupString78();
        _client_sessions = new Dictionary<int, ClientSession>();
        authSessions = new Dictionary<string, AuthSession>();
        _pending = new Dictionary<string, AuthSession>();
        _session_seen = new Dictionary<string, DateTimeOffset>();
        _keepalive_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _background_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        _account_boxes = new List<CheckBox>();
        _retry_counts = new Dictionary<string, int>();
        _pid_status = new Dictionary<int, string>();
        _client_status = LookupString78();
        _stopping_pids = new HashSet<int>();
        _attempt_history = new Dictionary<string, List<DateTimeOffset>>();
        _panels = new Dictionary<string, FrameworkElement>();
        _auto_states = new Dictionary<int, AutoRunState>();
        _passive_sessions = new Dictionary<int, BridgeSession>();
        _send_ticks = new Dictionary<int, long>();
        _ack_ticks = new Dictionary<int, long>();
        _notified_keys = new HashSet<string>();
        _last_runs = new Dictionary<string, DateTime>();
        _status_by_key = new Dictionary<string, string>();
        _release_api_key = LookupString78();
        // Both semaphores start with one free slot and a maximum of one, so only one caller at a
        // time can hold each of them.
        _refresh_lock = new SemaphoreSlim(1, 1);
        _update_text = LookupString78();
        vipRules = LookupString1102();
        _advanced_rules = LookupString1103();
        _advanced_controls = new Dictionary<string, FrameworkElement>();
        _save_lock = new SemaphoreSlim(1, 1);
        _schedule_clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _client_version = LookupString1023();
        _latest_version = LookupString1023();
        _pid_levels = new Dictionary<int, int>();
        _update_status = LookupString78();
        _update_timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(30) };
        _update_message = LookupString78();
        _mission_catalogs = new Dictionary<string, MissionCatalog>();
        // IsolatedStore and Window are set before any handler of workflows is attached, and the
        // store root below is read from workflows.IsolatedStore.
        var workflows = new AppWorkflows();
        workflows.IsolatedStore = isolatedStore;
        workflows.Window = this;
        _secondary_instance = secondaryInstance;
        // Must run before anything that uses named controls, such as SetupWindow, UpdateStatusText
        // or the Search box read by FilterRow.
        InitializeComponent();
        SetupWindow();
        RowsView = CollectionViewSource.GetDefaultView(Rows);
        RowsView.Filter = FilterRow;
        DataContext = this;
        isPreview = preview;
        Deactivated += workflows.OnWindowDeactivated;
        Rows.CollectionChanged += OnRowsChanged;
        // Example with a work area 680 high: Height = min(900, 656) = 656 and MinHeight = min(700,
        // 656) = 656. With 1040: Height 900 and MinHeight 700.
        Height = Math.Min(900, SystemParameters.WorkArea.Height - 24); MinHeight = Math.Min(700, SystemParameters.WorkArea.Height - 24);
        UpdateStatusText();
        // Store root is the isolated store if one was given. Otherwise it is a temp subfolder in
        // preview mode, or null, which leaves the choice to LocalStore.
        _store = new LocalStore(workflows.IsolatedStore ?? (preview ? Path.Combine(Path.GetTempPath(), LookupString1104()) : null));
        _settings = _store.LoadSettings();
        _game_credentials = new GameCredentials(_store.Root, true);
        // Set to true whatever the loaded settings held.
        _settings.RememberGamePassword = true;
        Modes.IsChecked = true; AutoInstall.IsChecked = true;
        AccountIdentity.Text = _settings.LastAccount; GamePath.Text = _settings.ClientRoot;
        // True only when there is no isolated store and this is not a preview run.
        _persist = workflows.IsolatedStore is null && !preview;
        // The package is disposed at once, and only these two values are kept. A package that is
        // missing or does not verify leaves them empty; the client status then reports it.
        try
        {
        // Only IOException, InvalidDataException and JsonException are caught and logged; any
        // other exception from loading escapes the constructor.
        using (var package = EmbeddedPackageLoader.Load()) { _login_password_sha = package.Profile.LoginSha256; _release_api_key = package.ReleaseSignature; }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException) { AppendLog(ex.Message); }
        // Settings pages are built before InitializeState and BuildSettingsContent, and
        // RefreshDisplay runs before services start.
        BuildSettingsPages(); InitializeState(); BuildSettingsContent(); RefreshDisplay(); InitializeServices();
        MainTabs.SelectedIndex = 0; _refresh_timer.Tick += workflows.OnStartupAsync; _keepalive_timer.Tick += workflows.OnTimerTick; _background_timer.Tick += workflows.OnPeriodicRefreshAsync; Loaded += workflows.OnLoaded; Closing += workflows.OnClosing;
    }
    /// <summary>
    /// Non-row items are hidden and a blank search shows every row. Otherwise name, account and
    /// class are joined, Đ/đ become D/d on both sides, and a match ignores case and accent marks. Đ
    /// is a separate letter rather than D plus a mark, so IgnoreNonSpace alone would not match it.
    /// Example: "duc" finds a row named "Đức".
    /// </summary>
    bool FilterRow(object o) { if (o is not CharacterRow r) return false; var term = Search?.Text.Trim() ?? LookupString78(); if (term.Length == 0) return true; return CultureInfo.InvariantCulture.CompareInfo.IndexOf((r.Name + LookupString145() + r.Account + LookupString145() + r.ClassName).Replace('Đ', 'D').Replace('đ', 'd'), term.Replace('Đ', 'D').Replace('đ', 'd'), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0; }
    /// <summary>
    /// TextChanged may fire during InitializeComponent, before RowsView has been assigned, hence
    /// the null check.
    /// </summary>
    void OnSearchTextChanged(object sender, TextChangedEventArgs e) { if (RowsView != null) RowsView.Refresh(); }
    /// <summary>
    /// Subscribes added rows and unsubscribes removed ones, so a removed row no longer drives
    /// summary or detail updates.
    /// </summary>
    void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs e) { if (e.NewItems != null) foreach (CharacterRow r in e.NewItems) r.PropertyChanged += OnRowPropertyChanged; if (e.OldItems != null) foreach (CharacterRow r in e.OldItems) r.PropertyChanged -= OnRowPropertyChanged; UpdateStatusText(); RefreshDisplay(); }
    /// <summary>
    /// Any row change refreshes the summary. Detail panels are rebuilt only for the selected row,
    /// and its dependent data is cleared once it no longer has a character.
    /// </summary>
    void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e) { UpdateStatusText(); if (sender is CharacterRow r && CharacterGrid.SelectedItem == r) { if (r.HasCharacter) { UpdateErrands(r); UpdateStore(r); UpdateSelectionHeading(r, false); RefreshCharacter(r, false); } else ClearDependentData(r); } }
    void UpdateStatusText()
    {
        // Returns early if the summary controls are not created yet.
        if (SummaryAccounts == null) return;
        // Checked in order: preview text, no sessions, at least one session ready by
        // IsSessionActive, otherwise the fallback text.
        DashboardNote.Text=isPreview?LookupString1108():authSessions.Count==0?LookupString1107():authSessions.Keys.Any(IsSessionReady)?LookupString1106():LookupString1105();
        SummaryAccounts.Text=$"{Rows.Count}{LookupString1109()}{Rows.Count(r=>r.Status=="ONLINE")}{LookupString1110()}";
        SummaryBuy.Text=$"{Rows.Count(r=>r.BuyRecommended)}{LookupString1111()}";
        RefreshAccounts.Content=$"{LookupString1112()}{Rows.Count}{LookupString138()}";
        RefreshAccounts.IsEnabled=Rows.Count>0;
        // Preview counts distinct accounts among the rows; a normal run counts authenticated
        // sessions.
        SummaryRefreshed.Text=$"{(isPreview?Rows.Select(r=>r.Account).Distinct().Count():authSessions.Count)}{LookupString1113()}";
        // When the draft view is on, only headers are refreshed and the grid height is left alone.
        if (isDraftEnabled) { RefreshHeaders(); return; }
        // Height is 70 + 32 per row, kept between 140 and a cap. The cap is 140 when Mode index is
        // 6, 190 when the window is under 800 high, and 276 otherwise. Example at Height 900: 5
        // rows give 230, and 10 rows give 390, cut to 276.
        if (AllShown != null && AllShown.IsChecked==true) CharacterGrid.Height=Math.Clamp(70+Rows.Count*32,140,Mode?.SelectedIndex==6?140:Height<800?190:276);
    }
    /// <summary>
    /// Goes through RowsView, so only rows passing the search filter are selected. Clearing goes
    /// through Rows and affects every row.
    /// </summary>
    void OnSelectAllClicked(object sender, RoutedEventArgs e) { foreach (CharacterRow r in RowsView) r.SelectedForBatch = true; }
    void OnClearSelectionClicked(object sender, RoutedEventArgs e) { foreach (CharacterRow r in Rows) r.SelectedForBatch = false; }
    /// <summary>
    /// Newest entries go on top and the list keeps at most 150; older ones drop off the bottom.
    /// </summary>
    void AppendLog(string message) { if (!isPreview) _store.AppendDiagnostic(message); Logs.Items.Insert(0, $"{DateTime.Now.ToString(LookupString154())}{LookupString1114()}{message}"); while (Logs.Items.Count>150) Logs.Items.RemoveAt(Logs.Items.Count-1); }
    /// <summary>
    /// Sessions are deduplicated by account name with pending ones first, so a pending session wins
    /// over an authenticated one for the same name. With no sessions left, the saved session is
    /// forgotten.
    /// </summary>
    void PersistState() { if (isPreview) return; _store.SaveSettings(_settings); if (_secondary_instance) return; var sessions=_pending.Values.Concat(authSessions.Values).GroupBy(s=>s.Account.Name,StringComparer.Ordinal).Select(g=>g.First()).ToList(); if (sessions.Count>0) _store.SaveSessions(sessions); else _store.ForgetSession(); }
    bool HasLoginInput=>!string.IsNullOrWhiteSpace(AccountIdentity.Text) && !string.IsNullOrWhiteSpace(Password.Password);
    /// <summary>
    /// Login is disabled while a login, identity refresh or session load is running, or when either
    /// field is blank.
    /// </summary>
    void UpdateLoginButton(){Login.IsEnabled=HasLoginInput && !_logging_in && !_refreshing_identity && !_loading_sessions;}
    /// <summary>
    /// Moves the account from pending to authenticated and stamps it as seen now, which starts its
    /// 60-second window in IsSessionActive.
    /// </summary>
    void OnSessionAuthenticated(AuthSession session)
    {
        _pending.Remove(session.Account.Name);
        authSessions[session.Account.Name]=session;
        _session_seen[session.Account.Name]=DateTimeOffset.UtcNow;
        // LogoutAll stopped the schedule refresh; a session coming back starts it again.
        scheduleTimer.Start();
        RefreshSessionList();
        UpdateStatusText();
        RefreshDisplay();
        if (CharacterGrid.SelectedItem is CharacterRow row) ClearDependentData(row);
        LoadMissionCatalog(session);
    }
    void RefreshDisplay()
    {
        RefreshAccountLists();
    }
    /// <summary>
    /// The client status refresh is not awaited, so the panel shows at once and the status fills in
    /// later.
    /// </summary>
    void ShowLoginPanel()
    {
        LoginPanel.Visibility=Visibility.Visible;
        Password.Clear();
        UpdateStatusText();
        _keepalive_timer.Start();
        _background_timer.Start();
        LoginStatus.Text=LookupString1115();
        _ = RefreshClientStatusAsync();
    }
    /// <summary>
    /// Enter sends the same call as clicking sign in.
    /// </summary>
    void OnKeyDown(object sender,KeyEventArgs e){ if(e.Key==Key.Enter) OnSignInClicked(sender,e); }
    /// <summary>
    /// Two API error codes get fixed messages and other API errors keep their own text. Network
    /// failures, cancellations (including HttpClient timeouts) and format errors map to fixed
    /// texts.
    /// </summary>
    static string DescribeError(Exception ex)
    {
        if (ex is ApiException api)
        {
            if (api.Code==LookupString1116()) return LookupString1118();
            if (api.Code==LookupString1117()) return LookupString1119();
            return ex.Message;
        }
        return ex switch
        {
            HttpRequestException => LookupString1120(),
            TaskCanceledException => LookupString1121(),
            FormatException => LookupString1122(),
            _ => ex.Message
        };
    }
    /// <summary>
    /// Switches to tab index 4 with empty account, password and message fields and the cursor in
    /// the account box.
    /// </summary>
    void OnCreateAccountClicked(object sender,RoutedEventArgs e)
    {
        MainTabs.SelectedIndex=4;
        AccountIdentity.Clear();
        Password.Clear();
        LoginMessage.Text=LookupString78();
        AccountIdentity.Focus();
    }
    void OnBackClicked(object sender,RoutedEventArgs e){ShowLoginPanel();}
    /// <summary>
    /// UseShellExecute lets the shell open the URL with the default handler.
    /// </summary>
    static void OpenUrl(string url){Process.Start(new ProcessStartInfo(url){UseShellExecute=true});}
    void OnOpenHelpClicked(object sender,RoutedEventArgs e){OpenUrl(LookupString1123());}
    void OnOpenWebsiteClicked(object sender,RoutedEventArgs e){OpenUrl(LookupString1124());}
    void OnBrowseClientClicked(object sender,RoutedEventArgs e)
    {
        OpenFolderDialog folderDialog=new(){Title=LookupString1125()};
        if(folderDialog.ShowDialog(this)!=true)return;
        string folder=folderDialog.FolderName;
        // Folders whose path starts with this prefix are refused, ignoring case.
        if(folder.StartsWith(LookupString1126(),StringComparison.OrdinalIgnoreCase)){MessageBox.Show(LookupString1127());return;}
        if(!File.Exists(Path.Combine(folder,LookupString1128(),LookupString1129()))){MessageBox.Show(LookupString1130());return;}
        string splitFile=Path.Combine(folder,LookupString1131());
        if(File.Exists(splitFile))
        {
            try
            {
                // If the optional JSON file exists, its named property must equal the expected
                // value. A parse error, a missing property (GetProperty throws) or a mismatch all
                // show the same message and change nothing.
                using var split=JsonDocument.Parse(File.ReadAllText(splitFile));
                if(split.RootElement.GetProperty(LookupString1132()).GetString()!=LookupString1133())throw new InvalidOperationException();
            }
            catch
            {
                MessageBox.Show(LookupString1134());
                return;
            }
        }
        // Settings change, are saved and the status is refreshed only after every check has
        // passed.
        _settings.ClientRoot=folder;
        GamePath.Text=folder;
        PersistState();
        _ = RefreshClientStatusAsync();
    }
    bool IsSessionReady(string account)=>IsSessionActive(account);
    bool IsSessionActive(string account)
    {
        // True only if the account has a session, is enabled, has the expected game status, and
        // was seen less than 60 s ago. Example: seen 61 s ago gives false.
        return authSessions.TryGetValue(account,out var session) && session.Account.Enabled && session.Account.GameStatus==LookupString722() && _session_seen.TryGetValue(account,out var seen) && DateTimeOffset.UtcNow-seen<TimeSpan.FromSeconds(60);
    }
    string GetClientStatus()
    {
        // The check runs at most once every 5 s. The timestamp is set before the work, so a failed
        // check is also reused for 5 s.
        if(DateTimeOffset.UtcNow-_client_status_checked>TimeSpan.FromSeconds(5))
        {
            _client_status_checked=DateTimeOffset.UtcNow;
            try
            {
                using (var package=EmbeddedPackageLoader.Load())
                {
                    package.ValidateIdentity(_settings.ClientRoot);
                    // Compares the hash of a client file with the package's expected hash. Any
                    // exception, including from ValidateIdentity, stores its message as the status
                    // instead.
                    _client_status=ClientPackage.Hash(Path.Combine(_settings.ClientRoot,LookupString1128(),LookupString1135()))==package.Profile.NativeAfterSha256?LookupString1137():LookupString1136();
                }
            }
            catch(Exception ex){_client_status=ex.Message;}
        }
        return _client_status;
    }
}
