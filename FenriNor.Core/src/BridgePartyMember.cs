namespace FenriNor.Core;

/// <summary>A party member as the bridge reports it.</summary>
public sealed record BridgePartyMember(string Guid, string Name, string NameHex, int Slot, int Level, int Life, int MaxLife, bool Kin);
