/*
 * Fills the gem combo boxes from the current Sheet and turns the user's selections into
 * BridgeAction arrays for drilling, inlaying, carving and combining gems. RefreshCombos rebuilds
 * every list, using empty arrays when Sheet is null, and ends by rebuilding the removal hole list;
 * that list is rebuilt again whenever the removal gem selection changes. Each Build…Plan method
 * reads the selected items and checks that the bag holds the needed tool or charm. It then either
 * returns an action array or logs a message and returns null, so callers must check for null
 * before running a plan.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using FenriNor.App.Internal;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private sealed partial class ComboRowBuilder
    {
        internal void RefreshCombos()
        {
            DrillGemCombo.ItemsSource = GetBagGems(DelegateCache.Instance.HasFewHoles);
            // Tools are grouped by item id and only the first stack of each id is kept, so several
            // stacks of one tool appear once; they are then sorted by display text, ignoring case,
            // in the current culture.
            DrillToolCombo.ItemsSource = Sheet is null
                ? Array.Empty<BagGemItem>()
                : Sheet.Bridge.Items.Where(IsFillableItem)
                    .GroupBy(DelegateCache.Instance.GetItemId)
                    .Select(DelegateCache.Instance.FirstOfGroup)
                    .Select(ToGemOption)
                    .OrderBy(DelegateCache.Instance.GetTextValue, StringComparer.CurrentCultureIgnoreCase)
                    .ToArray();
            InlayTargetCombo.ItemsSource = GetBagGems(DelegateCache.Instance.HasOpenHoles);
            InlayGemCombo.ItemsSource = Sheet is null
                ? Array.Empty<BagGemItem>()
                : Sheet.Details.Where(DelegateCache.Instance.IsGem).Select(ToCarveOption).ToArray();
            RemovalGemCombo.ItemsSource = GetBagGems(DelegateCache.Instance.HasSocketedGems);
            CarveTargetCombo.ItemsSource = Sheet is null
                ? Array.Empty<BagGemItem>()
                : Sheet.Details.Where(DelegateCache.Instance.HasValidCarve).Select(ToAmkimOption).ToArray();
            // Only gem ids that Sheet counts at least three times are offered, the same minimum
            // that BuildCombinePlan checks again before building an action.
            CombineGemCombo.ItemsSource = Sheet is null
                ? Array.Empty<BagGemItem>()
                : Sheet.Details.Where(DelegateCache.Instance.IsGemAlt)
                    .GroupBy(DelegateCache.Instance.GetGemId)
                    .Where(HasThreeCopies)
                    .Select(ToGroupOption)
                    .ToArray();
            RefreshRemovalHoles();
        }

        /// <summary>
        /// Reads Sheet without a null check, so it must only run when Sheet is set, as in
        /// RefreshCombos. A stack qualifies when its count is positive and every detail passes
        /// IsOtherSlot; with no details, All is true and any nonempty stack qualifies.
        /// </summary>
        internal bool IsFillableItem(BridgeItem item)
        {
            var filter = new BagItemFilter { anchorItem = item };
            return filter.anchorItem.Count > 0 && Sheet.Details.All(filter.IsOtherSlot);
        }

        internal BagGemItem ToGemOption(BridgeItem item)
            => new BagGemItem(item.Slot, item.Id, Sheet.GetName(item.Id), null, -1);

        internal BagGemItem ToCarveOption(BridgeBagGem gem)
            => new BagGemItem(gem.Slot, gem.Id, Sheet.GetName(gem.Id) + Localization.MenuText.RB() + gem.Slot, gem, -1);

        /// <summary>
        /// Amkim gems are labelled with their slot and the others with the name of Carve[0], so
        /// non-Amkim gems need at least one Carve entry.
        /// </summary>
        internal BagGemItem ToAmkimOption(BridgeBagGem gem)
            => new BagGemItem(gem.Slot, gem.Id,
                Sheet.GetName(gem.Id) + (gem.Amkim
                    ? Localization.MenuText.Rc() + gem.Slot
                    : Localization.MenuText.RC() + Sheet.GetName(gem.Carve[0])),
                gem, -1);

        internal bool HasThreeCopies(IGrouping<int, BridgeBagGem> group) => Sheet.CountById(group.Key) >= 3;

        /// <summary>
        /// The first gem of the group supplies both the slot and the Detail, and the label ends
        /// with the gem's total count.
        /// </summary>
        internal BagGemItem ToGroupOption(IGrouping<int, BridgeBagGem> group)
            => new BagGemItem(group.First().Slot, group.Key,
                Sheet.GetName(group.Key) + Localization.MenuText.RD() + Sheet.CountById(group.Key),
                group.First(), -1);

        internal void RefreshRemovalHoles()
        {
            var builder = new HoleSlotBuilder { owner = this };
            // The "none" entry, with slot -1, is always first and is selected at index 0, so the
            // removal hole list is never empty even without a gem or Sheet.
            var none = new BagGemItem(-1, 0, Localization.MenuText.KL(), null, -1);
            builder.gem = (RemovalGemCombo.SelectedItem as BagGemItem)?.Detail;
            var items = builder.gem is not null && Sheet is not null
                ? new[] { none }.Concat(builder.gem.GemIds
                    .Select(DelegateCache.Instance.MakePair)
                    .Where(builder.IsOpenHole)
                    .Select(builder.CreateHoleEntry)).ToArray()
                : new[] { none };
            RemovalHoleCombo.ItemsSource = items;
            RemovalHoleCombo.SelectedIndex = 0;
        }

        internal void OnGemSelectionChanged(object sender, SelectionChangedEventArgs e) => RefreshRemovalHoles();

        internal BridgeAction[] BuildGemPlan(BagGemSource vocab)
        {
            BridgeBagGem? dst = (DrillGemCombo.SelectedItem as BagGemItem)?.Detail;
            BagGemItem? amkim = DrillToolCombo.SelectedItem as BagGemItem;
            if (dst is null || amkim is null) { Owner.AppendLog(Localization.MenuText.Rd()); return null!; }
            // Below three holes the target and tool slots are enough. From three holes on, the
            // tool id decides the fourth-hole kind, and a kind of 0 rejects the tool, naming the
            // two usable items in the log.
            if (dst.Holes < 3) return [BridgeAction.Gem(1, [dst.Slot, amkim.Slot])];
            var fourthKind = GemRules.FourthHoleKind(amkim.Id);
            if (fourthKind == 0) { Owner.AppendLog(Localization.MenuText.RE() + vocab.GetName(20109101) + Localization.MenuText.Re() + vocab.GetName(20310111) + Localization.MenuText.RF()); return null!; }
            return [BridgeAction.Gem(2, [dst.Slot, amkim.Slot, fourthKind])];
        }

        internal BridgeAction[] BuildInlayPlan(BagGemSource vocab)
        {
            var context = new CarveContext { bag = vocab };
            context.gem = (InlayTargetCombo.SelectedItem as BagGemItem)?.Detail;
            BagGemItem? gem = InlayGemCombo.SelectedItem as BagGemItem;
            if (context.gem is null || gem is null) { Owner.AppendLog(Localization.MenuText.Rf()); return null!; }
            BridgeBagGem dst = context.gem;
            // Checks hole indexes from 0 up to Holes minus one, with Holes clamped to 0..4, and
            // keeps the first empty one. For example, Holes 3 with holes 0 and 1 filled gives 2,
            // and Holes 0 gives -1.
            var free = Enumerable.Range(0, Math.Clamp(dst.Holes, 0, 4))
                .FirstOrDefault(context.IsEmptySlot, -1);
            if (free < 0) { Owner.AppendLog(Localization.MenuText.RG()); return null!; }
            // The first three holes take the first special charm stack in the bag. The fourth hole
            // takes the first FourthHoleCharms entry, in list order, that is found in the bag.
            var charm = free < 3
                ? vocab.Bridge.Items.FirstOrDefault(DelegateCache.Instance.IsSpecialCharmStack)
                : GemRules.FourthHoleCharms.Select(context.FindBagItem).FirstOrDefault(DelegateCache.Instance.IsNonNullItem);
            if (charm is null) { Owner.AppendLog(Localization.MenuText.Rg() + (free < 3 ? vocab.GetName(30900010) : string.Join(Localization.MenuText.Re(), GemRules.FourthHoleCharms.Select(vocab.GetName))) + Localization.MenuText.RH()); return null!; }
            // An Amkim gem going into a target that is not Longvan takes the separate action 8
            // path, which needs bridge support; a gem with no Detail counts as not Amkim.
            if ((gem.Detail?.Amkim ?? false) && !dst.Longvan)
            {
                if (!vocab.Bridge.Supports(Localization.MenuText.Rh())) { Owner.AppendLog(Localization.MenuText.RI()); return null!; }
                return [free < 3
                    ? BridgeAction.Gem(8, [16, dst.Slot, gem.Slot, GemRules.AmkimInlay(free, charm.Slot)])
                    : BridgeAction.Gem(8, [15, dst.Slot, gem.Slot, GemRules.AmkimInlayFourth(charm.Slot)])];
            }
            // Here the gem slot comes before the target slot, followed by the charm slot, -1 and
            // the hole index; the fourth hole always passes 3.
            return [free < 3
                ? BridgeAction.Gem(3, [gem.Slot, dst.Slot, charm.Slot, -1, free])
                : BridgeAction.Gem(4, [gem.Slot, dst.Slot, charm.Slot, -1, 3])];
        }

        internal BridgeAction[] BuildCarvePlan(BagGemSource vocab)
        {
            BridgeBagGem? dst = (CarveTargetCombo.SelectedItem as BagGemItem)?.Detail;
            if (dst is null) { Owner.AppendLog(Localization.MenuText.Ri()); return null!; }
            // An Amkim target needs a charm chosen by its Level rather than by its Carve data, and
            // this path needs the same bridge support as an Amkim inlay.
            if (dst.Amkim)
            {
                if (!vocab.Bridge.Supports(Localization.MenuText.Rh())) { Owner.AppendLog(Localization.MenuText.RI()); return null!; }
                var required = new AmkimCarveContext { itemId = GemRules.AmkimCarveCharm(dst.Level) };
                var charm = vocab.Bridge.Items.FirstOrDefault(required.Matches);
                if (charm is null) { Owner.AppendLog(Localization.MenuText.RJ() + dst.Level + Localization.MenuText.Rj() + vocab.GetName(required.itemId) + Localization.MenuText.RH()); return null!; }
                return [BridgeAction.Gem(8, [2, dst.Slot, charm.Slot, 0])];
            }
            // Carve[1] holds the charm id. A value of zero or less means no charm is needed, and
            // -1 is sent as the charm slot together with Bridge.Self.
            var needed = new CarveCharmContext { itemId = dst.Carve[1] };
            var gemCharm = needed.itemId > 0 ? vocab.Bridge.Items.FirstOrDefault(needed.Matches) : null;
            if (needed.itemId > 0 && gemCharm is null) { Owner.AppendLog(Localization.MenuText.RK() + vocab.GetName(needed.itemId) + Localization.MenuText.RH()); return null!; }
            return [BridgeAction.Gem(6, [dst.Slot, gemCharm?.Slot ?? -1, vocab.Bridge.Self])];
        }

        internal BridgeAction[] BuildCombinePlan(BagGemSource vocab)
        {
            if (CombineGemCombo.SelectedItem is not BagGemItem gem) { Owner.AppendLog(Localization.MenuText.Rk()); return null!; }
            var count = vocab.CountById(gem.Id);
            // Both values come from the bag count. For example, 4 copies give chance 1 and 75, and
            // 6 copies give 0 and 100. They are worked out before the count check below, so with
            // fewer than three copies they are never used.
            var chance = count switch { >= 5 => 0, 4 => 1, _ => 2 };
            var basePct = count switch { >= 5 => 100, 4 => 75, _ => 50 };
            if (count < 3) { Owner.AppendLog(Localization.MenuText.RL()); return null!; }
            var amkim = gem.Detail?.Amkim ?? false;
            // Amkim gems take their level from the detail and other gems from their id; level 7 or
            // above is rejected.
            if ((amkim ? gem.Detail!.Level : GemRules.Level(gem.Id)) >= 7) { Owner.AppendLog(Localization.MenuText.Rl()); return null!; }
            var charm = vocab.Bridge.Items.FirstOrDefault(DelegateCache.Instance.IsCombinableCharm);
            if (charm is null) { Owner.AppendLog(Localization.MenuText.RM() + string.Join(Localization.MenuText.Rm(), GemRules.CombineCharms.Select(vocab.GetName)) + Localization.MenuText.RN()); return null!; }
            // The support check runs after the charm lookup, so a missing charm is reported first
            // even when the bridge lacks support.
            if (amkim && !vocab.Bridge.Supports(Localization.MenuText.Rh())) { Owner.AppendLog(Localization.MenuText.RI()); return null!; }
            // Unlike the other plans, combining passes the gem id rather than a bag slot.
            return [amkim ? BridgeAction.Gem(8, [6, gem.Id, charm.Slot, chance])
                : BridgeAction.Gem(7, [gem.Id, charm.Slot, chance, basePct])];
        }
    }
}
