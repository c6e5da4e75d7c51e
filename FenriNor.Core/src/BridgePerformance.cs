/*
 * Immutable record of four double values and the integer CatalogBuilds.
 */
namespace FenriNor.Core;

public sealed record BridgePerformance(
    double ReadUs,
    double CatalogUs,
    int CatalogBuilds,
    double TickUs,
    double HotbarUs);
