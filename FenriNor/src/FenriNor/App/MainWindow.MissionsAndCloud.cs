using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

public partial class MainWindow : Window
{
    private async Task PollMissionAsync(CharacterRow character)
    {
        if (isPreview || isClosing || !character.HasCharacter)
        {
            return;
        }

        AutoRunState state = GetAutoRunState(character);
        long now = Environment.TickCount64;
        if (state.IsPolling || now < state.NextPollTick) return;

        // Stopping means a run ended without the final inactive report being acknowledged, so that
        // report is sent again.
        bool stopping = !state.IsRunning && !state.StopAcknowledged && state.HeartbeatSequence >= 0 &&
            state.ServerToken == StringTable.LookupString2101();
        if (state.IsRunning && !character.AutoEnabled)
        {
            state.IsRunning = false;
            state.HasDirective = false;
            state.Directive = null;
            stopping = true;
            AppendLog(character.Name + StringTable.LookupString2110() + state.MissionName + StringTable.LookupString2111());
        }

        BridgeObservation? bridge = character.Snapshot.Bridge;
        if (!stopping && (!character.AutoEnabled || bridge is null || !bridge.Supports(StringTable.LookupString1326())))
        {
            state.HasDirective = false;
            state.Directive = null;
            return;
        }

        // A new run is not requested unless the party has at least two members.
        if (!stopping && !state.IsRunning && (bridge!.Party?.Length ?? 0) < 2)
        {
            state.HasDirective = false;
            state.Directive = null;
            return;
        }

        bool blocked = !IsSessionReady(character.Account) || !CanControlRow(character);
        if (!blocked)
        {
            string gameState = character.Snapshot.State;
            blocked = gameState != StringTable.LookupString1041() && gameState != StringTable.LookupString1075();
        }
        if (blocked) return;

        string? lease = missionLeases?.LeaseId(character.Snapshot);
        if (lease == null) return;

        // IsPolling marks a request in flight, so a poll that starts while this one awaits leaves
        // at the check above. The finally block clears it on every path, including the early
        // returns after the await.
        state.IsPolling = true;
        string characterGuid = character.Guid;
        // The mission ID is reported only while a run is active or being stopped.
        bool sendMission = state.IsRunning | stopping;
        try
        {
            // The request is cancelled after 3 seconds or when the window's lifetime token is
            // cancelled.
            using var requestCts = CancellationTokenSource.CreateLinkedTokenSource(lifetimeCts.Token);
            requestCts.CancelAfter(TimeSpan.FromSeconds(3));
            GameSnapshot snapshot = character.Snapshot;
            ClientMissionReply reply = await apiClient.SendAsync<ClientMissionReply>(StringTable.LookupString2008(), new
            {
                client = vipRules,
                missionId = sendMission ? state.MissionId : StringTable.LookupString2112(),
                characterGuid,
                ownershipLeaseId = lease,
                active = !stopping,
                heartbeat = new { sequence = NextHeartbeatSequence(state) },
                game = new
                {
                    scene = snapshot.Scene, map = bridge?.Instance ?? -1, x = Math.Max(0, snapshot.X),
                    z = Math.Max(0, snapshot.Z), hp = Math.Max(0, snapshot.Hp), level = snapshot.Level,
                    leader = bridge?.Team?.Leader ?? false,
                    follow = bridge?.Team?.Follow ?? false,
                    npcDialogOpen = state.Executor.NpcReady,
                    teleportCompleted = state.Executor.Arrived,
                    party = (bridge?.Party ?? [])
                        .Select(member => member.Guid).ToArray(),
                    rawNameHex = snapshot.RawNameHex ?? StringTable.LookupString78(),
                    quests=(bridge?.Quests??[]).Take(20)
                        .Select(DelegateCache.Instance.GetQuestValues).ToArray()
                }
            }, authSessions[character.Account].AccessToken,
                requestCts.Token);
            // The row may have been rebound to another character during the await, so a reply for
            // the old GUID is dropped.
            if (isClosing || character.Guid != characterGuid)
            {
                return;
            }
            // A reply that fails this check throws, so it takes the same error path as a failed
            // request.
            if (reply.Orchestration != StringTable.LookupString2009() ||
                reply.Execution != StringTable.LookupString2010() ||
                reply.Command != null) throw new InvalidOperationException(StringTable.LookupString2011());
            // Stopping leaves NextPollTick unchanged, so the next poll is not held back by a retry
            // delay.
            if (stopping)
            {
                state.StopAcknowledged = true;
                state.ServerToken = StringTable.LookupString78();
                return;
            }
            if (state.IsRunning) state.ServerToken = StringTable.LookupString2101();
            // The server delay is clamped to 700 ms through 10 s. For example, 200 becomes 700 and
            // 60000 becomes 10000.
            state.NextPollTick = Environment.TickCount64 + Math.Clamp(reply.RetryAfterMs, 700, 10_000);
            // Without a directive the active state is cleared. A log line is written only when a
            // directive had been active.
            if (reply.Status != StringTable.LookupString2113() || reply.Directive == null)
            {
                if (state.HasDirective)
                {
                    AppendLog(character.Name + StringTable.LookupString100() +
                        (reply.Message != StringTable.LookupString78() ? reply.Message : StringTable.LookupString2114()));
                }
                state.HasDirective = false;
                state.Directive = null;
                state.LastMessage = StringTable.LookupString78();
                if (reply.Status == StringTable.LookupString2014() && state.IsRunning)
                {
                    state.IsRunning = false;
                    state.ServerToken = StringTable.LookupString78();
                }
                return;
            }
            reply.Directive.Validate();
            if (!state.IsRunning)
            {
                // A new run's stop report is not yet acknowledged.
                state.IsRunning = true;
                state.StopAcknowledged = false;
                state.MissionId = reply.MissionId;
                state.MissionName = missionCatalog.FirstOrDefault(
                    entry => entry.Value.Item1 == reply.MissionId).Key
                    ?? StringTable.LookupString2115();
            }
            // The executor is reset only when going from no directive to a directive.
            if (!state.HasDirective)
            {
                state.Executor.Reset();
                AppendLog(character.Name + StringTable.LookupString2116() + state.MissionName + StringTable.LookupString136() +
                    reply.Role + StringTable.LookupString2117() + reply.Map + StringTable.LookupString150());
            }
            // The message is logged only when it changes and this row is selected.
            if (state.LastMessage != reply.Message && characterGrid.SelectedItem == character)
            {
                AppendLog(character.Name + StringTable.LookupString100() + reply.Message);
            }
            state.HasDirective = true;
            state.Directive = reply.Directive;
            state.StartedTick = Environment.TickCount64;
            state.LastMessage = reply.Message;
            character.OperationNote = state.MissionName + StringTable.LookupString635() + reply.Message;
        }
        catch (Exception exception)
        {
            // A fixed 3 second backoff replaces any server delay after a failure.
            state.NextPollTick = Environment.TickCount64 + 3_000;
            if (!isClosing && (state.IsRunning || state.HasDirective))
                character.OperationNote = state.MissionName + StringTable.LookupString635() + DescribeError(exception);
            // Cancellation, including the 3 second timeout, and HTTP failures keep the mission
            // running so it can retry. Other errors stop it, but only while no directive is
            // active.
            if (state.IsRunning && !state.HasDirective && exception is not OperationCanceledException and
                not HttpRequestException)
            {
                state.IsRunning = false;
                state.ServerToken = StringTable.LookupString78();
                AppendLog(character.Name + StringTable.LookupString100() + DescribeError(exception));
            }
        }
        finally
        {
            state.IsPolling = false;
        }
    }

