/*
 * Handles the main window's load and close lifecycle and holds the small filter, drag-and-drop and
 * report helper classes that other parts of the window use. On load, the workflow starts device
 * setup, watchers, timers and session refreshes. Closing is deferred until teardown has finished.
 * Most of the remaining classes carry one or two captured values plus a predicate method, so a
 * caller can set the fields and pass the method to LINQ. ReportExporter moves the window through
 * several visual states and checks hit points after each one. DataGridDragHandler tracks a pending
 * row drag from mouse-down until the drag starts or is reset.
 */
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Bootstrap;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

public partial class MainWindow
{
    private sealed partial class AppWorkflows
    {
        internal async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Preview instances skip all startup work, so no timers, watchers or refreshes run in
            // them.
            if (Window.isPreview)
            {
                return;
            }
            // Device, account and schedule loading happens only when IsolatedStore is null;
            // otherwise those steps are skipped and startup goes straight to watchers and timers.
            if (IsolatedStore == null)
            {
                Window.InitializeDevice();
                Window.LoadAccounts();
                Window.LoadSchedules();
            }
            Window.StartWatchers();
            Window.pollTimer.Start();
            Window.clockTimer.Start();
            // The task is stored on the window before it is awaited, so other code can await the
            // same first session refresh. The status timer and the client-status refresh start
            // only after it completes.
            Window.sessionsTask = Window.RefreshSessionsAsync();
            await Window.sessionsTask;
            Window.statusTimer.Start();
            await Window.RefreshClientStatusAsync();
            Window.RefreshView(false);
        }

