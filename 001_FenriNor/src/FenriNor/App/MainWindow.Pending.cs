// Methods and types that the later app issues (F1 to F5) write. Each waits here as one declaration
// that throws, so that the app builds now. The last app issue deletes this file.
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FenriNor.Core;
using SessionExport = Bootstrap.SessionSnapshot<int, string, string, string, bool, string, bool, bool, string, string, bool, string, string, int, double, double, int, string, string, int, Bootstrap.MissionEnvelope<string, bool, bool, int, string, string>, Bootstrap.StateSnapshot<int, int, string[], long, long, int, int, int, int, int, bool, bool, FenriNor.Core.BridgeTeam, string, FenriNor.Core.BridgeGraphics, System.Collections.Generic.IEnumerable<Bootstrap.SceneObjectKey<string, string, bool>>, System.Collections.Generic.IEnumerable<Bootstrap.EnemyRecord<int, string, bool, double, double, double>>, System.Collections.Generic.Dictionary<string, int>, double, double, FenriNor.Core.BridgePet[], Bootstrap.EntityRecord<int, int, int, double, int, int>[], int, int, Bootstrap.TransactionReceipt<long, int, int, Bootstrap.ScriptStep<int, int, int, string>[]>, FenriNor.Core.BridgeSocial, Bootstrap.ReceiptRecord<long, int, string>, Bootstrap.EnrollmentRecord<int, string, int, string, bool>[], System.Nullable<long>, int[]>, System.Collections.Generic.Dictionary<string, string>>;

namespace FenriNor.App
{
    public partial class App
    {
        // F1
        async void VerifyUpdate(bool relaunchedAfterUpdate, bool forceCheck, string? storePath) => throw new NotImplementedException();
    }

    public partial class MainWindow
    {
        private sealed partial class AppWorkflows
        {
            // F1
            internal void OnWindowLoaded(object? sender, EventArgs e) => throw new NotImplementedException();
            internal void OnStartupAsync(object? sender, EventArgs e) => throw new NotImplementedException();
            internal void OnTimerTickAsync(object? sender, EventArgs e) => throw new NotImplementedException();
            internal void OnPeriodicRefreshAsync(object? sender, EventArgs e) => throw new NotImplementedException();
        }

