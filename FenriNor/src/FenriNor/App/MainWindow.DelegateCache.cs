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
        internal string GetHeaderText(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal bool HeaderMatchesBf(MenuItem cj)
        {
            return cj.Header as string == Localization.MenuText.Bf();
        }

        internal string GetMenuHeaderOrDefault(object cj)
        {
            // Anything that is not a MenuItem yields the BH() text rather than null.
            MenuItem ck = cj as MenuItem;
            if (ck == null)
            {
                return Localization.MenuText.BH();
            }
            return ck.Header as string;
        }

        internal bool HeaderMatchesIk(MenuItem cj)
        {
            return cj.Header as string == Localization.MenuText.Ik();
        }

        internal bool IsIdleCharacter(CharacterRow cj)
        {
            // A row with auto on but not running, or auto off but running, matches neither this
            // nor IsRunningAutoCharacter.
            return !cj.AutoEnabled && !cj.Snapshot.Running;
        }

        internal bool IsRunningAutoCharacter(CharacterRow cj)
        {
            return cj.AutoEnabled && cj.Snapshot.Running;
        }

        internal bool TagMatchesDp(MenuItem cj)
        {
            return cj.Tag as string == Localization.MenuText.LookupString394();
        }

        internal string GetHeaderString(MenuItem cj)
        {
            // Unlike the as string getters, a non-string header gives its ToString() text here; a
            // null header still gives null.
            return cj.Header?.ToString();
        }

        internal bool HasMatchingTextBlock(Border cj)
        {
            if (cj.Child is StackPanel ck)
            {
                // The delegate is created on the first call and reused from the cached field
                // afterwards.
                return ck.Children.OfType<TextBlock>().Any(BlockTextPredicate ?? (BlockTextPredicate = new Func<TextBlock, bool>(Instance.TextMatchesEf)));
            }
            return false;
        }

        internal bool TextMatchesEf(TextBlock cj)
        {
            return cj.Text == Localization.MenuText.LookupString479();
        }

        internal bool HasEdColumn(DataGrid cj)
        {
            return cj.Columns.Any(CachedIsEdColumn ?? (CachedIsEdColumn = new Func<DataGridColumn, bool>(Instance.IsEdColumn)));
        }

        internal bool IsEdColumn(DataGridColumn cj)
        {
            return cj.Header as string == Localization.MenuText.LookupString423();
        }

        internal bool HasFxColumn(DataGrid cj)
        {
            return cj.Columns.Any(CachedIsFxColumn ?? (CachedIsFxColumn = new Func<DataGridColumn, bool>(Instance.IsFxColumn)));
        }

        internal bool IsFxColumn(DataGridColumn cj)
        {
            return cj.Header as string == Localization.MenuText.LookupString566();
        }

        internal string GetHeaderValue(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal bool IsMenuEnabled(MenuItem cj)
        {
            return cj.IsEnabled;
        }

        internal string GetTagText(MenuItem cj)
        {
            return cj.Tag as string;
        }

        internal string GetItemHeader(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string GetItemLabel(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string GetItemCaption(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string GetItemTitle(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string GetItemName(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string GetItemKey(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string GetItemText(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal string BuildIndexedLabel(int cj)
        {
            return Localization.MenuText.LookupString454() + cj.ToString();
        }

        internal string GetItemCode(MenuItem cj)
        {
            return cj.Header as string;
        }

        internal bool IsQnColumn(DataGridColumn cj)
        {
            return cj.Header as string == Localization.MenuText.qn();
        }

        internal bool IsBoundTextColumn(DataGridTextColumn cj)
        {
            // The cast runs only after the header matches, because && short-circuits. It throws
            // InvalidCastException if Binding is not a Binding there, and a null Binding makes the
            // Path access fail.
            return cj.Header as string == Localization.MenuText.LookupString512() && ((Binding)cj.Binding).Path.Path == Localization.MenuText.LookupString513();
        }

        internal bool IsMenuVisible(MenuItem cj)
        {
            return cj.Visibility == Visibility.Visible;
        }

        internal string GetHeaderDisplay(MenuItem cj)
        {
            return cj.Header?.ToString();
        }

        internal bool IsMenuShown(MenuItem cj)
        {
            return cj.Visibility == Visibility.Visible;
        }

        internal bool HeaderMatchesFa(MenuItem cj)
        {
            return cj.Header as string == Localization.MenuText.LookupString520();
        }

        internal string GetAccountName(MainWindow.AccountRow cj)
        {
            return cj.Account;
        }

        internal bool HasSentinelSkillId(MainWindow.SkillRow cj)
        {
            return cj.SkillId == 9999;
        }

        internal bool IsSentinelPlaySkill(PlaySkill cj)
        {
            // IsDefaultPlaySkill and IsSentinelPlaySkillAlt apply the same test as this method;
            // keep all three in step.
            return cj.Id == 9999 && cj.Modes == 1;
        }

        internal bool IsDefaultPlaySkill(PlaySkill cj)
        {
            return cj.Id == 9999 && cj.Modes == 1;
        }

        internal bool IsNonSentinelSkill(PlaySkill cj)
        {
            return cj.Id != 9999;
        }

        internal bool IsSentinelPlaySkillAlt(PlaySkill cj)
        {
            return cj.Id == 9999 && cj.Modes == 1;
        }

        internal bool IsFilteredPrefix(string cj)
        {
            // An ordinal prefix match, with the two exact strings q() and aa() excluded even
            // though they may carry the prefix.
            return cj.StartsWith(Localization.MenuText.pq(), StringComparison.Ordinal)
                && !(cj == Localization.MenuText.q() || cj == Localization.MenuText.aa());
        }

        internal bool HasCharacterRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsAutoReadyRow(CharacterRow cj)
        {
            // This does not check HasCharacter, unlike IsManualReadyRow.
            return cj.AutoEnabled && !cj.ThiefEnabled && !cj.SchedulePaused;
        }

        internal bool IsManualReadyRow(CharacterRow cj)
        {
            return !cj.AutoEnabled && !cj.ThiefEnabled && cj.HasCharacter;
        }

        internal bool IsKindTwo(BridgeObject cj)
        {
            return cj.Kind == 2;
        }

        internal bool IsPopulatedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsOccupiedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal int GetItemSlot(BridgeItem cj)
        {
            return cj.Slot;
        }

        internal int GetRowPid(CharacterRow cj)
        {
            return cj.Pid;
        }

        internal int GetRowPidAlt(CharacterRow cj)
        {
            return cj.Pid;
        }

        internal bool IsPositiveNumber(int cj)
        {
            return cj > 0;
        }

        internal bool HasFewHoles(BridgeBagGem cj)
        {
            // Only gems with 0 to 3 holes pass.
            return cj.Holes < 4;
        }

        internal int GetItemId(BridgeItem cj)
        {
            return cj.Id;
        }

        /// <summary>
        /// Keeps the first item of each group, so the enumeration order of the source decides which
        /// duplicate survives.
        /// </summary>
        internal BridgeItem FirstOfGroup(IGrouping<int, BridgeItem> cj)
        {
            return cj.First();
        }

        internal string GetTextValue(MainWindow.BagGemItem cj)
        {
            return cj.Text;
        }

        internal bool HasOpenHoles(BridgeBagGem cj)
        {
            // True only when Holes is positive and MainWindow.CountFilledHoles(cj) is below it; Holes
            // 3 with 3 filled gives false.
            return cj.Holes > 0 && MainWindow.CountFilledHoles(cj) < cj.Holes;
        }

        internal bool IsGem(BridgeBagGem cj)
        {
            return cj.Gem;
        }

        internal bool HasSocketedGems(BridgeBagGem cj)
        {
            return MainWindow.CountFilledHoles(cj) > 0;
        }

        /// <summary>
        /// Non-gems are always false and Amkim gems are always true. Any other gem needs a Carve of
        /// exactly three entries with a positive first entry; a null Carve gives false rather than
        /// throwing.
        /// </summary>
        internal bool HasValidCarve(BridgeBagGem cj)
        {
            if (cj.Gem)
            {
                if (!cj.Amkim)
                {
                    int[] ck = cj.Carve;
                    return ck != null && ck.Length == 3 && cj.Carve[0] > 0;
                }
                return true;
            }
            return false;
        }

        internal bool IsGemAlt(BridgeBagGem cj)
        {
            return cj.Gem;
        }

        internal int GetGemId(BridgeBagGem cj)
        {
            return cj.Id;
        }

        internal (int, int) MakePair(int cj, int ck)
        {
            return (cj, ck);
        }

        internal bool IsSpecialCharmStack(BridgeItem cj)
        {
            // Zero-count stacks of this id are excluded.
            return cj.Id == 30900010 && cj.Count > 0;
        }

        internal bool IsNonNullItem(BridgeItem cj)
        {
            return cj != null;
        }

        internal int GetItemIdAlt(BridgeItem cj)
        {
            return cj.Id;
        }

        internal int GetItemIdCopy(BridgeItem cj)
        {
            return cj.Id;
        }

        internal bool IsCombinableCharm(BridgeItem cj)
        {
            // Requires a positive count and membership in GemRules.CombineCharms.
            return cj.Count > 0 && GemRules.CombineCharms.Contains(cj.Id);
        }

        internal bool IsFilledRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsReadyRow(CharacterRow cj)
        {
            return cj.HasCharacter && cj.Snapshot.Ready;
        }

        internal bool IsAssignedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal string AccountNameOf(MainWindow.AccountRow cj)
        {
            return cj.Account;
        }

        internal bool HasText(string cj)
        {
            return !string.IsNullOrWhiteSpace(cj);
        }

        internal string GetRowAccount(CharacterRow cj)
        {
            return cj.Account;
        }

        internal string GetAccountNameAlt(MainWindow.AccountRow cj)
        {
            return cj.Account;
        }

        internal bool IsBoundRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsRunningRow(CharacterRow cj)
        {
            return cj.Snapshot.Running;
        }

        internal string GetRowAccountName(CharacterRow cj)
        {
            return cj.Account;
        }

        internal string GetSessionAccountName(AuthSession cj)
        {
            return cj.Account.Name;
        }

        /// <summary>
        /// Keeps the last session of each group, so among sessions with the same key the one
        /// enumerated latest wins.
        /// </summary>
        internal AuthSession LastOfGroup(IGrouping<string, AuthSession> cj)
        {
            return cj.Last();
        }

        internal IEnumerable<CharacterInfo> GetSessionCharacters(AuthSession cj)
        {
            return cj.Account.Characters;
        }

        internal string GetCharacterGuid(CharacterInfo cj)
        {
            return cj.Guid;
        }

        internal string GetSessionKey(KeyValuePair<string, AuthSession> cj)
        {
            return cj.Key;
        }

        internal AuthSession GetSessionValue(KeyValuePair<string, AuthSession> cj)
        {
            return cj.Value;
        }

        internal SkillChoice BuildSkillChoice(string cj, int ck)
        {
            // Only ck values 10 and 11 get their own reason text; every other value, including
            // those below 10, shares the aN() text.
            string reason = ck switch
            {
                11 => Localization.MenuText.Pf(),
                10 => Localization.MenuText.PF(),
                _ => Localization.MenuText.aN()
            };
            // The first argument is ck + 1 for ck below 10 and 0 for 10 and above; the third is
            // 849 + ck. For example, ck = 3 gives 4 and 852, and ck = 10 gives 0 and 859, with the
            // fourth argument true only for 10.
            return new SkillChoice(ck < 10 ? ck + 1 : 0, cj, 849 + ck, ck == 10, true, ck < 10, reason, int.MinValue);
        }

        internal string GetRowAccountAlt(CharacterRow cj)
        {
            return cj.Account;
        }

        internal string GetPartyMemberGuid(BridgePartyMember cj)
        {
            return cj.Guid;
        }

        internal int[] GetQuestValues(BridgeQuest cj)
        {
            // Variables[0] is a long, and it is clamped before the int cast so the cast cannot
            // wrap. For example, 5000000000 becomes 2147483647. The lower bound is -2147483647, so
            // int.MinValue never comes out. An empty Variables array yields 0.
            return new int[2] { cj.Script, (int)Math.Clamp((cj.Variables.Length != 0) ? cj.Variables[0] : 0L, -int.MaxValue, int.MaxValue) };
        }

        internal PlayDecision CreateDefaultDecision()
        {
            return new PlayDecision(Localization.MenuText.PV(), null);
        }

        internal bool IsLinkedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal (BridgeAction[], string) BuildDefaultActions(CharacterRow cj, GameSnapshot ck, CharacterRow[] cl)
        {
            return MainWindow.SelfCastActions(ck, SkillPresentation.StealthSkill, Localization.MenuText.BG());
        }

        internal (BridgeAction[], string) BuildRideActions(CharacterRow cj, GameSnapshot ck, CharacterRow[] cl)
        {
            // Two actions are returned only when Mount is 0 or more and Ride gives a positive
            // value; otherwise the single-action fallback built by MainWindow.SelfCastActions is used.
            if (ck.Bridge.Mount >= 0)
            {
                int cm = SkillPresentation.Ride(ck.Bridge);
                if (cm > 0)
                {
                    return (new BridgeAction[2]
                    {
                        MainWindow.SelfCast(cm, ck),
                        MainWindow.SelfCast(22, ck)
                    }, Localization.MenuText.qo());
                }
            }
            return MainWindow.SelfCastActions(ck, 22, Localization.MenuText.qO());
        }

        internal (BridgeAction[], string) BuildDismountActions(CharacterRow cj, GameSnapshot ck, CharacterRow[] cl)
        {
            // This branch applies only when Mount is negative; a Ride value of 0 or less gives the
            // qP() result with no actions.
            if (ck.Bridge.Mount < 0)
            {
                int cm = SkillPresentation.Ride(ck.Bridge);
                if (cm <= 0)
                {
                    return MainWindow.NoActions(Localization.MenuText.qP());
                }
                return MainWindow.Actions(MainWindow.SelfCast(cm, ck), Localization.MenuText.qp());
            }
            return MainWindow.NoActions(Localization.MenuText.qQ());
        }

        internal (BridgeAction[], string) BuildMountActions(CharacterRow cj, GameSnapshot ck, CharacterRow[] cl)
        {
            // This mirrors BuildDismountActions with the Mount test inverted; a negative Mount
            // gives the qR() result.
            if (ck.Bridge.Mount >= 0)
            {
                int cm = SkillPresentation.Ride(ck.Bridge);
                if (cm <= 0)
                {
                    return MainWindow.NoActions(Localization.MenuText.qP());
                }
                return MainWindow.Actions(MainWindow.SelfCast(cm, ck), Localization.MenuText.qq());
            }
            return MainWindow.NoActions(Localization.MenuText.qR());
        }

        internal (BridgeAction[], string) BuildNamedActions(CharacterRow cj, GameSnapshot ck, CharacterRow[] cl)
        {
            string[] cm = MainWindow.OtherNameHexes(cj, cl);
            // Both null and empty name lists end in the qr() result instead of an empty action
            // array.
            if (cm == null || cm.Length <= 0)
            {
                return MainWindow.NoActions(Localization.MenuText.qr());
            }
            // The status text embeds the action count. For example, three names give qS() + "3" +
            // qs().
            return (cm.Select(CachedMakeBridgeAction ?? (CachedMakeBridgeAction = new Func<string, BridgeAction>(Instance.CreateActionOne))).ToArray(), Localization.MenuText.qS() + cm.Length.ToString() + Localization.MenuText.qs());
        }

        internal BridgeAction CreateActionOne(string cj)
        {
            // This differs from CreateActionTwo only in the second argument, 1 here and 2 there.
            return new BridgeAction(BridgeOperation.Party, 1L, 0L, 0L, 0L, cj);
        }

        internal (BridgeAction[], string) BuildCommandActions(CharacterRow cj, GameSnapshot ck, CharacterRow[] cl)
        {
            string[] cm = MainWindow.OtherNameHexes(cj, cl);
            if (cm == null || cm.Length <= 0)
            {
                return MainWindow.NoActions(Localization.MenuText.qT());
            }
            return (cm.Select(CachedMakeBridgeActionFromName ?? (CachedMakeBridgeActionFromName = new Func<string, BridgeAction>(Instance.CreateActionTwo))).ToArray(), Localization.MenuText.qt() + cm.Length.ToString() + Localization.MenuText.qs());
        }

        internal BridgeAction CreateActionTwo(string cj)
        {
            return new BridgeAction(BridgeOperation.Party, 2L, 0L, 0L, 0L, cj);
        }

        internal bool IsAttachedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        /// <summary>
        /// Lowercased so it has the same form as the lowercase hex MakeThiefMember produces from
        /// Convert.ToHexString.
        /// </summary>
        internal string GetRawNameHex(CharacterRow cj)
        {
            return cj.Snapshot.RawNameHex.ToLowerInvariant();
        }

        internal bool IsRegisteredRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsNotDefaultString(string cj)
        {
            return cj != Localization.MenuText.aN();
        }

        internal bool IsNotDefaultText(string cj)
        {
            return cj != Localization.MenuText.aN();
        }

        internal string GetAccountLabel(MainWindow.AccountRow cj)
        {
            return cj.Account;
        }

        internal bool IsNotDefaultValue(string cj)
        {
            return cj != Localization.MenuText.aN();
        }

        internal bool IsActiveRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsEmptyRow(CharacterRow cj)
        {
            return !cj.HasCharacter;
        }

        internal int GetRowScene(CharacterRow cj)
        {
            return cj.Snapshot.Scene;
        }

        internal int CountGroupRows(IGrouping<int, CharacterRow> cj)
        {
            return cj.Count();
        }

        internal int GetGroupKey(IGrouping<int, CharacterRow> cj)
        {
            return cj.Key;
        }

        internal bool IsTeamEnabled(ScheduleTeam cj)
        {
            return cj.Enabled;
        }

        internal (CharacterRow, string, string, string) MakeRowTuple(CharacterRow cj)
        {
            return (cj, cj.Account, cj.Guid, cj.Name);
        }

        internal bool IsSlottedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsHeldRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal string GetRowName(CharacterRow cj)
        {
            return cj.Name;
        }

        internal bool IsTrackedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsListedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal bool IsKnownRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal string GetRowNameAlt(CharacterRow cj)
        {
            return cj.Name;
        }

        internal bool IsIndexedRow(CharacterRow cj)
        {
            return cj.HasCharacter;
        }

        internal string[] SplitTabFields(string cj)
        {
            // A line with more than one tab splits into more than two fields and is then rejected
            // by HasTwoFields.
            return cj.Split('\t');
        }

        internal bool HasTwoFields(string[] cj)
        {
            return cj.Length == 2;
        }

        internal string GetFirstField(string[] cj)
        {
            return cj[0];
        }

        internal string GetRowNameCopy(CharacterRow cj)
        {
            return cj.Name;
        }

        internal ThiefMember MakeThiefMember(string cj, int ck)
        {
            // The first field is 100 + ck as text, and the last is ck * 1.8. The name becomes
            // lowercase hex of its UTF-8 bytes. For example, ck = 2 with "ab" gives "102", "6162"
            // and 3.6.
            return new ThiefMember((100 + ck).ToString(), Convert.ToHexString(Encoding.UTF8.GetBytes(cj)).ToLowerInvariant(), true, true, true, ck * 1.8);
        }

        internal string FormatSkillChoice(SkillChoice cj)
        {
            string separator = Localization.MenuText.LookupString418();
            // The output joins Id, Index, Name, Passive, CanAuto and Reason in that order with one
            // separator between each.
            return $"{cj.Id}{separator}{cj.Index}{separator}{cj.Name}{separator}{cj.Passive}{separator}{cj.CanAuto}{separator}{cj.Reason}";
        }

        internal bool HasSkillChoiceTag(CheckBox cj)
        {
            return cj.Tag is SkillChoice;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless Tag is a SkillChoice; HasSkillChoiceTag is
        /// the matching test. Choices with Id 0 or below return the negated Index, for example
        /// Index 4 gives -4, so they never equal a positive Id.
        /// </summary>
        internal int GetCheckBoxSkillNumber(CheckBox cj)
        {
            SkillChoice choice = (SkillChoice)cj.Tag;
            if (choice.Id <= 0)
            {
                return -choice.Index;
            }
            return choice.Id;
        }

        internal bool IsCheckBoxChecked(CheckBox cj)
        {
            return cj.IsChecked.GetValueOrDefault();
        }

        internal bool CanAutoSkill(SkillChoice cj)
        {
            return cj.CanAuto;
        }

        internal string FormatIndexLabel(int cj)
        {
            return Localization.MenuText.LookupString454() + cj.ToString();
        }
    }

    private sealed class TargetClickHandler
    {
        public MainWindow Window;

        public string Target;

        internal void OnTargetClick(object cj, RoutedEventArgs ck)
        {
            Window.CopyText(Target);
        }
    }

    private sealed class AsyncModeHandler
    {
        public string Mode;

        public MainWindow Window;

        internal async void OnModeClick(object cj, RoutedEventArgs ck)
        {
            // DL() maps to 2 and Dl() to 1; any other mode, including null, maps to 0.
            await Window.SetPkModeAsync(Mode == Localization.MenuText.DL() ? 2 : (Mode == Localization.MenuText.Dl() ? 1 : 0));
        }
    }

    private sealed class VisibilityUpdater
    {
        public TextBlock Indicator;

        public ComboBox Combo;

        internal void Update()
        {
            object selected = Combo.SelectedItem;
            // The indicator shows when nothing is selected or when the selection is the aN() text;
            // any other selection hides it.
            bool show = selected == null || (selected is string text && text == Localization.MenuText.aN());
            Indicator.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void OnSelectionChanged(object cj, SelectionChangedEventArgs ck)
        {
            Update();
        }
    }

    private sealed class SkillNameFilter
    {
        public string Filter;

        internal bool NameContains(MainWindow.SkillRow cj)
        {
            // The match is a current-culture substring test that ignores case; a null Name throws.
            return cj.Name.Contains(Filter, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    private sealed class PartyMemberFilter
    {
        public CharacterRow Row;

        public Func<BridgePartyMember, bool> OtherMemberPredicate;

        public Func<BridgePartyMember, bool> OtherMemberPredicateAlt;

        internal bool IsOtherMember(BridgePartyMember cj)
        {
            return cj.Guid != Row.Guid;
        }

        internal bool IsOtherMemberAlt(BridgePartyMember cj)
        {
            return cj.Guid != Row.Guid;
        }
    }

    private sealed class HintContext
    {
        public int SlotNumber;

        public BridgeHotkey Hotkey;

        internal bool MatchesSlot(BridgeHotkey cj)
        {
            return cj.Slot == SlotNumber;
        }

        internal bool MatchesSkill(SkillChoice cj)
        {
            return cj.Id == Hotkey.Skill;
        }
    }

    private sealed class PetMatcher
    {
        public string PetName;

        public string PetKey;

        internal bool MatchesPet(PetChoice cj)
        {
            // When the key is the aN() text the pet is matched by name; otherwise only the key is
            // compared and the name is ignored.
            if (PetKey == Localization.MenuText.aN())
            {
                return cj.Name == PetName;
            }
            return cj.Key == PetKey;
        }
    }

    private sealed class PendingEntry
    {
        public string Account;

        public string Guid;

        public Func<CharacterRow, bool> ReadyPredicate;

        internal bool MatchesReadyCharacter(CharacterRow cj)
        {
            // All three must hold: same account, same guid, and a ready snapshot.
            return cj.Account == Account && cj.Guid == Guid && cj.Snapshot.Ready;
        }
    }

    private sealed class MenuContext
    {
        public MainWindow Owner;

        public string AccountName;
    }

    private sealed class MenuEntry
    {
        public string Guid;

        public MainWindow.MenuContext Context;

        internal void OnRemoveClick(object cj, RoutedEventArgs ck)
        {
            Context.Owner.ForgetCharacters(Guid);
        }

        internal void OnSwitchClick(object cj, RoutedEventArgs ck)
        {
            Context.Owner.SelectCharacter(Context.AccountName, Guid);
        }

        internal void OnResetClick(object cj, RoutedEventArgs ck)
        {
            Context.Owner.SelectCharacter(Guid, Localization.MenuText.aN());
        }

        internal void OnCopyClick(object cj, RoutedEventArgs ck)
        {
            // The copied text is the account name, then the LookupString635() separator, then the
            // guid.
            Context.Owner.CopyText(string.Concat(Context.AccountName, Localization.MenuText.LookupString635(), Guid));
        }
    }

    private sealed class PidAccountFilter
    {
        public int Pid;

        public string Account;

        public string Guid;

        public Func<CharacterRow, bool> PidPredicate;

        public Func<CharacterRow, bool> PidPredicateAlt;

        internal bool MatchesPid(CharacterRow cj)
        {
            return cj.Pid == Pid;
        }

        internal bool MatchesPidAlt(CharacterRow cj)
        {
            return cj.Pid == Pid;
        }

        internal bool MatchesReadyAccount(CharacterRow cj)
        {
            // Same rule as PendingEntry.MatchesReadyCharacter: account, guid and readiness must
            // all match.
            return cj.Account == Account && cj.Guid == Guid && cj.Snapshot.Ready;
        }
    }

    private sealed class ContextMenuOpener
    {
        public string Text;

        public MenuItem Item;

        public MainWindow Owner;

        public RoutedEventHandler ContextHandler;

        internal void OpenContextMenu(object cj, RoutedEventArgs ck)
        {
            // PlacementTarget and the position are set before IsOpen, so the menu opens already
            // placed below the item.
            Item.ContextMenu.PlacementTarget = Item;
            MenuPlacement.Below(Item, Item.ContextMenu);
            Item.ContextMenu.IsOpen = true;
        }

        internal void RefreshItem(object cj, RoutedEventArgs ck)
        {
            Owner.RefreshMenuCheckState(Item);
        }
    }

    private sealed partial class LabelClickHandler
    {
        public MainWindow.LabelItem Source;

        public MainWindow.ContextMenuOpener Opener;

        internal void OnLabelClick(object cj, RoutedEventArgs ck)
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
