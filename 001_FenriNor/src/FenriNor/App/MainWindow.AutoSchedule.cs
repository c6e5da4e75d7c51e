using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FenriNor.Core;

namespace FenriNor.App;

public partial class MainWindow
{
    /// <summary>
    /// Prefers the live text of the Members and Passwords boxes so unsaved edits count. Without
    /// those boxes it falls back to the stored draft, or to an empty dictionary when isPremium is
    /// set, which gives every team no members.
    /// </summary>
    private Dictionary<string, string> LoadDraftFields(ScheduleTeam team)
    {
        if (controlsByKey.TryGetValue(MainControlKind.Members, out var membersControl)
            && membersControl is TextBox members
            && controlsByKey.TryGetValue(MainControlKind.Passwords, out var pairsControl)
            && pairsControl is TextBox pairs)
        {
            return new Dictionary<string, string>
            {
                [MainControlKind.Members] = members.Text,
                [MainControlKind.Passwords] = pairs.Text
            };
        }
        return !isPremium
            ? DraftStore.LoadDraftSettings(Account, Guid)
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
        var pairs = draft.GetValueOrDefault(MainControlKind.Passwords, string.Empty)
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
        _autoScheduleEnabled.IsEnabled = true;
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
            // Detached helper actions take the mode from the combo. Other actions take their first
            // option that is not a none marker, or empty.
            entry = entry with { Mode = IsDetachedHelperAction(entry.Action)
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

    private void DeleteLeader(string entryId)
    {
        RemoveEntriesForLeaders(new Bootstrap.SingleItemList<string>(entryId));
    }

    private void DeleteSelectedRows()
    {
        RemoveEntriesForLeaders(_autoScheduleGrid.SelectedItems.OfType<ScheduleRow>().Select(row => row.Entry.Id).ToArray());
    }

    // The rows stand for the teams they lead (the team's source account and guid); their entries go.
    private void RemoveEntriesForLeaders(IEnumerable<CharacterRow> rows) =>
        RemoveEntriesForLeaders(_autoSchedule.Entries.Where(entry => _autoSchedule.Teams.Any(team => team.Id == entry.TeamId
            && rows.Any(row => row.Account == team.SourceAccount && row.Guid == team.SourceGuid))).Select(entry => entry.Id).ToArray());

    private void RemoveEntriesForLeaders(IEnumerable<string> entryIds)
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
}
