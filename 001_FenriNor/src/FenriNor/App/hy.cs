using FenriNor.Core;

namespace FenriNor.App;

/// <summary>
/// The memory trim of one roster pass. It is the trim GameWindows.MaintainMemoryAsync already does
/// (one hidden background client among the pids, only while trimming is on), so it calls that; the
/// one shared GameWindows keeps its trim planner across passes.
/// </summary>
#pragma warning disable CS8981 // the lower-case name is the one MainWindow.LoginAndSync.cs calls
internal sealed class hy(string clientRoot, bool trimGameMemory)
{
    private static readonly GameWindows Windows = new();

    public GameMemoryResult Sm(IEnumerable<int> pids) =>
        Windows.MaintainMemoryAsync(clientRoot, pids, trimGameMemory).GetAwaiter().GetResult();
}
