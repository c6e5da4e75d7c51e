/*
 * Finds, hides, shows, renames and memory-trims the main windows of game client processes that
 * Attach has checked against a client root folder, an optional marker file and the expected
 * executable path. Handle picks a process's main window by scoring its top-level windows. It
 * prefers a handle remembered in _originals while that launch is still running. HideAsync saves
 * each window's placement in _originals before minimizing and hiding it, ShowAsync restores from
 * that record, and RestoreTaskbarAsync brings any remembered window back as a minimized window.
 * The changing calls and MaintainMemoryAsync go through _gate one at a time, and each show or hide
 * sends a ShowWindowAsync request and then polls until the expected state appears or two seconds
 * pass.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using App.Codes;
using App.Text;
using Microsoft.Win32.SafeHandles;

namespace FenriNor.Core;

/// <summary>win32 visibility owner for FenriNor-launched child clients.</summary>
public sealed class GameWindows
{
    /// <summary>
    /// Keyed by pid, each record holds the root, start ticks, handle and placement captured by
    /// HideAsync. The start ticks stop a reused pid from matching an older record. Entries are
    /// removed by ShowAsync, by RestoreTaskbarAsync and when a hide fails.
    /// </summary>
    private readonly ConcurrentDictionary<int, WindowRecord> _originals = new();
    /// <summary>
    /// Single-slot gate that serializes HideAsync, ShowAsync, RestoreTaskbarAsync and
    /// MaintainMemoryAsync. SetCaption, Read and InputTargets never take it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly TrimPlanner _trimPlanner;
    private readonly Func<double> _availableMemory;
    /// <summary>
    /// Desktop to enumerate. When it is 0, Handle uses EnumWindows instead of EnumDesktopWindows.
    /// </summary>
    private readonly nint _desktop;

    public GameWindows() : this(0) { }

    /// <summary>
    /// The clock feeds the trim planner, and availableMemory replaces the GlobalMemoryStatusEx
    /// percentage when supplied.
    /// </summary>
    internal GameWindows(nint desktop, TimeProvider? clock = null, Func<double>? availableMemory = null)
    {
        _desktop = desktop;
        _trimPlanner = new TrimPlanner(clock ?? TimeProvider.System);
        _availableMemory = availableMemory ?? AvailableMemoryPercent;
    }

    /// <summary>Sets the caption of a verified client window when it differs from the current one.</summary>
    public bool SetCaption(string clientRoot, int pid, string caption)
    {
        // Blank captions and captions over 120 characters are refused before any process is
        // attached.
        if (string.IsNullOrWhiteSpace(caption) || caption.Length > 120) return false;
        using var process = Attach(clientRoot, pid);
        var window = Handle(process);
        if (window == 0) return false;
        var current = new StringBuilder(256);
        _ = GetWindowTextW(window, current, current.Capacity);
        // Returns false when the title already matches, so true means the text was actually
        // changed.
        return current.ToString() != caption && SetWindowTextW(window, caption);
    }

    public GameWindowState? Read(string clientRoot, int pid)
    {
        using var process = Attach(clientRoot, pid);
        var window = Handle(process);
        // Returns null when no window is found, where the hide and show paths throw instead.
        // Attach can still throw for an unverified client.
        return window == 0 ? null : State(pid, window);
    }

    /// <summary>Collects the visible, non-minimized windows of verified clients as input targets.</summary>
    public GameInputTarget[] InputTargets(string clientRoot, IEnumerable<int> pids)
    {
        var targets = new List<GameInputTarget>();
        // Duplicate pids are collapsed, so each client gives at most one target.
        foreach (var pid in pids.Distinct())
        {
            // A client that fails verification, has exited or denies access is skipped instead of
            // failing the whole batch.
            try
            {
                using var process = Attach(clientRoot, pid);
                var window = Handle(process);
                // Hidden or minimized windows are not offered as input targets.
                if (window == 0 || !IsWindowVisible(window) || IsIconic(window)) continue;
                // The third value is the process start time as a UTC FILETIME, the same form
                // TrimWorkingSet compares with GetProcessTimes.
                targets.Add(new(window, pid,
                    process.StartTime.ToUniversalTime().ToFileTimeUtc()));
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException
                or Win32Exception or IOException) { }
        }
        return targets.ToArray();
    }

    /// <summary>Minimizes and hides a verified client window, remembering its placement.</summary>
    public async Task<GameWindowState?> HideAsync(
        string clientRoot,
        int pid,
        CancellationToken ct = default)
    {
        // Cancellation is honoured only while waiting for the gate. Once the gate is entered, the
        // finally always releases it.
        await _gate.WaitAsync(ct)
            .ConfigureAwait(false);
        try
        {
            using var process = Attach(clientRoot, pid);
            var handle = RequireHandle(process);
            // A window that is already hidden returns its state without overwriting a remembered
            // placement.
            if (!IsWindowVisible(handle)) return State(pid, handle);
            // The placement is captured before any change, so ShowAsync can restore size, position
            // and the restore-to-maximized flag.
            var placement = Placement(handle);
            var original = new WindowRecord(
                Path.GetFullPath(clientRoot),
                StartedTicks(process),
                handle,
                placement);
            // Stored before signaling, so Handle returns this exact handle during the waits, even
            // after the window stops being visible and would score lower.
            _originals[pid] = original;
            try
            {
                // An already minimized window goes straight to hiding. Otherwise it is minimized
                // without activation, and the code waits until IsIconic reports it.
                if (!IsIconic(handle))
                {
                    Signal(
                        process,
                        handle,
                        swShowMinNoActive);
                    await WaitAsync(
                        process,
                        handle,
                        () => IsIconic(handle),
                        ct)
                        .ConfigureAwait(false);
                }
                Signal(
                    process,
                    handle,
                    swHide);
                // Each wait polls for up to two seconds. A timeout, a closed window or a
                // cancellation throws into the catch below.
                await WaitAsync(
                    process,
                    handle,
                    () => !IsWindowVisible(
                        handle),
                    ct).ConfigureAwait(false);
                return State(pid, handle);
            }
            catch (Exception)
            {
                // On failure or cancellation, bring the window back as a
                // minimized window before forgetting its placement.
                if (IsAlive(process, handle))
                {
                    Signal(
                        process,
                        handle,
                        swShowMinNoActive);
                    // The recovery wait takes no token, so a cancelled hide still waits for the
                    // window to become visible again.
                    await WaitAsync(
                        process,
                        handle,
                        () => IsWindowVisible(
                            handle),
                        CancellationToken.None).ConfigureAwait(false);
                }
                // Dropping the record makes a later ShowAsync read the live placement instead.
                _originals.TryRemove(pid, out _);
                throw;
            }
        }
        finally { _ = _gate.Release(); }
    }

    /// <summary>Shows a client window again, using its remembered placement when it belongs to the same launch.</summary>
    public async Task<GameWindowState?> ShowAsync(
        string clientRoot,
        int pid,
        bool activate = true,
        CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct)
            .ConfigureAwait(false);
        try
        {
            using var process = Attach(clientRoot, pid);
            var window = RequireHandle(process);

            // The saved placement is used only when both the start ticks and the handle match. A
            // relaunched client on a reused pid falls back to its current placement.
            var placement = _originals.TryGetValue(pid, out var saved) &&
                saved.Started == StartedTicks(process) &&
                saved.Handle == window ? saved.Placement : Placement(window);
            // Asks SetWindowPlacement to act asynchronously, so the call is not held up by the
            // client's window thread.
            placement.Flags |= wpfAsyncWindowPlacement;
            // ShowCmd is forced to maximized or normal, so a placement captured while minimized
            // still reopens visibly. The restore-to-maximized flag keeps a window that was
            // maximized before being minimized. Without activation the placement takes the
            // matching no-activate command instead.
            placement.ShowCmd = (uint)(placement.ShowCmd == swShowMaximized ||
                (placement.Flags & wpfRestoreToMaximized) != 0
                ? swShowMaximized : swShowNormal);
            var maximized = placement.ShowCmd == swShowMaximized;
            // Without activation, a maximized window that is not currently minimized gets swShowNa
            // and keeps its state. Every other case gets swShowNoActivate.
            if (!activate) placement.ShowCmd = (uint)(maximized && !IsIconic(window) ? swShowNa : swShowNoActivate);
            // Re-checks that the handle still belongs to the process just before the placement
            // call.
            VerifyWindow(process, window);
            if (!SetWindowPlacement(window, ref placement))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // A separate ShowWindowAsync command, chosen from maximized and activate, makes sure
            // the window is shown. For example, activate false with maximized true sends swShowNa.
            Signal(process, window, maximized
                ? activate ? swShowMaximized : swShowNa
                : activate ? swShowNormal : swShowNoActivate);
            // Succeeds only once the window is both visible and not minimized.
            await WaitAsync(
                process,
                window,
                () => IsWindowVisible(
                    window) && !IsIconic(window),
                ct).ConfigureAwait(false);
            // The record is forgotten only after success. On a timeout it stays, so a retry can
            // still use the saved placement.
            _ = _originals.TryRemove(pid, out _);
            // Asks for the foreground only when activating and while the window still belongs to
            // the process.
            if (activate && IsAlive(process, window)) _ = SetForegroundWindow(window);
            return State(pid, window);
        }
        finally { _ = _gate.Release(); }
    }

    /// <summary>Brings remembered hidden windows of still-running launches back as minimized windows and forgets them.</summary>
    public async Task<IReadOnlyList<string>> RestoreTaskbarAsync()
    {
        var failures = new List<string>();
        // Takes no token, so the pass always finishes for every remembered entry.
        await _gate.WaitAsync()
            .ConfigureAwait(false);
        try
        {
            // Loops over a snapshot because entries are removed inside the loop.
            foreach (var pair in _originals.ToArray())
            {
                (var pid, var original) = pair;
                try
                {
                    using var process = Attach(original.Root, pid);
                    // Only the same launch with its recorded handle still alive is touched. A
                    // reused pid or a closed window is simply forgotten.
                    if (StartedTicks(process) ==
                        original.Started && IsAlive(process, original.Handle))
                    {
                        // A window that is already visible is left alone. The continue still runs
                        // the finally, so its record is removed.
                        if (IsWindowVisible(original.Handle))
                            continue;
                        Signal(
                            process,
                            original.Handle,
                            swShowMinNoActive);
                        await WaitAsync(
                            process,
                            original.Handle,
                            () =>
                                IsWindowVisible(
                                    original
                                        .Handle) &&
                                IsIconic(original.Handle),
                            CancellationToken.None)
                            .ConfigureAwait(false);
                    }
                }
                catch (ArgumentException) { /* client has exited: nothing to restore. */ }
                catch (Exception ex)
                {
                    // The message is built from table strings around the pid and the exception
                    // message. The remaining entries are still processed.
                    failures.Add($"{StringTable.jS()}{pid}{StringTable.Fm()}{ex.Message}");
                }
                finally
                {
                    // Each visited entry is removed whether it was restored, skipped or failed.
                    // Because the gate blocks HideAsync, nothing new is added during the pass.
                    _ = _originals.TryRemove(pid, out _);
                }
            }
            return failures;
        }
        finally { _ = _gate.Release(); }
    }

    private static Process Attach(string clientRoot, int pid)
    {
        // A non-positive pid or a blank root throws ArgumentException. Callers treat that as an
        // exited or skippable client.
        if (pid <= 0 || string.IsNullOrWhiteSpace(clientRoot))
            throw new ArgumentException(StringTable.ir());
        // The trailing separator is trimmed so the prefix checks and the combined paths agree.
        var root = Path.GetFullPath(clientRoot).TrimEnd(Path.DirectorySeparatorChar);
        // Roots starting with either table prefix are refused. The first check ignores case and
        // the second is ordinal.
        if (root.StartsWith(StringTable.Et(), StringComparison.OrdinalIgnoreCase) ||
            root.StartsWith(StringTable.iS(), StringComparison.Ordinal)) throw new InvalidOperationException(StringTable.@is());
        // Walks from the client subfolder up through every parent to the drive root, and aborts if
        // any level is a reparse point.
        for (var candidate = new DirectoryInfo(Path.Combine(root, StringTable.Er())); candidate != null;
            candidate = candidate.Parent)
        {
            if ((candidate.Attributes & FileAttributes.ReparsePoint) != 0) throw new IOException(StringTable.iT());
        }
        // The marker file is optional. When present, its host property must equal the expected
        // table value, and a true value under the second property refuses the client.
        var marker = Path.Combine(root, StringTable.EU());
        if (File.Exists(marker))
        {
            // Malformed JSON throws JsonException, which is not among the exception types that
            // InputTargets and MaintainMemoryAsync skip.
            using var json = JsonDocument.Parse(File.ReadAllText(marker));
            if (!json.RootElement.TryGetProperty(StringTable.Eu(), out var host) ||
                host.GetString() != StringTable.EV())
                throw new InvalidOperationException(StringTable.gb());
            if (json.RootElement.TryGetProperty(StringTable.Iz(), out var restored) &&
                restored.ValueKind == JsonValueKind.True) throw new IOException(StringTable.it());
        }
        // Throws ArgumentException when no process with this pid is running.
        var process = Process.GetProcessById(pid);
        try
        {
            // The main module path must equal root, subfolder and executable name, ignoring case.
            // Reading it can throw Win32Exception when access is denied.
            if (process.HasExited || !string.Equals(process.MainModule?.FileName,
                Path.Combine(root, StringTable.Er(), StringTable.ES()), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(StringTable.iU());
            // Reads the start time now, so a process whose start time cannot be read fails here
            // and is disposed.
            _ = StartedTicks(process);
            return process;
        }
        catch { process.Dispose(); throw; }
    }

    /// <summary>
    /// Used by the hide and show paths, which treat a missing window as an error rather than
    /// returning null.
    /// </summary>
    private nint RequireHandle(Process process)
    {
        var window = Handle(process);
        return window != 0 ? window : throw new InvalidOperationException(StringTable.iu());
    }

    private nint Handle(Process process)
    {
        // A remembered handle from HideAsync wins while its launch matches and the window is
        // alive, because a hidden window could lose the scoring below.
        if (_originals.TryGetValue(
            process.Id,
            out var stored) &&
            stored.Started ==
            StartedTicks(process) &&
            IsAlive(
                process,
                stored.Handle)) return stored.Handle;
        nint window = 0; long bestScore = -1;
        // Score the process's top-level windows instead of accepting an
        // arbitrary helper window with the same PID.
        bool Visit(nint candidate, nint _)
        {
            // Skips windows of other processes and windows that have an owner. Returning true
            // keeps the enumeration going.
            if (!IsAlive(process, candidate) || GetWindow(candidate, getWindowOwner) != 0) return true;
            var style = GetWindowLongPtrW(candidate, -16).ToInt64();
            var extended = GetWindowLongPtrW(candidate, -20).ToInt64();
            // Child windows, tool windows and windows whose rectangle cannot be read are excluded.
            if ((style & wsChild) != 0 || (extended & wsExToolWindow) != 0 ||
                !GetWindowRect(candidate, out var rect)) return true;
            // Area is computed as a long and clamped at 0. For example, a 1280 by 720 rectangle
            // gives 921600.
            var area = (long)Math.Max(0, rect.Right - rect.Left) *
                Math.Max(0, rect.Bottom - rect.Top);
            // Zero-size windows without a caption are ignored.
            if (area == 0 && (style & wsCaption) == 0) return true;
            // Flags outweigh area: minimized adds 2^43, visible adds 2^42 and caption adds 2^40. A
            // visible captioned 1280 by 720 window scores 2^42 + 2^40 + 921600 and beats any
            // invisible window under 2^40 pixels. On a tie, the first window seen is kept.
            var score = area + ((style & wsCaption) != 0 ? 1L << 40 : 0) +
                (IsWindowVisible(candidate) ? 1L << 42 : 0) + (IsIconic(candidate) ? 1L << 43 : 0);
            if (score <= bestScore) return true;
            window = candidate;
            bestScore = score;
            return true;
        }
        // The local function is the callback, and window and bestScore are captured and updated
        // across every call.
        if (_desktop == 0) EnumWindows(Visit, 0);
        else EnumDesktopWindows(_desktop, Visit, 0);
        return window;
    }

    /// <summary>Asks the planner for one hidden, background client and trims its working set.</summary>
    public async Task<GameMemoryResult> MaintainMemoryAsync(
        string clientRoot,
        IEnumerable<int> pids,
        bool enabled,
        CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct)
            .ConfigureAwait(false);
        try
        {
            // Attach every client first. The planner returns only a
            // candidate, so no working set is trimmed before this scan
            // completes.
            var owned =
                new Dictionary<ProcessKey, Process>();
            try
            {
                foreach (var pid in pids
                    .Distinct())
                {
                    // Cancellation is checked before each client is attached.
                    ct.ThrowIfCancellationRequested();
                    Process? process = null;
                    try
                    {
                        process = Attach(
                            clientRoot,
                            pid);
                        // Ownership moves to the dictionary, keyed by pid plus start ticks. The
                        // variable is then nulled so the finally does not dispose it.
                        owned.Add(
                            new(
                                pid,
                                StartedTicks(process)),
                            process);
                        process = null;
                    }
                    catch (Exception ex) when (
                        ex is
                            ArgumentException
                        or
                        InvalidOperationException
                        or
                        Win32Exception
                        or IOException)
                    {
                        // Clients that cannot be verified
                        // are skipped.
                    }
                    finally
                    {
                        process?.Dispose();
                    }
                }
                // The planner is told which launches are live before it picks a candidate.
                _trimPlanner.SetLive(
                    owned.Keys);
                var availablePercent =
                    _availableMemory();
                var decision =
                    _trimPlanner.Candidate(
                        availablePercent,
                        enabled);
                // A null decision ends the call with no pid and false, reporting only the measured
                // percentage.
                if (decision is null)
                {
                    return new(
                        default,
                        false,
                        availablePercent);
                }
                // This is the last cancellation point. After RecordTrim, the attempt is recorded
                // even if a check below declines the trim.
                ct.ThrowIfCancellationRequested();
                _trimPlanner.RecordTrim(
                    decision.Value);
                // The decision must be one of the keys passed to SetLive, or this lookup throws.
                var owner =
                    owned[decision.Value];
                var window =
                    Handle(owner);
                // Trims only when the client's window is found, still belongs to it and is hidden.
                if (window == 0 ||
                    !IsAlive(
                        owner,
                        window) ||
                    IsWindowVisible(
                        window))
                {
                    return new(
                        default,
                        false,
                        availablePercent);
                }
                // A client that owns the foreground window is not trimmed.
                GetWindowThreadProcessId(
                    GetForegroundWindow(),
                    out var foreground);
                if (foreground ==
                    owner.Id)
                {
                    return new(
                        default,
                        false,
                        availablePercent);
                }
                // Reports the pid and whether SetProcessWorkingSetSize succeeded.
                return new(
                    decision.Value.Pid,
                    TrimWorkingSet(
                        owner),
                    availablePercent);
            }
            finally
            {
                // Every attached process is disposed on every exit path, including cancellation.
                foreach (var process in
                    owned.Values)
                {
                    process.Dispose();
                }
            }
        }
        finally { _ = _gate.Release(); }
    }

    /// <summary>Empties the working set of a verified client whose creation time
    /// still matches the launch.</summary>
    private static bool TrimWorkingSet(Process process)
    {
        try
        {
            // Opens the process with only quota and limited-query rights.
            using var handle = OpenProcess(
                setQuota | queryLimitedInformation,
                false,
                process.Id);
            // The creation FILETIME from GetProcessTimes must equal the start time of the Process
            // object, so a pid reused since Attach is not trimmed.
            if (handle.IsInvalid || process.HasExited ||
                !GetProcessTimes(handle, out var createdTicks, out _, out _, out _) ||
                createdTicks != process.StartTime.ToUniversalTime().ToFileTimeUtc())
                return false;
            // Passing -1 for both sizes asks the system to empty the working set.
            return SetProcessWorkingSetSize(handle, -1, -1);
        }
        catch (Win32Exception) { return false; }
        catch (InvalidOperationException) { return false; }
    }

    /// <summary>
    /// Returns NaN when the call fails or reports a total of zero. For example, 4 GB free of 16 GB
    /// gives 25.
    /// </summary>
    private static double AvailableMemoryPercent()
    {
        // Length must be set before GlobalMemoryStatusEx accepts the structure.
        var status = new MemoryStatus { Length =
            (uint)Marshal.SizeOf<MemoryStatus>() };
        return GlobalMemoryStatusEx(ref status) && status.TotalPhysical > 0
            ? status.AvailablePhysical * 100d / status.TotalPhysical : double.NaN;
    }

    /// <summary>
    /// UTC ticks serve as the launch identity in _originals and the planner keys. This differs from
    /// the FILETIME form used for input targets and trimming.
    /// </summary>
    private static long StartedTicks(Process process) => process.StartTime.ToUniversalTime().Ticks;

    /// <summary>
    /// A handle counts as alive only while the process runs, the window still exists and the window
    /// belongs to that pid.
    /// </summary>
    private static bool IsAlive(Process process, nint window) => !process.HasExited && IsWindow(window) &&
        GetWindowThreadProcessId(window, out var pid) != 0 && pid == process.Id;

    private static void VerifyWindow(Process process, nint window)
    {
        if (!IsAlive(process, window))
            throw new InvalidOperationException(StringTable.iV());
    }

    /// <summary>
    /// Verifies ownership, then queues the show command. ShowWindowAsync does not wait for the
    /// window to act, so callers poll with WaitAsync.
    /// </summary>
    private static void Signal(Process process, nint window, int command)
    {
        VerifyWindow(process, window);
        if (!ShowWindowAsync(window, command))
            throw new Win32Exception(Marshal.GetLastWin32Error(), StringTable.iv());
    }
    /// <summary>
    /// Polls every 25 ms. Ownership and cancellation are checked before the condition, and the
    /// timeout after each delay, giving the condition about 80 checks in two seconds.
    /// </summary>
    private static async Task WaitAsync(Process process, nint window, Func<bool> reached, CancellationToken ct)
    {
        var timer = Stopwatch.StartNew();
        while (true)
        {
            VerifyWindow(process, window);
            ct.ThrowIfCancellationRequested();
            if (reached()) return;
            await Task.Delay(25, ct).ConfigureAwait(false);
            if (timer.Elapsed >= TimeSpan.FromSeconds(2)) throw new TimeoutException(StringTable.pZ());
        }
    }
    /// <summary>
    /// Hidden means not visible, and the second value is whether the window is minimized. The last
    /// field is always false here.
    /// </summary>
    private static GameWindowState State(int pid, nint window) => new(
        pid, !IsWindowVisible(window), IsIconic(window), false);
    private static WindowPlacement Placement(nint window)
    {
        // Length must be set before GetWindowPlacement fills the structure.
        var placement = new WindowPlacement { Length = (uint)Marshal.SizeOf<WindowPlacement>() };
        return GetWindowPlacement(window, ref placement) ? placement
            : throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    /// <summary>
    /// Snapshot of one hide: the root for reattaching, the start ticks and handle for confirming
    /// the launch, and the placement to restore.
    /// </summary>
    private sealed record WindowRecord(
        string Root,
        long Started,
        nint Handle,
        WindowPlacement Placement);

    private struct WindowRect
    {
        public int Left, Top, Right, Bottom;
    }

    private struct WindowPoint
    {
        public int X, Y;
    }

    /// <summary>
    /// Field order follows the Win32 WINDOWPLACEMENT layout that GetWindowPlacement and
    /// SetWindowPlacement read and write.
    /// </summary>
    private struct WindowPlacement
    {
        public uint Length, Flags, ShowCmd;
        public WindowPoint MinPosition, MaxPosition;
        public WindowRect NormalPosition;
    }
    private const uint getWindowOwner = 4;
    private const uint queryLimitedInformation = 0x1000;
    private const uint setQuota = 0x0100;
    private const int swHide = 0;
    private const int swShowNormal = 1;
    private const int swShowMaximized = 3;
    private const int swShowNoActivate = 4;
    private const int swShowMinNoActive = 7;
    private const int swShowNa = 8;
    private const uint wpfRestoreToMaximized = 2;
    private const uint wpfAsyncWindowPlacement = 4;

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(WindowEnumProc callback, nint lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumDesktopWindows(nint desktop, WindowEnumProc callback, nint lParam);

    [DllImport("user32.dll")]
    private static extern bool IsWindow(nint window);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextW(nint window, StringBuilder text, int maxCount);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowTextW(nint window, string text);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(nint window);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint window);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint window, out int pid);

    [DllImport("user32.dll")]
    private static extern nint GetWindow(nint window, uint command);

    [DllImport("user32.dll")]
    private static extern nint GetWindowLongPtrW(nint window, int index);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint window, out WindowRect rect);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool ShowWindowAsync(nint window, int command);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetWindowPlacement(nint window, ref WindowPlacement placement);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPlacement(nint window, ref WindowPlacement placement);

    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint window);
    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern SafeProcessHandle OpenProcess(uint access, bool inherit, int pid);

    [DllImport("kernel32.dll")]
    private static extern bool GetProcessTimes(
        SafeProcessHandle process, out long created, out long exited, out long kernel, out long user);

    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(
        SafeProcessHandle process, nint minimum, nint maximum);

    [DllImport("kernel32.dll")]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);

    /// <summary>
    /// Field order follows the MEMORYSTATUSEX layout that GlobalMemoryStatusEx fills.
    /// </summary>
    private struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhysical;
        public ulong AvailablePhysical;
        public ulong TotalPageFile;
        public ulong AvailablePageFile;
        public ulong TotalVirtual;
        public ulong AvailableVirtual;
        public ulong AvailableExtendedVirtual;
    }
    /// <summary>
    /// Returning true continues the window enumeration.
    /// </summary>
    private delegate bool WindowEnumProc(nint window, nint param);
    private const uint wsCaption = 0x00C00000;
    private const uint wsChild = 0x40000000;
    private const long wsExToolWindow = 0x80;
}
