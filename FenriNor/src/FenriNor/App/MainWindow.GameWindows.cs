/*
 * Drives game clients from the main window: it reads a character's bag contents through the
 * bridge, stops pending logins per client session, and shows or hides game windows. Bag loading
 * and window actions share the shutdownTokenSource token, so closing the window cancels their
 * waits. Bag loading holds the row's OperationGate for its whole bridge exchange. Window actions
 * are serialised across all rows by the isWindowActionRunning flag, which each action sets and
 * clears in a finally block. Outcomes and failures are reported through AppendLog rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FenriNor.Core;
using Controls = System.Windows.Controls;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private async Task<CharacterSummary[]> LoadBagItemsAsync()
    {
        // Prefers the first selected row that has a character, and otherwise falls back to the
        // first row in Rows whose CanStart is true.
        CharacterRow? row = characterGrid.SelectedItems.OfType<CharacterRow>().FirstOrDefault(candidate => candidate.HasCharacter)
            ?? Rows.FirstOrDefault(candidate => candidate.CanStart);
        if (row is null)
        {
            AppendLog(Localization.MenuText.ri());
            return Array.Empty<CharacterSummary>();
        }
        if (!IsSessionReady(row.Account) || !CanControlRow(row) || !OwnsRow(row))
        {
            AppendLog(string.Concat(row.Name, Localization.MenuText.rd()));
            return Array.Empty<CharacterSummary>();
        }

        // The try begins only after this wait, so a cancelled wait never reaches the Release in
        // finally. Once the gate is acquired, every path releases it.
        await row.OperationGate.WaitAsync(shutdownTokenSource.Token);
        try
        {
            GameSnapshot snapshot = await bridgeClient.SnapshotAsync(row.Pid, shutdownTokenSource.Token);
            // The snapshot must be for the same character (Guid), be in state Ka and carry bridge
            // data. Otherwise the method returns empty without logging.
            if (snapshot.Guid != row.Guid || snapshot.State != Localization.MenuText.Ka() || snapshot.Bridge is null)
                return Array.Empty<CharacterSummary>();
            if (!snapshot.Bridge.Supports(Localization.MenuText.rJ()))
            {
                AppendLog(string.Concat(row.Name, Localization.MenuText.rj()));
                return Array.Empty<CharacterSummary>();
            }
            if (!snapshot.Bridge.Supports(Localization.MenuText.rK()))
            {
                AppendLog(string.Concat(row.Name, Localization.MenuText.rk()));
                return Array.Empty<CharacterSummary>();
            }
            // A stopped game is started first, and the snapshot returned by that wait becomes the
            // base for the enumeration request.
            if (!snapshot.Running)
            {
                snapshot = await WaitForSnapshotAsync(row, snapshot, new BridgeAction(BridgeOperation.StartGame, 0L, 0L, 0L, 0L, DesktopPlayController.BuffSubscription), 150);
            }
            // The result of this wait is discarded, because the names are read from fresh
            // snapshots in the polling loop below.
            await WaitForSnapshotAsync(row, snapshot, new BridgeAction(BridgeOperation.EnumerateInventoryNames, 0L, 0L, 0L, 0L, Localization.MenuText.Db()), 150);

            // Polls up to 10 times with a 300 ms delay before each snapshot, so it gives up after
            // roughly 3 seconds plus snapshot time. The first non-empty BagNames wins.
            for (var attempt = 0; attempt < 10; attempt++)
            {
                await Task.Delay(300, shutdownTokenSource.Token);
                snapshot = await bridgeClient.SnapshotAsync(row.Pid, shutdownTokenSource.Token);
                BridgeItemName[]? items = snapshot.Bridge?.BagNames;
                if (items is { Length: > 0 })
                {
                    // Ids are formatted with the invariant culture, names are hex-decoded and
                    // trimmed, blank names are dropped, and the result is sorted
                    // case-insensitively. For example, "beta", "Alpha" and " " yield "Alpha",
                    // "beta".
                    return items
                        .Select(item => new CharacterSummary(item.Id.ToString(CultureInfo.InvariantCulture), GameText.DecodeHex(item.NameHex).Trim()))
                        .Where(entry => !string.IsNullOrWhiteSpace(entry.Name))
                        .OrderBy(entry => entry.Name, StringComparer.CurrentCultureIgnoreCase)
                        .ToArray();
                }
            }

            AppendLog(string.Concat(row.Name, Localization.MenuText.rL()));
            return Array.Empty<CharacterSummary>();
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns empty without a log entry, unlike every other exception.
            return Array.Empty<CharacterSummary>();
        }
        catch (Exception ex)
        {
            AppendLog(string.Concat(row.Name, Localization.MenuText.rl(), DescribeError(ex)));
            return Array.Empty<CharacterSummary>();
        }
        finally
        {
            row.OperationGate.Release();
        }
    }

    private async Task StopLoginAsync(int processId, ClientSession session)
    {
        // Retries are paused before the bridge call. AutoEnabled is cleared only for a matching
        // row that has no character yet.
        session.Retry.Pause();
        CharacterRow? row = Rows.FirstOrDefault(candidate => candidate.Pid == processId);
        if (row is not null && !row.HasCharacter)
            row.AutoEnabled = false;

        try
        {
            // Uses the default token, so shutdown does not cancel this call. IO, timeout and
            // cancellation errors are swallowed, and any other exception propagates to the caller.
            await bridgeClient.StopLoginAsync(processId, default);
        }
        catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// With no selection, clientKey is null and every session matches. The sessions are copied to
    /// an array before the sequential awaits, so changes to clientSessions during the loop do not
    /// affect it.
    /// </summary>
    private async void StopLoginsForSelectedClient()
    {
        string? clientKey = clientKeyComboBox.SelectedItem as string;
        KeyValuePair<int, ClientSession>[] entries = clientSessions
            .Where(entry => clientKey is null || entry.Value.Realm == clientKey)
            .ToArray();
        foreach (KeyValuePair<int, ClientSession> entry in entries)
        {
            await StopLoginAsync(entry.Key, entry.Value);
        }
        AppendLog(string.Concat(clientKey ?? Localization.MenuText.rM(), Localization.MenuText.rm()));
    }

    /// <summary>The client keys are the realms of the launched clients' sessions, as StopLoginsForSelectedClient reads them.</summary>
    private void OnClientKeysOpened(object? sender, EventArgs e) => clientKeyComboBox.ItemsSource = clientSessions.Values.Select(session => session.Realm).Distinct().ToArray();

    private void OnStopLoginsClicked(object sender, RoutedEventArgs e) => StopLoginsForSelectedClient();

    private async Task SetGameWindowsHiddenAsync(bool allRows, bool hide)
    {
        // A request made while another window action runs or the window is closing is dropped, not
        // queued.
        if (isWindowActionRunning || isClosing)
            return;

        CharacterRow[] rows = allRows
            ? Rows.ToArray()
            : characterGrid.SelectedItems.OfType<CharacterRow>().ToArray();
        if (rows.Length == 0)
        {
            // With nothing to act on, a show request switches to tab index 4, while a hide request
            // does nothing.
            if (!hide)
                mainTabs.SelectedIndex = 4;
            return;
        }

        isWindowActionRunning = true;
        try
        {
            foreach (CharacterRow row in rows)
            {
                if (isClosing)
                    break;
                // The pid is recorded before the window call, so it stays in shownPids even if
                // showing fails.
                if (!hide)
                    shownPids.Add(row.Pid);
                // Preview mode only flips the row flag, without contacting the window manager.
                if (isPreview)
                {
                    row.GameHidden = hide;
                    continue;
                }

                try
                {
                    GameWindowState? state = hide
                        ? await gameWindowManager.HideAsync(clientSettings.ClientRoot, row.Pid, shutdownTokenSource.Token)
                        : await gameWindowManager.ShowAsync(clientSettings.ClientRoot, row.Pid, true, shutdownTokenSource.Token);
                    // Becomes null when the manager reports no state.
                    row.GameHidden = state?.Hidden;
                    AppendLog(string.Concat(row.Name, hide ? Localization.MenuText.rn() : Localization.MenuText.rN()));
                }
                catch (OperationCanceledException) when (isClosing)
                {
                    break;
                }
                catch (Exception ex)
                {
                    AppendLog(string.Concat(row.Name, Localization.MenuText.aY(), DescribeError(ex)));
                }
            }
        }
        finally
        {
            isWindowActionRunning = false;
        }
    }

    private async void OnRowMouseDownAsync(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left || e.OriginalSource is not DependencyObject source)
            return;

        // Walks up from the clicked element to its DataGridRow, using the visual parent for Visual
        // and Visual3D and the logical parent otherwise. A click inside a checkbox or button is
        // left to that control.
        for (DependencyObject? current = source;
             current is not null && current is not Controls.DataGridRow;
             current = current is Visual || current is Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
        {
            if (current is Controls.CheckBox || current is Controls.Primitives.ButtonBase)
                return;
        }

        if (Controls.ItemsControl.ContainerFromElement(characterGrid, source) is not Controls.DataGridRow gridRow
            || gridRow.Item is not CharacterRow row
            || !row.HasCharacter)
            return;

        // Marked handled before the preview and busy checks, so the click is consumed even when
        // nothing is shown.
        e.Handled = true;
        if (isPreview)
        {
            row.GameHidden = false;
            return;
        }
        if (isWindowActionRunning || isClosing)
            return;

        isWindowActionRunning = true;
        try
        {
            shownPids.Add(row.Pid);
            GameWindowState? state = await gameWindowManager.ShowAsync(clientSettings.ClientRoot, row.Pid, true, shutdownTokenSource.Token);
            row.GameHidden = state?.Hidden;
        }
        catch (OperationCanceledException) when (isClosing)
        {
        }
        catch (Exception ex)
        {
            AppendLog(string.Concat(row.Name, Localization.MenuText.aY(), DescribeError(ex)));
        }
        finally
        {
            isWindowActionRunning = false;
        }
    }
}
