/*
 * Sends bridge actions into a character's game process and waits until each one is acknowledged,
 * by polling snapshots. SendActionsAsync checks that the row can be used, then holds the row's
 * OperationGate so only one action sequence runs per row at a time. It checks a fresh snapshot and
 * hands each action to WaitForSnapshotAsync. That method first waits out any request recorded in
 * the process's bridge session, then picks a sequence number above both the bridge's and the
 * session's. It sends the request and polls until the ack id matches, resending every 600 ms until
 * the request's deadline.
 */
using FenriNor.Core;
using Microsoft.Win32;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Both wrappers pass false as the first argument; they differ only in the second, which is
    /// true here and false in the silent variant.
    /// </summary>
    private async void RunApplyOptions()
    {
        await ApplyOptionsAsync(false, true);
    }
    private async void RunApplyOptionsSilently()
    {
        await ApplyOptionsAsync(false, false);
    }
    private async Task SendActionsAsync(CharacterRow row, string label, BridgeAction[] actions)
    {
        // All three checks must pass; otherwise only a message with the row name is logged, and
        // the gate is never taken.
        if (!IsSessionReady(row.Account) || !CanControlRow(row) || !OwnsRow(row)) { AppendLog(row.Name + global::Resources.StringTable.rd()); return; }
        // The wait sits before the try, so a wait cancelled by lifetimeCts never reaches the
        // finally's Release for a gate it never held.
        await row.OperationGate.WaitAsync(lifetimeCts.Token);
        try
        {
            GameSnapshot snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
            // The snapshot must still carry this row's Guid, match a fixed state value and have a
            // bridge, or the send is abandoned with a log line.
            if (snapshot.Guid != row.Guid || snapshot.State != global::Resources.StringTable.Ka() || snapshot.Bridge is null)
            {
                AppendLog(row.Name + global::Resources.StringTable.SG()); return;
            }
            // A snapshot that is not Running first gets a buff-subscription request, which must be
            // acknowledged before any of the caller's actions are sent.
            if (!snapshot.Running)
                snapshot = await WaitForSnapshotAsync(row, snapshot, new(BridgeOperation.SetBuffSubscription,
                    Key: DesktopPlayController.BuffSubscription), 150);
            foreach (BridgeAction action in actions)
            {
                snapshot = await WaitForSnapshotAsync(row, snapshot, action, 150);
                // With several actions, each ack is followed by a 700 ms pause and a fresh
                // snapshot; for 3 actions that is three pauses. A changed Guid or a missing bridge
                // returns quietly, without the success log.
                if (actions.Length > 1)
                {
                    await Task.Delay(700, lifetimeCts.Token);
                    snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
                    if (snapshot.Guid != row.Guid || snapshot.Bridge is null) return;
                }
            }
            // The action count is added only when more than one action was sent.
            AppendLog(row.Name + global::Resources.StringTable.tz() + label
                + (actions.Length > 1 ? global::Resources.StringTable.BQ() + actions.Length.ToString() + global::Resources.StringTable.UA() : global::Resources.StringTable.aN())
                + global::Resources.StringTable.Ua());
        }
        catch (OperationCanceledException) when (isShuttingDown) { }
        catch (Exception exception) { AppendLog(row.Name + global::Resources.StringTable.aY() + label + global::Resources.StringTable.SI() + DescribeError(exception)); }
        finally { row.OperationGate.Release(); }
    }
    private async Task<GameSnapshot> WaitForSnapshotAsync(CharacterRow row, GameSnapshot snapshot, BridgeAction action, int delayMs)
    {
        // Without a session for this Pid there is nothing in flight to wait for, and the sequence
        // floor is the bridge's alone.
        BridgeSession? state = bridgeSessions.GetValueOrDefault(row.Pid);
        BridgeRequest? inFlight = state?.request;
        if (inFlight is not null)
        {
            // Polls every 150 ms until the earlier request is acked or its deadline passes; the
            // slot is cleared either way, so a timed-out request does not block later ones.
            while (Environment.TickCount64 <= inFlight.Deadline && snapshot.AckId != inFlight.Id)
            {
                await Task.Delay(150, lifetimeCts.Token);
                snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
            }
            state!.request = null;
        }
        if (snapshot.Guid != row.Guid || snapshot.Bridge is null) throw new InvalidOperationException(global::Resources.StringTable.UB());
        // Example: bridge Sequence 41 and session startTicks 45 give 46. That value is stored back
        // so the next request goes higher even if the bridge has not caught up.
        long sequence = Math.Max(snapshot.Bridge.Sequence, state?.startTicks ?? 0) + 1;
        BridgeRequest request = BridgeRequest.Create(snapshot, action, sequence,
            Environment.TickCount64, null);
        if (state is not null) state.startTicks = sequence;
        await gameBridge.SendApiAsync(row.Pid, request, lifetimeCts.Token);
        // The first resend is due 600 ms after the initial send, and each resend pushes the next
        // one another 600 ms out.
        long lastSend = Environment.TickCount64 + 600;
        while (Environment.TickCount64 <= request.Deadline)
        {
            await Task.Delay(delayMs, lifetimeCts.Token);
            snapshot = await gameBridge.SnapshotAsync(row.Pid, lifetimeCts.Token);
            // A new Guid or a changed bridge Epoch means the process no longer tracks this
            // request, so waiting further is pointless.
            if (snapshot.Guid != row.Guid || snapshot.Bridge?.Epoch != request.Epoch)
                throw new InvalidOperationException(global::Resources.StringTable.Ub());
            if (snapshot.AckId == request.Id)
            {
                // A matching ack with any status other than the expected one throws with that
                // status appended; only a successful ack updates row.Snapshot.
                if (snapshot.AckStatus != global::Resources.StringTable.TH()) throw new InvalidOperationException(global::Resources.StringTable.sV() + snapshot.AckStatus);
                row.Snapshot = snapshot; return snapshot;
            }
            if (Environment.TickCount64 >= lastSend)
            {
                await gameBridge.SendApiAsync(row.Pid, request, lifetimeCts.Token);
                lastSend = Environment.TickCount64 + 600;
            }
        }
        // Reached only when the deadline passes with no matching ack.
        throw new TimeoutException(global::Resources.StringTable.UC());
    }
}