        internal async void OnClosing(object sender, CancelEventArgs e)
        {
            // This check makes the handler run once. The Close queued at the end raises Closing
            // again, and the isClosing flag then lets that second close go through.
            if (Window.isClosing || Window.isPreview)
            {
                return;
            }
            // The first close is cancelled so the asynchronous teardown below can finish before
            // the window actually closes.
            e.Cancel = true;
            Window.isClosing = true;
            Window.activeSubscription?.Dispose();
            Window.cancel.Cancel();
            Window.pollTimer.Stop();
            Window.clockTimer.Stop();
            Window.statusTimer.Stop();
            // Each line returned by the taskbar restore goes into the log before worker shutdown
            // begins.
            foreach (string line in await Window.taskbar.RestoreTaskbarAsync())
            {
                Window.AppendLog(line);
            }
            if (Window.clientInstallTask != null)
            {
                // A running client install is awaited so it finishes before workers stop. Any
                // exception from it is discarded so that teardown continues.
                try
                {
                    await Window.clientInstallTask;
                }
                catch
                {
                }
            }
            await Window.StopAllWorkersAsync();
            Window.refreshSubscription?.Dispose();
            Window.monitorSubscription?.Dispose();
            Window.bridgeHost?.Dispose();
            Window.agent?.Dispose();
            // Close is queued through the dispatcher rather than called here, so it runs after
            // this handler returns and re-enters OnClosing with isClosing already set.
            Window.Dispatcher.BeginInvoke(new Action(Window.Close));
        }
    }

    private sealed class AccountFilter2
    {
        public string AccountName;
        public Func<CharacterRow, bool> Predicate;

        internal bool Matches(CharacterRow row)
        {
            return row.Account == AccountName;
        }
    }

    private sealed class ExcludedPidFilter
    {
        public List<int> ExcludedPids;
        public Func<CharacterRow, bool> Predicate;

        internal bool IsNotExcluded(CharacterRow row)
        {
            return !ExcludedPids.Contains(row.Pid);
        }
    }

    private sealed class CharacterLookupFilter
    {
        public int Pid;
        public GameSnapshot Snapshot;
        public Func<CharacterInfo, bool> Predicate;

        internal bool MatchesPid(CharacterRow row)
        {
            return row.Pid == Pid;
        }

        internal bool HasMatchingCharacter(AuthSession session)
        {
            // The MatchesGuid delegate is created on first use and cached in Predicate. Later
            // calls reuse it to test whether any character in the session has the snapshot's Guid.
            return session.Account.Characters.Any(Predicate ??= MatchesGuid);
        }

        internal bool MatchesGuid(CharacterInfo info)
        {
            return info.Guid == Snapshot.Guid;
        }
    }

    private sealed class AccountCharacterFilter
    {
        public string AccountName;
        public List<int> AllowedPids;

        internal bool MatchesAccountWithCharacter(CharacterRow row)
        {
            return row.Account == AccountName && row.HasCharacter;
        }

        internal bool MatchesAccountAllowed(KeyValuePair<int, ClientSession> entry)
        {
            // Both conditions must hold: the session's Account must equal AccountName, and its pid
            // key must appear in AllowedPids.
            return entry.Value.Account == AccountName && AllowedPids.Contains(entry.Key);
        }
    }

    private sealed class PidFilter
    {
        public int Pid;

        internal bool MatchesPid(CharacterRow row)
        {
            return row.Pid == Pid;
        }
    }

    private sealed class AttemptRecord
    {
        public DateTimeOffset Since;
        public int Pid;

        internal bool IsOlderThanTenMinutes(DateTimeOffset time)
        {
            // True only when Since lies more than ten minutes after the given time.
            return Since - time > TimeSpan.FromMinutes(10);
        }

        internal bool IsStaleUnlogged(CharacterRow row)
        {
            // Matches the row with this pid only while that row has no character.
            return row.Pid == Pid && !row.HasCharacter;
        }
    }

    private sealed class PidFilter2
    {
        public int Pid;

        internal bool MatchesPid(CharacterRow row)
        {
            return row.Pid == Pid;
        }
    }

    private sealed class ClientKeyFilter
    {
        public string ClientKey;
        public Func<KeyValuePair<int, ClientSession>, bool> Predicate;

        internal bool MatchesClientKey(KeyValuePair<int, ClientSession> entry)
        {
            return entry.Value.Account == ClientKey;
        }
    }

    private sealed class ActivationReleaser
    {
        public GameInputTarget Target;
        public MainWindow Window;

        internal void ReleaseIfIdle()
        {
            // Skipped once the window is closing, so no activation is released during teardown.
            if (!Window.isClosing)
            {
                GameActivationFilter.ActivateReleased(Target);
            }
        }
    }

    private sealed class PetKeyFilter
    {
        public string Key;

        internal bool MatchesKey(PetChoice choice)
        {
            return choice.Key == Key;
        }
    }

    private sealed class ChatState
    {
        public long Seq;
        public Func<BridgeChatRow, bool> Predicate;

        internal bool IsNewer(BridgeChatRow row)
        {
            // Strictly greater, so a row with the same Seq as the stored one does not count as
            // newer.
            return row.Seq > Seq;
        }
    }

    private sealed class ChatArgDecoder
    {
        public BridgeChatRow Row;

        internal string DecodeArg(int index)
        {
            try
            {
                string[] args = Row.Args;
                // Returns StringTable.aN() when Args is null or empty or the index is past the
                // end. A FormatException or ArgumentException from decoding also falls back to
                // that value.
                return args != null && args.Length > 0 && index < args.Length ? GameText.DecodeHex(args[index]) : StringTable.aN();
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                return StringTable.aN();
            }
        }
    }

    private sealed class MissionFilter
    {
        public ClientMissionReply Reply;

        internal bool MatchesMissionId(KeyValuePair<string, (string, Dictionary<string, int>)> entry)
        {
            return entry.Value.Item1 == Reply.MissionId;
        }
    }

    private sealed class ReportExporter
    {
        public MainWindow Window;
        public string OutputPath;

        /// <summary>
        /// Moves the window through minimize/restore, hide/show, a title change and a move. After
        /// each step it records a hit-test stage. It then writes a JSON status file and shuts the
        /// application down with exit code 1 if any stage recorded errors, otherwise 0.
        /// </summary>
        internal async void ExportAsync()
        {
            PendingItems report = default;
            report.CheckCount = 0;
            report.IsDirty = false;
            report.Items = new List<object>();
            ElementHandle layout = default;
            try
            {
                Window.UpdateLayout();
                layout.Handle = new WindowInteropHelper(Window).Handle;
                // A missing rootPanel throws here, which sends control to the catch block and its
                // error report.
                layout.Element = Window.rootPanel ?? throw new Exception(StringTable.vD());
                BuildReport(StringTable.vd(), ref report, ref layout);
                Window.WindowState = WindowState.Minimized;
                // The delays give each state change time to settle before the next BuildReport
                // checks the layout.
                await Task.Delay(500);
                Window.WindowState = WindowState.Normal;
                await Task.Delay(500);
                BuildReport(StringTable.vE(), ref report, ref layout);
                Window.Hide();
                await Task.Delay(300);
                Window.Show();
                await Task.Delay(500);
                BuildReport(StringTable.ve(), ref report, ref layout);
                Window.Title = StringTable.vF();
                await Task.Delay(300);
                BuildReport(StringTable.vf(), ref report, ref layout);
                Window.Left += 40;
                Window.Top += 30;
                await Task.Delay(300);
                BuildReport(StringTable.vG(), ref report, ref layout);
                File.WriteAllText(OutputPath, JsonSerializer.Serialize(new StatusReport<string, int, List<object>, bool>(report.IsDirty ? StringTable.vH() : StringTable.vg(), report.CheckCount, report.Items, false)));
                Window.Close();
                Application.Current.Shutdown(report.IsDirty ? 1 : 0);
            }
            catch (Exception ex)
            {
                // The error report still includes the stages collected before the exception, and
                // the exit code is always 1.
                File.WriteAllText(OutputPath, JsonSerializer.Serialize(new StatusErrorReport<string, string, int, List<object>>(StringTable.vH(), ex.ToString(), report.CheckCount, report.Items)));
                Window.Close();
                Application.Current.Shutdown(1);
            }
        }

        internal void BuildReport(string stage, ref PendingItems report, ref ElementHandle layout)
        {
            // Layout is refreshed first so that ActualWidth and the button positions reflect the
            // current window state.
            Window.UpdateLayout();
            LineBuffer errors;
            errors.Names = new List<string>();
            CheckHitPoint(new Point(15, 15), 2, StringTable.RO(), ref report, ref layout, ref errors);
            CheckHitPoint(new Point(100, 15), 2, StringTable.Ro(), ref report, ref layout, ref errors);
            // This point is measured from the root panel's right edge; for example, a width of 800
            // gives x = 710.
            CheckHitPoint(new Point(layout.Element.ActualWidth - 90, 15), 2, StringTable.RP(), ref report, ref layout, ref errors);
            CheckHitPoint(new Point(100, 29), 2, StringTable.Rp(), ref report, ref layout, ref errors);
            foreach (Button button in Window.titleBarButtons)
            {
                // Each title-bar button is checked at its centre, translated into root-panel
                // coordinates so every check uses the same reference frame.
                CheckHitPoint(button.TranslatePoint(new Point(button.ActualWidth / 2, button.ActualHeight / 2), layout.Element), 1, StringTable.RQ(), ref report, ref layout, ref errors);
            }
            CheckHitPoint(new Point(100, 45), 1, StringTable.Rq(), ref report, ref layout, ref errors);
            if (errors.Names.Count > 0)
            {
                report.IsDirty = true;
            }
            // One entry is added per stage even when its error list is empty, so the report holds
            // one item per BuildReport call.
            report.Items.Add(new StageError<string, List<string>>(stage, errors.Names));
        }
    }

    private sealed class PlanState
    {
        public GameSnapshot Snapshot;

        internal bool IsUnsupported(BridgeAction action)
        {
            return !Snapshot.Bridge.Supports(action.Capability);
        }
    }

    private sealed class CooldownActionBuilder
    {
        public int SocialPk;
        public MainWindow Window;
        public string PlayerName;

        internal (BridgeAction[], string) BuildAction(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            BridgeSocial social = snapshot.Bridge.Social;
            // If the bridge already reports the requested Pk value, the pid's recorded change time
            // is dropped and no action is built.
            if (social is not null && social.Pk == SocialPk)
            {
                Window.pkChangedAt.Remove(row.Pid);
                return NoActions(string.Concat(StringTable.RR(), PlayerName, StringTable.BX()));
            }
            // The wait applies only when switching to 0. 660000 ms is 11 minutes. The message
            // shows whole elapsed minutes; for example, 125000 ms elapsed gives 125000 / 60000 =
            // 2.
            if (SocialPk == 0 && Window.pkChangedAt.TryGetValue(row.Pid, out long changedAt) && Environment.TickCount64 - changedAt < 660000L)
            {
                return NoActions(string.Concat(StringTable.Rr(), ((Environment.TickCount64 - changedAt) / 60000L).ToString(), StringTable.RS()));
            }
            return Actions(new BridgeAction(BridgeOperation.SetPkMode, SocialPk, 0L, 0L, 0L, StringTable.Db()), string.Concat(StringTable.Rs(), PlayerName, StringTable.BX()));
        }
    }

    private sealed class AccountItem
    {
        public CharacterRow Row;

        internal bool MatchesGuid((string, string, string, bool) entry)
        {
            return entry.Item2 == Row.Guid;
        }
    }

    private sealed class AccountContext
    {
        public string AccountName;
        public string Guid;
        public Func<CharacterRow, bool> Predicate;

        internal bool IsReady(CharacterRow row)
        {
            // Requires a match on account and Guid and a snapshot that reports Ready.
            return row.Account == AccountName && row.Guid == Guid && row.Snapshot.Ready;
        }
    }

    private sealed class LearnedSkillFilter
    {
        public int SkillId;

        internal bool IsLearnedPlayerSkill(BridgeSkill skill)
        {
            // Pet skills are excluded even when their Id matches.
            return skill.Id == SkillId && !skill.Pet && skill.Learned;
        }
    }

    private sealed class LongNameFilter
    {
        public CharacterRow Excluded;

        internal bool HasShortName(CharacterRow row)
        {
            // The excluded row is rejected by reference identity, not by value.
            if (ReferenceEquals(row, Excluded))
            {
                return false;
            }
            string nameHex = row.Snapshot.RawNameHex;
            // Accepts raw name hex strings from 1 to 128 characters; null or empty names fail.
            return nameHex != null && nameHex.Length > 0 && nameHex.Length <= 128;
        }
    }

    private sealed partial class DataGridDragHandler
    {
        public Point? DragStart;
        public string[] DraggedKeys;
        public DataGrid Grid;
        public Func<object, string> KeySelector;
        public MainWindow Owner;
        public Action<string[], string, bool> DropCallback;

        internal void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any earlier pending drag is cleared first, so each press starts from a clean state.
            DragStart = null;
            DraggedKeys = null;
            if (Keyboard.Modifiers != ModifierKeys.None || !IsRowDragOrigin(e.OriginalSource as DependencyObject))
            {
                return;
            }
            if (e.OriginalSource is not DependencyObject source)
            {
                return;
            }
            if (ItemsControl.ContainerFromElement(Grid, source) is not DataGridRow row || KeySelector(row.Item) == StringTable.aN())
            {
                return;
            }
            // Pressing an unselected row drags only that row. Pressing a row that is already
            // selected keeps the whole selection, so several rows can be dragged.
            if (!row.IsSelected)
            {
                Grid.UnselectAll();
                Grid.SelectedItem = row.Item;
            }
            DragStart = e.GetPosition(Grid);
            // Keys are taken from every selected item, with default strings removed and duplicates
            // collapsed.
            DraggedKeys = Grid.SelectedItems.Cast<object>().Select(KeySelector).Where(DelegateCache.Instance.IsNotDefaultString).Distinct().ToArray();
            // Marking the event handled stops the DataGrid's own mouse-down handling, which would
            // otherwise replace a multi-row selection.
            e.Handled = true;
        }

        internal void ResetDragOnMouseLeave(object sender, MouseEventArgs e)
        {
            DragStart = null;
            DraggedKeys = null;
        }

        internal void ResetDragOnLostMouseCapture(object sender, MouseEventArgs e)
        {
            DragStart = null;
            DraggedKeys = null;
        }

        internal void ResetDragOnLostFocus(object sender, EventArgs e)
        {
            DragStart = null;
            DraggedKeys = null;
        }

        internal void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (!Owner.IsActive)
            {
                // The drag is cancelled as soon as the owner window is no longer active.
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        internal void ResetDragOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            DragStart = null;
            DraggedKeys = null;
        }

        internal void OnMouseMoveStartDrag(object sender, MouseEventArgs e)
        {
            // A drag starts only while a press recorded by OnPreviewMouseDown is pending and the
            // left button is still held.
            if (DragStart is not Point start || DraggedKeys == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point position = e.GetPosition(Grid);
            // Movement below the system drag thresholds on both axes does not start a drag.
            if (Math.Abs(position.X - start.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(position.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            DragPayload payload = new DragPayload(Grid, DraggedKeys);
            // State is cleared before DoDragDrop, which runs its own loop until the drop ends, so
            // mouse moves during that loop cannot start a second drag.
            DragStart = null;
            DraggedKeys = null;
            DragDrop.DoDragDrop(Grid, new DataObject(typeof(DragPayload), payload), DragDropEffects.Move);
            e.Handled = true;
        }

        internal void OnDragOver(object sender, DragEventArgs e)
        {
            // Only payloads that came from this same grid instance get the Move effect. Data from
            // anywhere else leaves the effects unchanged.
            if (e.Data.GetDataPresent(typeof(DragPayload)) && e.Data.GetData(typeof(DragPayload)) is DragPayload payload && ReferenceEquals(payload.Grid, Grid))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }
    }
}
