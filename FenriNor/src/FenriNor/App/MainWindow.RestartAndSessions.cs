/*
 * Relaunches accounts and characters, signs in saved accounts and refreshes stored sessions for
 * the main window. ResumeAccountAsync and RestartCharacterAsync both call LaunchAccountAsync and
 * then poll Rows for the row whose account and guid match before calling StartCharacterAsync.
 * LoginSavedAccountAsync runs one at a time under loginGate and sets isLoggingIn while it runs.
 * RestoreSessionsAsync skips its work while that flag is set and sets isRefreshingSessions itself.
 * Waits are cancelled through shutdownSource, and isClosing keeps errors out of the log during
 * shutdown.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private async Task ResumeAccountAsync(string account, string guid, string logPrefix)
    {
        // The deadline is three minutes ahead, the same span the poll below allows: 360 attempts
        // with a 500 ms delay each is about 180 seconds.
        reloginDeadlines[account] = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(3);
        try
        {
            AppendLog(logPrefix + Localization.MenuText.ReloginScheduled());
            // A shutdown during any of these awaits raises OperationCanceledException, which is
            // ignored without logging.
            await Task.Delay(2000, shutdownSource.Token);
            await LaunchAccountAsync(account);
            var attempts = 0;
            // The post-increment tests 0 through 359, so the loop runs at most 360 times and stops
            // early once the window is closing.
            while (attempts++ < 360 && !isClosing) {
                // The account is compared ignoring case, but the guid must match exactly.
                CharacterRow? row = Rows.FirstOrDefault(candidate => string.Equals(candidate.Account, account, StringComparison.OrdinalIgnoreCase) && string.Equals(candidate.Guid, guid, StringComparison.Ordinal));
                if (row is not null) {
                    await StartCharacterAsync(row, false);
                    AppendLog(logPrefix + Localization.MenuText.ReloginResumed());
                    return;
                }
                await Task.Delay(500, shutdownSource.Token);
            }
            AppendLog(logPrefix + Localization.MenuText.ReloginTimedOut());
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!isClosing)
            {
                AppendLog(logPrefix + Localization.MenuText.ReloginFailed() + DescribeError(ex));
            }
        }
    }

    /// <summary>
    /// Values are copied first because the row can change or disappear once its process exits. The
    /// row's pid is used as a key so that only one restart runs per process at a time.
    /// </summary>
    private async Task RestartCharacterAsync(CharacterRow character)
    {
        var account = character.Account;
        var guid = character.Guid;
        var startedAuto = character.AutoEnabled;
        var pid = character.Pid;
        if (restartSources.ContainsKey(pid)) {
            return;
        }
        using CancellationTokenSource source = CancellationTokenSource.CreateLinkedTokenSource(shutdownSource.Token);
        // The entry is removed in the outer finally on every path, including the early returns
        // below.
        restartSources[pid] = source;
        CancellationToken token = source.Token;
        try
        {
            try
            {
                using Process process = Process.GetProcessById(pid);
                // The gate is held only while the bridge actions run. It is released before the
                // kill, so other operations on the row are not blocked during the exit wait.
                await character.OperationGate.WaitAsync(token);
                try {
                    var snapshot = await bridge.SnapshotAsync(pid, token);
                    // The restart stops quietly if the pid now reports a different guid or if this
                    // window may not control or own the row.
                    if (!string.Equals(snapshot.Guid, guid, StringComparison.Ordinal) || !CanControlRow(character) || !OwnsRow(character))
                    {
                        return;
                    }
                    if (!snapshot.Running)
                    {
                        // Each WaitForSnapshotAsync result is passed to the next call. A
                        // StartDesktopPlay action is sent first only when the snapshot says the
                        // character is not running.
                        snapshot = await WaitForSnapshotAsync(character, snapshot, new BridgeAction(BridgeOperation.StartDesktopPlay, 0L, 0L, 0L, 0L, DesktopPlayController.BuffSubscription), 150);
                    }
                    snapshot = await WaitForSnapshotAsync(character, snapshot, new BridgeAction(BridgeOperation.Message, 0L, 0L, 0L, 0L, Localization.MenuText.ActionSource()), 150);
                    await WaitForSnapshotAsync(character, snapshot, new BridgeAction(BridgeOperation.Logout, 2L, 0L, 0L, 0L, Localization.MenuText.ActionSource()), 150);
                    // Auto is switched off here. startedAuto, captured earlier, decides later
                    // whether the character is started again.
                    character.AutoEnabled = false;
                    autoPids.Remove(pid);
                    character.OperationNote = Localization.MenuText.RestartingNote();
                }
                finally
                {
                    character.OperationGate.Release();
                }
                // An InvalidOperationException or Win32Exception from the kill is ignored, and the
                // exit wait below still applies.
                try {
                    if (!process.HasExited) {
                        process.Kill();
                    }
                } catch (Exception ex) when (ex is InvalidOperationException or Win32Exception) {
                }
                using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(token);
                // The exit wait is capped at 90 seconds. Hitting the cap raises
                // OperationCanceledException and is logged as a cancelled restart.
                linked.CancelAfter(TimeSpan.FromSeconds(90L));
                await process.WaitForExitAsync(linked.Token);
                int waits = 0;
                // Polls up to 30 times at 200 ms, about 6 seconds, until no row with this pid
                // still shows the ready status.
                while (waits++ < 30) {
                    if (!Rows.Any(candidate => candidate.Pid == pid && candidate.Status == Localization.MenuText.ReadyStatus())) {
                        break;
                    }
                    await Task.Delay(200, token);
                }
                // If any row still carries the pid, the account is not relaunched and the error is
                // logged.
                if (Rows.Any(candidate => candidate.Pid == pid))
                    throw new InvalidOperationException(Localization.MenuText.ProcessStillPresent());
                token.ThrowIfCancellationRequested();
                await LaunchAccountAsync(account);
                if (startedAuto) {
                    // The relaunched character is started only if auto was on before the restart,
                    // and the search is limited to 120 polls of 500 ms, about 60 seconds.
                    for (int iter = 0; iter < 120 && !isClosing; iter++) {
                        CharacterRow? row = Rows.FirstOrDefault(candidate => string.Equals(candidate.Account, account, StringComparison.OrdinalIgnoreCase) && string.Equals(candidate.Guid, guid, StringComparison.Ordinal));
                        if (row != null) {
                            await StartCharacterAsync(row, false);
                            break;
                        }
                        await Task.Delay(500, token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                if (!isClosing)
                {
                    AppendLog(account + Localization.MenuText.RestartCancelled());
                }
            }
            catch (Exception ex)
            {
                if (!isClosing)
                {
                    AppendLog(account + Localization.MenuText.ErrorSeparator() + DescribeError(ex));
                }
            }
        }
        finally
        {
            restartSources.Remove(pid);
        }
    }

    /// <summary>
    /// Attempts run one at a time under loginGate. The early return also passes through the outer
    /// finally, which clears isLoggingIn and releases the gate.
    /// </summary>
    private async Task LoginSavedAccountAsync(string account)
    {
        await loginGate.WaitAsync(shutdownSource.Token);
        try
        {
            try
            {
                if (isClosing || IsSessionReady(account) || !credentialStore.Contains(account))
                {
                    return;
                }
                isLoggingIn = true;
                UpdateLoginButton();
                loginErrors.Remove(account);
                statusText.Text = Localization.MenuText.SigningIn();
                // The revealed bytes are zeroed in the finally below, whether or not the login
                // succeeds.
                byte[] passwordBytes = credentialStore.Reveal(account);
                try
                {
                    AuthSession session = await authClient.LoginAsync(account, Encoding.UTF8.GetString(passwordBytes), deviceInfo.DeviceId, default);
                    // A disabled account becomes an exception, so it ends up in loginErrors like
                    // any other failure.
                    if (!session.Account.Enabled)
                    {
                        throw new InvalidOperationException(Localization.MenuText.AccountDisabled());
                    }
                    // If the window began closing during the login request, the new session is not
                    // applied or persisted.
                    if (isClosing)
                    {
                        return;
                    }
                    OnSessionAuthenticated(session);
                    PersistState();
                    statusText.Text = Localization.MenuText.SignedIn();
                    RefreshAccountLists();
                    AppendLog(account + Localization.MenuText.LoginSucceeded());
                }
                finally
                {
                    CryptographicOperations.ZeroMemory(passwordBytes);
                }
            }
            catch (OperationCanceledException) when (isClosing)
            {
            }
            catch (Exception ex)
            {
                // Cancellation reaches this handler too unless the window is closing. The message
                // is kept per account, and a later attempt clears it.
                string message = DescribeError(ex);
                loginErrors[account] = message;
                statusText.Text = message;
                AppendLog(account + Localization.MenuText.ErrorSeparator() + message);
                RefreshAccountLists();
            }
        }
        finally
        {
            isLoggingIn = false;
            UpdateLoginButton();
            loginGate.Release();
        }
    }

    /// <summary>
    /// Returns at once while sessions are locked, a refresh or login is running, or the window is
    /// closing.
    /// </summary>
    private async Task RestoreSessionsAsync()
    {
        if (isSessionLocked || isRefreshingSessions || isLoggingIn || isClosing)
        {
            return;
        }
        if (!sessionsLoaded)
        {
            sessionsLoaded = true;
            // The store is read only on the first call. Sessions without an account name are
            // skipped, and a later session with the same name replaces an earlier one.
            foreach (AuthSession session in sessionStore.LoadSessions())
            {
                if (session.Account is not null && !string.IsNullOrWhiteSpace(session.Account.Name))
                {
                    storedSessions[session.Account.Name] = session;
                }
            }
        }
        if (storedSessions.Count == 0)
        {
            return;
        }
        isRefreshingSessions = true;
        UpdateLoginButton();
        statusText.Text = Localization.MenuText.RestoringSessions();
        RefreshAccountLists();
        bool authFailed = false;
        bool networkError = false;
        try
        {
            // The loop walks a copy because the 401/403 handler removes entries from
            // storedSessions.
            foreach (AuthSession current in storedSessions.Values.ToArray())
            {
                string accountName = current.Account.Name;
                try
                {
                    AuthSession refreshed = await authClient.RefreshAsync(current.RefreshToken, deviceInfo.DeviceId, default);
                    // The refreshed session is applied only if the stored entry still holds the
                    // same refresh token, so a session replaced during the await is not
                    // overwritten.
                    if (!isClosing && storedSessions.TryGetValue(accountName, out AuthSession? stored) && stored.RefreshToken == current.RefreshToken)
                    {
                        OnSessionAuthenticated(refreshed);
                    }
                }
                catch (ApiException ex) when (ex.Code == Localization.MenuText.ReauthRequiredCode())
                {
                    // The catch filters are checked in order, so the re-auth code wins over a
                    // 401/403 status. The session stays stored.
                    authFailed = true;
                }
                catch (ApiException ex) when (ex.Status is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    // The session is removed only if it was not replaced during the await.
                    if (storedSessions.TryGetValue(accountName, out AuthSession? expired) && expired.RefreshToken == current.RefreshToken)
                    {
                        storedSessions.Remove(accountName);
                        AppendLog(accountName + Localization.MenuText.SessionExpired() + ex.Message);
                    }
                }
                catch (Exception ex) when (ex is ApiException or HttpRequestException or IOException or TaskCanceledException or JsonException)
                {
                    // Transient failures keep the stored session, which leads to the offline
                    // status text below.
                    networkError = true;
                }
            }
            // Persisting after the loop saves the refreshed sessions and any expired ones removed
            // above.
            PersistState();
            accountPanel.Visibility = Visibility.Visible;
            UpdateStatusText();
            RefreshAccountLists();
            // Status priority is re-auth first, then offline while sessions remain, then signed in
            // or not based on authSessions.
            if (authFailed)
            {
                statusText.Text = Localization.MenuText.ReauthRequired();
                SetSignedIn(false);
            }
            else if (networkError && storedSessions.Count > 0)
            {
                statusText.Text = Localization.MenuText.OfflineSessions();
            }
            else
            {
                statusText.Text = authSessions.Count > 0 ? Localization.MenuText.SignedIn() : Localization.MenuText.NotSignedIn();
            }
        }
        finally
        {
            isRefreshingSessions = false;
            UpdateLoginButton();
            RefreshAccountLists();
        }
    }
}
