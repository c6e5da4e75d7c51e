namespace FenriNor.Core;

/// <summary>
/// The client side of the active mission directive, as the mission heartbeat reports it: whether the
/// NPC dialog is open and the teleport completed, and the tip-channel lines the game printed since
/// the directive began (its Rules.Done texts are looked for there).
/// </summary>
public sealed class ClientMissionExecutor
{
    private readonly List<string> tips = [];

    public bool NpcReady { get; set; }
    public bool Arrived { get; set; }
    /// <summary>The newest 32 tip lines, oldest first.</summary>
    public IReadOnlyList<string> Tips => tips;

    /// <summary>Blank lines are skipped; past 32 lines the oldest is dropped.</summary>
    public void NoteTip(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        if (tips.Count == 32) tips.RemoveAt(0);
        tips.Add(text.Trim());
    }

    /// <summary>A new directive starts with nothing seen.</summary>
    public void Reset()
    {
        NpcReady = Arrived = false;
        tips.Clear();
    }
}
