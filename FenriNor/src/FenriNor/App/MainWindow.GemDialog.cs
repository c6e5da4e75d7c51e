/*
 * Gem-dialog button handlers. The carve-charm button runs its own removal loop. The other action
 * buttons hand a lazily created plan function to ApplyPlanAsync, which sends the plan's actions
 * through the owner, clears every selection combo, waits and reloads. ReloadAsync copies fresh
 * state from the owner into Sheet and refreshes the combos. Preview mode stops both paths before
 * anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

public partial class MainWindow
{
   private sealed partial class ComboRowBuilder
   {
      /// <summary>
      /// Removes gems one at a time from the chosen item, up to four passes. It stops early when
      /// the item is gone, no allowed hole holds a gem, no charm qualifies, a needed feature is
      /// unsupported, or the hole still holds the same gem after a reload.
      /// </summary>
      private async void OnCarveCharmClick(object sender, RoutedEventArgs e)
      {
         if (Owner.isPreview)
         {
            Owner.AppendLog(StringTable.Vv());
            return;
         }
         if (Sheet == null || RemovalGemCombo.SelectedItem is not BagGemItem selected || selected.Detail is not BridgeBagGem detail)
         {
            Owner.AppendLog(StringTable.VW());
            return;
         }

         var target = RemovalHoleCombo.SelectedItem as BagGemItem;
         // With no target, or a negative index, holes 0 to 3 are allowed; otherwise only the
         // target's hole is.
         var allowedHoles = target == null || target.Index < 0
            ? Enumerable.Range(0, 4).ToHashSet()
            : new HashSet<int> { target.Index };
         var removed = 0;
         var slot = detail.Slot;
         var gemId = detail.Id;

         for (var pass = 0; pass < 4; pass++)
         {
            // The item is looked up again on each pass because ReloadAsync replaces Sheet after
            // every send.
            var gem = Sheet.Details.FirstOrDefault(g => g.Slot == slot && g.Id == gemId && !g.Gem);
            if (gem == null)
            {
               Owner.AppendLog(StringTable.Vw());
               break;
            }

            // Picks the lowest allowed hole below the clamped hole count that has a positive gem
            // id, or -1. For example, Holes 3 and gem ids {0, 12, 7} give hole 1.
            var hole = Enumerable.Range(0, Math.Clamp(gem.Holes, 0, 4))
               .Where(h => allowedHoles.Contains(h) && gem.GemIds.ElementAtOrDefault(h) > 0)
               .DefaultIfEmpty(-1)
               .First();
            if (hole < 0)
               break;

            // In the amkim case the level-1 charm is the floor and the highest qualifying id is
            // taken. Otherwise the floor comes from the gem and the lowest qualifying id is taken.
            // Ids above 30900044 are excluded either way.
            var amkim = (gem.GemAmkim != null && gem.GemAmkim.ElementAtOrDefault(hole)) && !gem.Longvan;
            var charmId = amkim ? GemRules.RemovalCharmForLevel(1) : GemRules.RemovalCharm(gem.GemIds[hole]);
            var charms = Sheet.Bridge.Items.Where(item => item.Count > 0 && item.Id >= charmId && !(item.Id > 30900044));
            var charm = amkim
               ? charms.OrderByDescending(item => item.Id).FirstOrDefault()
               : charms.OrderBy(item => item.Id).FirstOrDefault();
            if (charm == null)
            {
               Owner.AppendLog(StringTable.VX() + Sheet.GetName(gem.GemIds[hole]) + StringTable.Rj() + Sheet.GetName(charmId) + StringTable.Vx());
               break;
            }

            // Saved before sending so the check after the reload can tell whether the hole
            // changed.
            var removedGemId = gem.GemIds[hole];
            if (amkim && !Sheet.Bridge.Supports(StringTable.Rh()))
            {
               Owner.AppendLog(StringTable.RI());
               break;
            }

            await Owner.SendActionsAsync(Sheet.Row, StringTable.VY(), new[]
            {
               amkim
                  ? BridgeAction.Gem(8, new[] { 17, slot, charm.Slot, hole })
                  : BridgeAction.Gem(5, new[] { slot, hole, charm.Slot })
            });
            // The pause and reload refresh Sheet so the next pass and the check below see the
            // result of the send.
            await Task.Delay(1200);
            await ReloadAsync();

            var after = Sheet.Details.FirstOrDefault(g => g.Slot == slot && g.Id == gemId && !g.Gem);
            // If the same gem is still in that hole the send had no effect, so the loop stops
            // instead of retrying.
            if (after != null && after.GemIds.ElementAtOrDefault(hole) == removedGemId)
            {
               Owner.AppendLog(StringTable.Vy() + Sheet.GetName(removedGemId) + StringTable.VZ());
               break;
            }

            removed++;
         }

         if (removed > 0)
            Owner.AppendLog(Sheet.Row.Name + StringTable.Vz() + removed.ToString() + StringTable.vA());
         RemovalGemCombo.SelectedItem = null;
      }

      private async void OnCarveClick(object sender, RoutedEventArgs e)
      {
         // ??= stores the plan delegate in the property on the first click, and later clicks reuse
         // it.
         await ApplyPlanAsync(StringTable.va(), CarvePlan ??= BuildCarvePlan);
      }

      private async void OnCombineClick(object sender, RoutedEventArgs e)
      {
         await ApplyPlanAsync(StringTable.vB(), CombinePlan ??= BuildCombinePlan);
      }

      private async void OnLoaded(object sender, EventArgs e)
      {
         await ReloadAsync();
      }

      private async void OnApplyClick(object sender, RoutedEventArgs e)
      {
         await ApplyPlanAsync(StringTable.KK(), DrillPlan ??= BuildGemPlan);
      }

      private async void OnAddClick(object sender, RoutedEventArgs e)
      {
         await ApplyPlanAsync(StringTable.vb(), InlayPlan ??= BuildInlayPlan);
      }

      private async Task ReloadAsync()
      {
         // Returns early in preview or while a reload is running. The finally block resets
         // IsUpdating even if GetStateAsync throws.
         if (Owner.isPreview || IsUpdating)
            return;
         IsUpdating = true;
         try
         {
            var source = await Owner.GetStateAsync();
            // A null state keeps the previous Sheet and combo contents.
            if (source != null)
            {
               Sheet = source;
               RefreshCombos();
            }
         }
         finally
         {
            IsUpdating = false;
         }
      }

      private async Task ApplyPlanAsync(string message, Func<BagGemSource, BridgeAction[]> action)
      {
         if (Owner.isPreview)
         {
            Owner.AppendLog(StringTable.SF() + message + StringTable.Sf());
            return;
         }
         if (Sheet == null)
         {
            Owner.AppendLog(StringTable.vC());
            return;
         }

         var actions = action(Sheet);
         // A null or empty plan sends nothing and leaves the selections as they are.
         if (actions == null || actions.Length == 0)
            return;

         await Owner.SendActionsAsync(Sheet.Row, message, actions);
         foreach (var combo in new[] { DrillGemCombo, DrillToolCombo, InlayTargetCombo, InlayGemCombo, RemovalGemCombo, CarveTargetCombo, CombineGemCombo })
            combo.SelectedItem = null;
         await Task.Delay(900);
         await ReloadAsync();
      }
   }
}
