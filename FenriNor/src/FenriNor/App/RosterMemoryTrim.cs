using FenriNor.Core;

namespace FenriNor.App;

/// <summary>
/// The memory trim of one roster pass. It is the trim GameWindows.MaintainMemoryAsync already does
/// (one hidden background client among the pids, only while trimming is on), so it calls that on the
/// window's GameWindows, which holds the gate, the hidden windows and the trim planner across passes.
/// </summary>
internal sealed class RosterMemoryTrim(GameWindows windows, string clientRoot, bool trimGameMemory)
{
    public GameMemoryResult Trim(IEnumerable<int> pids) =>
        windows.MaintainMemoryAsync(clientRoot, pids, trimGameMemory).GetAwaiter().GetResult();
}
