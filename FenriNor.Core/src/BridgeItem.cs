namespace FenriNor.Core;

/// <summary>
/// A bag item. Key is the item's hex key; Words is the four-word passcode of growth items.
/// </summary>
public sealed record BridgeItem(int Slot, int Id, int Count, string Key, uint[]? Words);
