using System.Diagnostics;
using System.Runtime.InteropServices;
using FenriNor.Core;

namespace FenriNor.App;

/// <summary>Gives input activation back to a game window once the app releases it.</summary>
internal static class GameActivationFilter
{
    /// <summary>
    /// Brings the target window to the foreground, but only while it still belongs to the same
    /// launch: same pid and the same process start time.
    /// </summary>
    public static void ActivateReleased(GameInputTarget target)
    {
        if (!IsWindow(target.Window) || GetWindowThreadProcessId(target.Window, out var owner) == 0 || owner != target.Pid) return;
        try
        {
            using var process = Process.GetProcessById(target.Pid);
            if (process.StartTime.ToUniversalTime().ToFileTimeUtc() != target.StartedFileTimeUtc) return;
        }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception) { return; }
        SetForegroundWindow(target.Window);
    }

    [DllImport("user32.dll")] private static extern bool IsWindow(nint window);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(nint window, out int processId);
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint window);
}
