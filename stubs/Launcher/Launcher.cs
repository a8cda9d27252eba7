// Launcher: plays the Android phone for TelvoZo on the stand-ins in stubs/ (no drawing: the screen is text).
//   mono stubs/Launcher/bin/Debug/net48/Launcher.exe <path to TelvoZo.dll>  < commands
// It runs the app in its own AppDomain (configuration: <app>.dll.config), starts its [Activity(MainLauncher = true)]
// on one UI thread and, after each step, waits until the app has settled (UI queue empty, no async operation
// outstanding but the camera waiting for the user; at most 15 s), then prints the screen.
// Input, one command a line (blank lines and lines starting with # are skipped):
//   tap <name|text>      a view by x:Name, else by its text (Label, Button) or image file: Clicked, Tapped/Command
//   type <name> <text>   an Entry's new text; then the user leaves it (Unfocused)
//   pick <name> <item>   a Picker's item, by its text
//   choose <item>        a ListView entry (the menu), by its shown text
//   scan <image file>    the scanner page's camera sees the image (decoded by ZXing.Net)
//   photo <image file>   the waiting camera takes this photo
//   back                 the back button; it cancels a waiting camera
//   quit                 (or end of input) stop, exit code 0
// Output, one item a line:
//   > <command>                   each command, echoed
//   ALERT <title>: <message>      an alert, when shown (it is dismissed at once)
//   EXCEPTION <type>: <message>   an exception the app left unhandled (stack trace on stderr); on the UI thread the
//                                 app goes on, on another thread it crashes: the launcher ends, exit code 1
//   ERROR <text>                  a command not carried out: unknown command, name, item or file
//   IGNORED <what>: disabled | not visible | not scanning     a touch that does nothing
//   TIMEOUT the app did not settle within 15 s   (or: the UI thread is blocked (over 15 s): the launcher ends, code 1)
//   CLOSED                        back was not handled: the activity finishes, the launcher ends (exit code 0)
// then the screen, after start-up and after each command:
//   PAGE <type> "<title>"         the page shown (of a NavigationPage, its page); a MasterDetailPage adds
//                                 presented=<bool> and, indented, MASTER <type> "<title>" and DETAIL <type> "<title>"
//   <type> [<x:Name>] [<state>] [disabled]   indented under its page: each visible view that is named, and each
//                                 unnamed Label, Button and tappable Image. State: Label, Button, Entry "<text>";
//                                 Picker, ListView selected="<text>"|none items=["<text>", ...]; Image source="<file>";
//                                 ActivityIndicator running=<bool>; ProgressRing progress=<n>
//   HUD "<status>" progress=<n>   while AndHUD shows
//   CAMERA waiting                while the camera waits for "photo <file>" or "back"
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using AndroidHUD;
using ProgressRingControl.Forms.Plugin;
using Xamarin.Forms;
using XLabs.Platform.Services.Media;
using ZXing.Net.Mobile.Forms;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: mono Launcher.exe <path to the app's .dll>  < commands");
            return 2;
        }
        var app = Path.GetFullPath(args[0]);
        var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(app), ConfigurationFile = app + ".config" };
        var phone = (Phone)AppDomain.CreateDomain("app", null, setup)
            .CreateInstanceFromAndUnwrap(typeof(Phone).Assembly.Location, typeof(Phone).FullName);
        Environment.Exit(phone.Run(app));
        return 0;
    }
}

// Lives in the app's AppDomain: assemblies come from the app's folder, else from the launcher's.
public class Phone : MarshalByRefObject
{
    public Phone()
    {
        var dir = Path.GetDirectoryName(typeof(Phone).Assembly.Location);
        AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
        {
            var file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        };
    }

    public int Run(string app) => new Driver().Run(app);
}

class Driver
{
    const int TimeoutSeconds = 15;
    static readonly object output = new object();
    readonly UiThread ui = new UiThread();

    internal static void Out(string line) { lock (output) { Console.Out.WriteLine(line); Console.Out.Flush(); } }

    internal static void Crash(Exception e)
    {
        while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
        Out($"EXCEPTION {e.GetType().FullName}: {e.Message}");
        Console.Error.WriteLine(e);
    }

