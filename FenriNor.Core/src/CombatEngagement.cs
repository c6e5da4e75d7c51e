namespace FenriNor.Core;

/// <summary>Reliable attack + backswing model. Attack requests are retried only after observed
/// target/position stall; a successful swing is refreshed from observed logic/server facts.</summary>
/// <remarks>Pure value-in/value-out bookkeeping; the caller owns input ordering and lifetime.</remarks>
public sealed class CombatEngagement
{
    /// <summary>Generous stall window: only a stall SHOULD cost an input.</summary>
    public const int RetryAfterMs = 2000;

    public int TargetId { get; private set; } = -1;
    public bool Moving { get; private set; }
    public bool Attacking { get; private set; }

    private int _lastInstance = -1;
    private int _primaryOrder;
    /// <summary>
    /// Both clocks share the units of now. With a press at 1000 and no progress or attack seen,
    /// NeedsPrimary is true again at 3000.
    /// </summary>
    private long _engageTime, _retryTime;
    private double _px, _pz, _ph;
    private bool _hasIssued;
    public bool HasIssued => _hasIssued;

    public void Reset()
    {
        TargetId = -1;
        _lastInstance = -1;
        _primaryOrder = 0;
        _hasIssued = false; Moving = Attacking = false;
        _engageTime = _retryTime = 0;
    }

    /// <param name="primary">Server's NPC primary-action id (Property+28). Move orders carry their
    /// own unique SubType so the detector can see through them; the attack order can't be
    /// correlated the same way, so <see cref="PrimaryIssued"/> marks the uncertain window instead.</param>
    public void Observe(GameSnapshot state, BridgeObject target, int primary, long now)
    {
        var bridge = state.Bridge;
        // A zero or negative primary never starts a new engagement; only a change between two
        // positive ids does.
        if (TargetId != target.Id || _lastInstance != bridge.Instance
            || (primary > 0 && _primaryOrder > 0 && primary != _primaryOrder))
        {
            // A negative primary is stored as 0, meaning no id known yet.
            TargetId = target.Id; _lastInstance = bridge.Instance; _primaryOrder = Math.Max(0, primary);
            _hasIssued = false; _engageTime = now; _retryTime = 0;
            _px = state.X; _pz = state.Z; _ph = target.Hp;
        }
        else
        {
            var dx = state.X - _px; var dz = state.Z - _pz;
            // 0.04 is a squared distance, so moving at least 0.2 units counts as progress.
            if (dx * dx + dz * dz >= 0.04) { _engageTime = now; _px = state.X; _pz = state.Z; }
            // Only a drop in HP counts as progress. The baseline follows healing too, so a later
            // drop is measured from the healed value.
            if (target.Hp < _ph - 0.0001) _engageTime = now;
            _ph = target.Hp;
            if (primary > 0) _primaryOrder = primary;
        }
        Moving = bridge.Logic == 2;
        Attacking = bridge.Target == target.Id
            && bridge.Logic is >= 5 and <= 8; // seek/melee/ranged/repress statuses
        // While an attack is observed the stall clock stays at now, which keeps NeedsPrimary false
        // after the first press.
        if (Attacking) _engageTime = now;
    }

    /// <summary>True when <paramref name="now"/> is past the soft first-attempt window (covers
    /// latency) or an in-flight attempt has genuinely stalled. The reissue window is keyed off the
    /// last keypress rather than off refusal classification — the two were always one state.</summary>
    public bool NeedsPrimary(long now) =>
        !_hasIssued
        || (!Attacking && now - _engageTime >= RetryAfterMs && now - _retryTime >= RetryAfterMs);

    /// <summary>Stamps the reissue window and restarts the stall clock <see cref="_engageTime"/>
    /// at the moment of the press.</summary>
    public void PrimaryIssued(long now) { _hasIssued = true; _retryTime = now; _engageTime = now; }
}
