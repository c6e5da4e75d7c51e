namespace FenriNor.Core;

/// <summary>A thief-room member; NameHex is the lower-case hex of the UTF-8 name.</summary>
public sealed record ThiefMember(string Id, string NameHex, bool Flag1, bool Flag2, bool Flag3, double Value);
