/*
 * Process entry point that either exports a diagnostics bundle or starts the WPF application. A
 * --diagnose or --diagnostics flag, or a launch with no arguments while the key tested by
 * GetAsyncKeyState is held, runs SupportBundle.Create and reports the result by message box,
 * returning 0 or 1 without opening the app. Otherwise, unless a slash setup switch is given,
 * SupportDiagnostics records the start and crash hooks are attached before App is built and run. A
 * startup exception is recorded, and the user may then choose an export.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FenriNor.Core;

namespace Bootstrap;

static class Bootstrap2
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern int MessageBoxW(nint h, string t, string c, uint k);
    [DllImport("user32.dll")] static extern short GetAsyncKeyState(int k);

    [STAThread]
    public static int Main(string[] s)
    {
        // --diagnose is looked up first, so when both flags are given its position decides which
        // argument is read as the output path.
        int diagIndex = Array.IndexOf(s, "--diagnose");
        if (diagIndex < 0)
            diagIndex = Array.IndexOf(s, "--diagnostics");
        // Key-triggered mode needs an empty argument list and always uses the default output path.
        bool maintenance = s.Length == 0 && (GetAsyncKeyState(0x10) & 0x8000) != 0;
        if (diagIndex >= 0 || maintenance)
        {
            try
            {
                // For example, "--diagnose bundle.zip" exports to bundle.zip, while "--diagnose
                // --quiet" falls back to the default output.
                string output = !maintenance && diagIndex + 1 < s.Length &&
                                !s[diagIndex + 1].StartsWith("--", StringComparison.Ordinal)
                                    ? s[diagIndex + 1]
                                    : SupportBundle.DefaultOutput();
                // A value after --remove-after-export only overrides the diagnostics root; another
                // "--" option there is no value. Removal is requested on every export whether or
                // not the flag is given.
                int removeIndex = Array.IndexOf(s, "--remove-after-export");
                string root = removeIndex >= 0 && removeIndex + 1 < s.Length &&
                              !s[removeIndex + 1].StartsWith("--", StringComparison.Ordinal)
                    ? s[removeIndex + 1]
                    : SupportDiagnostics.DefaultRoot;
                SupportExport exported = SupportBundle.Create(output, root, Environment.ProcessPath,
                    removeAfterExport: true);
                // --quiet silences both outcome boxes, and the exit code alone then reports
                // success or failure.
                if (!s.Contains("--quiet"))
                    MessageBoxW(0, "Đã tạo gói chẩn đoán tại:\n" + exported.Path,
                        "Lắc Anh Kiệm", 0x40);
                return 0;
            }
            catch (Exception export)
            {
                if (!s.Contains("--quiet"))
                    MessageBoxW(0, "Không thể tạo gói chẩn đoán:\n" + export.Message,
                        "Lắc Anh Kiệm", 0x10);
                return 1;
            }
        }
        // Matching is exact and case-sensitive. Setup runs skip start recording, crash hooks and
        // the failure prompt, but still run the app.
        bool normalStart = !s.Any(a => a is "/install" or "/repair" or "/uninstall" or "/repair-after-crash"
            or "/show-user-settings-path" or "/reset-user-settings-confirmed");
        if (normalStart)
        {
            SupportDiagnostics.Starting();
            // Only exception objects are recorded; any other thrown value is ignored.
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                if (e.ExceptionObject is Exception ex)
                    SupportDiagnostics.Failure("unhandled", ex);
            };
            TaskScheduler.UnobservedTaskException += (_, e) =>
                SupportDiagnostics.Failure("unobserved-task", e.Exception);
        }
        try
        {
            var app = new FenriNor.App.App();
            app.InitializeComponent();
            return app.Run();
        }
        catch (Exception ex)
        {
            // Setup runs exit with 1 without any dialog.
            if (normalStart)
            {
                SupportDiagnostics.Failure("startup", ex);
                // The message passes through Sanitize before display, and only a result of 6 leads
                // to the export.
                if (MessageBoxW(0, "Khong the mo Lắc Anh Kiệm.\n\n" +
                        SupportDiagnostics.Sanitize(ex.Message) +
                        "\n\nMo thư mục hỗ trợ và tạo gói chẩn đoán?", "Lắc Anh Kiệm",
                        0x14) == 6)
                {
                    try
                    {
                        SupportExport exported = SupportBundle.Create(SupportBundle.DefaultOutput(),
                            SupportDiagnostics.DefaultRoot, Environment.ProcessPath, removeAfterExport: true);
                        MessageBoxW(0, "Đã tạo gói chẩn đoán tại:\n" + exported.Path,
                            "Lắc Anh Kiệm", 0x40);
                    }
                    catch (Exception export)
                    {
                        // The default root is shown so the folder can be opened by hand.
                        MessageBoxW(0, "Không thể tạo gói chẩn đoán; vui lòng mở thủ công:\n" +
                            SupportDiagnostics.DefaultRoot + "\n" + export.Message,
                            "Lắc Anh Kiệm", 0x10);
                    }
                }
            }
            return 1;
        }
    }
}
