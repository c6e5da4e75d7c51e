/*
 * Immutable record pairing a release and realm key with a changed flag and a message, compared by
 * value.
 */
namespace FenriNor.Core;

public sealed record ClientInstallResult(
    string Release,
    string RealmKey,
    bool Changed,
    string Message);
