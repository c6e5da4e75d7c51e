/*
 * Immutable positional record; when omitted, Amkim and Longvan default to false and GemAmkim to
 * null.
 */
namespace FenriNor.Core;

public sealed record BridgeBagGem(
    int Slot,
    int Id,
    bool Gem,
    int Level,
    int Point,
    int Holes,
    int[] GemIds,
    int[] Carve,
    bool Amkim = false,
    bool Longvan = false,
    bool[]? GemAmkim = null);
