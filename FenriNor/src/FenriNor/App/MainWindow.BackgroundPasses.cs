/*
 * Runs the main window's background passes. It restarts a crashed client, walks each enabled team
 * through its current daily schedule entry, samples free memory and CPU for the window title, and
 * applies the selected mode. Shared state includes restartAttempts, trackedPids, Rows,
 * scheduleStore, scheduleCooldowns and completedScheduleKeys. The flags isRunningSchedules and
 * isSampling stop a pass from overlapping itself. isClosing, usageStopped and shutdownCts end work
 * during shutdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Allows three restarts per account among the timestamps left after pruning with
    /// IsOlderThanTenMinutes. If the limit is reached, the session is locked, and the lock is
    /// logged only once because IsLocked is checked first. Otherwise the process is killed if still
    /// alive, its stale row removed, and the account relaunched after two seconds.
    /// </summary>
    async Task RecoverCrashedClientAsync(int processId, ClientSession session)
    {
        var attempt = new AttemptRecord();
        attempt.Pid = processId;
        var accountKey = session.Account;
        attempt.Since = DateTimeOffset.UtcNow;

        if (!restartAttempts.TryGetValue(accountKey, out var attempts))
        {
            restartAttempts[accountKey] = attempts = new();
        }
        // Pruning comes before the count so expired attempts never count toward the limit. With
        // three recent timestamps the count is 3, so nothing is killed.
        attempts.RemoveAll(attempt.IsOlderThanTenMinutes);
        if (attempts.Count >= 3)
        {
            if (!session.IsLocked)
            {
                session.IsLocked = true;
                AppendLog(accountKey + StringTable.RestartLimitPrefix() + 3.ToString() + StringTable.RestartLimitSuffix());
            }

            return;
        }

        // The attempt is recorded before the kill, so a kill that fails still counts toward the
        // limit.
        attempts.Add(attempt.Since);
        session.Retry.Pause();
        // The pid stops being tracked before the kill is tried, so it stays untracked even when
        // the kill fails below.
        trackedPids.Remove(attempt.Pid);
        AppendLog(accountKey + StringTable.RestartingPrefix() + 30.ToString() + StringTable.RestartingAttemptText() + attempts.Count.ToString() + StringTable.LookupString417() + 3.ToString() + StringTable.RestartingSuffix());

        try
        {
            // GetProcessById throws ArgumentException when no process has that id; that case is
            // swallowed so cleanup and relaunch still go ahead.
            using (var process = Process.GetProcessById(attempt.Pid))
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    await process.WaitForExitAsync(shutdownCts.Token);
                }
            }
        }
        catch (ArgumentException)
        {
        }
        catch (OperationCanceledException)
        {
            // Cancellation means the window is shutting down, so no relaunch follows.
            return;
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            // A kill that cannot be done is logged and the relaunch is abandoned, leaving the row
            // in place.
            AppendLog(accountKey + StringTable.KillFailedText() + exception.Message);
            return;
        }

        // Only the first row that IsStaleUnlogged accepts is removed.
        var row = Rows.FirstOrDefault(attempt.IsStaleUnlogged);
        if (row is not null)
        {
            Rows.Remove(row);
        }

        try
        {
            // Shutdown cancels the wait for exit above or this delay; the cancellation is swallowed
            // so closing does not log an error.
            await Task.Delay(2000, shutdownCts.Token);
            // isClosing is checked again after the delay because closing may have begun while
            // waiting.
            if (!isClosing)
            {
                await LaunchAccountAsync(accountKey);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Each enabled team with a current entry is checked against a chain of conditions. Every
    /// condition that fails stores a status and moves on to the next team. A failed SaveRunProgress
    /// ends the whole pass.
    /// </summary>
    async Task RunSchedulesAsync()
    {
        // Also keeps a second call from starting while a pass is still awaiting. The finally block
        // clears isRunningSchedules even when an exception escapes.
        if (isPreview || schedulesPaused || isClosing || isRunningSchedules || isScheduleBlocked)
        {
            return;
        }
        isRunningSchedules = true;

        try
        {
            // The teams are copied to an array, so the loop reads a fixed list across its awaits.
            var teams = scheduleStore.Teams.Where(DelegateCache.Instance.IsTeamEnabled).ToArray();

            for (var teamIndex = 0; teamIndex < teams.Length; teamIndex++)
            {
                var teamFilter = new TeamScheduleFilter();
                teamFilter.Owner = this;
                teamFilter.Team = teams[teamIndex];
                var candidates = new ScheduleCandidateFilter();
                candidates.Context = teamFilter;
                // A null window means the team has no current entry at this time.
                candidates.Window = DailySchedule.Current(scheduleStore.Entries.Where(candidates.Context.BelongsToTeamSchedule), DateTime.Now);
                if (candidates.Window is null || !IsTeamScheduleCurrent(candidates.Context.Team, candidates.Window))
                {
                    continue;
                }

                // Saved progress for this window is reused, so completion, skips and BusySince
                // carry across passes. Otherwise a fresh run keyed by team, entry and start is
                // built.
                var run = scheduleStore.Progress(candidates.Window) ?? new ScheduleRun
                {
                    TeamId = candidates.Context.Team.Id,
                    EntryId = candidates.Window.Entry.Id,
                    Start = candidates.Window.Start
                };

                if (scheduleStore.Runs.Any(candidates.IsInWindow))
                {
                    StoreTeamStatus(candidates.Context.Team, StringTable.ScheduleAlreadyRunText());
                    continue;
                }

                if (run.Skipped)
                {
                    StoreTeamStatus(candidates.Context.Team, run.Status);
                    continue;
                }

                // Actions listed in AutoSchedule.Dungeons are started for the whole team by
                // TryStartTeamAsync. Progress is saved only when it reports done; otherwise the
                // next pass tries again.
                if (AutoSchedule.Dungeons.Contains(candidates.Window.Entry.Action))
                {
                    if (run.Completed)
                    {
                        StoreTeamStatus(candidates.Context.Team, run.Status);
                        continue;
                    }

                    var (done, status) = await TryStartTeamAsync(candidates.Context.Team, candidates.Window);
                    if (done)
                    {
                        run = run with
                        {
                            Completed = true,
                            Status = status
                        };

                        // A false result from SaveRunProgress ends the whole pass, not just this
                        // team, so teams later in the array wait for the next call.
                        if (!SaveRunProgress(run))
                        {
                            return;
                        }
                    }

                    StoreTeamStatus(candidates.Context.Team, status);
                    continue;
                }

                if (!candidates.Window.Entry.Supported)
                {
                    StoreTeamStatus(candidates.Context.Team, run.Completed ? StringTable.ScheduleDoneText() : candidates.Window.Entry.Activity + StringTable.ScheduleUnsupportedSuffix());
                    continue;
                }

                candidates.Members = GetTeamMembers(candidates.Context.Team);
                if (candidates.Members.Length is 0)
                {
                    StoreTeamStatus(candidates.Context.Team, StringTable.NoTeamMembersText());
                    continue;
                }

                candidates.Characters = Rows.Where(candidates.IsNamed).ToArray();
                // Any member accepted by IsUniqueName stops the team with the duplicate-member
                // status.
                if (candidates.Members.Any(candidates.IsUniqueName))
                {
                    StoreTeamStatus(candidates.Context.Team, StringTable.DuplicateMemberText());
                    continue;
                }
                if (scheduleStore.Teams.Any(candidates.IsEligibleTeam))
                {
                    StoreTeamStatus(candidates.Context.Team, StringTable.TeamConflictText());
                    continue;
                }

                candidates.KeyPrefix = BuildScheduleKey(candidates.Window);
                // When every character's key is already stored, the run has nothing left to do and
                // its saved status is shown.
                if (candidates.Characters.All(candidates.IsKeyStored))
                {
                    StoreTeamStatus(candidates.Context.Team, run.Status);
                    continue;
                }

                if (scheduleCooldowns.GetValueOrDefault(candidates.KeyPrefix) > DateTime.Now)
                {
                    continue;
                }

                if (candidates.Characters.Any(IsBlockedRow))
                {
                    StoreTeamStatus(candidates.Context.Team, StringTable.MemberBusyText());
                    continue;
                }

                // BusySince keeps the time of the first wait. For example, if waiting began at
                // 12:00, then at 12:05 the difference reaches five minutes and the run is marked
                // skipped for good.
                if (candidates.Characters.Any(candidates.CanStart))
                {
                    run = run with
                    {
                        BusySince = run.BusySince ?? DateTime.Now,
                        Status = StringTable.WaitingForMembersText()
                    };

                    if (DateTime.Now - run.BusySince.Value >= TimeSpan.FromMinutes(5))
                    {
                        run = run with
                        {
                            Skipped = true,
                            Status = StringTable.ScheduleSkippedText()
                        };
                    }

                    // Progress is written only when it differs from what is stored, so an
                    // unchanged wait does not save on every pass.
                    if (scheduleStore.Progress(candidates.Window) != run && !SaveRunProgress(run))
                    {
                        return;
                    }

                    StoreTeamStatus(candidates.Context.Team, run.Status);
                    continue;
                }

                // Once no character blocks, the wait timer is cleared so a later wait starts
                // counting from zero.
                if (run.BusySince is not null)
                {
                    run = run with
                    {
                        BusySince = null
                    };
                }

                scheduleCooldowns[candidates.KeyPrefix] = DateTime.Now.AddSeconds(10);
                var slots = candidates.Characters.Select(DelegateCache.Instance.MakeRowTuple).ToArray();

                for (var slotIndex = 0; slotIndex < slots.Length; slotIndex++)
                {
                    var keyFilter = new ReceiptKeyFilter();
                    keyFilter.Key = slots[slotIndex];
                    var updater = new ReceiptStateUpdater();
                    updater.KeyFilter = keyFilter;
                    // The window is checked again before each member, since awaits for earlier
                    // members may have run past the entry.
                    if (!IsTeamScheduleCurrent(candidates.Context.Team, candidates.Window))
                    {
                        break;
                    }

                    var row = updater.KeyFilter.Key.character;
                    var key = candidates.BuildKey(row);
                    // A member is skipped if its key is already done, the row is gone or changed
                    // identity, or it has left the team. It is also skipped if the row is not
                    // ready, was unseen for ten seconds, or is not owned or controllable, or if
                    // its session is not ready.
                    if (completedScheduleKeys.Contains(key) || !Rows.Contains(row) || row.Account != updater.KeyFilter.Key.account || row.Guid != updater.KeyFilter.Key.guid || !GetTeamMembers(candidates.Context.Team).Contains(updater.KeyFilter.Key.name) || !row.Snapshot.Ready || DateTimeOffset.UtcNow - row.LastSeenAt > TimeSpan.FromSeconds(10) || !OwnsRow(row) || !CanControlRow(row) || !IsSessionReady(row.Account))
                    {
                        continue;
                    }

                    var receipt = new ScheduleReceipt(updater.KeyFilter.Key.account, updater.KeyFilter.Key.guid, StringTable.ReceiptPendingText());
                    // A pending receipt replaces any earlier receipt for this key. It is saved
                    // before the command is sent.
                    run = run with
                    {
                        Completed = false,
                        Status = StringTable.ScheduleStartingText(),
                        Receipts = run.Receipts.Where(updater.KeyFilter.DiffersFromKey).Append(receipt).ToList()
                    };

                    if (!SaveRunProgress(run))
                    {
                        return;
                    }

                    if (candidates.Window.Entry.Action == StringTable.StopAction())
                    {
                        await StopAutoAsync(row);
                    }
                    else
                    {
                        await StartAutoAsync(row, false);
                    }

                    // The result is read from the row's state after the await. Stop requires auto,
                    // running and thief all off; start requires auto on and running. Identity is
                    // checked again in case the row changed meanwhile.
                    updater.Succeeded = row.Account == updater.KeyFilter.Key.account && row.Guid == updater.KeyFilter.Key.guid && (candidates.Window.Entry.Action == StringTable.StopAction() ? !row.AutoEnabled && !row.Snapshot.Running && !row.ThiefEnabled : row.AutoEnabled && row.Snapshot.Running);
                    if (updater.Succeeded)
                    {
                        completedScheduleKeys.Add(key);
                    }

                    run = run with
                    {
                        Receipts = run.Receipts.Select(updater.ApplyState).ToList(),
                        Status = updater.Succeeded ? StringTable.StartedPrefix() + updater.KeyFilter.Key.name : StringTable.StartFailedPrefix() + updater.KeyFilter.Key.name + StringTable.StartFailedSuffix()
                    };

                    if (!SaveRunProgress(run))
                    {
                        return;
                    }
                }

                // Completed is true only if every slot's key was stored. For example, 2 of 3
                // leaves the run incomplete, so a later pass retries the remaining member.
                var success = slots.Count(candidates.IsKeyStoredFor);
                run = run with
                {
                    Completed = success == slots.Length,
                    Status = candidates.Window.Entry.Action + StringTable.ScheduleResultSeparator() + success + StringTable.LookupString417() + slots.Length + StringTable.ClosingParenthesis()
                };

                if (!SaveRunProgress(run))
                {
                    return;
                }

                StoreTeamStatus(candidates.Context.Team, run.Status);
            }
        }
        catch (Exception exception)
        {
            // Any failure in the pass is shown in the status bar and written to the log.
            statusText.Text = StringTable.ScheduleErrorPrefix() + DescribeError(exception);
            AppendLog(statusText.Text);
        }
        finally
        {
            isRunningSchedules = false;
        }
    }

    /// <summary>
    /// An async void timer handler; isSampling drops a tick that arrives while a sample is pending.
    /// If usageStopped is set during the await, the title is not updated. The finally block
    /// releases handles once the last sample ends.
    /// </summary>
    async void RefreshUsage()
    {
        if (isSampling || usageStopped)
        {
            return;
        }

        isSampling = true;

        try
        {
            // GlobalMemoryStatusEx requires the structure's own size in Length before the call.
            var status = new MemoryStatus
            {
                Length = (uint)Marshal.SizeOf<MemoryStatus>()
            };

            // A TotalPhysical of zero or less shows as unknown rather than dividing by it; otherwise
            // the ratio is clamped, so 3 of 4 gives 75.
            memoryFreeText = !GlobalMemoryStatusEx(ref status) || status.TotalPhysical <= 0 ? StringTable.UnknownValue() : Math.Clamp(100.0 * status.AvailablePhysical / status.TotalPhysical, 0, 100).ToString(StringTable.PercentFormat()) + StringTable.LookupString621();
            // The sensor read runs on the thread pool; a null result shows as unknown.
            var busyPercent = await Task.Run<double?>(ReadSensorValue);
            if (usageStopped)
            {
                return;
            }

            // Free CPU is 100 minus the clamped busy value, so a busy reading of 37.5 gives 62.5.
            cpuFreeText = busyPercent.HasValue ? (100.0 - Math.Clamp(busyPercent.Value, 0, 100)).ToString(StringTable.PercentFormat()) + StringTable.LookupString621() : StringTable.UnknownValue();
            UpdateWindowTitle();
        }
        catch
        {
            // Only the CPU text resets here; memoryFreeText keeps whatever was set before the
            // exception.
            cpuFreeText = StringTable.UnknownValue();
            if (!usageStopped)
            {
                UpdateWindowTitle();
            }
        }
        finally
        {
            isSampling = false;
            if (usageStopped)
            {
                ReleaseHandles();
            }
        }
    }

    /// <summary>
    /// Settings are saved from the controls even when the mode is then refused. Indexes 5, 7 and
    /// anything above 9 only log that the mode is not supported.
    /// </summary>
    async void ApplyModeSettings()
    {
        SaveSettingsFromControls();
        if (modeSelector.SelectedIndex is 0 or 1 or 2 or 3 or 4 or 6 or 8 or 9)
        {
            await ApplySettingsAsync(StringTable.ApplyReason());
        }
        else
        {
            AppendLog(StringTable.ModeNotSupportedText());
        }
    }
}