        // F1: start-up, lifecycle, update, client status, preview, usage P/Invokes
        public StagedUpdate? PendingUpdate => throw new NotImplementedException();
        public FrameworkElement BugReportContent => throw new NotImplementedException();
        public static object RunPreviewScenario() => throw new NotImplementedException();
        public void SetPreviewTab(int index) => throw new NotImplementedException();
        public void ShowPreviewClassicVideo(bool show) => throw new NotImplementedException();
        public void ShowPreviewDashboard() => throw new NotImplementedException();
        public void ShowPreviewLoading() => throw new NotImplementedException();
        public void ShowPreviewReport(bool x) => throw new NotImplementedException();
        void InitializeServices() => throw new NotImplementedException();
        void InitializeState() => throw new NotImplementedException();
        bool IsUpdateModeError(Exception error) => throw new NotImplementedException();
        void OnClosedAsync(object? sender, EventArgs e) => throw new NotImplementedException();
        void OnPollTimerTick(object? sender, EventArgs e) => throw new NotImplementedException();
        void OnUpdateMenuItemClick(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnUpdateSubmenuOpened(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnWindowLoaded(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnWindowReady() => throw new NotImplementedException();
        static uint PdhAddEnglishCounter(nint query, string path, nint userData, out nint counter) => throw new NotImplementedException();
        static uint PdhCloseQuery(nint query) => throw new NotImplementedException();
        static uint PdhCollectQueryData(nint query) => throw new NotImplementedException();
        static uint PdhGetFormattedCounterValue(nint counter, uint format, out uint type, out NumericUnion value) => throw new NotImplementedException();
        static uint PdhOpenQuery(string? dataSource, nint userData, out nint query) => throw new NotImplementedException();
        static bool QueryMemoryStatus(ref CpuTimes status) => throw new NotImplementedException();
        Task RefreshAsync() => throw new NotImplementedException();
        Task RefreshClientStatusAsync() => throw new NotImplementedException();
        void RefreshView(bool force) => throw new NotImplementedException();
        void SetupWindow() => throw new NotImplementedException();
        void ShowReleaseBrowser() => throw new NotImplementedException();
        void StartWatchers() => throw new NotImplementedException();
        Task StopAllWorkersAsync() => throw new NotImplementedException();
        void TraceEvent(string text) => throw new NotImplementedException();
        Task WaitForStartupAsync() => throw new NotImplementedException();
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) => throw new NotImplementedException();

        // F2: accounts, sessions, login, profiles, exports
        string AccountSummary(CharacterRow? row) => throw new NotImplementedException();
        AutoProfile BridgeSessionFor(CharacterRow row, AutoProfile profile) => throw new NotImplementedException();
        AutoProfile GraphAndBuffDraft() => throw new NotImplementedException();
        void InitializeDevice() => throw new NotImplementedException();
        bool IsSessionUsable(AuthSession session) => throw new NotImplementedException();
        void LoadAccounts() => throw new NotImplementedException();
        void OnLogoutClicked(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnSignInClicked(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        string ProfileSyncKey(CharacterRow row) => throw new NotImplementedException();
        void PromptReauthentication(bool interactive) => throw new NotImplementedException();
        AutoProfile ReadProfileFromForm() => throw new NotImplementedException();
        void RefreshAccountLists() => throw new NotImplementedException();
        void RefreshSessionList() => throw new NotImplementedException();
        Task RefreshSessionsAsync() => throw new NotImplementedException();
        AccountPolicy ResolvePolicy(AuthSession session, string rules) => throw new NotImplementedException();
        Task<bool> RunLoginPrecheckAsync(bool interactive) => throw new NotImplementedException();
        Task SaveCharacterProfileAsync(CharacterRow row) => throw new NotImplementedException();
        void SetSignedIn(bool signedIn) => throw new NotImplementedException();
        Bootstrap.AccountAuthorization<string, bool> ToAccountAuthorization(string account) => throw new NotImplementedException();
        SessionExport ToSessionSnapshot(CharacterRow row) => throw new NotImplementedException();
        SupportClientState ToSupportClientState(CharacterRow row) => throw new NotImplementedException();
        bool TryRecoverLogin() => throw new NotImplementedException();

        // F3: clients, characters, launching, roster, auto-play, restart, alerts, windows
        Task Act(CharacterRow row, string reply) => throw new NotImplementedException();
        void ApplyLoginState(int pid, GameLoginState state, string account) => throw new NotImplementedException();
        bool CanControlRow(CharacterRow row) => throw new NotImplementedException();
        void CancelRowTask(int pid) => throw new NotImplementedException();
        void ClearDependentData(CharacterRow? row) => throw new NotImplementedException();
        Task CloseClientAsync(int pid, ClientSession session) => throw new NotImplementedException();
        Task DisarmAsync(CharacterRow row) => throw new NotImplementedException();
        void ExecuteSelectedAsync(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        int[] FilterDistinctIds(IEnumerable<CharacterRow> rows, IReadOnlyList<int> ids) => throw new NotImplementedException();
        void ForgetCharacter(CharacterRow row) => throw new NotImplementedException();
        CharacterRow GetOrAddRow(int pid, string account) => throw new NotImplementedException();
        Task HandleCharacterAsync(CharacterRow row, bool flag, string name) => throw new NotImplementedException();
        static bool IsProcessExited(int pid) => throw new NotImplementedException();
        Task LaunchAccountAsync(string account) => throw new NotImplementedException();
        Task LoadCharactersAsync(string account) => throw new NotImplementedException();
        void OnLoadedAsync(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnRowDoubleClickAsync(object sender, MouseButtonEventArgs e) => throw new NotImplementedException();
        void OnSelectedCharacterChanged(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnStartClickAsync(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnStopClickAsync(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        bool OwnsRow(CharacterRow row) => throw new NotImplementedException();
        void Persist() => throw new NotImplementedException();
        Task PollGameStateAsync() => throw new NotImplementedException();
        void ProcessRowAsync(CharacterRow row) => throw new NotImplementedException();
        void ProcessRowAsync2(CharacterRow row) => throw new NotImplementedException();
        void RaiseDisconnectAlert(CharacterRow row) => throw new NotImplementedException();
        void RefreshGameTargets() => throw new NotImplementedException();
        void RefreshRowStates(bool a = false, bool b = false) => throw new NotImplementedException();
        void RememberCharacter(GameSnapshot snapshot, string account) => throw new NotImplementedException();
        void ReorderAndSelectRows() => throw new NotImplementedException();
        bool ShouldHideWindow(CharacterRow row) => throw new NotImplementedException();
        Task StartAccountAsync(string account) => throw new NotImplementedException();
        Task StartAutoAsync(CharacterRow row, bool manual) => throw new NotImplementedException();
        Task StartCharacterAsync(CharacterRow row, bool manual) => throw new NotImplementedException();
        Task StopAllCharactersAsync() => throw new NotImplementedException();
        Task StopAutoAsync(CharacterRow row) => throw new NotImplementedException();
        Task StopCharacterAsync(CharacterRow row) => throw new NotImplementedException();
        Task StopRun(CharacterRow row) => throw new NotImplementedException();
        AutoProfile Targets(CharacterRow row, AutoProfile profile) => throw new NotImplementedException();
        void UpdateAlert(CharacterRow row, string key, bool active, string detail, bool sound) => throw new NotImplementedException();
        void UpdateAutoRow(CharacterRow row) => throw new NotImplementedException();
        void UpdateCommandStates() => throw new NotImplementedException();
        void UpdateDetails(CharacterRow? row) => throw new NotImplementedException();
        void UpdateErrands(CharacterRow? row) => throw new NotImplementedException();
        void UpdateGather(CharacterRow? row, bool force) => throw new NotImplementedException();
        void UpdateStore(CharacterRow? row) => throw new NotImplementedException();

        // F4: thief, missions, gems, graphics, menus, action builders
        static int A(BridgeBagGem gem) => throw new NotImplementedException();
        static (BridgeAction[], string) A(GameSnapshot snapshot, int skill, string text) => throw new NotImplementedException();
        static BridgeAction A(int skill, GameSnapshot snapshot) => throw new NotImplementedException();
        static (BridgeAction[], string) A(BridgeAction action, string text) => throw new NotImplementedException();
        static string[] A(CharacterRow row, CharacterRow[] rows) => throw new NotImplementedException();
        Task ActivateThiefAsync(CharacterRow row) => throw new NotImplementedException();
        void C(string account, string guid) => throw new NotImplementedException();
        bool ConfirmDialog(string name) => throw new NotImplementedException();
        void CopyMenuEntry(string group, string label) => throw new NotImplementedException();
        static int CountFilledHoles(BridgeBagGem gem) => throw new NotImplementedException();
        void DetachBackupGame(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        MissionEntry FindMission(string account, string name) => throw new NotImplementedException();
        AutoRunState GetAutoRunState(CharacterRow row) => throw new NotImplementedException();
        Task<BagGemSource> GetStateAsync() => throw new NotImplementedException();
        void I(string guid) => throw new NotImplementedException();
        bool IsRemovable(string label) => throw new NotImplementedException();
        long NextHeartbeatSequence(AutoRunState state) => throw new NotImplementedException();
        void OnActivatedAsync(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnStateChangedAsync(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnTrimGameMemoryClick(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        static (BridgeAction[], string) R(string text) => throw new NotImplementedException();
        void RandomBackupGame(string label) => throw new NotImplementedException();
        void RefreshQuickActions(MenuItem root) => throw new NotImplementedException();
        Task RefreshRowAsync(int mode) => throw new NotImplementedException();
        void RemoveMenuEntry(string group, string label) => throw new NotImplementedException();
        void ResetMenuEntry(string group, string label) => throw new NotImplementedException();
        void RunMenuCommand(string label) => throw new NotImplementedException();
        void SwitchMenuEntry(string group, string label) => throw new NotImplementedException();
        Task Toggle(CharacterRow row) => throw new NotImplementedException();
        void ToggleQuickAction(MenuItem item, string label) => throw new NotImplementedException();
        Task ToggleThief(CharacterRow row, bool enable) => throw new NotImplementedException();
        Task StopThiefAsync(CharacterRow row) => throw new NotImplementedException();
        void UpdateGraphicsOptions(CharacterRow? row) => throw new NotImplementedException();
        void UpdateMissionRow(CharacterRow row) => throw new NotImplementedException();
        void UpdateThiefControls(CharacterRow? row, bool force) => throw new NotImplementedException();
        void UpdateThiefRow(CharacterRow row) => throw new NotImplementedException();
        void c(string value) => throw new NotImplementedException();

        // F5: layout, search/drag, skill panel, settings/drafts, schedules, support
        static bool ActionUsesMode(string action) => throw new NotImplementedException();
        static void Add(Grid grid, UIElement element, int row, int column, int rowSpan, int columnSpan) => throw new NotImplementedException();
        void AddMenuItem(ContextMenu menu, string header, RoutedEventHandler click) => throw new NotImplementedException();
        static FrameworkElement AddToGrid(Grid grid, FrameworkElement element, int row, int column, int columnSpan, int rowSpan) => throw new NotImplementedException();
        void AdoptSelections(bool a, bool b) => throw new NotImplementedException();
        void ApplyClassicStyle(Control control) => throw new NotImplementedException();
        void ApplyErrorStyle(FrameworkElement element) => throw new NotImplementedException();
        void ApplyMenuStyle(Menu menu, string key) => throw new NotImplementedException();
        Task ApplyOptionsAsync(bool a, bool b) => throw new NotImplementedException();
        void ApplyRowAction(string[] keys, string target, bool after) => throw new NotImplementedException();
        Task ApplySettingsAsync(string reason) => throw new NotImplementedException();
        void AttachRowSearch(DataGrid grid, Func<object, string?> key, Action<string[], string, bool> drop) => throw new NotImplementedException();
        void AutoScheduleGridCellEditEnding(object? sender, DataGridCellEditEndingEventArgs e) => throw new NotImplementedException();
        void AutoScheduleGridPreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e) => throw new NotImplementedException();
        void AutoScheduleGridPreviewKeyDown(object sender, KeyEventArgs e) => throw new NotImplementedException();
        string BuildScheduleKey(ScheduleWindow window) => throw new NotImplementedException();
        void BuildSettingsPages() => throw new NotImplementedException();
        Button Button(string text, RoutedEventHandler? click = null) => throw new NotImplementedException();
        static FrameworkElement Cell(Grid grid, FrameworkElement element, int row, int column) => throw new NotImplementedException();
        GroupBox CheckBoxGroupSection(string title, string tip, (int Id, string Label, bool Checked)[] items) => throw new NotImplementedException();
        static void CheckHitPoint(Point point, int expected, string name, ref PendingItems report, ref ElementHandle layout, ref LineBuffer errors) => throw new NotImplementedException();
        static FrameworkElement Child(Grid grid, FrameworkElement element, int row, int column, int rowSpan, int columnSpan) => throw new NotImplementedException();
        UIElement ClassicFrame() => throw new NotImplementedException();
        DataGridColumn ComboColumn(string header, string tip, string hint, double width) => throw new NotImplementedException();
        void ConfigureDropdownScroll(ComboBox combo) => throw new NotImplementedException();
        static Grid CreateGrid(string rows, string columns) => throw new NotImplementedException();
        FrameworkElement CreateListEditor(string title, string tip, string key) => throw new NotImplementedException();
        DataGrid CreateListGrid((string Header, string Tip, double Width)[] columns) => throw new NotImplementedException();
        ScrollViewer CreateScrollViewer(UIElement content) => throw new NotImplementedException();
        void Detach(FrameworkElement element) => throw new NotImplementedException();
        void DisableColumnResize(DataGrid grid) => throw new NotImplementedException();
        Brush FindBrush(string key) => throw new NotImplementedException();
        static string GetRowKey(CharacterRow row) => throw new NotImplementedException();
        (string Folder, string File) GetSelectedAccount() => throw new NotImplementedException();
        ImageSource GetSkillIcon(int skillId) => throw new NotImplementedException();
        bool HasDraftValue(string key) => throw new NotImplementedException();
        bool IsBlockedRow(CharacterRow row) => throw new NotImplementedException();
        bool IsDetachedHelperAction(string action) => throw new NotImplementedException();
        bool IsKnownLabel(string key) => throw new NotImplementedException();
        bool IsNotNoneMarker(string mode) => throw new NotImplementedException();
        bool IsNotPlaceholder(string mode) => throw new NotImplementedException();
        static bool IsRowDragOrigin(DependencyObject source) => throw new NotImplementedException();
        bool IsTeamScheduleCurrent(ScheduleTeam team, ScheduleWindow window) => throw new NotImplementedException();
        ImageSource JobIcon(int skillId) => throw new NotImplementedException();
        static TextBlock Label(string text) => throw new NotImplementedException();
        void LayoutAutomationControls() => throw new NotImplementedException();
        void LoadSchedules() => throw new NotImplementedException();
        void MakePlainScheduleListScrollBar(DataGrid grid) => throw new NotImplementedException();
        DataGrid MakeScanList((string Header, string Binding, double Width)[] columns) => throw new NotImplementedException();
        void MarkSettingChanged(string key) => throw new NotImplementedException();
        void OnAddImageClick(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        void OnSkillRowEdited(SkillRow row, string property) => throw new NotImplementedException();
        void OnUploadProgress(double value) => throw new NotImplementedException();
        string Pet(PetChoice pet) => throw new NotImplementedException();
        string ReadSettingText(string key, ref RowMatrixHolder holder) => throw new NotImplementedException();
        void ReattachTools(object? sender, EventArgs e) => throw new NotImplementedException();
        void RefreshAutoSchedule() => throw new NotImplementedException();
        void RefreshSettings() => throw new NotImplementedException();
        void RefreshSkillPanel() => throw new NotImplementedException();
        void RenderPower() => throw new NotImplementedException();
        string ResolveRowSetting(CharacterRow row, ref RowMatrixHolder holder) => throw new NotImplementedException();
        static List<MenuItem> RootMenuItems() => throw new NotImplementedException();
        static Grid Row(string rows, string columns) => throw new NotImplementedException();
        void SaveOptions(bool a, bool b) => throw new NotImplementedException();
        bool SaveScheduleBook(AutoScheduleBook book, bool show) => throw new NotImplementedException();
        void SetUp(SkillRow row, Dictionary<string, string> options) => throw new NotImplementedException();
        Grid SettingsCard(string title, string tip) => throw new NotImplementedException();
        bool ShouldStartRun(ScheduleRun run) => throw new NotImplementedException();
        void StableDropDownWidth(ComboBox combo) => throw new NotImplementedException();
        void StoreTeamStatus(ScheduleTeam team, string status) => throw new NotImplementedException();
        static TextBlock Text(string text) => throw new NotImplementedException();
        void ToggleAutoStartupUpdater(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        Task<(bool Done, string Status)> TryStartTeamAsync(ScheduleTeam team, ScheduleWindow window) => throw new NotImplementedException();
        void UpdateAutoScheduleActionControls() => throw new NotImplementedException();
        void UpdateAutoScheduleClock() => throw new NotImplementedException();
        void UpdateLastCharacterText() => throw new NotImplementedException();
        void UpdateSquadAndPetPanels() => throw new NotImplementedException();
        Style WideDropDownItemStyle(Style baseStyle) => throw new NotImplementedException();
    }
}

namespace FenriNor.Core
{
    // F1
    internal static class EmbeddedPackageLoader
    {
        public static ClientPackage Load() => throw new NotImplementedException();
    }

    // F2
    internal sealed class LoginRetry
    {
        public void Pause() => throw new NotImplementedException();
    }

    // F3
    public sealed class DesktopPlayController
    {
        public static string BuffSubscription => throw new NotImplementedException();
        public string Status => throw new NotImplementedException();
        public PlayDecision Step(GameSnapshot snapshot, AutoProfile profile, long tick) => throw new NotImplementedException();
    }

    internal static class AutomationRules
    {
        public static AutomationDecision Evaluate(AutomationOptions options, GameSnapshot snapshot, DateTimeOffset now, DateTimeOffset lastSeen, DateTimeOffset? runStartedAt) => throw new NotImplementedException();
    }

    internal sealed record AutomationDecision(bool Stop, bool Allowed, string Reason);

    // F4
    internal sealed class MissionCatalog
    {
        public static MissionCatalog Parse(JsonElement root) => throw new NotImplementedException();
        public MissionEntry? FindMenu(string name) => throw new NotImplementedException();
    }

    internal sealed class MissionEntry
    {
        public bool Available => throw new NotImplementedException();
        public string Message => throw new NotImplementedException();
    }

    internal sealed class ClientMissionExecutor
    {
        public bool NpcReady => throw new NotImplementedException();
        public bool Arrived => throw new NotImplementedException();
        public void NoteTip(string text) => throw new NotImplementedException();
        public void Reset() => throw new NotImplementedException();
    }

    internal static class GemRules
    {
        public static int[] CombineCharms => throw new NotImplementedException();
        public static int[] FourthHoleCharms => throw new NotImplementedException();
        public static int FourthHoleKind(int gemId) => throw new NotImplementedException();
        public static int AmkimInlay(int hole, int charmSlot) => throw new NotImplementedException();
        public static int AmkimInlayFourth(int charmSlot) => throw new NotImplementedException();
        public static int AmkimCarveCharm(int level) => throw new NotImplementedException();
        public static int Level(int gemId) => throw new NotImplementedException();
        public static int RemovalCharm(int gemId) => throw new NotImplementedException();
        public static int RemovalCharmForLevel(int level) => throw new NotImplementedException();
    }

    internal static class EarthBeads
    {
        public static IEnumerable<BridgeItem> All(BridgeObservation bridge) => throw new NotImplementedException();
        public static bool Is(BridgeItem item) => throw new NotImplementedException();
        public static bool MarkedAt(BridgeItem item, int instance, double x, double z) => throw new NotImplementedException();
    }

    internal static class GraphicsProfiles
    {
        public static BridgeAction Apply(int profile) => throw new NotImplementedException();
        public static int Classify(BridgeGraphics graphics) => throw new NotImplementedException();
    }

    // F5: support artefact collectors
    internal static class WindowsProvenanceArtifacts
    {
        public static object Collect(string clientRoot) => throw new NotImplementedException();
    }

    internal static class SupportTimeline
    {
        public static SupportTimelineExport Export(string processPath) => throw new NotImplementedException();
    }

    internal struct SupportTimelineExport
    {
        public object Log;
    }

    internal static class LocalSupportArtifacts
    {
        public static IEnumerable<object> Collect() => throw new NotImplementedException();
    }

    internal static class LogExport
    {
        public static IEnumerable<object> Export(string logText) => throw new NotImplementedException();
    }
}
