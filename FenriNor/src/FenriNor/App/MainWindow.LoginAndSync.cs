/*
 * Runs per-character game actions for the main window: trimming client memory on a background
 * task, and marking earth bead items through the game bridge by sending actions and polling
 * snapshots until each change appears. MarkEarthBeadsAsync runs up to two passes that share a
 * visited-slot set. The first pass selects beads and runs only when the bridge supports it. The
 * second pass marks whatever is left. Each action replaces the working snapshot, and the work ends
 * early when the process Guid changes or the bridge goes away. A recursive helper yields the leaf
 * entries of a menu tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using FenriNor.Core;



namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Work is skipped in preview or during shutdown. A successful trim is logged, and failures go
    /// to the log instead of being thrown to the caller.
    /// </summary>
    private async Task TrimGameMemoryAsync(IReadOnlyList<int> ids)
    {
        if (isPreview || isShuttingDown)
        {
            return;
        }

        var clientRoot = settings.ClientRoot;
        // The selection is reduced using the current Rows before any background work starts.
        var selectedIds = FilterDistinctIds(Rows, ids);
        var trimGameMemory = settings.TrimGameMemory;
        var windows = gameMemory;
        try
        {
            // Inputs are captured first so the background work reads no window state. The token
            // only stops Task.Run from starting; Trim does not receive it.
            var memory = await Task.Run(() => new RosterMemoryTrim(windows, clientRoot, trimGameMemory).Trim(selectedIds), lifetimeCts.Token);
            // isShuttingDown is checked again because it may have changed during the await.
            if (memory.Trimmed && !isShuttingDown)
            {
                // If no row has the trimmed pid any more, the log name falls back to a resource
                // prefix followed by the pid.
                var name = Rows.FirstOrDefault(row => row.Pid == memory.Pid)?.Name
                    ?? string.Concat(global::Resources.StringTable.sr(), memory.Pid.ToString());
                AppendLog(string.Concat(name, global::Resources.StringTable.sS()));
            }
        }
        catch (OperationCanceledException) when (isShuttingDown)
        {
        }
        catch (Exception ex)
        {
            // Failures that arrive after shutdown has begun are dropped silently, and cancellation
            // during shutdown is caught by the filter above.
            if (!isShuttingDown)
            {
                AppendLog(string.Concat(global::Resources.StringTable.ss(), DescribeError(ex)));
            }
        }
    }

    /// <summary>
    /// Returns early with a log entry when the bridge lacks the first named capability or there are
    /// no beads. Exceptions other than the filtered InvalidOperationExceptions, including
    /// cancellation of lifetimeCts, leave the method.
    /// </summary>
    private async Task MarkEarthBeadsAsync(CharacterRow row, GameSnapshot snapshot)
    {
        var bridge = snapshot.Bridge;
        if (!bridge.Supports(global::Resources.StringTable.sT()))
        {
            AppendLog(string.Concat(row.Name, global::Resources.StringTable.st()));
            return;
        }

        if (!EarthBeads.All(bridge).Any())
        {
            AppendLog(string.Concat(row.Name, global::Resources.StringTable.Sg()));
            return;
        }

        // Shared by both passes: slots confirmed in the select pass are not revisited by the mark
        // pass, and the set's size caps the mark pass at 100.
        var visitedSlots = new HashSet<int>();
        var markedCount = 0;
        var skippedCount = 0;
        if (bridge.Supports(global::Resources.StringTable.sU()))
        {
            var instance = bridge.Instance;
            var playerX = snapshot.X;
            var playerZ = snapshot.Z;
            // The slots are taken once from the starting bridge. Each one is looked up again in
            // the current snapshot, because every action replaces it.
            var slots = EarthBeads.All(bridge)
                .Where(item => !EarthBeads.MarkedAt(item, instance, playerX, playerZ))
                .Select(static item => item.Slot)
                .ToArray();
            for (var index = 0; index < slots.Length; index++)
            {
                var slot = slots[index];
                var bead = snapshot.Bridge.Items.FirstOrDefault(item => item.Slot == slot);
                if (bead is null)
                {
                    continue;
                }

                // Stops only when both the scene differs from the row's and the instance differs
                // from the captured one. A change to just one of them does not stop the loop.
                if (snapshot.Scene != row.Snapshot.Scene && snapshot.Bridge.Instance != instance)
                {
                    break;
                }

                try
                {
                    // If the action fails with a message ending in the given suffix, it waits 160
                    // ms, takes a fresh snapshot and tries once more. A second failure is not
                    // retried here.
                    var retry = false;
                    try
                    {
                        snapshot = await WaitForSnapshotAsync(row, snapshot, new BridgeAction(BridgeOperation.SelectBead, bead.Slot, bead.Id, 1, 0, bead.Key), 50);
                    }
                    catch (InvalidOperationException ex) when (ex.Message.EndsWith(global::Resources.StringTable.su(), StringComparison.Ordinal))
                    {
                        retry = true;
                    }

                    if (retry)
                    {
                        await Task.Delay(160, lifetimeCts.Token);
                        snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
                        // Returns without logging if the game now reports a different Guid or no
                        // bridge.
                        if (snapshot.Guid != row.Guid || snapshot.Bridge is null)
                        {
                            return;
                        }

                        snapshot = await WaitForSnapshotAsync(row, snapshot, new BridgeAction(BridgeOperation.SelectBead, bead.Slot, bead.Id, 1, 0, bead.Key), 50);
                    }
                }
                catch (InvalidOperationException ex) when (ex.Message.StartsWith(global::Resources.StringTable.sV(), StringComparison.Ordinal))
                {
                    // The slot is recorded in diagnostics and skipped. It is not added to
                    // visitedSlots, so the mark pass can still try it.
                    diagnostics.AppendDiagnostic(string.Concat(
                        global::Resources.StringTable.sv(),
                        row.Name,
                        global::Resources.StringTable.sW(),
                        slot.ToString(),
                        global::Resources.StringTable.aY(),
                        ex.Message));
                    continue;
                }

                // Polls every 50 ms for up to 1500 ms, which is about 30 snapshots, until the bead
                // reads as marked.
                var deadline = Environment.TickCount64 + 1500;
                var found = false;
                while (Environment.TickCount64 < deadline && !found)
                {
                    await Task.Delay(50, lifetimeCts.Token);
                    snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
                    if (snapshot.Guid != row.Guid || snapshot.Bridge is null)
                    {
                        AppendLog(string.Concat(row.Name, global::Resources.StringTable.sw()));
                        return;
                    }

                    if (snapshot.Bridge.Instance != instance)
                    {
                        AppendLog(string.Concat(row.Name, global::Resources.StringTable.sX()));
                        return;
                    }

                    var current = snapshot.Bridge.Items
                        .FirstOrDefault(item => item.Slot == slot);
                    // The check uses the instance and player position captured before this pass,
                    // not the latest snapshot's values.
                    found = current is not null && EarthBeads.MarkedAt(current, instance, playerX, playerZ);
                }

                if (found)
                {
                    // Only confirmed slots are recorded, so an unconfirmed bead gets another
                    // chance in the mark pass.
                    visitedSlots.Add(slot);
                    markedCount++;
                }
            }
        }

        // Each round picks the first unvisited bead from the latest snapshot, so beads that appear
        // later are still found. Instance and position are re-read every round.
        while (visitedSlots.Count < 100)
        {
            bridge = snapshot.Bridge;
            var instance = bridge.Instance;
            var playerX = snapshot.X;
            var playerZ = snapshot.Z;
            var bead = EarthBeads.All(bridge)
                .FirstOrDefault(item => !visitedSlots.Contains(item.Slot));
            if (bead is null)
            {
                break;
            }

            // The slot is added before marking, so a bead that fails is never picked again and the
            // loop always moves forward.
            visitedSlots.Add(bead.Slot);
            // A bead that already reads as marked at this position counts as skipped, not as
            // marked.
            if (EarthBeads.MarkedAt(bead, instance, playerX, playerZ))
            {
                skippedCount++;
                continue;
            }

            var retry = false;
            try
            {
                snapshot = await WaitForSnapshotAsync(row, snapshot, BridgeAction.MarkBead(bead), 50);
            }
            catch (InvalidOperationException ex) when (ex.Message.EndsWith(global::Resources.StringTable.su(), StringComparison.Ordinal))
            {
                retry = true;
            }

            if (retry)
            {
                await Task.Delay(160, lifetimeCts.Token);
                snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
                if (snapshot.Guid != row.Guid || snapshot.Bridge is null)
                {
                    return;
                }

                snapshot = await WaitForSnapshotAsync(row, snapshot, BridgeAction.MarkBead(bead), 50);
            }

            // Marking gets a longer 5000 ms window than selecting does.
            var deadline = Environment.TickCount64 + 5000;
            var found = false;
            var lastReceipt = -1L;
            while (Environment.TickCount64 < deadline && !found)
            {
                await Task.Delay(50, lifetimeCts.Token);
                snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
                if (snapshot.Guid != row.Guid || snapshot.Bridge is null)
                {
                    AppendLog(string.Concat(row.Name, global::Resources.StringTable.sw()));
                    return;
                }

                // A client box with this Info value and a receipt not seen before is dismissed
                // once when the capability is supported. lastReceipt stops the same box from being
                // dismissed on every poll, and continue skips the bead check for that poll.
                if (snapshot.Bridge.Box is { Info: 0xE1 } box
                    && box.Receipt != lastReceipt
                    && snapshot.Bridge.Supports(global::Resources.StringTable.sx()))
                {
                    lastReceipt = box.Receipt;
                    snapshot = await WaitForSnapshotAsync(row, snapshot, new BridgeAction(BridgeOperation.DismissClientBox, 2, box.Receipt, 1, 0, global::Resources.StringTable.Db()), 50);
                    continue;
                }

                var current = snapshot.Bridge.Items
                    .FirstOrDefault(item => item.Slot == bead.Slot);
                found = current is not null && EarthBeads.MarkedAt(current, instance, playerX, playerZ);
            }

            if (found)
            {
                markedCount++;
            }
            else
            {
                // A timeout is logged with the slot, and the loop moves on to the next bead.
                AppendLog(string.Concat(
                    row.Name,
                    global::Resources.StringTable.sY(),
                    bead.Slot.ToString(),
                    global::Resources.StringTable.sy()));
            }
        }

        // The attempted count is visited minus skipped. For example, 5 visited, 2 skipped and 2
        // marked reports 2 of 3. The final scene and truncated coordinates follow, and the skipped
        // part is added only when it is above zero.
        AppendLog(string.Concat(
            row.Name,
            global::Resources.StringTable.sZ(),
            markedCount.ToString(),
            global::Resources.StringTable.LookupString417(),
            (visitedSlots.Count - skippedCount).ToString(),
            global::Resources.StringTable.sz(),
            snapshot.Scene.ToString(),
            global::Resources.StringTable.BQ(),
            ((int)snapshot.X).ToString(),
            global::Resources.StringTable.jV(),
            ((int)snapshot.Z).ToString(),
            global::Resources.StringTable.BR(),
            skippedCount > 0 ? string.Concat(global::Resources.StringTable.LookupString635(), skippedCount.ToString(), global::Resources.StringTable.TA()) : global::Resources.StringTable.BX()));
    }

    /// <summary>
    /// Depth-first walk that yields only leaf MenuItems. Parents that have children are not
    /// yielded, and entries that are not MenuItems, such as separators, are ignored.
    /// </summary>
    private static IEnumerable<MenuItem> EnumerateMenuItems(ItemsControl owner)
    {
        foreach (var item in owner.Items.OfType<MenuItem>())
        {
            if (item.HasItems)
            {
                foreach (var child in EnumerateMenuItems(item))
                {
                    yield return child;
                }
            }
            else
            {
                yield return item;
            }
        }
    }

}
