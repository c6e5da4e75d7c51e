/*
 * Immutable record of the integers Id and Template plus the doubles X and Z.
 */
namespace FenriNor.Core;

public sealed record BridgeChest(int Id, int Template, double X, double Z);
