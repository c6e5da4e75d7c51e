/*
 * Holds one client attestation as an immutable record: version, nonce, identity fields, a sequence
 * number and a proof string.
 */
using System.Security.Cryptography;

namespace FenriNor.Core;

/// <summary>
/// As a record, two attestations are equal only when every field matches, Proof included.
/// </summary>
public sealed record ClientAttestation(
    int Version,
    string Nonce,
    string Realm,
    string Release,
    string SlotId,
    string AppInstanceId,
    string MachineId,
    string ProcessKey,
    string Account,
    string Guid,
    string ClientSession,
    long Sequence,
    string Proof);
