/*
 * Nested helper classes that each carry, in public fields, the values their methods need, so a
 * method can be handed to LINQ, to a WPF event or to a task as a delegate. Callers set the fields
 * first; an unset reference field makes the method throw NullReferenceException when it runs. Many
 * helpers hold a MainWindow reference and read or write its private members, such as its status
 * text, title buttons, skill icon catalog and diagnostics, so they act directly on that window's
 * state. A few chain to each other: TeamScheduleBuilder hands itself to ScheduleSlotFactory, and
 * ExportJob reaches its zip path through BugReportDraft and then ReportData.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenriNor.Core;
using Microsoft.Win32;
using System.IO.Compression;
using System.Windows.Shell;
using System.Collections;

namespace FenriNor.App
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Matches schedules by Id, not by reference, so a schedule rebuilt as a new object with
        /// the same Id as Holder.Entry still matches.
        /// </summary>
        private sealed class EntryContext
        {
            public ScheduleRow Holder;

            internal bool MatchesEntry(AutoSchedule schedule)
            {
                return schedule.Id == Holder.Entry.Id;
            }
        }

        /// <summary>
        /// Meant for a Select over a schedule list. Entries with another Id pass through unchanged,
        /// and every entry sharing the held Id becomes Replacement, so duplicate Ids are all
        /// swapped.
        /// </summary>
        private sealed class EntryReplacer
        {
            public AutoSchedule Replacement;
            public EntryContext Context;

            internal AutoSchedule ReplaceMatchingEntry(AutoSchedule schedule)
            {
                if (schedule.Id != Context.Holder.Entry.Id)
                {
                    return schedule;
                }
                return Replacement;
            }
        }

        /// <summary>
        /// Keeps schedules whose Id is not in the set, so it works as a Where predicate that drops
        /// a batch of entries in one pass.
        /// </summary>
        private sealed class ExcludedIdFilter
        {
            public HashSet<string> ExcludedIds;

            internal bool IsNotExcluded(AutoSchedule schedule)
            {
                return !ExcludedIds.Contains(schedule.Id);
            }
        }

        /// <summary>
        /// Compares and swaps teams by Id. Also tests keys built as team Id plus separator.
        /// </summary>
        private sealed class TeamFilter
        {
            public ScheduleTeam Team;
            public ScheduleTeam Replacement;

            internal bool IsSameTeam(ScheduleTeam team)
            {
                return team.Id == Team.Id;
            }

            internal ScheduleTeam ReplaceTeam(ScheduleTeam team)
            {
                if (team.Id != Team.Id)
                {
                    return team;
                }
                return Replacement;
            }

            /// <summary>
            /// Because the separator is part of the prefix, team 1 doesn't match keys of team 12.
            /// The ordinal comparison keeps the match exact and independent of culture.
            /// </summary>
            internal bool StartsWithTeamId(string key)
            {
                return key.StartsWith(Team.Id + Messages.StringTable.TeamKeySeparator(), StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Supplies the CustomPopupPlacementCallback result: a single placement whose point WPF
        /// reads relative to the placement target, so Anchor must be in that target's coordinates.
        /// </summary>
        private sealed class PopupPlacer
        {
            public Point Anchor;

            internal CustomPopupPlacement[] GetPopupPlacements(Size popupSize, Size targetSize, Point offset)
            {
                // The popup sits 12 right of the anchor, with its bottom edge 8 above it: anchor
                // (100, 200) with popup height 50 gives (112, 142). The target size and offset
                // arguments are not used.
                return new[]
                {
                    new CustomPopupPlacement(new Point(Anchor.X + 12d, Anchor.Y - popupSize.Height - 8d), PopupPrimaryAxis.None)
                };
            }
        }

        /// <summary>
        /// Both methods test membership by comparing the schedule's TeamId with Team.Id.
        /// </summary>
        private sealed class TeamScheduleFilter3
        {
            public ScheduleTeam Team;

            internal bool HasTeamId(AutoSchedule schedule)
            {
                return schedule.TeamId == Team.Id;
            }

            internal bool BelongsToTeam(AutoSchedule schedule)
            {
                return schedule.TeamId == Team.Id;
            }
        }

        /// <summary>
        /// Produces a team's default day of 48 schedule entries from the Slots pattern.
        /// </summary>
        private sealed class TeamScheduleBuilder
        {
            public string[] Slots;

            internal IEnumerable<AutoSchedule> BuildTeamSchedules(ScheduleTeam team)
            {
                ScheduleSlotFactory factory = new ScheduleSlotFactory();
                factory.Owner = this;
                factory.Team = team;
                // 48 entries are half-hour steps over 24 hours. Select is deferred, so Slots is
                // read only as the result is enumerated; an empty Slots array then throws
                // DivideByZeroException in the modulo.
                return Enumerable.Range(0, 48).Select(factory.CreateSlot);
            }
        }

        private sealed class ScheduleSlotFactory
        {
            public ScheduleTeam Team;
            public TeamScheduleBuilder Owner;

            /// <summary>
            /// Builds one entry from its index within the day.
            /// </summary>
            internal AutoSchedule CreateSlot(int index)
            {
                // The action cycles through Slots: with 3 slots, index 4 takes Slots[1].
                string action = Owner.Slots[index % Owner.Slots.Length];
                string mode;
                // An action missing from actionModes, or one whose modes are all placeholder text,
                // gets the default text as its mode.
                if (!actionModes.TryGetValue(action, out string[] modes))
                {
                    mode = Messages.StringTable.DefaultText();
                }
                else
                {
                    mode = modes.FirstOrDefault(DelegateCache.Instance.IsNotPlaceholderText) ?? Messages.StringTable.DefaultText();
                }
                // The hour is index / 2 and the minute is 0 or 30: index 5 gives hour 2 and minute
                // 30, and index 47 gives 23 and 30.
                return new AutoSchedule
                {
                    TeamId = Team.Id,
                    Time = (index / 2).ToString(Messages.StringTable.TwoDigitFormat())
                        + Messages.StringTable.LookupString418()
                        + (index % 2 * 30).ToString(Messages.StringTable.TwoDigitFormat()),
                    Action = action,
                    Mode = mode
                };
            }
        }

        /// <summary>
        /// Loads a skill icon catalog from Path. OnCatalogLoaded is the continuation that applies
        /// the result on the window.
        /// </summary>
        private sealed class SkillIconLoader
        {
            public string Path;
            public MainWindow Window;

            internal SkillIconCatalog LoadCatalog()
            {
                return SkillIconCatalog.Load(Path);
            }

            internal void OnCatalogLoaded(Task<SkillIconCatalog> task)
            {
                // If the window closed or its icon path changed while the load ran, the result is
                // dropped. That check comes before the error check, so a stale load neither
                // overwrites a newer catalog nor logs its failure.
                if (Window.isClosed || Window.skillIconPath != Path)
                {
                    return;
                }
                // A faulted task wraps the error in an AggregateException. The inner exception
                // holds the message worth logging.
                Exception error = task.Exception?.InnerException;
                if (error != null)
                {
                    Window.diagnostics.AppendDiagnostic(Messages.StringTable.SkillIconErrorPrefix() + error.Message);
                    return;
                }
                // The catalog is stored before the loop, and only then is every skill row's icon
                // fetched again.
                Window.skillIconCatalog = task.Result;
                foreach (SkillRow row in Window.skillRows)
                {
                    row.Icon = Window.GetSkillIcon(row.SkillId);
                }
            }
        }

        /// <summary>
        /// State for a run of checks against windows built on the IsolatedStore path. Windows
        /// opened here are listed, and each close is counted.
        /// </summary>
        private sealed class RunContext
        {
            public int PassedChecks;
            public string IsolatedStore;
            public int Count;
            public List<MainWindow> Windows;

            /// <summary>
            /// Only checks that pass are counted. A failed check throws before PassedChecks is
            /// incremented.
            /// </summary>
            internal void EnsureCondition(bool condition, string message)
            {
                if (!condition)
                {
                    throw new InvalidOperationException(message);
                }
                PassedChecks++;
            }

            /// <summary>
            /// Passes the hidden flag and IsolatedStore to the window constructor. The window is
            /// added to Windows so the run can reach it later; Windows must already exist.
            /// </summary>
            internal MainWindow OpenWindow(bool hidden = false)
            {
                MainWindow window = new MainWindow(hidden, IsolatedStore, false);
                window.Closed += OnWindowClosed;
                Windows.Add(window);
                return window;
            }

            /// <summary>
            /// Each Closed event adds one to Count.
            /// </summary>
            internal void OnWindowClosed(object sender, EventArgs e)
            {
                Count++;
            }

            /// <summary>
            /// Also adds one to Count, so a window wired to both handlers is counted twice.
            /// </summary>
            internal void TrackWindowClosed(object sender, EventArgs e)
            {
                Count++;
            }
        }

        /// <summary>
        /// Shared state for scripted UI steps: windows, an element to lay out, a character row, and
        /// two dispatcher frames.
        /// </summary>
        private sealed class ScenarioState
        {
            public MainWindow Window;
            public DispatcherFrame FirstStopFrame;
            public MainWindow Owner;
            public FrameworkElement Element;
            public MainWindow Host;
            public CharacterRow CharacterRow;
            public DispatcherFrame SecondStopFrame;

            internal IEnumerable<string> GetTeamLines(ScheduleTeam team)
            {
                return Window.GetTeamMembers(team);
            }

            internal bool HasTeamLines(ScheduleTeam team)
            {
                // Calls GetTeamMembers again instead of reusing GetTeamLines; a team counts only
                // if its member array is not empty.
                return Window.GetTeamMembers(team).Length != 0;
            }

            /// <summary>
            /// Setting Continue to false makes the Dispatcher.PushFrame loop running FirstStopFrame
            /// return once the current operation finishes.
            /// </summary>
            internal void StopFrame()
            {
                FirstStopFrame.Continue = false;
            }

            internal bool IsSelectedSlot(AutoSchedule schedule)
            {
                // True only for the owner's selected team at the first slot time.
                return schedule.TeamId == Owner.SelectedScheduleTeam.Id && schedule.Time == Messages.StringTable.FirstSlotTime();
            }

            /// <summary>
            /// Forces a full layout pass at a fixed 534 by 630 size, so sizes and positions can be
            /// read without showing the element.
            /// </summary>
            internal void MeasureAndArrange()
            {
                Element.Measure(new Size(534d, 630d));
                Element.Arrange(new Rect(0d, 0d, 534d, 630d));
                Element.UpdateLayout();
            }

            internal MenuItem FindMenuItem(string tag)
            {
                MenuItemTagMatcher matcher = new MenuItemTagMatcher();
                matcher.Tag = tag;
                // Cast throws if any top-level menu item is not a MenuItem. Single throws if no
                // item, or more than one, carries the tag.
                return Host.mainMenu.Items.Cast<MenuItem>().Single(matcher.HasTag);
            }

            internal bool MatchesAccount(AccountRow account)
            {
                return account.Account == CharacterRow.Account;
            }

            /// <summary>
            /// The object overload suits untyped filters. Anything that is not an AccountRow yields
            /// false.
            /// </summary>
            internal bool MatchesAccountObject(object item)
            {
                AccountRow account = item as AccountRow;
                return account != null && account.Account == CharacterRow.Account;
            }

            internal void StopSecondFrame()
            {
                SecondStopFrame.Continue = false;
            }
        }

        /// <summary>
        /// The 'as string' means a non-string Tag never matches. The comparison is ordinal, and a
        /// null Tag matches a null field.
        /// </summary>
        private sealed class MenuItemTagMatcher
        {
            public string Tag;

            internal bool HasTag(MenuItem item)
            {
                return item.Tag as string == Tag;
            }
        }

        /// <summary>
        /// The same rule applies to headers: a header that is an element, not text, never matches.
        /// </summary>
        private sealed class MenuItemHeaderMatcher
        {
            public string Header;

            internal bool HasHeader(MenuItem item)
            {
                return item.Header as string == Header;
            }
        }

        private sealed class CharacterPidFinder
        {
            public int Pid;

            internal bool HasPid(CharacterRow row)
            {
                return row.Pid == Pid;
            }
        }

        /// <summary>
        /// CompareVersions passes ClientRoot and Version to ClientUpdateCheck.Compare; the Query
        /// field plays no part in it.
        /// </summary>
        private sealed class ClientUpdateQuery
        {
            public string ClientRoot;
            public string Version;
            public Func<ClientUpdateState> Query;

            internal ClientUpdateState CompareVersions()
            {
                return ClientUpdateCheck.Compare(ClientRoot, Version);
            }
        }

        private sealed class CharacterPidLookup
        {
            public int Pid;

            internal bool MatchesPidOnly(CharacterRow row)
            {
                return row.Pid == Pid;
            }
        }

        private sealed class ClientUpdateChecker
        {
            public string ClientRoot;
            public string Version;

            internal ClientUpdateState CompareClientVersion()
            {
                return ClientUpdateCheck.Compare(ClientRoot, Version);
            }
        }

        /// <summary>
        /// Window handlers that hide a window instead of closing it, except during exit.
        /// </summary>
        private sealed class WindowEventHandlers
        {
            public MainWindow Owner;
            public Window Window;

            internal void OnClosing(object sender, CancelEventArgs e)
            {
                // Until the owner is exiting, closing is cancelled and the window is only hidden,
                // so it can be shown again.
                if (!Owner.isExiting)
                {
                    e.Cancel = true;
                    Window.Hide();
                }
            }

            internal void OnExitRequested(object sender, EventArgs e)
            {
                // The flag must be set before Close, or OnClosing would cancel this close as well.
                Owner.isExiting = true;
                Window.Close();
            }

            /// <summary>
            /// Typing resets the input border to gray and clears the status text.
            /// </summary>
            internal void OnTextChanged(object sender, TextChangedEventArgs e)
            {
                Owner.inputBox.BorderBrush = Brushes.Gray;
                Owner.statusText.Text = Messages.StringTable.DefaultText();
            }

            /// <summary>
            /// Because this is async void, an exception from RefreshAsync is raised on the
            /// dispatcher, not returned to the event source.
            /// </summary>
            internal async void OnStopRequested(object sender, RoutedEventArgs e)
            {
                await Owner.RefreshAsync();
            }
        }

        /// <summary>
        /// Builds the custom title bar buttons and handles dragging the window.
        /// </summary>
        private sealed class TitleBarButtonFactory
        {
            public Grid TitleBar;
            public MainWindow Owner;

            internal Button CreateTitleButton(string text, int column, RoutedEventHandler handler)
            {
                Button button = new Button
                {
                    Content = text,
                    Height = 29d,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    Background = Brushes.White,
                    BorderThickness = new Thickness(0d),
                    FontSize = 14d
                };
                button.Click += handler;
                // Without this, clicks inside the WindowChrome caption area reach the chrome, not
                // the button.
                WindowChrome.SetIsHitTestVisibleInChrome(button, true);
                // Buttons go in row 0 of the given column, and every one is recorded in the
                // owner's titleButtons.
                AddToGrid(TitleBar, button, 0, column, 1, 1);
                Owner.titleButtons.Add(button);
                return button;
            }

            internal void OnMinimizeClick(object sender, RoutedEventArgs e)
            {
                Owner.WindowState = WindowState.Minimized;
            }

            internal void OnCloseClick(object sender, RoutedEventArgs e)
            {
                Owner.Close();
            }

            internal void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
            {
                // Only a single press starts a drag. Double clicks are left alone.
                if (e.ButtonState != MouseButtonState.Pressed || e.ClickCount > 1)
                {
                    return;
                }
                Owner.TraceEvent(Messages.StringTable.TitleDragTrace());
                try
                {
                    Owner.isDragging = true;
                    // DragMove throws InvalidOperationException if the mouse button was released
                    // first. That case is swallowed, and the finally block still clears isDragging
                    // and refreshes the title.
                    Owner.DragMove();
                }
                catch (InvalidOperationException)
                {
                }
                finally
                {
                    Owner.isDragging = false;
                    Owner.UpdateWindowTitle();
                }
            }
        }

        private sealed class PointInRectChecker
        {
            public Point Point;

            internal bool ContainsPoint(Rect rect)
            {
                return rect.Contains(Point);
            }
        }

        /// <summary>
        /// Gives a button's rectangle in Element's coordinates: its origin translated into Element,
        /// plus its rendered size. Such rectangles can be tested with PointInRectChecker.
        /// </summary>
        private sealed class ButtonBoundsProvider
        {
            public FrameworkElement Element;

            internal Rect GetButtonBounds(Button button)
            {
                return new Rect(button.TranslatePoint(default(Point), Element), button.RenderSize);
            }
        }

        private sealed class CharacterNotPidFilter
        {
            public int Pid;

            /// <summary>
            /// Keeps rows for every process except the given Pid.
            /// </summary>
            internal bool IsOtherCharacter(CharacterRow row)
            {
                return row.Pid != Pid;
            }
        }

        /// <summary>
        /// State for one play step of a character row through the bridge session.
        /// </summary>
        private sealed class PlayStepFilter
        {
            public CharacterRow Row;
            public BridgeSession Context;
            public string Guid;
            public GameSnapshot Snapshot;
            public long Tick;
            public BridgeAction Action;

            internal bool IsSameGuidOtherPid(CharacterRow row)
            {
                // Finds other processes logged in with the same character Guid.
                return row.Guid == Guid && row.Pid != Row.Pid;
            }

            internal PlayDecision ComputeNextStep()
            {
                // Asks the session's controller for the next decision from the snapshot, the
                // profile and the tick.
                return Context.Controller.Step(Snapshot, Context.Profile, Tick);
            }

            internal bool MatchesActionId(BridgeObject item)
            {
                // Action.Primary is cast to int before it is compared with the object Id.
                return item.Id == (int)Action.Primary;
            }
        }

        private sealed class BridgeObjectGuidResolver
        {
            public Dictionary<int, string> Guids;

            /// <summary>
            /// Only kind 2 objects take a Guid from the map. Others, and ids not in the map, come
            /// back unchanged. The with expression returns a copy, so the source object keeps its
            /// old Guid.
            /// </summary>
            internal BridgeObject ResolveGuid(BridgeObject item)
            {
                if (item.Kind != 2 || !Guids.TryGetValue(item.Id, out string guid))
                {
                    return item;
                }
                return item with { Guid = guid };
            }
        }

        private sealed class BridgeNearbyNameMatcher
        {
            public BridgePartyMember Player;

            internal bool MatchesNameHex(BridgeNearby nearby)
            {
                // An empty NameHex never matches, even against an empty player name. Case is
                // ignored.
                return nearby.NameHex.Length > 0 && string.Equals(nearby.NameHex, Player.NameHex, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class ImageEntryRemover
        {
            public (string, byte[], BitmapSource) Entry;
            public MainWindow Owner;

            internal void OnRemoveClick(object sender, RoutedEventArgs e)
            {
                // Remove compares the tuple part by part; the byte array and bitmap compare by
                // reference, so only this exact entry is removed. The thumbnails are then rebuilt
                // from the list.
                Owner.attachedImages.Remove(Entry);
                Owner.RebuildThumbnails();
            }
        }

        private sealed class CharacterGuidMatcher
        {
            public CharacterContext2 Context;
            public CharacterRow Row;

            internal bool IsMatchingCharacter(CharacterRow row)
            {
                // Matches another process whose row has a character with the same Guid.
                return row.HasCharacter && row.Guid == Context.Guid && row.Pid != Row.Pid;
            }
        }

        private sealed class JumperState
        {
            public (int, double) Circle;

            /// <summary>
            /// points holds x1, z1, x2, z2. The test requires a 0.3 margin inside the radius: with
            /// radius 5, points (0,0) and (3,4) are 5 apart, which exceeds 4.7, so the result is
            /// false. Circle.Item1 is not read here.
            /// </summary>
            internal bool IsWithinRadius(double[] points)
            {
                return Math.Sqrt((points[0] - points[2]) * (points[0] - points[2]) + (points[1] - points[3]) * (points[1] - points[3])) <= Circle.Item2 - 0.3;
            }
        }

        private sealed class CharacterTaskStarter
        {
            public MainWindow Owner;
            public bool Flag;
            public string CommandName;

            /// <summary>
            /// Starts the character handler for one row with the shared flag and command name, so
            /// the method can be mapped over rows to get one task each.
            /// </summary>
            internal Task StartCharacterTask(CharacterRow row)
            {
                return Owner.HandleCharacterAsync(row, Flag, CommandName);
            }
        }

        private sealed class ReportData
        {
            public string Path;
            public MainWindow Owner;
            public string Account;

            /// <summary>
            /// Rows count only if they belong to the account and have a character.
            /// </summary>
            internal bool IsAccountCharacter(CharacterRow row)
            {
                return row.Account == Account && row.HasCharacter;
            }

            internal void UpdateVolumeText(double progress)
            {
                // Progress is a fraction. The cast truncates and the result is clamped, so 0.456
                // shows 45, 1.2 shows 100 and -0.1 shows 0.
                Owner.statusText.Text = Messages.StringTable.ProgressPrefix() + Math.Clamp((int)(progress * 100d), 0, 100).ToString() + Messages.StringTable.LookupString621();
            }
        }

        private sealed class BugReportDraft
        {
            public string Executable;
            public string ClientRoot;
            public string Description;
            public ReportData Owner;

            /// <summary>
            /// Creates the bundle at the report path from the window's diagnostics root, with no
            /// images.
            /// </summary>
            internal SupportExport CreateExport()
            {
                return SupportBundle.Create(Owner.Path, Owner.Owner.diagnostics.Root, Executable, ClientRoot, Description, Array.Empty<SupportImage>(), true);
            }
        }

        private sealed class ExportJob
        {
            public byte[] Data;
            public BugReportDraft Owner;

            internal void WriteZipEntry()
            {
                // Update mode opens the archive, or creates it if missing. The entry stream is
                // disposed before the archive, and disposing the archive writes the changes.
                // CreateEntry doesn't replace a same-named entry, so each call adds another entry.
                using (ZipArchive archive = ZipFile.Open(Owner.Owner.Path, ZipArchiveMode.Update))
                {
                    using (Stream stream = archive.CreateEntry(Messages.StringTable.ExtraEntryName(), CompressionLevel.Optimal).Open())
                    {
                        stream.Write(Data);
                    }
                }
            }
        }

        private sealed class BridgeItemSlotExcluder
        {
            public HashSet<int> Slots;
            public Func<BridgeItem, bool> Predicate;

            internal bool IsNotExcludedSlot(BridgeItem item)
            {
                // Drops items in any of the excluded slots.
                return !Slots.Contains(item.Slot);
            }
        }

        private sealed class BeadMarkExcluder
        {
            public int Instance;
            public double X;
            public double Z;
            public Func<BridgeItem, bool> Predicate;

            internal bool IsNotMarkedBead(BridgeItem item)
            {
                // Drops beads that EarthBeads reports as marked for this instance and position.
                return !EarthBeads.MarkedAt(item, Instance, X, Z);
            }
        }

        private sealed class BridgeItemContext
        {
            public int Slot;
            public Func<BridgeItem, bool> Predicate;

            internal bool IsEarthBeadInSlot(BridgeItem item)
            {
                // Requires both the slot and an earth bead. IsInSlot checks the slot alone.
                return item.Slot == Slot && EarthBeads.Is(item);
            }

            internal bool IsInSlot(BridgeItem item)
            {
                return item.Slot == Slot;
            }
        }

        private sealed class BridgeItemSearch
        {
            public BridgeItem Item;
            public Func<BridgeItem, bool> Predicate;

            internal bool IsSameSlot(BridgeItem item)
            {
                return item.Slot == Item.Slot;
            }
        }

        private sealed class HiddenGameCharacterFilter
        {
            public IReadOnlyList<int> Pids;

            internal bool IsHiddenGameCharacter(CharacterRow row)
            {
                // Every condition must hold: the process is listed, the game window is hidden
                // (null counts as not hidden), automation and thief modes are off, and the
                // snapshot is idle and not running.
                if (Pids.Contains(row.Pid)
                    && row.GameHidden.GetValueOrDefault()
                    && !row.AutoEnabled
                    && !row.ThiefEnabled
                    && !row.Snapshot.Running
                    && row.Snapshot.State == Messages.StringTable.IdleStateName())
                {
                    BridgeObservation bridge = row.Snapshot.Bridge;
                    // A missing bridge observation also yields false; otherwise Logic must be 0.
                    return bridge != null && bridge.Logic == 0;
                }
                return false;
            }
        }

        private sealed class SquaredDistanceCalculator
        {
            public CharacterRow Character;

            internal double SquaredDistanceFromCharacter(BridgeObject item)
            {
                // The square root is skipped because ordering by squared distance gives the same
                // order. Only X and Z are used: an item at (3,4) and a character at (0,0) give 25.
                return (item.X - Character.Snapshot.X) * (item.X - Character.Snapshot.X) + (item.Z - Character.Snapshot.Z) * (item.Z - Character.Snapshot.Z);
            }
        }

        private sealed class MemoryMaintainTask
        {
            public MainWindow Owner;
            public string ClientRoot;
            public int[] Ids;
            public bool Flag;

            internal Task<GameMemoryResult> MaintainMemoryTask()
            {
                // The window's shutdown token is passed, so the maintenance can be cancelled when
                // the window shuts down.
                return Owner.gameMemory.MaintainMemoryAsync(ClientRoot, Ids, Flag, Owner.shutdownCts.Token);
            }
        }

        private sealed class MemoryPidMatcher
        {
            public GameMemoryResult Memory;

            internal bool MatchesMemoryPid(CharacterRow row)
            {
                return row.Pid == Memory.Pid;
            }
        }

        private sealed class PidExcluder
        {
            public int Pid;

            internal bool IsNotPid(CharacterRow row)
            {
                return row.Pid != Pid;
            }
        }

        private sealed class ExportRequest
        {
            public SaveFileDialog Dialog;
            public MainWindow Owner;
            public string Executable;
            public string ClientRoot;
            public string Description;
            public SupportImage[] Images;

            internal SupportExport CreateSupportExport()
            {
                // Writes the bundle to the file chosen in the dialog and includes the attached
                // images.
                return SupportBundle.Create(Dialog.FileName, Owner.diagnostics.Root, Executable, ClientRoot, Description, Images, true);
            }
        }

        private sealed partial class ComboRowBuilder
        {
            public Grid DialogGrid;
            public BagGemSource Sheet;
            public ComboBox DrillGemCombo;
            public ComboBox DrillToolCombo;
            public ComboBox InlayTargetCombo;
            public ComboBox InlayGemCombo;
            public ComboBox RemovalGemCombo;
            public ComboBox CarveTargetCombo;
            public ComboBox CombineGemCombo;
            public ComboBox RemovalHoleCombo;
            public MainWindow Owner;
            public bool IsUpdating;
            public EventHandler SelectionChangedHandler;
            public Func<BagGemSource, BridgeAction[]> DrillPlan;
            public Func<BagGemSource, BridgeAction[]> InlayPlan;
            public Func<BagGemSource, BridgeAction[]> CarvePlan;
            public Func<BagGemSource, BridgeAction[]> CombinePlan;

            /// <summary>
            /// Puts a combo box and a gray hint overlay in one grid cell. The overlay ignores hit
            /// testing, so clicks reach the combo. The hint block is returned through the out
            /// parameter so the caller can change it later.
            /// </summary>
            internal ComboBox CreateComboBoxRow(string hint, int row, int column, int columnSpan, out TextBlock hintBlock)
            {
                ComboBoxPair pair = new ComboBoxPair();
                pair.selector = new ComboBox
                {
                    Height = 22d,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    ToolTip = hint
                };
                Grid cell = new Grid();
                cell.Children.Add(pair.selector);
                TextBlock hintText = new TextBlock
                {
                    Text = hint,
                    Foreground = Brushes.Gray,
                    Margin = new Thickness(5d, 0d, 20d, 0d),
                    VerticalAlignment = VerticalAlignment.Center
                };
                hintText.IsHitTestVisible = false;
                pair.hintText = hintText;
                cell.Children.Add(pair.hintText);
                pair.selector.SelectionChanged += pair.OnSelectionChanged;
                // AddToGrid returns the placed cell, and its margin is set here.
                AddToGrid(DialogGrid, cell, row, column, columnSpan, 1).Margin = new Thickness(0d, 1d, 2d, 1d);
                hintBlock = pair.hintText;
                return pair.selector;
            }

            internal BagGemItem[] GetBagGems(Func<BridgeBagGem, bool> predicate)
            {
                GemFilter filter = new GemFilter();
                filter.gemPredicate = predicate;
                // With no sheet, the result is an empty array. Otherwise the gems passing the
                // predicate are copied into a fresh array.
                if (Sheet != null)
                {
                    return Sheet.Details.Where(filter.IsEligible).Select(CreateBagGemItem).ToArray();
                }
                return Array.Empty<BagGemItem>();
            }

            internal BagGemItem CreateBagGemItem(BridgeBagGem gem)
            {
                // The label joins the gem name, slot number, filled-hole count and total holes
                // with string table pieces. A gem in slot 3 with 1 of 2 holes filled shows 3, 1
                // and 2 in that order.
                return new BagGemItem(
                    gem.Slot,
                    gem.Id,
                    Sheet.GetName(gem.Id)
                        + Messages.StringTable.SlotLabel() + gem.Slot.ToString()
                        + Messages.StringTable.LookupString635() + CountFilledHoles(gem).ToString()
                        + Messages.StringTable.LookupString417() + gem.Holes.ToString()
                        + Messages.StringTable.HolesSuffix(),
                    gem,
                    -1);
            }
        }
    }
}
