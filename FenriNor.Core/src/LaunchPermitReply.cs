/*
 * Immutable server reply carrying a launch permit token, client policy and timestamps.
 */
namespace FenriNor.Core;

public sealed record LaunchPermitReply(
    string SlotId,
    string Permit,
    ClientPolicy Policy,
    long ExpiresAt,
    long ServerTime);
