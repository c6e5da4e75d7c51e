/*
 * Routes a WPF start by command-line switch. One-shot modes (hidden preview window, diagnostics
 * scenario, ensure-client, launch-client, verify-client) each write a result file and shut down
 * with an exit code. A normal start takes a per-session named mutex and raises an already running
 * copy instead of opening a second. It then verifies its own executable, runs the update flow and
 * shows MainWindow. When that window closes, any PendingUpdate it holds is installed and the
 * executable is relaunched with --wait-for-parent and this process id, so the next start waits for
 * this one and cleans up after the update.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using Bootstrap;
using FenriNor.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace FenriNor.App;

public partial class App : Application
{
    /// <summary>
    /// Stays null in the modes that skip the single-instance check; later code uses a non-null
    /// value to tell a normal start from those modes.
    /// </summary>
    private Mutex? mutex;
    /// <summary>
    /// True when WaitOne(0) acquired the mutex or found it abandoned; OnExit releases only in that
    /// case, because releasing a mutex this thread does not own throws.
    /// </summary>
    private bool firstInstance;
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr handle);
    [DllImport("user32.dll")]
    private static extern bool ShowWindowAsync(IntPtr handle,int command);
    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr handle);
    /// <summary>
    /// Loads the embedded package, ensures the named client and writes the result as JSON with
    /// ApiClient.Json options. Exits 0 on success; on any exception it writes only the message
    /// under "error" and exits 1.
    /// </summary>
    private async void Ensure(string name,string output)
    {
        try{using var c=EmbeddedPackageLoader.Load();var result=await c.EnsureAsync(name);File.WriteAllText(output,System.Text.Json.JsonSerializer.Serialize(result,ApiClient.Json));Shutdown(0);}
        catch(Exception e){File.WriteAllText(output,System.Text.Json.JsonSerializer.Serialize(new{error=e.Message},ApiClient.Json));Shutdown(1);}
    }
    /// <summary>
    /// Raises the first other process with this name in the same session that already has a main
    /// window, restoring it first if it is minimized. If none qualifies, or enumeration fails with
    /// one of the caught exceptions, an information box is shown instead.
    /// </summary>
    private static void Focus()
    {
        using var first=Process.GetCurrentProcess();
        try
        {
            foreach(var other in Process.GetProcessesByName(first.ProcessName))
            {
                using(other)
                {
                    // Copies in other sessions and copies whose window does not exist yet are
                    // passed over, so the loop keeps looking rather than targeting a zero handle.
                    if(other.Id==first.Id||other.SessionId!=first.SessionId||other.MainWindowHandle==IntPtr.Zero)continue;
                    if(IsIconic(other.MainWindowHandle))ShowWindowAsync(other.MainWindowHandle,9);
                    SetForegroundWindow(other.MainWindowHandle);
                    return;
                }
            }
        }
        catch(Exception exception) when(exception is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException) {}
        MessageBox.Show("LacAnhKiem_Auto đã chạy.", "LacAnhKiem_Auto", MessageBoxButton.OK, MessageBoxImage.Information);
    }
    protected override void OnExit(ExitEventArgs e)
    {
        if(firstInstance)
            mutex?.ReleaseMutex();
        mutex?.Dispose();
        base.OnExit(e);
    }
    /// <summary>
    /// Points the trust store cache at trusted-root.json under the store root, which is the default
    /// root when storeRoot is null, then verifies the executable. It records the release's sequence
    /// and version in ClientBuild, where later cleanup and update installs read them; verification
    /// failures propagate to the caller.
    /// </summary>
    private static SignedRelease Verify(string path,string? storeRoot)
    {
        TrustStore.Current.UseCache(Path.Combine(new LocalStore(storeRoot).Root, "trusted-root.json"));
        var release=ReleaseVerifier.VerifyDesktop(path);
        ClientBuild.Sequence=release.Sequence;
        ClientBuild.Version=release.Release;
        return release;
    }
    /// <summary>
    /// Runs from the main window's Closed handler. It installs the staged update over the running
    /// executable, keeping a backup in install-backup, and then starts the executable at the same
    /// path. On failure a warning is shown and no new copy is started.
    /// </summary>
    private void Apply(StagedUpdate update)
    {
        try
        {
            var path=Environment.ProcessPath??throw new IOException("Không xác định được đường dẫn ứng dụng.");
            AutoUpdater.Apply(update,path,ClientBuild.Sequence,null,Path.Combine(new LocalStore().Root,"install-backup"));
            // The id is written with the invariant culture so OnStartup's int.TryParse reads it
            // back; process 4312 yields the arguments "--wait-for-parent" "4312".
            var start=new ProcessStartInfo(path){UseShellExecute=false,WorkingDirectory=Path.GetDirectoryName(path),ArgumentList={"--wait-for-parent"}};
            start.ArgumentList.Add(Environment.ProcessId.ToString(CultureInfo.InvariantCulture));
            Process.Start(start)?.Dispose();
        }
        catch(Exception exception)
        {
            MessageBox.Show("Không thể cài bản cập nhật: "+exception.Message+"\nVui lòng thử lại sau.","Cập nhật",MessageBoxButton.OK,MessageBoxImage.Warning);
        }
    }
    /// <summary>
    /// StartupChecks writes the result file itself and supplies the exit code. If it throws, a
    /// failed status with the full exception text is written, ignoring I/O and permission errors on
    /// that write, and the code becomes 1.
    /// </summary>
    private async void RunAndExit(string output,bool skipRemote)
    {
        int code;
        try{code=await StartupChecks.WriteResultAsync(output,skipRemote);}
        catch(Exception exception)
        {
            try{File.WriteAllText(output,System.Text.Json.JsonSerializer.Serialize(new{status="failed",error=exception.ToString()}));}catch(IOException){}catch(UnauthorizedAccessException){}
            code=1;
        }
        Shutdown(code);
    }
    /// <summary>
    /// Verifies this executable, then checks for a release newer than its sequence. With none it
    /// reports "current"; otherwise it downloads, installs in place and reports "updated" with both
    /// sequences. The code stays 1 unless every step succeeds, and it is still used when writing
    /// the result file fails.
    /// </summary>
    private async void VerifyClient(string output,string? storeRoot)
    {
        var code=1;
        object result;
        try
        {
            var path=Environment.ProcessPath??throw new IOException("Không xác định được đường dẫn ứng dụng.");
            var local=Verify(path,storeRoot);
            var store=new LocalStore(storeRoot);
            using var c=new ApiClient();
            // A failed refresh of the trust roots is tolerated, so the check continues with
            // whatever roots the cache already holds.
            try{await TrustStore.Current.RefreshAsync(c);}catch(Exception e) when(e is ApiException or HttpRequestException or InvalidDataException or TaskCanceledException or System.Text.Json.JsonException){}
            var updater=new AutoUpdater(c,Path.Combine(store.Root,"staging"));
            var update=await updater.CheckAsync(local.Sequence);
            if(update is null)
            {
                result=new{status="current",sequence=local.Sequence,release=local.Release,trustSequence=TrustStore.Current.Sequence};
            }
            else
            {
                var applied=AutoUpdater.Apply(await updater.DownloadAsync(update),path,local.Sequence,null,Path.Combine(store.Root,"install-backup"));
                // This mode starts no new copy, so staging and backup are removed at once instead
                // of on the next start.
                AutoUpdater.CleanupAfterStart(path,Path.Combine(store.Root,"staging"),applied.Sequence,Path.Combine(store.Root,"install-backup"),null);
                result=new{status="updated",previousSequence=local.Sequence,sequence=applied.Sequence,release=applied.Release,trustSequence=TrustStore.Current.Sequence};
            }
            code=0;
        }
        catch(Exception exception)
        {
            result=new{status="failed",error=exception.Message};
        }
        try{File.WriteAllText(output,System.Text.Json.JsonSerializer.Serialize(result));}
        catch(Exception exception) when(exception is IOException or UnauthorizedAccessException) {}
        Shutdown(code);
    }
    private async void VerifyUpdate(bool relaunchedAfterUpdate,bool forceCheck,string? storePath)
    {
        // ShutdownMode is OnExplicitShutdown here, so every path ends in Shutdown or in the shown
        // window, whose closing then ends the app.
        try
        {
            var path=Environment.ProcessPath??throw new IOException("Không xác định được đường dẫn ứng dụng.");
            var root=new LocalStore().Root;
            // The first start after an update removes what the applied update left behind.
            if(relaunchedAfterUpdate)AutoUpdater.CleanupAfterStart(path,Path.Combine(root,"staging"),ClientBuild.Sequence,Path.Combine(root,"install-backup"),null);
            // Right after an update relaunch the check runs again only with --force-check. When the
            // flow has applied an update and started the new copy, this copy ends.
            if((!relaunchedAfterUpdate||forceCheck)&&await AutoUpdateFlow.RunUpdateAsync(true,Environment.GetCommandLineArgs().Skip(1).ToArray(),new LocalStore().AppendDiagnostic)){Shutdown(0);return;}
            // Reaching here without firstInstance means --activate-running supplied a store path;
            // the third argument tells the window it is that secondary copy.
            var window=new MainWindow(false,storePath,!firstInstance);
            MainWindow=window;
            // Once a window exists, closing it ends the application.
            ShutdownMode=ShutdownMode.OnMainWindowClose;
            // Installing happens after the window has closed, so the relaunched copy does not
            // overlap with this window.
            window.Closed+=(_,_)=>{var update=window.PendingUpdate;if(update is not null)Apply(update);};
            window.Show();
        }
        catch(Exception exception)
        {
            // Failures are logged under "StartupUpdate" and shown, then the app exits with code 1
            // before any window appears.
            SupportDiagnostics.Failure("StartupUpdate",exception);
            MessageBox.Show("Ứng dụng gặp lỗi bất ngờ: "+exception.Message,"LacAnhKiem_Auto",MessageBoxButton.OK,MessageBoxImage.Error);
            Shutdown(1);
        }
    }
    /// <summary>
    /// Switches are tested in a fixed order and the first one-shot match returns. --preview-window
    /// followed by two arguments opens the hidden window. Followed by one final argument, as in
    /// "--preview-window out.png", it skips that branch (0+2&lt;2 is false) and renders a PNG
    /// further down.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The windows look these up by table entry. Brushes go in before styles: keys that coincide
        // then hold the style, which the windows cast to; their brush lookups tolerate that.
        foreach(var (key,brush) in new[]{(Messages.StringTable.TextBrushKey(),SystemColors.ControlTextBrush),(Messages.StringTable.MutedBrushKey(),SystemColors.GrayTextBrush),(Messages.StringTable.HintBrushKey(),SystemColors.GrayTextBrush),(Messages.StringTable.LookupString554(),SystemColors.ActiveBorderBrush),(Messages.StringTable.LookupString80(),SystemColors.WindowBrush)})Resources[key]=brush;
        foreach(var key in new[]{Messages.StringTable.LookupString485(),Messages.StringTable.LookupString486(),Messages.StringTable.AccountGridStyleKey(),Messages.StringTable.SectionStyleKey(),Messages.StringTable.GridStyleKey()})Resources[key]=new Style();
        var preview=Array.IndexOf(e.Args,"--preview-window");
        if(preview>=0&&preview+2<e.Args.Length)
        {
            ShutdownMode=ShutdownMode.OnExplicitShutdown;
            global::FenriNor.App.MainWindow.OpenHiddenWindow(e.Args[preview+1],e.Args[preview+2]);
            return;
        }
        // Runs the preview scenario and writes its model, or the failure text, to the file that
        // follows the switch.
        var diagnostics=Array.IndexOf(e.Args,"--write-diagnostics");
        if(diagnostics>=0&&diagnostics+1<e.Args.Length)
        {
            ShutdownMode=ShutdownMode.OnExplicitShutdown;
            try
            {
                var model=global::FenriNor.App.MainWindow.RunPreviewScenario();
                File.WriteAllText(e.Args[diagnostics+1],System.Text.Json.JsonSerializer.Serialize(model));
                Shutdown(0);
            }
            catch(Exception exception)
            {
                File.WriteAllText(e.Args[diagnostics+1],System.Text.Json.JsonSerializer.Serialize(new{status="failed",error=exception.ToString()}));
                Shutdown(1);
            }
            return;
        }
        var ensure=Array.IndexOf(e.Args,"--ensure-client");
        // For example "--ensure-client name out.json" ensures "name" and writes to out.json.
        if(ensure>=0&&ensure+2<e.Args.Length){Ensure(e.Args[ensure+1],e.Args[ensure+2]);return;}
        var launchClient=Array.IndexOf(e.Args,"--launch-client");
        if(launchClient>=0&&launchClient+1<e.Args.Length)
        {
            ShutdownMode=ShutdownMode.OnExplicitShutdown;
            // --minimized is passed through as the flag that skips remote checks.
            RunAndExit(e.Args[launchClient+1],e.Args.Contains("--minimized"));
            return;
        }
        var verify=Array.IndexOf(e.Args,"--verify-client");
        if(verify>=0&&verify+1<e.Args.Length)
        {
            ShutdownMode=ShutdownMode.OnExplicitShutdown;
            // --store is optional; without it the default local store root is used.
            var store=Array.IndexOf(e.Args,"--store");
            VerifyClient(e.Args[verify+1],store>=0&&store+1<e.Args.Length?e.Args[store+1]:null);
            return;
        }
        // An index of -1 means no result file; write>=0 marks the version-check mode, whose file
        // name is the next argument.
        var write=Array.IndexOf(e.Args,"--result-file");
        // Set by the unhandled-exception handler so the Closed handler keeps the failure text and
        // exits with 1.
        bool resultWrote=false;
        bool headless=e.Args.Contains("--preview-window");
        var waitForParent=Array.IndexOf(e.Args,"--wait-for-parent");
        // A copy relaunched by Apply waits up to 20 seconds for its parent to exit and release the
        // mutex and files. A parent that is already gone or inaccessible is ignored.
        if(waitForParent>=0&&waitForParent+1<e.Args.Length&&int.TryParse(e.Args[waitForParent+1],out var parentId))
        {
            try{using var parent=Process.GetProcessById(parentId);parent.WaitForExit(20000);}
            catch(Exception exception) when(exception is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception) {}
        }
        // Only interactive starts take part in the single-instance check. The "Local\" name scopes
        // the mutex to the current session, and WaitOne(0) never blocks.
        if(!e.Args.Contains("--write-version")&&!e.Args.Contains("--preview-window")&&write<0)
        {
            mutex=new Mutex(false,"Local\\LacAnhKiem_Auto");
            try{firstInstance=mutex.WaitOne(0);}catch(AbandonedMutexException){firstInstance=true;}
        }
        // A second copy without --activate-running only brings the first copy forward and exits.
        if(mutex!=null&&!firstInstance&&!e.Args.Contains("--activate-running"))
        {
            Focus();
            Shutdown(0);
            return;
        }
        // In version mode a failure text goes to the result file and the app exits with 1. A
        // headless preview writes the exception beside its output with a ".exception" suffix and
        // exits with 1. Interactive runs log it, show it and keep running.
        DispatcherUnhandledException+=(_,args)=>
        {
            if(!headless&&write<0)SupportDiagnostics.Failure("DesktopUnhandledException",args.Exception);
            if(write>=0)
            {
                resultWrote=true;
                File.WriteAllText(e.Args[write+1],"Client check failed: "+args.Exception.Message);
                args.Handled=true;
                Shutdown(1);
                return;
            }
            if(headless)
            {
                if(preview>=0&&preview+1<e.Args.Length) File.WriteAllText(e.Args[preview+1]+".exception",args.Exception.ToString());
                args.Handled=true;
                Shutdown(1);
            }
            else
            {
                try{new LocalStore().AppendDiagnostic("DesktopUnhandledException: "+args.Exception);}catch(Exception logException) when(logException is IOException or UnauthorizedAccessException or InvalidOperationException) {}
                // An empty message falls back to the exception's type name.
                MessageBox.Show("Ứng dụng gặp lỗi bất ngờ: "+(string.IsNullOrWhiteSpace(args.Exception.Message)?args.Exception.GetType().Name:args.Exception.Message)+"\nNhật ký đã được lưu.", "LacAnhKiem_Auto", MessageBoxButton.OK, MessageBoxImage.Error);
                args.Handled=true;
            }
        };
        // Self-verification also fills ClientBuild; if it fails, the app exits with 1 before any
        // window is built.
        if(!resultWrote&&!e.Args.Contains("--write-version")&&!e.Args.Contains("--preview-window")&&write<0)
        {
            try{Verify(Environment.ProcessPath??throw new IOException("Không xác định được đường dẫn ứng dụng."),null);}
            catch(Exception exception)
            {
                SupportDiagnostics.Failure("SelfVerification",exception);
                MessageBox.Show(exception.Message+"\nƯng dùng më bÆ¡Ë xi n¶¢¹.","LacAnhKiem_Auto",MessageBoxButton.OK,MessageBoxImage.Error);
                Shutdown(1);
                return;
            }
        }
        var running=Array.IndexOf(e.Args,"--activate-running");
        var storePath=running>=0&&running+1<e.Args.Length?e.Args[running+1]:null;
        if(!resultWrote&&!e.Args.Contains("--write-version")&&!e.Args.Contains("--preview-window")&&write<0)
        {
            // A secondary copy reaches this point only with --activate-running. With a store path
            // it also goes through the update flow; without one it falls through to a plain
            // window.
            if(firstInstance||storePath!=null)
            {
                ShutdownMode=ShutdownMode.OnExplicitShutdown;
                // Any --wait-for-parent is taken as a relaunch after an update, even when its
                // process id did not parse.
                VerifyUpdate(waitForParent>=0,e.Args.Contains("--force-check"),storePath);
                return;
            }
        }
        // The first argument is true for version or headless runs; the third is true only for a
        // secondary copy.
        var window=new MainWindow(e.Args.Contains("--write-version")||headless,null,mutex!=null&&!firstInstance);
        MainWindow=window;
        window.Closed+=(_,_)=>{var update=window.PendingUpdate;if(update is not null)Apply(update);};
        // Close is queued on the dispatcher, so it runs after OnStartup returns. The Closed
        // handler then writes "VERSION:" unless a failure text is already there.
        if(write>=0)
        {
            window.Closed+=(_,_)=>{
                if(!resultWrote)File.WriteAllText(e.Args[write+1],"VERSION:");
                Shutdown(resultWrote?1:0);
            };
            Dispatcher.BeginInvoke((Action)window.Close);return;
        }
        if(preview>=0&&preview+1<e.Args.Length)
        {
            // RenderTargetBitmap takes whole pixels, so the size is truncated and written back to
            // keep the layout and the bitmap equal; 820.5 becomes 820.
            var width=(int)window.Width;
            var height=(int)window.Height;
            window.Width=width;window.Height=height;
            if(e.Args.Contains("--preview-dashboard"))window.ShowPreviewDashboard();
            if(e.Args.Contains("--preview-loading"))window.ShowPreviewLoading();
            if(e.Args.Contains("--preview-hidden-game"))
                foreach(var row in window.Rows)
                    row.GameHidden=true;
            if(e.Args.Contains("--preview-account-tab"))
                window.SetPreviewTab(0);
            if(e.Args.Contains("--preview-bug-report"))
                window.SetPreviewTab(2);
            var bugTab=Array.IndexOf(e.Args,"--preview-bug-tab");
            if(bugTab>=0&&bugTab+1<e.Args.Length)
                window.SetPreviewTab(int.Parse(e.Args[bugTab+1]));
            if(e.Args.Contains("--preview-details"))
                window.PreviewClassicTab(4);
            if(e.Args.Contains("--preview-tutorial"))
                window.PreviewClassicTab(2);
            var tutorialTab=Array.IndexOf(e.Args,"--preview-tutorial-tab");
            if(tutorialTab>=0&&tutorialTab+1<e.Args.Length)
                window.PreviewClassicTab(int.Parse(e.Args[tutorialTab+1]));
            var tutorialPanel=Array.IndexOf(e.Args,"--preview-tutorial-panel");
            if(tutorialPanel>=0&&tutorialPanel+1<e.Args.Length)
                window.PreviewClassicPanel(int.Parse(e.Args[tutorialPanel+1]));
            if(e.Args.Contains("--preview-video")) window.ShowPreviewClassicVideo(true);
            if(e.Args.Contains("--preview-download")) window.RefreshPreview(true);
            if(e.Args.Contains("--preview-report")) window.ShowPreviewReport(false);
            // A visual can have only one parent, so the chosen content is detached from its window
            // before it is placed in the frame.
            var roundedPreview=e.Args.Contains("--preview-report")?window.BugReportContent:(FrameworkElement)window.Content;
            if(e.Args.Contains("--preview-report"))((Window)roundedPreview.Parent).Content=null;
            else window.Content=null;
            // The detached content keeps its bindings working by taking the window as its data
            // context.
            roundedPreview.DataContext=window;
            var outer=new Grid{Background=Brushes.White,Width=width,Height=height};
            // The title row is 31 units tall only for the report preview; otherwise it collapses
            // to 0.
            outer.RowDefinitions.Add(new RowDefinition{Height=new GridLength(e.Args.Contains("--preview-report")?31:0)});
            outer.RowDefinitions.Add(new RowDefinition());
            var head=new Grid();
            head.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(23)});
            head.ColumnDefinitions.Add(new ColumnDefinition());
            head.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(120)});
            head.Children.Add(new Image{Source=new BitmapImage(new Uri("pack://application:,,,/app.ico")),Width=16,Height=16,Margin=new Thickness(4,0,0,0)});
            var headTitle=new TextBlock{Text=window.Title,Foreground=Brushes.Black,VerticalAlignment=VerticalAlignment.Center,FontSize=12};
            Grid.SetColumn(headTitle,1);head.Children.Add(headTitle);
            var headAction=new TextBlock{Text="Zenvovel 1-2 GOYO ît Ëªa(t.?ec240)",Foreground=Brushes.Black,VerticalAlignment=VerticalAlignment.Center,HorizontalAlignment=System.Windows.HorizontalAlignment.Center,FontSize=13};
            Grid.SetColumn(headAction,2);head.Children.Add(headAction);
            outer.Children.Add(head);
            var client=new Border{Background=window.Background,Child=roundedPreview,Margin=new Thickness(0)};
            Grid.SetRow(client,1);outer.Children.Add(client);
            var framed=new Border{Background=window.Background,BorderBrush=new SolidColorBrush(Color.FromRgb(175,175,175)),BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(5),Child=outer,Width=width,Height=height};
            // The detached tree no longer inherits text settings from the window, so they are
            // copied onto the frame.
            TextElement.SetForeground(framed,window.Foreground);
            TextElement.SetFontFamily(framed,window.FontFamily);TextElement.SetFontSize(framed,window.FontSize);
            // The frame is never shown, so layout runs by hand; without this the bitmap would
            // render unsized elements.
            framed.Measure(new Size(width,height));framed.Arrange(new Rect(0,0,width,height));framed.UpdateLayout();
            var menu=Array.IndexOf(e.Args,"--preview-menu");
            if(menu>=0&&menu+1<e.Args.Length)
            {
                // Opening a menu changes the tree, so layout is refreshed again before rendering.
                window.PreviewClassicMenu(e.Args[menu+1]);framed.UpdateLayout();
            }
            // At 96 DPI one layout unit is one pixel, so the image is exactly width by height.
            var bitmap=new RenderTargetBitmap(width,height,96,96,PixelFormats.Pbgra32);
            bitmap.Render(framed);var encoder=new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // Missing folders on the output path are created first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(e.Args[preview+1]))!);
            using(var stream=File.Create(e.Args[preview+1]))encoder.Save(stream);
            Shutdown();return;
        }
        // --write-version without --result-file reaches here, so these preview states appear in a
        // visible window built in its non-interactive form.
        if(e.Args.Contains("--write-version")&&e.Args.Contains("--preview-dashboard"))
            window.ShowPreviewDashboard();
        if(e.Args.Contains("--write-version")&&e.Args.Contains("--preview-bug-tab"))
            window.PreviewClassicTab(3);
        if(e.Args.Contains("--write-version")&&e.Args.Contains("--preview-video"))
            window.ShowPreviewClassicVideo(true);
        if(e.Args.Contains("--write-version")&&e.Args.Contains("--preview-download"))
            window.RefreshPreview(true);
        // With the default shutdown mode, closing this window ends the application.
        window.Show();
    }
}
