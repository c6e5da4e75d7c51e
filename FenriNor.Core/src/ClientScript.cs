namespace FenriNor.Core;

/// <summary>One replaceable script file inside a client archive.</summary>
/// <remarks>
/// Named fields rather than a tuple keep the digests from being mixed up at a
/// call site.
/// </remarks>
/// <param name="Name">The entry name inside the archive.</param>
/// <param name="Hash1">First of the two 32-bit hashes the format indexes it by.</param>
/// <param name="Hash2">The second.</param>
/// <param name="BeforeSha256">SHA-256 of the entry as shipped (lowercase hex).</param>
/// <param name="AfterSha256">SHA-256 of the entry once patched (lowercase hex).</param>
/// <param name="Payload">The file whose bytes become the entry.</param>
public sealed record ClientScript(string Name,
    uint Hash1, uint Hash2,
    string BeforeSha256, string AfterSha256,
    string Payload);
