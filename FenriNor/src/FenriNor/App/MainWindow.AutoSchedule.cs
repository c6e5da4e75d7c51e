using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using FenriNor.Core;
using Resources;

namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Prefers the live text of the Members and Pairs boxes so unsaved edits count. Without
    /// those boxes it falls back to the team's stored draft, or to an empty dictionary when
    /// isPreview is set, which gives every team no members.
    /// </summary>
    private Dictionary<string, string> LoadDraftFields(ScheduleTeam team)
    {
        if (controlsByKey.TryGetValue(MainControlKind.Members, out var membersControl)
            && membersControl is TextBox members
            && controlsByKey.TryGetValue(MainControlKind.Pairs, out var pairsControl)
            && pairsControl is TextBox pairs)
        {
            return new Dictionary<string, string>
            {
                [MainControlKind.Members] = members.Text,
                [MainControlKind.Pairs] = pairs.Text
            };
        }
        return !isPreview
            ? DraftStore.LoadDraftSettings(team.SourceAccount, team.SourceGuid)
            : new Dictionary<string, string>();
    }

    /// <summary>
    /// Returns the leader, then each partner on a "leader\tmember" line, without duplicates.
    /// Example: leader A with pairs "A\tX", "A\tX", "B\tY" gives [A, X]. Leader matches here are
    /// case-sensitive.
    /// </summary>
    private string[] GetTeamMembers(ScheduleTeam team)
    {
        var draft = LoadDraftFields(team);
        var draftMembers = draft.GetValueOrDefault(MainControlKind.Members, string.Empty)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (!draftMembers.Contains(team.Leader)) { return []; }
        var pairs = draft.GetValueOrDefault(MainControlKind.Pairs, string.Empty)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return pairs
            .Select(line => line.Split('\t'))
            .Where(parts => parts.Length > 1 && parts[0] == team.Leader)
            .Select(parts => parts[1])
            .Prepend(team.Leader)
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Lists one team per distinct leader in the members box, reusing a stored team matched
    /// case-insensitively or else making a new unsaved one, then appends stored teams not yet
    /// listed.
    /// </summary>
    private void PopulateTeamList()
    {
        if (_autoScheduleTeam is null) { return; }
        var selectedId = SelectedScheduleTeam?.Id;
        var teams = new List<ScheduleTeam>();
        if (controlsByKey.TryGetValue(MainControlKind.Members, out var memberControl)
            && memberControl is TextBox memberBox)
        {
            foreach (var leader in memberBox.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct())
            {
                var team = _autoSchedule.Teams.FirstOrDefault(team =>
                    team.Leader.Equals(leader, StringComparison.OrdinalIgnoreCase));
                teams.Add(team ?? new ScheduleTeam
                {
                    SourceAccount = Account,
                    SourceGuid = Guid,
                    Leader = leader
                });
            }
        }
        teams.AddRange(_autoSchedule.Teams.Where(team => !teams.Any(visible => visible.Id == team.Id)));
        var items = teams.Select(team => new FileProbe(team, team.SourceGuid == Guid)).ToArray();
        _autoScheduleSynchronizing = true;
        _autoScheduleTeam.ItemsSource = items;
        // Keeps the previous selection by Id. Otherwise it picks the first team flagged true, or
        // none.
        var selected = items.FirstOrDefault(item => item.Team.Id == selectedId)
            ?? items.FirstOrDefault(item => item is (_, true));
        _autoScheduleTeam.SelectedItem = selected;
        _autoScheduleSynchronizing = false;
        RefreshScheduleView();
    }

    private void RefreshScheduleView()
    {
        var selected = SelectedScheduleTeam;
        _autoScheduleRows.Clear();
        if (selected is not null)
        {
            foreach (var entry in _autoSchedule.Entries.Where(entry => entry.TeamId == selected.Id).OrderBy(entry => entry.Time))
            {
                _autoScheduleRows.Add(new ScheduleRow(entry, ScheduleActions));
            }
        }
        var canSchedule = selected is not null && GetTeamMembers(selected).Length > 0;
        _autoScheduleEnabled.IsEnabled = canSchedule;
        // The box shows unchecked whenever the team cannot be scheduled, whatever its stored
        // Enabled value.
        _autoScheduleEnabled.IsChecked = canSchedule ? selected?.Enabled : false;
        _autoScheduleSave.IsEnabled = canSchedule && !_autoScheduleStorageUnavailable;
        UpdateAutoScheduleClock();
        // The per-team text shows first. The select-team and need-team messages below override it.
        if (selected is not null && _autoScheduleEntryTexts.TryGetValue(selected.Id, out var stored))
        {
            _autoScheduleAttention.Text = stored;
        }
        if (selected is null)
        {
            _autoScheduleAttention.Text = Texts.ScheduleSelectTeam;
            return;
        }
        if (!canSchedule)
        {
            _autoScheduleAttention.Text = Texts.ScheduleNeedTeam;
        }
    }

    private void SaveSchedule()
    {
        try
        {
            var selected = SelectedScheduleTeam ?? throw new ArgumentException(Texts.ScheduleSelectTeam);
            if (GetTeamMembers(selected).Length == 0) { throw new ArgumentException(Texts.ScheduleNeedTeam); }
            var entry = new AutoSchedule
            {
                TeamId = selected.Id,
                Time = ScheduleTimeBox.Normalize(_autoScheduleTime.Text)
            };
            entry = entry with { Action = _autoScheduleAction.SelectedItem as string ?? string.Empty };
            // Actions that offer a mode take it from the combo. Other actions take their first
            // option that is not a none marker, or empty.
            entry = entry with { Mode = ActionUsesMode(entry.Action)
                ? _autoScheduleMode.SelectedItem as string ?? string.Empty
                : _scheduleActionOptions.TryGetValue(entry.Action, out var modes)
                    ? modes.FirstOrDefault(IsNotNoneMarker) ?? string.Empty
                    : string.Empty };
            ValidateSchedule(entry);
            // The copy gets new Teams and Entries collections, so the current book is unchanged if
            // the save fails.
            var book = _autoSchedule with { };
            // A new team is persisted together with its first entry.
            if (!_autoSchedule.Teams.Any(visible => visible.Id == selected.Id))
            {
                book = book with { Teams = [.. _autoSchedule.Teams, selected] };
            }
            book = book with { Entries = [.. _autoSchedule.Entries, entry] };
            if (SaveScheduleBook(book, true))
            {
                _autoScheduleAttention.Text = entry.Supported
                    ? Texts.ScheduleSaveSupported
                    : Texts.ScheduleSaveUnsupported;
            }
        }
        catch (Exception error)
        {
            _autoScheduleAttention.Text = error.Message;
        }
    }

    private void ValidateSchedule(AutoSchedule candidate)
    {
        candidate.Validate();
        // && binds tighter than ||. The action must be known, and if it has options, Mode must be
        // a non-placeholder option. Actions without options accept any mode.
        if (!ScheduleActions.Contains(candidate.Action)
            || _scheduleActionOptions.TryGetValue(candidate.Action, out var modes)
            && !modes.Where(IsNotPlaceholder).Contains(candidate.Mode))
        {
            throw new ArgumentException(Texts.ScheduleUnknownAction);
        }
    }

    private void SaveScheduleRow(ScheduleRow row)
    {
        // Ignores a row whose entry is no longer in the book.
        if (!_autoSchedule.Entries.Any(entry => entry.Id == row.Entry.Id)) { return; }
        try
        {
            var replacement = row.Entry with { Time = ScheduleTimeBox.Normalize(row.Time), Action = row.Action, Mode = row.Mode };
            ValidateSchedule(replacement);
            // An edit that leaves the record equal saves nothing.
            if (replacement == row.Entry) { return; }
            // The edited entry takes a fresh Id and keeps its position in the list.
            replacement = replacement with { Id = System.Guid.NewGuid().ToString(Texts.ScheduleIdFormat) };
            var book = _autoSchedule with
            {
                Entries = _autoSchedule.Entries.Select(entry => entry.Id == row.Entry.Id ? replacement : entry).ToList()
            };
            if (SaveScheduleBook(book, true))
            {
                _autoScheduleAttention.Text = Texts.ScheduleRowSaved;
            }
            else
            {
                // Reloads the rows so they show the book values again after a failed save.
                RefreshScheduleView();
            }
        }
        catch (Exception error)
        {
            RefreshScheduleView();
            _autoScheduleAttention.Text = error.Message;
        }
    }

    private void DeleteEntry(string entryId)
    {
        RemoveEntries([entryId]);
    }

    private void DeleteSelectedRows()
    {
        RemoveEntries(_autoScheduleGrid.SelectedItems.OfType<ScheduleRow>().Select(row => row.Entry.Id).ToArray());
    }

    // A character whose list or toggle was set by hand stops its schedule: the entries of the teams
    // it leads (the team leader is a character name, as CharacterFilter.IsLeader matches it) go.
    private void RemoveEntriesForLeaders(IEnumerable<CharacterRow> rows) =>
        RemoveEntries(_autoSchedule.Entries.Where(entry => _autoSchedule.Teams.Any(team => team.Id == entry.TeamId
            && rows.Any(row => row.HasCharacter && row.Name == team.Leader))).Select(entry => entry.Id).ToArray());

    private void RemoveEntries(IEnumerable<string> entryIds)
    {
        var excluded = entryIds.ToHashSet();
        // Ids are deduplicated. An empty set returns before any edit is cancelled.
        if (excluded.Count == 0) { return; }
        // Cancels the cell edit, then the row edit, so pending text is not committed into a row
        // that is being removed.
        _autoScheduleGrid.CancelEdit(DataGridEditingUnit.Cell);
        _autoScheduleGrid.CancelEdit(DataGridEditingUnit.Row);
        var remaining = _autoSchedule.Entries.Where(entry => !excluded.Contains(entry.Id)).ToList();
        var removed = _autoSchedule.Entries.Count - remaining.Count;
        if (removed > 0 && SaveScheduleBook(_autoSchedule with { Entries = remaining }, true))
        {
            _autoScheduleAttention.Text = Texts.ScheduleDeletedPrefix + removed + Texts.ScheduleDeletedSuffix;
        }
    }

    /// <summary>The window-load step: the stored book, then the team list and its rows.</summary>
    private void LoadSchedules()
    {
        RefreshAutoSchedule();
        PopulateTeamList();
    }

    /// <summary>
    /// Every 5 s and when the card shows: reloads the stored book (not in preview) and runs a
    /// schedule pass. Once the file failed to load, neither happens again, so the broken file is
    /// never overwritten and nothing runs from a book that is not the stored one.
    /// </summary>
    private void RefreshAutoSchedule()
    {
        if (!isPreview && !_autoScheduleStorageUnavailable)
        {
            try { _autoSchedule = AutoScheduleBook.Load(SchedulePath); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException or ArgumentException)
            {
                _autoScheduleStorageUnavailable = true;
                AppendLog(Texts.ScheduleLoadPrefix + error.Message);
            }
        }
        UpdateAutoScheduleClock();
        if (!_autoScheduleStorageUnavailable) _ = RunSchedulesAsync();
    }

    /// <summary>An action offers the mode box when it has more than one mode to choose from.</summary>
    private static bool ActionUsesMode(string action) => ActionModes.TryGetValue(action, out var modes) && modes.Count(mode => mode != "All") > 1;

    /// <summary>"All" is the placeholder mode that is never offered (ScheduleRow.Modes).</summary>
    private bool IsNotPlaceholder(string mode) => DelegateCache.Instance.IsNotPlaceholderText(mode);

    private bool IsNotNoneMarker(string mode) => IsNotPlaceholder(mode) && mode.Length > 0 && mode != StringTable.None();

    /// <summary>
    /// Saves and adopts the book (in preview it is only validated and kept). A book that failed to
    /// load is never saved over. With show the view is refreshed, and a failure is shown on the
    /// card; otherwise it is logged.
    /// </summary>
    private bool SaveScheduleBook(AutoScheduleBook book, bool show)
    {
        try
        {
            if (_autoScheduleStorageUnavailable) throw new IOException(Texts.ScheduleUnavailable);
            if (isPreview) book.Validate(); else book.Save(SchedulePath);
            _autoSchedule = book;
            if (show) RefreshScheduleView();
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
        {
            if (show) _autoScheduleAttention.Text = error.Message; else AppendLog(StringTable.ScheduleErrorPrefix() + error.Message);
            return false;
        }
    }

    /// <summary>The clock line, and which rows of the selected team are current, past, running or paused.</summary>
    private void UpdateAutoScheduleClock()
    {
        if (_autoScheduleRunStatus is null) return;
        var now = DateTime.Now;
        var team = SelectedScheduleTeam;
        var window = team is null ? null : DailySchedule.Current(_autoSchedule.Entries.Where(entry => entry.TeamId == team.Id), now);
        var run = window is null ? null : _autoSchedule.Progress(window);
        foreach (var row in _autoScheduleRows)
        {
            row.Current = window?.Entry.Id == row.Entry.Id;
            row.Past = !row.Current && string.CompareOrdinal(row.Entry.Time, now.ToString("HH:mm")) <= 0;
            row.IsRunning = row.Current && run is { Completed: false, Skipped: false };
            row.IsPaused = team?.Enabled == false;
        }
        _autoScheduleRunStatus.Text = now.ToString("HH:mm:ss") + (window is null ? "" : $"  {window.Entry.Activity} {window.Start:HH:mm}-{window.End:HH:mm}");
        ((FrameworkElement)_autoScheduleRunStatus.Parent).Visibility = Visibility.Visible;
    }

    /// <summary>The action combo changed: the mode box shows for actions with modes and offers them.</summary>
    private void UpdateAutoScheduleActionControls()
    {
        var action = _autoScheduleAction.SelectedItem as string ?? string.Empty;
        _autoScheduleMode.ItemsSource = ActionModes.TryGetValue(action, out var modes) ? modes.Where(IsNotPlaceholder).ToArray() : [];
        _autoScheduleMode.SelectedIndex = _autoScheduleMode.Items.Count > 0 ? 0 : -1;
        _autoScheduleMode.Visibility = ActionUsesMode(action) ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AutoScheduleGridPreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
    {
        if (e.Row.Item is ScheduleRow row) row.IsEditing = true;
    }

    /// <summary>
    /// A committed cell is saved once the grid has written it into the row: the row edit is
    /// committed first, then SaveScheduleRow validates and stores it. Delete stays off meanwhile.
    /// </summary>
    private void AutoScheduleGridCellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.Row.Item is not ScheduleRow row) return;
        row.IsEditing = false;
        if (e.EditAction != DataGridEditAction.Commit) return;
        Dispatcher.BeginInvoke(() =>
        {
            _autoScheduleGridUpdating = true;
            try { _autoScheduleGrid.CommitEdit(DataGridEditingUnit.Row, true); SaveScheduleRow(row); }
            finally { _autoScheduleGridUpdating = false; }
        }, DispatcherPriority.Background);
    }

    /// <summary>Delete removes the selected entries unless a cell is being edited.</summary>
    private void AutoScheduleGridPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Delete || _autoScheduleRows.Any(row => row.IsEditing)) return;
        DeleteSelectedRows();
        e.Handled = true;
    }

    /// <summary>The team is still enabled in the book and its entries still give this window now.</summary>
    private bool IsTeamScheduleCurrent(ScheduleTeam team, ScheduleWindow window)
    {
        var closure = new ScheduleTeamClosure { Team = team };
        return scheduleStore.Teams.Any(closure.MatchesEnabledTeam)
            && DailySchedule.Same(DailySchedule.Current(scheduleStore.Entries.Where(closure.BelongsToTeam), DateTime.Now)!, window);
    }

    /// <summary>Team id, entry id and window start; TeamFilter.StartsWithTeamId matches keys by the first part.</summary>
    private static string BuildScheduleKey(ScheduleWindow window) =>
        string.Join(StringTable.TeamKeySeparator(), window.Entry.TeamId, window.Entry.Id, window.Start.Ticks);

    /// <summary>Stores the run's progress in the book; a failed save ends the pass.</summary>
    private bool SaveRunProgress(ScheduleRun run) => SaveScheduleBook(scheduleStore.WithRun(run), false);

    /// <summary>The team's latest status; the card shows it for the selected team.</summary>
    private void StoreTeamStatus(ScheduleTeam team, string status)
    {
        _autoScheduleEntryTexts[team.Id] = status;
        if (SelectedScheduleTeam?.Id == team.Id) _autoScheduleEntryStatus.Text = status;
    }

    /// <summary>
    /// A dungeon needs the whole team: every member online and ready, the leader among them. Then
    /// each ready member whose auto is off is started; the team is done once every member runs auto.
    /// </summary>
    private async Task<(bool Done, string Status)> TryStartTeamAsync(ScheduleTeam team, ScheduleWindow window)
    {
        var members = new CharacterFilter { Team = team, Members = GetTeamMembers(team), Owner = this };
        if (members.Members.Length == 0) return (false, StringTable.NoTeamMembersText());
        if (!Rows.Any(members.IsLeader) || Rows.Count(members.IsReadyMember) < members.Members.Length) return (false, StringTable.WaitingForMembersText());
        if (Rows.Where(members.IsReadyMember).Any(IsBlockedRow)) return (false, StringTable.MemberBusyText());
        foreach (var row in Rows.Where(members.IsReadyAutoMember).ToArray())
        {
            if (!IsTeamScheduleCurrent(team, window)) break;
            if (OwnsRow(row) && CanControlRow(row)) await StartAutoAsync(row, false);
        }
        return Rows.Where(members.IsReadyMember).All(row => row.AutoEnabled && row.Snapshot.Running)
            ? (true, StringTable.StartedPrefix() + team.Leader)
            : (false, StringTable.StartFailedPrefix() + team.Leader + StringTable.StartFailedSuffix());
    }

    /// <summary>A member restarting, held by the automation rules or busy with a thief run keeps the team waiting.</summary>
    private bool IsBlockedRow(CharacterRow row) => restartingPids.Contains(row.Pid) || row.SchedulePaused || row.ThiefBusy;
}