    private async Task SyncCloudProfileAsync(CharacterRow character, AutoProfile profile)
    {
        string syncKey = ProfileSyncKey(character);
        if (isPreview || isClosing || !pendingProfileSyncs.TryGetValue(syncKey, out long generation) ||
            profileSyncsInFlight.Contains(syncKey) ||
            DateTimeOffset.UtcNow < profileSyncRetryAt.GetValueOrDefault(syncKey) ||
            !IsSessionReady(character.Account) || !CanControlRow(character) ||
            !authSessions.TryGetValue(character.Account, out AuthSession? session))
        {
            return;
        }

        profileSyncsInFlight.Add(syncKey);
        // A clone is sent, so edits made during the awaits cannot change the payload.
        AutoProfile snapshot = profile.Clone();
        string account = character.Account, guid = character.Guid;
        string cacheKey = account + StringTable.LookupString417() + guid;
        try
        {
            int revision = cloudRevisions.GetValueOrDefault(cacheKey, profileStore.LoadCloudRevision(account, guid));
            CloudProfile saved;
            try
            {
                saved = await apiClient.SaveProfileAsync(guid, snapshot, revision, session.AccessToken);
            }
            catch (ApiException exception) when (exception.Code == StringTable.LookupString2118())
            {
                CloudProfile latest = await apiClient.GetProfileAsync(guid, session.AccessToken);
                cloudRevisions[cacheKey] = latest.Revision;
                profileStore.SaveCloudRevision(account, guid, latest.Revision);
                // A newer generation means the profile was edited after this snapshot was taken.
                // That edit stays pending for a later sync instead of being overwritten by this
                // retry.
                if (isClosing || pendingProfileSyncs.GetValueOrDefault(syncKey) != generation)
                {
                    return;
                }
                // The retry happens once only. A second revision conflict falls to the outer catch
                // and waits 30 seconds.
                saved = await apiClient.SaveProfileAsync(guid, snapshot, latest.Revision, session.AccessToken);
            }

            // A saved profile for another character is rejected, and the sync is retried after 30
            // seconds.
            if (saved.CharacterGuid != guid)
                throw new InvalidDataException(StringTable.LookupString2119());
            cloudRevisions[cacheKey] = saved.Revision;
            profileStore.SaveCloudRevision(account, guid, saved.Revision);
            // The pending entry is removed only if no newer edit arrived while saving.
            if (pendingProfileSyncs.GetValueOrDefault(syncKey) == generation)
            {
                pendingProfileSyncs.Remove(syncKey);
            }
            AppendLog(character.Name + StringTable.LookupString2120());
        }
        catch (Exception exception)
        {
            profileSyncRetryAt[syncKey] = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(30);
            if (!isClosing)
            {
                AppendLog(character.Name + StringTable.LookupString2121() + DescribeError(exception));
            }
        }
        finally
        {
            profileSyncsInFlight.Remove(syncKey);
        }
    }