    public int Run(string appPath)
    {
        Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
        AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash((Exception)e.ExceptionObject); // other threads'
        Page.AlertShown = (title, message, cancel) => Out($"ALERT {title}: {message}");
        KeepAppConfig();
        var main = Assembly.LoadFrom(appPath).GetTypes()
            .FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        if (main == null) { Out("ERROR no [Activity(MainLauncher = true)] in " + appPath); return 1; }
        ui.Start();
        var onCreate = typeof(Activity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic);
        if (!OnUi(() => onCreate.Invoke(Activator.CreateInstance(main), new object[] { new Bundle() }))) return 1;
        Settle();
        if (!Show()) return 1;
        for (string line; (line = Console.In.ReadLine()?.Trim()) != null;)
        {
            if (line == "" || line.StartsWith("#")) continue;
            Out("> " + line);
            Split(line, out var cmd, out var arg);
            if (cmd == "quit") break;
            bool closed = false;
            if (!OnUi(() => closed = Do(cmd, arg))) return 1;
            Settle();
            if (closed) { Out("CLOSED"); break; }
            if (!Show()) return 1;
        }
        return 0;
    }

    // Mono: System.Web (loaded by a SOAP proxy, SoapHttpClientProtocol) swaps in a web configuration system that
    // looks for <entry assembly>.config, and this AppDomain has no entry assembly: the app's settings would be lost.
    // Let it swap now, then put the app's configuration back.
    static void KeepAppConfig()
    {
        var web = Type.GetType("System.Web.HttpRuntime, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        if (Type.GetType("Mono.Runtime") == null || web == null) return;
        ConfigurationManager.GetSection("appSettings");
        ConfigurationSettings.GetConfig("appSettings");
        const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
        var fields = new[] { typeof(ConfigurationManager).GetField("configSystem", Static), typeof(ConfigurationSettings).GetField("config", Static) };
        var kept = fields.Select(f => f?.GetValue(null)).ToArray();
        RuntimeHelpers.RunClassConstructor(web.TypeHandle);
        for (int i = 0; i < fields.Length; i++) fields[i]?.SetValue(null, kept[i]);
    }

    void Settle()
    {
        var end = DateTime.UtcNow.AddSeconds(TimeoutSeconds);
        for (int quiet = 0; quiet < 3; quiet = ui.Idle(MediaPicker.IsWaiting ? 1 : 0) ? quiet + 1 : 0)
        {
            if (DateTime.UtcNow > end) { Out($"TIMEOUT the app did not settle within {TimeoutSeconds} s"); return; }
            Thread.Sleep(20);
        }
    }

    bool Show()
    {
        string screen = null;
        if (!OnUi(() => screen = Screen())) return false;
        if (screen != null) Out(screen);
        return true;
    }

    // Runs the action on the UI thread; false (the launcher gives up, exit code 1) when the UI thread is blocked.
    bool OnUi(Action action)
    {
        var done = new ManualResetEventSlim();
        ui.Post(_ => { try { action(); } finally { done.Set(); } }, null);
        if (done.Wait(TimeSpan.FromSeconds(TimeoutSeconds))) return true;
        Out($"TIMEOUT the UI thread is blocked (over {TimeoutSeconds} s)");
        return false;
    }

    // ---- the commands, run on the UI thread; true when the app closed ----

    static bool Do(string cmd, string arg)
    {
        Split(arg, out var name, out var rest);
        switch (cmd)
        {
            case "tap":
                if (!(Find(arg) is View view)) return Error($"no view named or showing \"{arg}\"");
                if (!Touchable(view, arg)) break;
                (view as Button)?.SendClicked();
                foreach (var t in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(view);
                break;
            case "type":
                if (!(Named(name) is Entry entry)) return Error($"no Entry named \"{name}\"");
                if (Touchable(entry, name)) { entry.Text = rest; entry.Unfocus(); }
                break;
            case "pick":
                if (!(Named(name) is Picker picker)) return Error($"no Picker named \"{name}\"");
                int index = picker.Items.IndexOf(rest);
                if (index < 0) return Error($"{name} has no item \"{rest}\"");
                if (Touchable(picker, name)) picker.SelectedIndex = index;
                break;
            case "choose":
                var hit = Tree().OfType<ListView>().SelectMany(l => Items(l).Select(item => (list: l, item)))
                    .FirstOrDefault(x => x.list.TextOf(x.item) == arg);
                if (hit.list == null) return Error($"no list entry \"{arg}\"");
                if (Touchable(hit.list, arg)) hit.list.SelectedItem = hit.item;
                break;
            case "scan":
                var scanner = Tree().OfType<ZXingScannerPage>().FirstOrDefault();
                if (scanner == null) return Error("no scanner page is shown");
                if (!File.Exists(arg)) return Error("no file " + arg);
                if (!scanner.IsScanning) { Out("IGNORED scanner: not scanning"); break; }
                try { if (scanner.Scan(arg) == null) return Error("no barcode found in " + arg); }
                catch (ArgumentException) { return Error("not an image: " + arg); }
                break;
            case "photo":
                if (!MediaPicker.IsWaiting) return Error("the camera is not open");
                if (!File.Exists(arg)) return Error("no file " + arg);
                MediaPicker.Finish(arg);
                break;
            case "back":
                if (!MediaPicker.IsWaiting) return !(Application.Current?.MainPage?.SendBackButtonPressed() ?? false);
                MediaPicker.Finish(null);
                break;
            default:
                return Error("unknown command: " + cmd);
        }
        return false;
    }

    static bool Error(string message) { Out("ERROR " + message); return false; }

    static void Split(string s, out string first, out string rest)
    {
        int sp = s.IndexOf(' ');
        first = sp < 0 ? s : s.Substring(0, sp);
        rest = sp < 0 ? "" : s.Substring(sp + 1).Trim();
    }

    static bool Touchable(View v, string what)
    {
        var why = !Shown(v) ? "not visible" : !Enabled(v) ? "disabled" : null;
        if (why != null) Out($"IGNORED {what}: {why}");
        return why == null;
    }

    // ---- the screen ----

    static IEnumerable<Element> Tree(Element e = null)
    {
        e = e ?? Application.Current?.MainPage;
        return e == null ? new Element[0] : new[] { e }.Concat(e.LogicalChildren.SelectMany(Tree));
    }

    static Element Named(string name) => Tree().FirstOrDefault(e => e.StyleId == name);

    static Element Find(string key) =>
        Named(key) ?? Tree().Where(e => Text(e) == key).OrderBy(e => Shown(e) ? 0 : 1).FirstOrDefault();

    static string Text(Element e) => e is Label l ? l.Text : e is Button b ? b.Text : (e as Image)?.Source?.ToString();

    static IEnumerable<object> Items(ListView l) => l.ItemsSource?.Cast<object>() ?? new object[0];

    // Not shown: IsVisible false, or in a Grid row or column of size 0 (on the view or, with ancestors, a parent).
    static bool Shown(Element e, bool ancestors = true)
    {
        for (; e != null; e = ancestors ? e.Parent : null)
            if (e is VisualElement v && !v.IsVisible || e is View view && e.Parent is Grid g && InZeroCell(g, view)) return false;
        return true;
    }

    static bool InZeroCell(Grid g, View v)
    {
        bool Zero(GridLength l) => l.GridUnitType == GridUnitType.Absolute && l.Value == 0;
        int row = Grid.GetRow(v), column = Grid.GetColumn(v);
        return row < g.RowDefinitions.Count && Zero(g.RowDefinitions[row].Height) || Enumerable.Range(column, Math.Max(1, Grid.GetColumnSpan(v)))
            .All(i => i < g.ColumnDefinitions.Count && Zero(g.ColumnDefinitions[i].Width));
    }

    static bool Enabled(Element e)
    {
        for (; e != null; e = e.Parent) if (e is VisualElement v && !v.IsEnabled) return false;
        return true;
    }

    static string Screen()
    {
        var sb = new StringBuilder();
        var page = Application.Current?.MainPage;
        if (page == null) sb.Append("PAGE none\n"); else ShowPage(sb, page, "PAGE", "");
        if (AndHUD.Shared.IsShowing) sb.Append($"HUD {Q(AndHUD.Shared.Status)} progress={AndHUD.Shared.Progress}\n");
        if (MediaPicker.IsWaiting) sb.Append("CAMERA waiting\n");
        return sb.ToString().TrimEnd('\n');
    }

    static void ShowPage(StringBuilder sb, Page p, string tag, string indent)
    {
        if (p is NavigationPage n && n.CurrentPage != null) p = n.CurrentPage;
        var md = p as MasterDetailPage;
        sb.Append($"{indent}{tag} {p.GetType().Name} {Q(p.Title)}{(md != null ? " presented=" + md.IsPresented : "")}\n");
        if (md == null) ShowViews(sb, p, indent + "  ");
        if (md?.Master != null) ShowPage(sb, md.Master, "MASTER", indent + "  ");
        if (md?.Detail != null) ShowPage(sb, md.Detail, "DETAIL", indent + "  ");
    }

    static void ShowViews(StringBuilder sb, Element e, string indent)
    {
        foreach (var c in e.LogicalChildren.Where(c => !(c is Page) && Shown(c, false)))
        {
            var line = Describe(c);
            if (line != null) sb.Append(indent + line + "\n");
            ShowViews(sb, c, indent);
        }
    }

    static string Describe(Element c)
    {
        string name = c.StyleId, state = null;
        switch (c)
        {
            case Label l: state = Q(l.Text); break;
            case Button b: state = Q(b.Text); break;
            case Entry en: state = Q(en.Text); break;
            case Picker p: state = Choice(p.SelectedIndex < 0 ? null : p.Items[p.SelectedIndex], p.Items); break;
            case ListView l: state = Choice(l.SelectedItem == null ? null : l.TextOf(l.SelectedItem), Items(l).Select(l.TextOf)); break;
            case Image im:
                if (name == null && im.GestureRecognizers.Count == 0) return null;
                if (im.Source != null) state = "source=" + Q(im.Source.ToString());
                break;
            case ActivityIndicator a: state = "running=" + a.IsRunning; break;
            case ProgressRing r: state = "progress=" + r.Progress.ToString(CultureInfo.InvariantCulture); break;
        }
        if (name == null && !(c is Label || c is Button || c is Image)) return null;
        return string.Join(" ", new[] { c.GetType().Name, name, state, Enabled(c) ? null : "disabled" }.Where(s => s != null));
    }

    static string Choice(string selected, IEnumerable<string> items) =>
        $"selected={(selected == null ? "none" : Q(selected))} items=[{string.Join(", ", items.Select(Q))}]";

    static string Q(string s) => "\"" + (s ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";
}

// The UI thread: runs posted work in order, and counts the async operations started on it.
class UiThread : SynchronizationContext
{
    readonly Queue<Action> queue = new Queue<Action>();
    Thread thread;
    bool running;
    int operations;

    public void Start() => (thread = new Thread(Loop) { IsBackground = true, Name = "UI" }).Start();

    /// <summary>
    /// Queues the work for the single UI thread, in order; the base SynchronizationContext would
    /// hand it to the thread pool.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state)
    {
        lock (queue) { queue.Enqueue(() => d(state)); Monitor.Pulse(queue); }
    }

    /// <summary>
    /// Returns this same instance, where the base class returns a new plain context, so copies
    /// still post here and keep the count.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;
    /// <summary>
    /// The base class ignores these calls; here they count outstanding async operations, which
    /// Settle waits on.
    /// </summary>
    public override void OperationStarted() => Interlocked.Increment(ref operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    // Nothing queued or running, and no more than `waiting` operations outstanding.
    public bool Idle(int waiting)
    {
        lock (queue) return queue.Count == 0 && !running && Volatile.Read(ref operations) <= waiting;
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        while (true)
        {
            Action work;
            lock (queue)
            {
                while (queue.Count == 0) { running = false; Monitor.Wait(queue); }
                work = queue.Dequeue();
                running = true;
            }
            try { work(); } catch (Exception e) { Driver.Crash(e); }
        }
    }
}
