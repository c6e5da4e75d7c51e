/*
 * Holds the main window's shared state. Names in the first and third groups are expression-bodied
 * properties that forward to a XAML control or to a field the constructor assigns, so several
 * names read one object. The static tables are built once per type and shared by every window.
 * Each property reads its target on every access, so a field that is reassigned later is seen
 * through all of its aliases. Fields with no initializer stay null, zero or false until the
 * constructor or later code sets them.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenriNor.Core;

namespace FenriNor.App;

/// <summary>The window's state. Names that stand for one object forward to the field the constructor assigns.</summary>
public partial class MainWindow
{
    // Controls declared in MainWindow.xaml, under their other names.
    TextBox accountInput => AccountIdentity;
    /// <summary>
    /// accountInput and usernameBox both resolve to AccountIdentity, so text written through one is
    /// read back through the other.
    /// </summary>
    TextBox usernameBox => AccountIdentity;
    PasswordBox classicPasswordInput => Password;
    PasswordBox passwordBox => Password;
    Button loginButton => Login;
    FrameworkElement loginPanel => LoginPanel;
    /// <summary>
    /// loginPanel and accountPanel are one element, so showing or hiding either changes both.
    /// </summary>
    FrameworkElement accountPanel => LoginPanel;
    TabControl mainTabs => MainTabs;
    TabControl navigationTabs => MainTabs;
    TabControl tabControl => MainTabs;
    TabControl _tabs => MainTabs;
    DataGrid RowsGrid => CharacterGrid;
    DataGrid characterGrid => CharacterGrid;
    DataGrid charactersGrid => CharacterGrid;
    DataGrid _table => CharacterGrid;
    /// <summary>
    /// dataGridTaiKhoan forwards to list, a different grid from the four CharacterGrid aliases
    /// above it.
    /// </summary>
    DataGrid dataGridTaiKhoan => list;
    TextBlock StatusTextBlock => statusText;
    ComboBox targetCombo => modeSelector;
    Menu _menu => mainMenu;

    // Assigned in the constructor.
    HashSet<int> _tracked_pids, _hidden_pids, _stopping_pids;
    Dictionary<string, DateTimeOffset> _account_timestamps, _key_times, _session_seen;
    Dictionary<int, long> _pid_counters, _pid_ticks, _send_ticks, _ack_ticks;
    List<(string Name, byte[] Data, BitmapSource Preview)> _images;
    CharacterRow[] _visible_rows;
    /// <summary>
    /// None of these strings has an initializer, so each is null until assigned.
    /// </summary>
    string _last_status, draftFolder, draftFile, _selected_key, _login_password_sha, _client_status, _release_api_key, _update_text, vipRules, _advanced_rules, _client_version, _latest_version, _update_status, _update_message;
    Dictionary<string, string> _setting_values, draftSettings, _saved_values, defaultsByKey, _aliases, _status_by_key;
    ObservableCollection<SkillRow> _skill_rows;
    List<SkillRow> _all_skill_rows;
    Dictionary<string, FrameworkElement> controlsByKey, _panels, _advanced_controls;
    /// <summary>
    /// pollTimer is not one of these timers; it is declared and created further down with a fixed
    /// interval.
    /// </summary>
    DispatcherTimer saveTimer, _schedule_timer, _status_timer, _refresh_timer, _keepalive_timer, _background_timer, _schedule_clock, _update_timer;
    List<CheckBox> _option_boxes, _account_boxes;
    List<FrameworkElement> _option_elements;
    Dictionary<string, LabelItem[]> _menu_labels;
    ObservableCollection<ChatMessage> _chat_messages;
    Dictionary<int, string> _pid_names, _pid_status;
    Dictionary<string, long> _key_counters;
    HashSet<string> _seen_keys, _notified_keys;
    AutoScheduleBook _schedule_book;
    ObservableCollection<ScheduleRow> _schedule_rows;
    Dictionary<string, BitmapSource> _icon_cache;
    Dictionary<int, ImageSource> _thumbnails;
    Dictionary<CharacterRow, PositionSnapshot> _positions;
    List<Button> _tab_buttons;
    /// <summary>
    /// The three BridgeSession aliases further down all forward to _bridge_sessions; none of them
    /// reaches _passive_sessions.
    /// </summary>
    Dictionary<int, BridgeSession> _bridge_sessions, _passive_sessions;
    Dictionary<int, CharacterContext2> _character_contexts;
    GameWindows _game_windows;
    Dictionary<string, bool> _flags;
    Dictionary<int, CancellationTokenSource> _row_tasks;
    ApiClient _client;
    GameBridge _bridge;
    CancellationTokenSource _cts;
    Dictionary<int, ClientSession> _client_sessions;
    Dictionary<string, AuthSession> authSessions, _pending;
    Dictionary<string, int> _retry_counts;
    Dictionary<string, List<DateTimeOffset>> _attempt_history;
    Dictionary<int, AutoRunState> _auto_states;
    Dictionary<string, DateTime> _last_runs;
    SemaphoreSlim _refresh_lock, _save_lock;
    Dictionary<int, int> _pid_levels;
    Dictionary<string, MissionCatalog> _mission_catalogs;
    bool _secondary_instance, isPreview, _persist;
    LocalStore _store;
    LocalSettings _settings;
    GameCredentials _game_credentials;

    // The same objects under other names.
    GameBridge bridgeClient => _bridge;
    GameBridge gameBridge => _bridge;
    GameBridge bridge => _bridge;
    ApiClient _cloud => _client;
    ApiClient authClient => _client;
    ApiClient api => _client;
    ApiClient apiClient => _client;
    LocalStore _storage => _store;
    LocalStore Db => _store;
    LocalStore appStorage => _store;
    LocalStore profileStore => _store;
    LocalStore sessionStore => _store;
    /// <summary>
    /// Every LocalStore name in this group returns the same _store instance.
    /// </summary>
    LocalStore diagnostics => _store;
    LocalStore draftStore => _store;
    LocalStore DraftStore => _store;
    LocalSettings clientSettings => _settings;
    LocalSettings settings => _settings;
    LocalSettings _config => _settings;
    LocalSettings CurrentSettings => _settings;
    CancellationTokenSource _lifecycle => _cts;
    CancellationTokenSource shutdownTokenSource => _cts;
    CancellationTokenSource shutdownSource => _cts;
    CancellationTokenSource shutdownCts => _cts;
    CancellationTokenSource cancellation => _cts;
    CancellationTokenSource lifetimeCts => _cts;
    CancellationTokenSource cancel => _cts;
    GameWindows gameWindowManager => _game_windows;
    GameWindows windowController => _game_windows;
    /// <summary>
    /// gameWindowManager, windowController, gameMemory and taskbar are all the single _game_windows
    /// object.
    /// </summary>
    GameWindows gameMemory => _game_windows;
    GameWindows taskbar => _game_windows;
    GameCredentials credentialStore => _game_credentials;
    Dictionary<int, BridgeSession> _runSessions => _bridge_sessions;
    Dictionary<int, BridgeSession> bridgeSessions => _bridge_sessions;
    Dictionary<int, BridgeSession> missionSessions => _bridge_sessions;
    Dictionary<int, ClientSession> clientSessions => _client_sessions;
    Dictionary<string, AuthSession> pendingLogins => _pending;
    Dictionary<string, AuthSession> storedSessions => _pending;
    Dictionary<int, CancellationTokenSource> restartSources => _row_tasks;
    Dictionary<string, List<DateTimeOffset>> restartAttempts => _attempt_history;
    /// <summary>
    /// _autoSchedule is the only alias here with a setter, so assigning through it replaces what
    /// scheduleStore returns.
    /// </summary>
    AutoScheduleBook _autoSchedule { get => _schedule_book; set => _schedule_book = value; }
    AutoScheduleBook scheduleStore => _schedule_book;
    ObservableCollection<ScheduleRow> _autoScheduleRows => _schedule_rows;
    List<(string Name, byte[] Data, BitmapSource Preview)> attachedImages => _images;
    ObservableCollection<ChatMessage> chatMessages => _chat_messages;
    /// <summary>
    /// skillRows and _visibleAutomationControls expose _skill_rows only as IEnumerable, while
    /// _automationControls exposes _all_skill_rows as a List.
    /// </summary>
    IEnumerable<SkillRow> skillRows => _skill_rows;
    IEnumerable<SkillRow> _visibleAutomationControls => _skill_rows;
    List<SkillRow> _automationControls => _all_skill_rows;
    Dictionary<string, LabelItem[]> classicMenus => _menu_labels;
    Dictionary<string, LabelItem[]> menuLabels => _menu_labels;
    Dictionary<string, LabelItem[]> _menus => _menu_labels;
    Dictionary<string, FrameworkElement> draftControls => controlsByKey;
    Dictionary<string, string> settingValues => _setting_values;
    /// <summary>
    /// currentDraftValues and _options share draftSettings, which is a different dictionary from
    /// the _setting_values behind settingValues.
    /// </summary>
    Dictionary<string, string> currentDraftValues => draftSettings;
    Dictionary<string, string> _options => draftSettings;
    List<CheckBox> settingChecks => _option_boxes;
    HashSet<int> trackedPids => _tracked_pids;
    Dictionary<int, string> pidStates => _pid_status;
    Dictionary<int, long> chatSeqByPid => _pid_counters;
    Dictionary<int, long> pkChangedAt => _pid_ticks;
    Dictionary<CharacterRow, PositionSnapshot> armedTargets => _positions;
    Dictionary<string, long> pendingProfileSyncs => _key_counters;
    Dictionary<string, DateTimeOffset> profileSyncRetryAt => _key_times;
    /// <summary>
    /// reloginDeadlines and _account_timestamps are one dictionary.
    /// </summary>
    Dictionary<string, DateTimeOffset> reloginDeadlines => _account_timestamps;
    DispatcherTimer statusTimer => _status_timer;
    DispatcherTimer scheduleTimer => _schedule_timer;
    /// <summary>
    /// clockTimer and _autoScheduleClockTimer share _schedule_clock, while
    /// _autoScheduleRefreshTimer is _schedule_timer, the same timer as scheduleTimer.
    /// </summary>
    DispatcherTimer clockTimer => _schedule_clock;
    DispatcherTimer _autoScheduleClockTimer => _schedule_clock;
    DispatcherTimer _autoScheduleRefreshTimer => _schedule_timer;
    /// <summary>
    /// _cloudRevisions is created by its field initializer, so this alias returns a usable
    /// dictionary even before the constructor body runs.
    /// </summary>
    Dictionary<string, int> cloudRevisions => _cloudRevisions;
    IEnumerable<Button> titleBarButtons => titleButtons;
    /// <summary>
    /// Both aliases forward to nullable fields and return null until loginQueue or deviceInfo is
    /// set.
    /// </summary>
    SecurityRuntime? missionLeases => loginQueue;
    DeviceIdentity? device => deviceInfo;
    DeviceIdentity? licenseInfo => deviceInfo;
    /// <summary>
    /// Account returns draftFolder and Guid returns draftFile.
    /// </summary>
    string Account => draftFolder;
    string Guid => draftFile;
    /// <summary>
    /// The path is rebuilt from _store.Root on every read, so _store must be assigned first. A root
    /// of Data gives Data/auto-schedule.v2.json, using the platform's separator.
    /// </summary>
    string SchedulePath => Path.Combine(_store.Root, "auto-schedule.v2.json");

    // The modes each schedule action offers.
    static readonly Dictionary<string, string[]> ActionModes = new();
    static Dictionary<string, string[]> actionModes => ActionModes;
    Dictionary<string, string[]> _scheduleActionOptions => ActionModes;
    // The actions the runner carries out (AutoSchedule.Supported): grinding, the abyss and the dungeons.
    static readonly string[] ScheduleActions = ["Grinding", "Abyss", .. AutoSchedule.Dungeons];
    static readonly Dictionary<string, string> KnownActions = new();
    static readonly Dictionary<string, (int, int, int, int)> ActionTimings = new();
    /// <summary>
    /// A single static HttpClient is shared by every window instead of one being created per
    /// request.
    /// </summary>
    static readonly HttpClient Deployment = new();
    /// <summary>
    /// StopCharacter carries its own leading space and trailing colon and space, so text joined on
    /// either side of it needs no extra spacing.
    /// </summary>
    const string Death = "Death", StopCharacter = " stopped: ", Failed = "failed: ";

    // Other state.
    readonly DispatcherTimer pollTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    readonly Dictionary<CharacterRow, bool> _graphSwitching = new();
    readonly Dictionary<string, int> _cloudRevisions = new();
    /// <summary>
    /// Each name in this declaration gets its own dictionary instance.
    /// </summary>
    readonly Dictionary<string, string> _autoScheduleEntryTexts = new(), loginErrors = new(), accountErrors = new(), accountStates = new();
    // The top menu's submenus, group -> entries (BuildSubmenu). The update group holds only the update
    // item, which BuildSubmenu appends; the root lists name no entries for their other groups, which
    // keep BuildMenu's single item.
    readonly Dictionary<string, string[]> _menuActions = new() { [global::Resources.StringTable.LookupString146()] = [] };
    readonly Dictionary<int, string> bridgeErrors = new();
    /// <summary>
    /// These four sets are separate, so adding a pid to one does not add it to the others.
    /// </summary>
    readonly HashSet<int> shownPids = new(), autoEnabledPids = new(), autoPids = new(), restartingPids = new();
    /// <summary>
    /// profileSyncsInFlight is its own set and is not affected by the startedKeys alias.
    /// </summary>
    readonly HashSet<string> completedScheduleKeys = new(), profileSyncsInFlight = new();
    // The runner stores each member it started under completedScheduleKeys and counts them under startedKeys.
    HashSet<string> startedKeys => completedScheduleKeys;
    readonly Dictionary<string, DateTime> scheduleCooldowns = new();
    readonly Dictionary<string, (string, Dictionary<string, int>)> missionCatalog = new();
    readonly List<Button> titleButtons = new();
    /// <summary>
    /// With an initial and a maximum count of 1, only one holder can pass at a time; a second
    /// WaitAsync waits until Release is called.
    /// </summary>
    readonly SemaphoreSlim loginGate = new(1, 1);
    AutoProfile? _lastSavedProfile;
    bool _loadingCharacter, _applyingGraph, _shutdown, isShuttingDown, isSubmittingReport, _autoScheduleGridUpdating, _autoScheduleStorageUnavailable, _autoScheduleSynchronizing, _squadExperimentMissing,
        sensorPrimed, titleLocked, isSerialized, hasChanges, isApplyingDraft, isDraftEnabled, isWindowActionRunning, isClosing, isRefreshingClients, beadMemoryLoaded, closing,
        updateBusy, startupUpdateChecked, autoEnableNewClients, allowUnauthorizedClients, isLoggingIn, isRefreshingSessions, isSessionLocked, sessionsLoaded, isBusy, isDebugSession,
        isHidingWindows, keepWindowsVisible, schedulesPaused, isRunningSchedules, isScheduleBlocked, isSampling, usageStopped, isClosed, isDragging, isExiting,
        _refreshing_identity;
    /// <summary>
    /// _logging_in can only read isLoggingIn, whereas _loading_sessions on the next line both reads
    /// and writes isRefreshingSessions.
    /// </summary>
    bool _logging_in => isLoggingIn;
    bool _loading_sessions { get => isRefreshingSessions; set => isRefreshingSessions = value; }
    byte[]? reportScreenshot;
    string? reportDetail, reportNotice, liveRelease, _skillSignature, announcedSect, sessionTag, titleNotice, titleHeader, desktopVersion, memoryFreeText, cpuFreeText, skillIconPath;
    ClientUpdateState clientState;
    ComboBox _autoScheduleAction, _autoScheduleMode, _autoScheduleTeam;
    TextBlock _autoScheduleAttention, _autoScheduleEntryStatus, _autoScheduleRunStatus, engineHeading, selectionInfo;
    CheckBox _autoScheduleEnabled, autoStartupCheck;
    DataGrid _autoScheduleGrid, usageGrid;
    Button _autoScheduleSave;
    ScheduleTimeBox _autoScheduleTime;
    /// <summary>
    /// This returns null when _autoScheduleTeam is null, when nothing is selected, or when the
    /// selected item is not a FileProbe; otherwise it returns that item's Team.
    /// </summary>
    ScheduleTeam? SelectedScheduleTeam => (_autoScheduleTeam?.SelectedItem as FileProbe)?.Team;
    /// <summary>
    /// Starting with an empty sequence lets code enumerate these controls before they are assigned
    /// without hitting a null.
    /// </summary>
    IEnumerable<FrameworkElement> _teamRequestControls = [];
    Window? _floatingConsole, dialogOwner;
    DateTime announcedAt;
    DateTimeOffset _client_status_checked, lastClientsSavedAt;
    int chatDiagnosticCount, tipDiagnosticCount, lastInstalledUpdate;
    long liveCheckedAt;
    MenuItem? updateMenuItem;
    /// <summary>
    /// The type is written as System.Guid because inside this class the name Guid resolves to the
    /// string property declared above.
    /// </summary>
    System.Guid sessionId;
    CharacterRow? selectedRow, currentRow;
    /// <summary>
    /// These native-sized handles stay zero until they are set.
    /// </summary>
    nint sensorQuery, sensorCounter;
    TextBox staggerBox;
    Grid contentGrid;
    AutoUpdater? updater;
    LaunchedClients? launchedClients;
    SecurityRuntime? loginQueue;
    DeviceIdentity? deviceInfo;
    SkillIconCatalog? skillIconCatalog;
    /// <summary>
    /// Each of these stays null until it is assigned.
    /// </summary>
    IDisposable? activeSubscription, refreshSubscription, monitorSubscription, bridgeHost, agent;
    Task? clientInstallTask, sessionsTask;
}
