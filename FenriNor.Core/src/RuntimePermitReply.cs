namespace FenriNor.Core;

/// <summary>Reply of a runtime permit (lease) call.</summary>
public sealed record RuntimePermitReply(string LeaseId, int Generation, ClientPolicy? Policy);
