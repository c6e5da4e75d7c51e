/*
 * Immutable record holding a Seq, a Time and a string array Args.
 */
namespace FenriNor.Core;

public sealed record BridgeChatRow(long Seq, long Time, string[] Args);