    /// <summary>
    /// This is an async void handler, so every failure is caught here and the toggle reverts to
    /// off.
    /// </summary>
    private async void OnThiefToggled(object sender, RoutedEventArgs e)
    {
        if (characterGrid.SelectedItem is not CharacterRow character || !character.HasCharacter)
        {
            return;
        }

        bool isChecked = thiefCheckBox.IsChecked.GetValueOrDefault();
        try
        {
            // In preview mode the flag is only set locally, with no session or cloud calls.
            if (isPreview)
            {
                character.ThiefEnabled = isChecked;
                UpdateThiefControls(character, false);
                return;
            }

            if (!isChecked)
            {
                await StopThiefAsync(character);
                return;
            }

            if (!IsSessionReady(character.Account)) throw new InvalidOperationException(StringTable.LookupString2122());
            if (!CanControlRow(character)) throw new InvalidOperationException(StringTable.LookupString2123());
            MissionEntry? mission = FindMission(character.Account, StringTable.LookupString1628());
            if (mission is null || !mission.Available)
            {
                throw new InvalidOperationException(
                    StringTable.LookupString2124() +
                    (FindMission(character.Account, StringTable.LookupString1628())?.Message ?? StringTable.LookupString2125()));
            }
            ThiefOptions nextOptions=new()
            {
                MaxRuns = int.Parse(thiefMaxRunsBox.Text)
            };
            nextOptions.Validate();
            AutoProfile nextProfile = ReadProfileFromForm();
            nextProfile.Thief=nextOptions;
            profileStore.SaveProfile(character.Account, character.Guid, nextProfile);
            await ActivateThiefAsync(character);
            // Thief state is set only after activation succeeded.
            character.ThiefEnabled = true;
            character.ThiefLastProof = StringTable.LookupString78();
            character.ThiefNextAt = default;
            character.OperationNote = StringTable.LookupString78();
            AppendLog(character.Name + StringTable.LookupString2126());
            await SaveCharacterProfileAsync(character);
        }
        catch (Exception exception)
        {
            character.ThiefEnabled = false;
            AppendLog(DescribeError(exception));
        }
        finally
        {
            // The controls are refreshed on every path, including a failure.
            UpdateThiefControls(character, false);
        }
    }
}
