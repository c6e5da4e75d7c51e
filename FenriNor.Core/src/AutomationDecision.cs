namespace FenriNor.Core;

/// <summary>
/// What the automation rules allow for a row: Stop ends the run, Allowed false pauses it until the
/// rules allow it again; Reason is shown as the row's note.
/// </summary>
public sealed record AutomationDecision(bool Stop, bool Allowed, string Reason);
