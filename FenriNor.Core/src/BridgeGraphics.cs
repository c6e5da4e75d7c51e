/*
 * Immutable record of an int array and a flag; its equality compares the array by reference.
 */
namespace FenriNor.Core;

public sealed record BridgeGraphics(int[] Values, bool RestartRequired);
