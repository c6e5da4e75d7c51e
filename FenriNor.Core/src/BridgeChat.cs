/*
 * Immutable record pairing a Seq value with an array of BridgeChatRow entries.
 */
namespace FenriNor.Core;

public sealed record BridgeChat(long Seq, BridgeChatRow[] Rows);
