namespace FenriNor.Core;

/// <summary>A character's profile as stored on the server, with its revision.</summary>
public sealed record CloudProfile(string CharacterGuid, int Revision, AutoProfile Profile);
