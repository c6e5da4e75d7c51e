using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FenriNor.Core;
using MenuText = FenriNor.App.Localization.MenuText;

namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Kills every selected client before starting any of them again. A shutdown cancellation in
    /// either phase abandons the remaining restarts.
    /// </summary>
    private async Task RestartSelectedClientsAsync()
    {
        if (isPreview)
        {
            AppendLog(MenuText.RestartUnavailable());
            return;
        }

        // Only rows with a live process id count. The current-row fallback requires a character
        // but does not check the pid.
        var rows = characterGrid.SelectedItems.OfType<CharacterRow>().Where(row => row.Pid > 0).ToArray();
        if (rows.Length == 0)
        {
            var current = currentRow;
            if (current != null && current.HasCharacter)
            {
                rows = new[] { current };
            }
        }

        if (rows.Length == 0)
        {
            AppendLog(MenuText.NoCharacterSelected());
            return;
        }

        // The auto flag is recorded here before it is cleared on the row, so automation is resumed
        // only for clients that had it on.
        var restarts = new List<(string Account, string Guid, string Name, bool AutoEnabled)>();
        foreach (var row in rows)
        {
            var pid = row.Pid;
            try
            {
                CancelRowTask(pid);
                restartingPids.Add(pid);
                restarts.Add((row.Account, row.Guid, row.Name, row.AutoEnabled));
                row.AutoEnabled = false;
                pidStates.Remove(pid);
                using (var process = Process.GetProcessById(pid))
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        await process.WaitForExitAsync(shutdownCts.Token);
                    }
                }

                Rows.Remove(row);
            }
            catch (ArgumentException)
            {
                Rows.Remove(row);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                AppendLog(row.Name + MenuText.KillFailedSeparator() + DescribeError(ex));
                // A client that could not be killed is not restarted, and its row is kept.
                restarts.RemoveAll(entry => entry.Guid == row.Guid);
            }
            finally
            {
                // Runs on every path, including cancellation, so the pid never stays marked as
                // restarting.
                restartingPids.Remove(pid);
            }
        }

        foreach (var (account, guid, name, autoEnabled) in restarts)
        {
            if (isClosing)
            {
                return;
            }

            try
            {
                AppendLog(name + MenuText.RestartingSuffix());
                await StartAccountAsync(account);
                // Waits up to 360 × 500 ms = 180 s for the client to reappear. If it never does,
                // the loop ends with no log entry, and the next account is handled.
                for (var attempt = 0; attempt < 360 && !isClosing; attempt++)
                {
                    // The restarted client gets a new process id, so it is matched by account and
                    // guid instead.
                    var restarted = Rows.FirstOrDefault(r => r.Account == account && r.Guid == guid && r.HasCharacter);
                    if (restarted != null)
                    {
                        if (autoEnabled)
                        {
                            await StartAutoAsync(restarted, false);
                        }

                        AppendLog(name + MenuText.RestartedSeparator() + (autoEnabled ? MenuText.AutoResumedSuffix() : MenuText.SentenceEnd()));
                        break;
                    }

                    await Task.Delay(500, shutdownCts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                AppendLog(name + MenuText.RestartFailedSeparator() + DescribeError(ex));
            }
        }
    }

    /// <summary>
    /// Async void, so every failure must be caught here. The outer finally resets the flag and
    /// clears the password even on early returns.
    /// </summary>
    private async void SignIn()
    {
        if (!HasLoginInput || isLoggingIn || isBusy || isClosing)
        {
            return;
        }

        if (isPreview)
        {
            ShowPreviewDashboard();
            return;
        }

        isLoggingIn = true;
        UpdateLoginButton();
        statusText.Text = MenuText.EmptyText();
        try
        {
            try
            {
                if (!await RunLoginPrecheckAsync(true))
                {
                    statusText.Text = MenuText.LoginPrecheckFailed();
                    return;
                }

                if (device == null)
                {
                    InitializeDevice();
                }

                var password = passwordBox.Password;
                AuthSession session;
                try
                {
                    session = await api.LoginAsync(usernameBox.Text.Trim(), password, settings.DeviceId);
                }
                catch (ApiException ex) when (ex.Code == MenuText.RetryableLoginCode() && TryRecoverLogin())
                {
                    AppendLog(MenuText.RetryingLogin());
                    session = await api.LoginAsync(usernameBox.Text.Trim(), password, settings.DeviceId);
                }

                if (!session.Account.Enabled)
                {
                    throw new InvalidOperationException(MenuText.AccountDisabled());
                }

                credentialStore.Set(session.Account.Name, password, true);
                password = MenuText.EmptyText();
                if (!settings.KnownAccounts.Contains(session.Account.Name))
                {
                    settings.KnownAccounts.Add(session.Account.Name);
                }

                OnSessionAuthenticated(session);
                settings.LastAccount = session.Account.Name;
                settings.RememberGamePassword = true;
                RefreshDisplay();
                accountSelector.SelectedItem = session.Account.Name;
                PersistState();
                ShowLoginPanel();
                AppendLog(MenuText.LoggedInPrefix() + session.Account.Name + MenuText.SentenceEnd());
            }
            catch (Exception ex)
            {
                diagnostics.AppendDiagnostic(MenuText.LoginErrorDiagnosticPrefix() + ex.GetType().Name + MenuText.DetailSeparator() + ex.Message);
                var message = DescribeError(ex);
                // Falls back to the exception type name when DescribeError returns nothing
                // readable.
                statusText.Text = string.IsNullOrWhiteSpace(message) ? MenuText.LoginErrorPrefix() + ex.GetType().Name + MenuText.LoginErrorSuffix() : message;
                // The reauthentication prompt is shown only after the error text has been set.
                if (ex is ApiException apiException && apiException.Code == MenuText.ReauthRequiredCode())
                {
                    PromptReauthentication(true);
                }
            }
        }
        finally
        {
            passwordBox.Clear();
            isLoggingIn = false;
            UpdateLoginButton();
        }
    }

    /// <summary>
    /// Order is local clients first, then the remote logout, then local state. A failed logout is
    /// only logged and never blocks removal.
    /// </summary>
    private async Task ForgetAccountAsync(string account)
    {
        // Snapshots are needed because Rows and clientSessions are modified inside the loops.
        var accountRows = Rows.Where(row => row.Account == account).ToArray();
        foreach (var row in accountRows)
        {
            await StopCharacterAsync(row);
            Rows.Remove(row);
        }

        var clients = clientSessions.Where(entry => entry.Value.Account == account).ToArray();
        foreach (var client in clients)
        {
            await CloseClientAsync(client.Key, client.Value);
            clientSessions.Remove(client.Key);
        }

        if (authSessions.TryGetValue(account, out var session))
        {
            try
            {
                await api.LogoutAsync(session.AccessToken);
            }
            catch (Exception ex)
            {
                AppendLog(account + MenuText.LogoutFailedSeparator() + DescribeError(ex));
            }
        }

        authSessions.Remove(account);
        storedSessions.Remove(account);
        accountStates.Remove(account);
        accountErrors.Remove(account);
        credentialStore.Remove(account);
        settings.KnownAccounts.Remove(account);
        if (settings.LastAccount == account)
        {
            settings.LastAccount = string.Empty;
        }
        // ToArray is needed because the dictionary is modified inside the loop.
        foreach (var key in settings.LastCharacters.Keys.Where(key => key.StartsWith(account, StringComparison.Ordinal)).ToArray())
        {
            settings.LastCharacters.Remove(key);
        }
        foreach (var key in settings.ForgottenSelections.Keys.Where(key => key.StartsWith(account, StringComparison.Ordinal)).ToArray())
        {
            settings.ForgottenSelections.Remove(key);
        }
        Db.SaveSettings(settings);
        PersistState();
        RefreshDisplay();
        UpdateStatusText();
        AppendLog(account + MenuText.AccountRemovedSuffix());
    }

    private async void LoadSelectedAccount()
    {
        var account = accountSelector.SelectedItem as string;
        if (account == null || isPreview)
        {
            return;
        }

        await LoadCharactersAsync(account);
    }

    /// <summary>
    /// Timers are stopped so polling and scheduling cannot act on state while it is torn down. Only
    /// pollTimer is started again here.
    /// </summary>
    private async void LogoutAll()
    {
        pollTimer.Stop();
        scheduleTimer.Stop();
        await StopAllCharactersAsync();
        // Copied because authSessions is cleared after the loop.
        var sessions = authSessions.Values.ToArray();
        foreach (var session in sessions)
        {
            try
            {
                await api.LogoutAsync(session.AccessToken);
            }
            catch (Exception ex)
            {
                AppendLog(MenuText.LogoutFailedPrefix() + DescribeError(ex));
            }
        }

        authSessions.Clear();
        storedSessions.Clear();
        accountStates.Clear();
        accountErrors.Clear();
        Rows.Clear();
        clientSessions.Clear();
        credentialStore.Clear();
        if (!isDebugSession)
        {
            diagnostics.ForgetSession();
        }

        loginPanel.Visibility = Visibility.Visible;
        navigationTabs.SelectedIndex = 4;
        passwordBox.Clear();
        statusText.Text = MenuText.EmptyText();
        RefreshDisplay();
        UpdateStatusText();
        pollTimer.Start();
        RefreshClientStatusAsync();
    }

    /// <summary>
    /// isHidingWindows blocks overlapping runs and is always reset in finally.
    /// </summary>
    private async void HideGameWindows()
    {
        if (isPreview || isClosing || isHidingWindows || keepWindowsVisible)
        {
            return;
        }

        // Drops pids of processes that have exited before choosing rows to hide.
        shownPids.RemoveWhere(IsProcessExited);
        var rows = Rows.Where(ShouldHideWindow).ToArray();
        if (rows.Length == 0)
        {
            return;
        }

        isHidingWindows = true;
        try
        {
            foreach (var row in rows)
            {
                if (isClosing)
                {
                    break;
                }

                try
                {
                    var state = await windowController.HideAsync(settings.ClientRoot, row.Pid, shutdownCts.Token);
                    row.GameHidden = state?.Hidden;
                }
                catch (OperationCanceledException) when (isClosing)
                {
                }
                catch (Exception ex) when (ex is InvalidOperationException or IOException or TimeoutException or Win32Exception or OperationCanceledException)
                {
                    // One window failing to hide does not stop the remaining rows.
                    diagnostics.AppendDiagnostic(MenuText.HideFailedDiagnosticPrefix() + row.Name + MenuText.DetailSeparator() + ex.Message);
                }
            }
        }
        finally
        {
            isHidingWindows = false;
        }
    }
}
