/*
 * Provides the small predicates, selectors, action builders and event handlers that MainWindow
 * passes to LINQ queries and WPF event subscriptions. DelegateCache holds stateless tests on menu
 * items, grid columns, character rows, bag gems, skills and sessions, and it builds BridgeAction
 * arrays with a status text from a GameSnapshot. Some of its methods create a Func over Instance
 * on first use, store it in a field, and reuse it after that. Each nested handler class holds the
 * values a closure would capture, such as the owner window, a target string, a row or a pid. Those
 * fields must be set before its method is attached as a click, selection or filter callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using FenriNor.Core;
using FenriNor.Core.Protocol;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Returns null when Header is not a string, for example when a control is used as the
        /// header.
        /// </summary>
        internal string GetHeaderText(MenuItem item)
        {
            return item.Header as string;
        }

        /// <summary>
        /// A non-string Header becomes null through the as-cast, so it never equals a non-null
        /// text.
        /// </summary>
        internal bool HeaderMatchesBf(MenuItem item)
        {
            return item.Header as string == Localization.MenuText.Bf();
        }

        /// <summary>
        /// Takes object so it can run over mixed item collections. A null value or any value that
        /// is not a MenuItem maps to the BH() text rather than to null.
        /// </summary>
        internal string GetMenuHeaderOrDefault(object value)
        {
            MenuItem item = value as MenuItem;
            if (item == null)
            {
                return Localization.MenuText.BH();
            }
            return item.Header as string;
        }

        internal bool HeaderMatchesIk(MenuItem item)
        {
            return item.Header as string == Localization.MenuText.Ik();
        }

        /// <summary>
        /// Idle needs both auto off and a stopped snapshot. A row with auto on but not running is
        /// neither idle nor running-auto. Snapshot is dereferenced, so it must be non-null.
        /// </summary>
        internal bool IsIdleCharacter(CharacterRow row)
        {
            return !row.AutoEnabled && !row.Snapshot.Running;
        }

        /// <summary>
        /// Needs both flags true. Auto off while running matches neither this method nor
        /// IsIdleCharacter.
        /// </summary>
        internal bool IsRunningAutoCharacter(CharacterRow row)
        {
            return row.AutoEnabled && row.Snapshot.Running;
        }

        /// <summary>
        /// Matches on Tag rather than Header, so changes to the visible header text do not affect
        /// the result.
        /// </summary>
        internal bool TagMatchesDp(MenuItem item)
        {
            return item.Tag as string == Localization.MenuText.LookupString394();
        }

        /// <summary>
        /// Unlike the as-string readers, ToString() turns a non-string header into text. A null
        /// header gives null through the ?. operator.
        /// </summary>
        internal string GetHeaderString(MenuItem item)
        {
            return item.Header?.ToString();
        }

        /// <summary>
        /// Only a StackPanel child is searched, and only its direct TextBlock children are checked.
        /// Any other child, or no child, gives false.
        /// </summary>
        internal bool HasMatchingTextBlock(Border border)
        {
            if (border.Child is StackPanel panel)
            {
                // The predicate over Instance is created once, kept in BlockTextPredicate, and
                // reused on later calls.
                return panel.Children.OfType<TextBlock>().Any(BlockTextPredicate ?? (BlockTextPredicate = new Func<TextBlock, bool>(Instance.TextMatchesEf)));
            }
            return false;
        }

        /// <summary>
        /// String == is an ordinal, case-sensitive comparison.
        /// </summary>
        internal bool TextMatchesEf(TextBlock block)
        {
            return block.Text == Localization.MenuText.LookupString479();
        }

        /// <summary>
        /// Any stops at the first match and gives false for a grid with no columns. The delegate is
        /// cached in CachedIsEdColumn.
        /// </summary>
        internal bool HasEdColumn(DataGrid grid)
        {
            return grid.Columns.Any(CachedIsEdColumn ?? (CachedIsEdColumn = new Func<DataGridColumn, bool>(Instance.IsEdColumn)));
        }

        /// <summary>
        /// A column whose Header is not a string, such as a TextBlock header, never matches.
        /// </summary>
        internal bool IsEdColumn(DataGridColumn column)
        {
            return column.Header as string == Localization.MenuText.LookupString423();
        }

        /// <summary>
        /// Same caching pattern as HasEdColumn, using CachedIsFxColumn.
        /// </summary>
        internal bool HasFxColumn(DataGrid grid)
        {
            return grid.Columns.Any(CachedIsFxColumn ?? (CachedIsFxColumn = new Func<DataGridColumn, bool>(Instance.IsFxColumn)));
        }

        internal bool IsFxColumn(DataGridColumn column)
        {
            return column.Header as string == Localization.MenuText.LookupString566();
        }

        internal string GetHeaderValue(MenuItem item)
        {
            return item.Header as string;
        }

        internal bool IsMenuEnabled(MenuItem item)
        {
            return item.IsEnabled;
        }

        /// <summary>
        /// Null when the Tag is unset or is not a string.
        /// </summary>
        internal string GetTagText(MenuItem item)
        {
            return item.Tag as string;
        }

        internal string GetItemHeader(MenuItem item)
        {
            return item.Header as string;
        }

        internal string GetItemLabel(MenuItem item)
        {
            return item.Header as string;
        }

        internal string GetItemCaption(MenuItem item)
        {
            return item.Header as string;
        }

        internal string GetItemTitle(MenuItem item)
        {
            return item.Header as string;
        }

        internal string GetItemName(MenuItem item)
        {
            return item.Header as string;
        }

        internal string GetItemKey(MenuItem item)
        {
            return item.Header as string;
        }

        internal string GetItemText(MenuItem item)
        {
            return item.Header as string;
        }

        /// <summary>
        /// Appends the index in current-culture integer formatting to LookupString454(). For
        /// example, index 3 appends "3".
        /// </summary>
        internal string BuildIndexedLabel(int index)
        {
            return Localization.MenuText.LookupString454() + index.ToString();
        }

        internal string GetItemCode(MenuItem item)
        {
            return item.Header as string;
        }

        internal bool IsQnColumn(DataGridColumn column)
        {
            return column.Header as string == Localization.MenuText.qn();
        }

        /// <summary>
        /// Both the header and the binding path must match. The cast to Binding runs only after the
        /// header matches, and it throws InvalidCastException if that column's Binding is another
        /// BindingBase type.
        /// </summary>
        internal bool IsBoundTextColumn(DataGridTextColumn column)
        {
            return column.Header as string == Localization.MenuText.LookupString512() && ((Binding)column.Binding).Path.Path == Localization.MenuText.LookupString513();
        }

        /// <summary>
        /// Only Visible counts. Hidden and Collapsed both give false.
        /// </summary>
        internal bool IsMenuVisible(MenuItem item)
        {
            return item.Visibility == Visibility.Visible;
        }

        internal string GetHeaderDisplay(MenuItem item)
        {
            return item.Header?.ToString();
        }

        internal bool IsMenuShown(MenuItem item)
        {
            return item.Visibility == Visibility.Visible;
        }

        internal bool HeaderMatchesFa(MenuItem item)
        {
            return item.Header as string == Localization.MenuText.LookupString520();
        }

        internal string GetAccountName(MainWindow.AccountRow row)
        {
            return row.Account;
        }

        /// <summary>
        /// Checks only the id against 9999. The PlaySkill checks below also require Modes == 1.
        /// </summary>
        internal bool HasSentinelSkillId(MainWindow.SkillRow row)
        {
            return row.SkillId == 9999;
        }

        /// <summary>
        /// Both conditions are needed. Id 9999 with Modes 2 gives false.
        /// </summary>
        internal bool IsSentinelPlaySkill(PlaySkill skill)
        {
            return skill.Id == 9999 && skill.Modes == 1;
        }

        internal bool IsDefaultPlaySkill(PlaySkill skill)
        {
            return skill.Id == 9999 && skill.Modes == 1;
        }

        /// <summary>
        /// Ignores Modes, so it is not the negation of IsSentinelPlaySkill. Id 9999 with Modes 2
        /// fails both tests.
        /// </summary>
        internal bool IsNonSentinelSkill(PlaySkill skill)
        {
            return skill.Id != 9999;
        }

        internal bool IsSentinelPlaySkillAlt(PlaySkill skill)
        {
            return skill.Id == 9999 && skill.Modes == 1;
        }

        /// <summary>
        /// The prefix test is ordinal. Names equal to q() or aa() are excluded even when they carry
        /// the pq() prefix.
        /// </summary>
        internal bool IsFilteredPrefix(string name)
        {
            return name.StartsWith(Localization.MenuText.pq(), StringComparison.Ordinal)
                && !(name == Localization.MenuText.q() || name == Localization.MenuText.aa());
        }

        internal bool HasCharacterRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// Requires auto on, thief off and schedule not paused. Unlike IsManualReadyRow, it does
        /// not check HasCharacter.
        /// </summary>
        internal bool IsAutoReadyRow(CharacterRow row)
        {
            return row.AutoEnabled && !row.ThiefEnabled && !row.SchedulePaused;
        }

        /// <summary>
        /// Requires auto off and thief off, plus a character in the row.
        /// </summary>
        internal bool IsManualReadyRow(CharacterRow row)
        {
            return !row.AutoEnabled && !row.ThiefEnabled && row.HasCharacter;
        }

        internal bool IsKindTwo(BridgeObject item)
        {
            return item.Kind == 2;
        }

        internal bool IsPopulatedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal bool IsOccupiedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// Key selector for ordering or grouping items by slot number.
        /// </summary>
        internal int GetItemSlot(BridgeItem item)
        {
            return item.Slot;
        }

        internal int GetRowPid(CharacterRow row)
        {
            return row.Pid;
        }

        internal int GetRowPidAlt(CharacterRow row)
        {
            return row.Pid;
        }

        /// <summary>
        /// Zero and negative ids are rejected.
        /// </summary>
        internal bool IsPositiveNumber(int id)
        {
            return id > 0;
        }

        /// <summary>
        /// Holes values up to 3 pass, and 4 or more are excluded.
        /// </summary>
        internal bool HasFewHoles(BridgeBagGem gem)
        {
            return gem.Holes < 4;
        }

        internal int GetItemId(BridgeItem item)
        {
            return item.Id;
        }

        /// <summary>
        /// For a group from GroupBy, First is the element that appeared earliest in the source
        /// sequence.
        /// </summary>
        internal BridgeItem FirstOfGroup(IGrouping<int, BridgeItem> group)
        {
            return group.First();
        }

        internal string GetTextValue(MainWindow.BagGemItem item)
        {
            return item.Text;
        }

        internal bool HasOpenHoles(BridgeBagGem gem)
        {
            // True only when Holes is positive and MainWindow.CountFilledHoles(gem) is below it;
            // Holes 3 with 3 filled gives false.
            return gem.Holes > 0 && MainWindow.CountFilledHoles(gem) < gem.Holes;
        }

        internal bool IsGem(BridgeBagGem gem)
        {
            return gem.Gem;
        }

        /// <summary>
        /// True when MainWindow.CountFilledHoles reports at least one filled hole.
        /// </summary>
        internal bool HasSocketedGems(BridgeBagGem gem)
        {
            return MainWindow.CountFilledHoles(gem) > 0;
        }

        /// <summary>
        /// Non-gems give false, and gems with Amkim set pass without a carve check. Other gems need
        /// a Carve of exactly three entries with a positive first entry. For example, {2,0,0}
        /// passes, while {0,5,5} and a two-element array fail.
        /// </summary>
        internal bool HasValidCarve(BridgeBagGem gem)
        {
            if (gem.Gem)
            {
                if (!gem.Amkim)
                {
                    int[] carve = gem.Carve;
                    // The null and length tests run before index 0 is read, so a short or missing
                    // array gives false instead of throwing.
                    return carve != null && carve.Length == 3 && gem.Carve[0] > 0;
                }
                return true;
            }
            return false;
        }

        internal bool IsGemAlt(BridgeBagGem gem)
        {
            return gem.Gem;
        }

        internal int GetGemId(BridgeBagGem gem)
        {
            return gem.Id;
        }

        /// <summary>
        /// The tuple has no element names, so callers read it as Item1 and Item2.
        /// </summary>
        internal (int, int) MakePair(int id, int hole)
        {
            return (id, hole);
        }

        /// <summary>
        /// Needs that exact id and a positive count. A stack of that id with count 0 is excluded.
        /// </summary>
        internal bool IsSpecialCharmStack(BridgeItem item)
        {
            return item.Id == 30900010 && item.Count > 0;
        }

        /// <summary>
        /// Filtering with this before an Id selector keeps null entries away from item.Id.
        /// </summary>
        internal bool IsNonNullItem(BridgeItem item)
        {
            return item != null;
        }

        internal int GetItemIdAlt(BridgeItem item)
        {
            return item.Id;
        }

        internal int GetItemIdCopy(BridgeItem item)
        {
            return item.Id;
        }

        /// <summary>
        /// The count is tested first, so empty stacks are rejected before the
        /// GemRules.CombineCharms lookup.
        /// </summary>
        internal bool IsCombinableCharm(BridgeItem item)
        {
            return item.Count > 0 && GemRules.CombineCharms.Contains(item.Id);
        }

        internal bool IsFilledRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// HasCharacter is tested first, so Snapshot.Ready is not read for empty rows.
        /// </summary>
        internal bool IsReadyRow(CharacterRow row)
        {
            return row.HasCharacter && row.Snapshot.Ready;
        }

        internal bool IsAssignedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal string AccountNameOf(MainWindow.AccountRow row)
        {
            return row.Account;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all fail.
        /// </summary>
        internal bool HasText(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        internal string GetRowAccount(CharacterRow row)
        {
            return row.Account;
        }

        internal string GetAccountNameAlt(MainWindow.AccountRow row)
        {
            return row.Account;
        }

        internal bool IsBoundRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// Reads Snapshot directly, without the HasCharacter guard that IsReadyRow uses.
        /// </summary>
        internal bool IsRunningRow(CharacterRow row)
        {
            return row.Snapshot.Running;
        }

        internal string GetRowAccountName(CharacterRow row)
        {
            return row.Account;
        }

        internal string GetSessionAccountName(AuthSession session)
        {
            return session.Account.Name;
        }

        /// <summary>
        /// Last keeps the session that appeared latest in the source sequence of its group.
        /// </summary>
        internal AuthSession LastOfGroup(IGrouping<string, AuthSession> group)
        {
            return group.Last();
        }

        internal IEnumerable<CharacterInfo> GetSessionCharacters(AuthSession session)
        {
            return session.Account.Characters;
        }

        internal string GetCharacterGuid(CharacterInfo info)
        {
            return info.Guid;
        }

        internal string GetSessionKey(KeyValuePair<string, AuthSession> entry)
        {
            return entry.Key;
        }

        internal AuthSession GetSessionValue(KeyValuePair<string, AuthSession> entry)
        {
            return entry.Value;
        }

        internal SkillChoice BuildSkillChoice(string name, int index)
        {
            // Only index values 10 and 11 get their own reason text; every other value, including
            // those below 10, shares the aN() text.
            string reason = index switch
            {
                11 => Localization.MenuText.Pf(),
                10 => Localization.MenuText.PF(),
                _ => Localization.MenuText.aN()
            };
            // The first argument is index + 1 for index below 10 and 0 for 10 and above; the third
            // is 849 + index. For example, index = 3 gives 4 and 852, and index = 10 gives 0 and
            // 859, with the fourth argument true only for 10.
            return new SkillChoice(index < 10 ? index + 1 : 0, name, 849 + index, index == 10, true, index < 10, reason, int.MinValue);
        }

        internal string GetRowAccountAlt(CharacterRow row)
        {
            return row.Account;
        }

        internal string GetPartyMemberGuid(BridgePartyMember member)
        {
            return member.Guid;
        }

        /// <summary>
        /// Returns Script and the first variable clamped into int range, with 0 when Variables is
        /// empty. The lower bound is -int.MaxValue, so long.MinValue gives -2147483647, and
        /// 5000000000 gives 2147483647.
        /// </summary>
        internal int[] GetQuestValues(BridgeQuest quest)
        {
            return new int[2] { quest.Script, (int)Math.Clamp((quest.Variables.Length != 0) ? quest.Variables[0] : 0L, -int.MaxValue, int.MaxValue) };
        }

        /// <summary>
        /// Builds a decision with the PV() text and null as the second argument.
        /// </summary>
        internal PlayDecision CreateDefaultDecision()
        {
            return new PlayDecision(Localization.MenuText.PV(), null);
        }

        internal bool IsLinkedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// Ignores row and rows. It self-casts SkillPresentation.StealthSkill with the BG() text.
        /// </summary>
        internal (BridgeAction[], string) BuildDefaultActions(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            return MainWindow.SelfCastActions(snapshot, SkillPresentation.StealthSkill, Localization.MenuText.BG());
        }

        internal (BridgeAction[], string) BuildRideActions(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            // Two actions are returned only when Mount is 0 or more and Ride gives a positive
            // value; otherwise the single-action fallback built by MainWindow.SelfCastActions is used.
            if (snapshot.Bridge.Mount >= 0)
            {
                // Ride reads the ride skill from the bridge state, and a result of 0 or less means
                // there is none.
                int rideSkill = SkillPresentation.Ride(snapshot.Bridge);
                if (rideSkill > 0)
                {
                    // The array holds the ride skill at index 0 and skill 22 at index 1, both
                    // self-cast on the same snapshot.
                    return (new BridgeAction[2]
                    {
                        MainWindow.SelfCast(rideSkill, snapshot),
                        MainWindow.SelfCast(22, snapshot)
                    }, Localization.MenuText.qo());
                }
            }
            return MainWindow.SelfCastActions(snapshot, 22, Localization.MenuText.qO());
        }

        /// <summary>
        /// Acts only when Mount is below 0. A positive Ride result gives one self-cast with the
        /// qp() text, and 0 or less gives no actions with qP(). A Mount of 0 or more gives no
        /// actions with qQ().
        /// </summary>
        internal (BridgeAction[], string) BuildDismountActions(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            if (snapshot.Bridge.Mount < 0)
            {
                int rideSkill = SkillPresentation.Ride(snapshot.Bridge);
                if (rideSkill <= 0)
                {
                    return MainWindow.NoActions(Localization.MenuText.qP());
                }
                return MainWindow.Actions(MainWindow.SelfCast(rideSkill, snapshot), Localization.MenuText.qp());
            }
            return MainWindow.NoActions(Localization.MenuText.qQ());
        }

        /// <summary>
        /// Mirror of BuildDismountActions with the Mount test reversed. Mount 0 or above with a
        /// positive ride skill gives one self-cast with the qq() text, and a negative Mount gives
        /// no actions with qR().
        /// </summary>
        internal (BridgeAction[], string) BuildMountActions(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            if (snapshot.Bridge.Mount >= 0)
            {
                int rideSkill = SkillPresentation.Ride(snapshot.Bridge);
                if (rideSkill <= 0)
                {
                    return MainWindow.NoActions(Localization.MenuText.qP());
                }
                return MainWindow.Actions(MainWindow.SelfCast(rideSkill, snapshot), Localization.MenuText.qq());
            }
            return MainWindow.NoActions(Localization.MenuText.qR());
        }

        /// <summary>
        /// Builds one Party action per name from MainWindow.OtherNameHexes. With three names, the
        /// result holds three actions and the text qS() + "3" + qs(). A null or empty list gives no
        /// actions with qr().
        /// </summary>
        internal (BridgeAction[], string) BuildNamedActions(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            string[] names = MainWindow.OtherNameHexes(row, rows);
            if (names == null || names.Length <= 0)
            {
                return MainWindow.NoActions(Localization.MenuText.qr());
            }
            return (names.Select(CachedMakeBridgeAction ?? (CachedMakeBridgeAction = new Func<string, BridgeAction>(Instance.CreateActionOne))).ToArray(), Localization.MenuText.qS() + names.Length.ToString() + Localization.MenuText.qs());
        }

        /// <summary>
        /// A Party operation with 1 as its first number, zeros for the other three, and the name
        /// last. CreateActionTwo differs only by using 2.
        /// </summary>
        internal BridgeAction CreateActionOne(string name)
        {
            return new BridgeAction(BridgeOperation.Party, 1L, 0L, 0L, 0L, name);
        }

        /// <summary>
        /// Same shape as BuildNamedActions, but it uses CreateActionTwo, the qT() and qt() texts,
        /// and the CachedMakeBridgeActionFromName cache.
        /// </summary>
        internal (BridgeAction[], string) BuildCommandActions(CharacterRow row, GameSnapshot snapshot, CharacterRow[] rows)
        {
            string[] names = MainWindow.OtherNameHexes(row, rows);
            if (names == null || names.Length <= 0)
            {
                return MainWindow.NoActions(Localization.MenuText.qT());
            }
            return (names.Select(CachedMakeBridgeActionFromName ?? (CachedMakeBridgeActionFromName = new Func<string, BridgeAction>(Instance.CreateActionTwo))).ToArray(), Localization.MenuText.qt() + names.Length.ToString() + Localization.MenuText.qs());
        }

        internal BridgeAction CreateActionTwo(string name)
        {
            return new BridgeAction(BridgeOperation.Party, 2L, 0L, 0L, 0L, name);
        }

        internal bool IsAttachedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal string GetRawNameHex(CharacterRow row)
        {
            // Lowercased with the invariant culture, which matches the case of the hex that
            // MakeThiefMember produces.
            return row.Snapshot.RawNameHex.ToLowerInvariant();
        }

        internal bool IsRegisteredRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// Filters out entries equal to the aN() text. IsNotDefaultText and IsNotDefaultValue apply
        /// the same test.
        /// </summary>
        internal bool IsNotDefaultString(string key)
        {
            return key != Localization.MenuText.aN();
        }

        internal bool IsNotDefaultText(string key)
        {
            return key != Localization.MenuText.aN();
        }

        internal string GetAccountLabel(MainWindow.AccountRow row)
        {
            return row.Account;
        }

        internal bool IsNotDefaultValue(string value)
        {
            return value != Localization.MenuText.aN();
        }

        internal bool IsActiveRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// The exact negation of the HasCharacter checks used by the other row filters.
        /// </summary>
        internal bool IsEmptyRow(CharacterRow row)
        {
            return !row.HasCharacter;
        }

        /// <summary>
        /// Reads Scene from the snapshot without checking HasCharacter.
        /// </summary>
        internal int GetRowScene(CharacterRow row)
        {
            return row.Snapshot.Scene;
        }

        /// <summary>
        /// Count() enumerates the group each time it is called.
        /// </summary>
        internal int CountGroupRows(IGrouping<int, CharacterRow> group)
        {
            return group.Count();
        }

        internal int GetGroupKey(IGrouping<int, CharacterRow> group)
        {
            return group.Key;
        }

        internal bool IsTeamEnabled(ScheduleTeam team)
        {
            return team.Enabled;
        }

        /// <summary>
        /// The account, guid and name are read when this runs, so later changes to the row's
        /// properties do not update the tuple.
        /// </summary>
        internal (CharacterRow, string, string, string) MakeRowTuple(CharacterRow row)
        {
            return (row, row.Account, row.Guid, row.Name);
        }

        internal bool IsSlottedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal bool IsHeldRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal string GetRowName(CharacterRow row)
        {
            return row.Name;
        }

        internal bool IsTrackedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal bool IsListedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal bool IsKnownRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        internal string GetRowNameAlt(CharacterRow row)
        {
            return row.Name;
        }

        internal bool IsIndexedRow(CharacterRow row)
        {
            return row.HasCharacter;
        }

        /// <summary>
        /// Split keeps empty fields. "a\t\tb" gives three fields, and a line with no tab gives one.
        /// </summary>
        internal string[] SplitTabFields(string line)
        {
            return line.Split('\t');
        }

        /// <summary>
        /// Exactly two fields are needed, so lines with extra tabs or no tab are rejected.
        /// </summary>
        internal bool HasTwoFields(string[] fields)
        {
            return fields.Length == 2;
        }

        /// <summary>
        /// Split always returns at least one element, so index 0 exists even for an empty line.
        /// </summary>
        internal string GetFirstField(string[] fields)
        {
            return fields[0];
        }

        internal string GetRowNameCopy(CharacterRow row)
        {
            return row.Name;
        }

        internal ThiefMember MakeThiefMember(string name, int index)
        {
            // The first field is 100 + index as text, and the last is index * 1.8. The name becomes
            // lowercase hex of its UTF-8 bytes. For example, index = 2 with "ab" gives "102", "6162"
            // and 3.6.
            return new ThiefMember((100 + index).ToString(), Convert.ToHexString(Encoding.UTF8.GetBytes(name)).ToLowerInvariant(), true, true, true, index * 1.8);
        }

        /// <summary>
        /// Joins six values in a fixed order with LookupString418(). Bool values appear as True or
        /// False.
        /// </summary>
        internal string FormatSkillChoice(SkillChoice choice)
        {
            string separator = Localization.MenuText.LookupString418();
            return $"{choice.Id}{separator}{choice.Index}{separator}{choice.Name}{separator}{choice.Passive}{separator}{choice.CanAuto}{separator}{choice.Reason}";
        }

        /// <summary>
        /// GetCheckBoxSkillNumber casts Tag without a check, so it should only receive check boxes
        /// that pass this test.
        /// </summary>
        internal bool HasSkillChoiceTag(CheckBox checkBox)
        {
            return checkBox.Tag is SkillChoice;
        }

        /// <summary>
        /// A positive Id is returned as is. An Id of 0 or less returns the negated Index, so Id 0
        /// with Index 5 gives -5.
        /// </summary>
        internal int GetCheckBoxSkillNumber(CheckBox checkBox)
        {
            SkillChoice choice = (SkillChoice)checkBox.Tag;
            if (choice.Id <= 0)
            {
                return -choice.Index;
            }
            return choice.Id;
        }

        internal bool IsCheckBoxChecked(CheckBox checkBox)
        {
            // An indeterminate (null) IsChecked counts as unchecked.
            return checkBox.IsChecked.GetValueOrDefault();
        }

        internal bool CanAutoSkill(SkillChoice choice)
        {
            return choice.CanAuto;
        }

        internal string FormatIndexLabel(int index)
        {
            return Localization.MenuText.LookupString454() + index.ToString();
        }
    }

    /// <summary>
    /// Carries the window and the text for a click. Both fields must be set before OnTargetClick
    /// runs, and it passes Target to Window.CopyText.
    /// </summary>
    private sealed class TargetClickHandler
    {
        public MainWindow Window;

        public string Target;

        internal void OnTargetClick(object sender, RoutedEventArgs e)
        {
            Window.CopyText(Target);
        }
    }

    /// <summary>
    /// Maps Mode to a PK mode number and awaits Window.SetPkModeAsync. Because the handler is async
    /// void, an exception from that call is raised on the calling context rather than returned.
    /// </summary>
    private sealed class AsyncModeHandler
    {
        public string Mode;

        public MainWindow Window;

        internal async void OnModeClick(object sender, RoutedEventArgs e)
        {
            // DL() gives 2 and Dl() gives 1. Any other Mode, including null, gives 0.
            await Window.SetPkModeAsync(Mode == Localization.MenuText.DL() ? 2 : (Mode == Localization.MenuText.Dl() ? 1 : 0));
        }
    }

    /// <summary>
    /// Update can be called directly to set the starting state. OnSelectionChanged runs the same
    /// logic on every change.
    /// </summary>
    private sealed class VisibilityUpdater
    {
        public TextBlock Indicator;

        public ComboBox Combo;

        internal void Update()
        {
            object selected = Combo.SelectedItem;
            // The indicator shows when nothing is selected or the selection is the string aN().
            // Any other item, including a non-string item, collapses it.
            bool show = selected == null || (selected is string text && text == Localization.MenuText.aN());
            Indicator.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Update();
        }
    }

    private sealed class SkillNameFilter
    {
        public string Filter;

        /// <summary>
        /// Uses a culture-aware, case-insensitive match, so an empty Filter matches every name. A
        /// null Filter makes string.Contains throw ArgumentNullException.
        /// </summary>
        internal bool NameContains(MainWindow.SkillRow row)
        {
            return row.Name.Contains(Filter, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>
    /// The two Func fields can hold delegates made from these methods so they can be reused.
    /// </summary>
    private sealed class PartyMemberFilter
    {
        public CharacterRow Row;

        public Func<BridgePartyMember, bool> OtherMemberPredicate;

        public Func<BridgePartyMember, bool> OtherMemberPredicateAlt;

        internal bool IsOtherMember(BridgePartyMember member)
        {
            // Guid comparison is ordinal and case-sensitive, so only an exact match counts as the
            // row's own member.
            return member.Guid != Row.Guid;
        }

        internal bool IsOtherMemberAlt(BridgePartyMember member)
        {
            return member.Guid != Row.Guid;
        }
    }

    /// <summary>
    /// MatchesSlot uses only SlotNumber and MatchesSkill uses only Hotkey, so each method needs its
    /// own field set first.
    /// </summary>
    private sealed class HintContext
    {
        public int SlotNumber;

        public BridgeHotkey Hotkey;

        internal bool MatchesSlot(BridgeHotkey hotkey)
        {
            return hotkey.Slot == SlotNumber;
        }

        internal bool MatchesSkill(SkillChoice choice)
        {
            return choice.Id == Hotkey.Skill;
        }
    }

    private sealed class PetMatcher
    {
        public string PetName;

        public string PetKey;

        /// <summary>
        /// When PetKey equals the aN() text, matching falls back to the pet's name. Otherwise only
        /// the key is compared and the name is ignored.
        /// </summary>
        internal bool MatchesPet(PetChoice pet)
        {
            if (PetKey == Localization.MenuText.aN())
            {
                return pet.Name == PetName;
            }
            return pet.Key == PetKey;
        }
    }

    /// <summary>
    /// A row matches only when account, guid and the snapshot's Ready flag all agree.
    /// </summary>
    private sealed class PendingEntry
    {
        public string Account;

        public string Guid;

        public Func<CharacterRow, bool> ReadyPredicate;

        internal bool MatchesReadyCharacter(CharacterRow row)
        {
            return row.Account == Account && row.Guid == Guid && row.Snapshot.Ready;
        }
    }

    /// <summary>
    /// One context can be shared by several MenuEntry handlers, so they share the owner window and
    /// account name.
    /// </summary>
    private sealed class MenuContext
    {
        public MainWindow Owner;

        public string AccountName;
    }

    private sealed class MenuEntry
    {
        public string Guid;

        public MainWindow.MenuContext Context;

        internal void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            Context.Owner.ForgetCharacters(Guid);
        }

        internal void OnSwitchClick(object sender, RoutedEventArgs e)
        {
            Context.Owner.SelectCharacter(Context.AccountName, Guid);
        }

        /// <summary>
        /// Passes Guid first and aN() second, while OnSwitchClick passes the account name first and
        /// Guid second.
        /// </summary>
        internal void OnResetClick(object sender, RoutedEventArgs e)
        {
            Context.Owner.SelectCharacter(Guid, Localization.MenuText.aN());
        }

        internal void OnCopyClick(object sender, RoutedEventArgs e)
        {
            // Copies the account name and the guid, joined by LookupString635().
            Context.Owner.CopyText(string.Concat(Context.AccountName, Localization.MenuText.LookupString635(), Guid));
        }
    }

    /// <summary>
    /// MatchesPid and MatchesPidAlt use only Pid, while MatchesReadyAccount uses only Account and
    /// Guid.
    /// </summary>
    private sealed class PidAccountFilter
    {
        public int Pid;

        public string Account;

        public string Guid;

        public Func<CharacterRow, bool> PidPredicate;

        public Func<CharacterRow, bool> PidPredicateAlt;

        internal bool MatchesPid(CharacterRow row)
        {
            return row.Pid == Pid;
        }

        internal bool MatchesPidAlt(CharacterRow row)
        {
            return row.Pid == Pid;
        }

        /// <summary>
        /// The same three-part test as PendingEntry.MatchesReadyCharacter.
        /// </summary>
        internal bool MatchesReadyAccount(CharacterRow row)
        {
            return row.Account == Account && row.Guid == Guid && row.Snapshot.Ready;
        }
    }

    private sealed class ContextMenuOpener
    {
        public string Text;

        public MenuItem Item;

        public MainWindow Owner;

        public RoutedEventHandler ContextHandler;

        /// <summary>
        /// PlacementTarget and MenuPlacement.Below are set before IsOpen, so the menu opens already
        /// positioned at Item. Item.ContextMenu must be non-null.
        /// </summary>
        internal void OpenContextMenu(object sender, RoutedEventArgs e)
        {
            Item.ContextMenu.PlacementTarget = Item;
            MenuPlacement.Below(Item, Item.ContextMenu);
            Item.ContextMenu.IsOpen = true;
        }

        internal void RefreshItem(object sender, RoutedEventArgs e)
        {
            // Asks the owner to refresh the check state of this item.
            Owner.RefreshMenuCheckState(Item);
        }
    }

    private sealed partial class LabelClickHandler
    {
        /// <summary>
        /// Source supplies the label text, and Opener supplies the owner window used by both
        /// branches.
        /// </summary>
        public MainWindow.LabelItem Source;

        public MainWindow.ContextMenuOpener Opener;

        internal void OnLabelClick(object sender, RoutedEventArgs e)
        {
            // A label equal to LookupString431() opens the settings window with 6 instead of going
            // to CopyText; the return stops both from running.
            if (Source.Label == Localization.MenuText.LookupString431())
            {
                Opener.Owner.OpenSettingsWindow(6);
                return;
            }
            Opener.Owner.CopyText(Source.Label);
        }
    }
}
