namespace FenriNor.Core;

/// <summary>
/// Snapshot of the running clients, written by SupportDiagnostics.SaveClients as
/// bridge-session.json and exported, sanitized, in the support bundle.
/// </summary>
public sealed record SupportRuntimeState(DateTimeOffset SavedAt, List<SupportClientState> Clients);
