/*
 * Groups an account, realm and release with a launch permit reply and its verified permit into one
 * immutable value.
 */
using System.Buffers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// Being a positional record, equality compares all five components using each component's own
/// Equals.
/// </summary>
public sealed record LaunchAuthorization(
    string Account,
    string Realm,
    string Release,
    LaunchPermitReply Reply,
    VerifiedPermit Verified);
