/*
 * Immutable record pairing a status string with an optional action, which defaults to null.
 */
namespace FenriNor.Core;

public sealed record PlayDecision(string Status, BridgeAction? Action = null);
