/*
 * Turns an action into a bridge request only when the snapshot's bridge state exists, validates,
 * is fresh and advertises the needed capability. The payload lists a leading 1, epoch, sequence,
 * deadline, scene, bridge instance, operation code and the four action fields, then the lowercase
 * key.
 */
namespace FenriNor.Core;

public sealed record BridgeRequest(string Id, string Guid, long Epoch, long Sequence, long Deadline, string Payload)
{
    public static BridgeRequest Create(GameSnapshot state, BridgeAction action, long sequence, long now, string? id = null)
    {
        var bridge = state.Bridge ?? throw new InvalidOperationException("Official Bridge has not written state");
        bridge.Validate();
        // State dated after now, or more than 1800 behind it, is refused.
        if (now < bridge.Time || now - bridge.Time > 1800) throw new InvalidOperationException("Official Bridge state is stale");
        if (!bridge.Supports(action.Capability)) throw new InvalidOperationException("official Bridge capability " + action.Capability + " is unavailable");
        // 9007199254740991 is 2^53−1. Each sequence must exceed the bridge's recorded one, and any
        // negative field, such as a coordinate, is rejected.
        if (sequence <= bridge.Sequence || sequence > 9007199254740991 || action.Key.Length is < 1 or > 512 || action.Key.Any(static b => !Uri.IsHexDigit(b)) || new long[] { action.Primary, action.Secondary, action.Tertiary, action.Quaternary }.Any(static v => v is < 0 or > 9007199254740991)) throw new ArgumentException("Bridge request fields");
        var identifier = id ?? System.Guid.NewGuid().ToString("N");
        if (identifier.Length != 32 || identifier.Any(static b => !Uri.IsHexDigit(b))) throw new ArgumentException("Bridge request id must be 32 hexadecimal characters");
        var deadline = now + 1800;
        var numbers = new long[] { 1, bridge.Epoch, sequence, deadline, state.Scene, bridge.Instance, (int)action.Operation, action.Primary, action.Secondary, action.Tertiary, action.Quaternary };
        return new(identifier, state.Guid, bridge.Epoch, sequence, deadline, string.Join(",", numbers.Select(static value => value.ToString(System.Globalization.CultureInfo.InvariantCulture))) + "," + action.Key.ToLowerInvariant());
    }
}

public sealed record BuffEffect(int[] Effects, int DurationMs);
