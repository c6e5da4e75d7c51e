namespace FenriNor.Core;

/// <summary>
/// The two graphics profiles of the perf and quality buttons. The bridge reports the client's
/// graphics options as numbers: all off (0) is the performance profile, all on the quality one,
/// anything else neither (0).
/// </summary>
public static class GraphicsProfiles
{
    public const int Performance = 1, Quality = 2;

    public static BridgeAction Apply(int profile) => new(BridgeOperation.Graphics, profile);

    public static int Classify(BridgeGraphics? graphics) => graphics?.Values is not { Length: > 0 } values ? 0
        : values.All(value => value == 0) ? Performance : values.All(value => value > 0) ? Quality : 0;
}
