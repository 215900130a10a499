// Stand-in for the Android system (not on this machine): it starts the head's application and launcher activity, drives their lifecycle, shows the page and passes typed touches, keys, intents and broadcasts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Activity = Android.App.Activity;
using AndroidApplication = Android.App.Application;
using Pin = Xamarin.Forms.GoogleMaps.Pin;
using TabbedPageRenderer = Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer;

namespace Talreren.Host
{
    public sealed class ConsoleHost
    {
        public const string Commands = "tap N | type N text | enter N | back | tab N | menu | tool N | answer <button text> | intent uid=.. message=.. | broadcast uid=.. message=.. | scan <code> | photo <path> | sign | drag N x y [x y ...] | location <lat> <lon> | network on|off | sleep | resume | wait [seconds] | show | quit";

        // The head assembly of each brand (the host project references the head projects, so they sit beside it).
        public static readonly Dictionary<string, string> Heads = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Origin"] = "Talreren.App.Forms.Droid.Origin",
            ["Nortara"] = "Talreren.App.Forms.Droid.Nortara",
            ["SolneVia"] = "Talreren.App.Forms.Droid.SolneVia"
        };

        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(250);

        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly bool echo;
        private readonly BlockingCollection<string> commands = new BlockingCollection<string>();
        private readonly List<object> dialogs = new List<object>();
        private List<Page> shown = new List<Page>();
        private Looper looper;
        private AndroidApplication application;
        private Activity activity;
        private ShellRenderer shellRenderer;
        private readonly Dictionary<TabbedPage, TabbedPageRenderer> tabbedRenderers = new Dictionary<TabbedPage, TabbedPageRenderer>();
        private Screen screen;
        private Pin openPin;
        private string lastShown;
        private bool paused;

        public ConsoleHost(TextReader input, TextWriter output, bool echo)
        {
            this.input = input;
            this.output = output;
            this.echo = echo;
        }

        // The device folder (TALREREN_DEVICE_DIR) and the server address, set before the app starts.
        public static void Configure(string deviceFolder, string serverAddress)
        {
            var folder = Path.GetFullPath(deviceFolder);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("TALREREN_DEVICE_DIR", folder);
            var address = serverAddress.EndsWith("/") ? serverAddress : serverAddress + "/";
            if (!Uri.IsWellFormedUriString(address, UriKind.Absolute))
            {
                throw new ArgumentException("not an absolute address: " + serverAddress);
            }
            Talreren.App.Core.PlatformSpecific.LocalSettings.WsServiceUriBase = address;
        }

        // A brand of the table, or the path of a head assembly.
        public static Assembly LoadHead(string brandOrPath)
        {
            if (Heads.TryGetValue(brandOrPath, out var name))
            {
                try
                {
                    return Assembly.Load(name);
                }
                catch (FileNotFoundException)
                {
                    throw new ArgumentException(name + " is not beside the host: the host project references each head project");
                }
            }
            if (File.Exists(brandOrPath))
            {
                // The head's own folder holds the assemblies it needs that are not beside the host.
                var folder = Path.GetDirectoryName(Path.GetFullPath(brandOrPath));
                AssemblyLoadContext.Default.Resolving += (context, assemblyName) =>
                {
                    var candidate = Path.Combine(folder, assemblyName.Name + ".dll");
                    return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
                };
                return Assembly.LoadFrom(Path.GetFullPath(brandOrPath));
            }
            throw new ArgumentException("unknown brand " + brandOrPath + " (brands: " + string.Join(", ", Heads.Keys) + ")");
        }

        private Xamarin.Forms.Application App => (activity as FormsAppCompatActivity)?.LoadedApplication ?? Xamarin.Forms.Application.Current;

        public int Run(Assembly head)
        {
            looper = Looper.PrepareMainLooper();
            // An exception that escapes the app's queued work is printed and the loop goes on with
            // the next command, unlike Android, which ends the app's process on an uncaught
            // exception.
            looper.UncaughtException += Report;
            Context.ActivityStarted += OnActivityStarted;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));
            try
            {
                Launch(head);
            }
            catch (Exception e)
            {
                Report(e);
                return 1;
            }
            Settle();
            Show(false);
            new Thread(ReadInput) { IsBackground = true }.Start();
            while (!activity.IsFinishing)
            {
                if (commands.TryTake(out var line, 100))
                {
                    Execute(line);
                }
                else if (commands.IsCompleted)
                {
                    break;
                }
                else if (looper.RunUntilIdle(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50)) > 0)
                {
                    Settle();
                    Show(false);
                }
            }
            if (!paused)
            {
                activity.PerformPause();
                activity.PerformStop();
            }
            activity.PerformDestroy();
            looper.RunUntilIdle(Quiet, TimeSpan.FromSeconds(5));
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Context.ActivityStarted -= OnActivityStarted;
            return 0;
        }

        private void ReadInput()
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        }

        // As Android does: the application object (made through its JNI constructor) and its OnCreate, then the
        // launcher activity with create, start and resume.
        private void Launch(Assembly head)
        {
            var assemblies = Closure(head);
            var applicationType = Types(head).FirstOrDefault(t => typeof(AndroidApplication).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcher = assemblies.SelectMany(Types).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new InvalidOperationException("no launcher activity ([Activity(MainLauncher = true)]) in " + head.GetName().Name + " or the assemblies it references");
            }
            application = applicationType == null
                ? new AndroidApplication()
                : (AndroidApplication)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.ApplicationInfo.PackageName = head.GetName().Name.ToLowerInvariant();
            application.ApplicationInfo.NonLocalizedLabel = applicationType?.GetCustomAttribute<ApplicationAttribute>().Label ?? launcher.GetCustomAttribute<ActivityAttribute>().Label ?? head.GetName().Name;
            application.OnCreate();
            activity = (Activity)Activator.CreateInstance(launcher);
            // The launch intent carries only the main action, unlike the intent Android's launcher
            // sends, which also carries the launcher category, so app code that reads the intent's
            // categories finds none.
            activity.Attach(application, new Intent(Intent.ActionMain));
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        }

        // The app's assemblies, loaded as an installed app's are: the head, every assembly beside it but the other
        // brands' heads (the compiler keeps only the references a head's own code uses), and their references.
        private static List<Assembly> Closure(Assembly head)
        {
            var found = new List<Assembly> { head };
            foreach (var path in Directory.GetFiles(Path.GetDirectoryName(head.Location), "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(path).Name;
                    if (name != head.GetName().Name && !Heads.ContainsValue(name) && !name.StartsWith("System") && !name.StartsWith("Microsoft"))
                    {
                        found.Add(Assembly.LoadFrom(path));
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
                {
                }
            }
            for (var i = 0; i < found.Count; i++)
            {
                foreach (var name in found[i].GetReferencedAssemblies().Where(n => !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && n.Name != "netstandard" && n.Name != "mscorlib"))
                {
                    try
                    {
                        var assembly = Assembly.Load(name);
                        if (!found.Contains(assembly))
                        {
                            found.Add(assembly);
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            return found;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            if (echo)
            {
                output.WriteLine("> " + line);
            }
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = parts[0].ToLowerInvariant();
            var rest = line.Substring(parts[0].Length).Trim();
            try
            {
                switch (command)
                {
                    case "show":
                        Show(true);
                        return;
                    case "quit":
                        activity.Finish();
                        return;
                    case "tap":
                        Touch(() => Screen.Touch(Line(parts)) ? null : "(nothing to tap there)");
                        break;
                    case "type":
                        var typed = Line(parts);
                        Touch(() =>
                        {
                            if (typed.Type == null)
                            {
                                return "(line " + parts[1] + " takes no text)";
                            }
                            typed.Type(parts.Length > 2 ? parts[2] : "");
                            return null;
                        });
                        break;
                    case "enter":
                        var entered = Line(parts);
                        Touch(() =>
                        {
                            entered.Enter?.Invoke();
                            return entered.Enter == null ? "(line " + parts[1] + " has no keyboard action)" : null;
                        });
                        break;
                    case "back":
                        Touch(Back);
                        break;
                    case "tab":
                        var tab = Pick(screen.Tabs, parts);
                        Touch(() =>
                        {
                            tab.Value();
                            return null;
                        });
                        break;
                    case "menu":
                        Touch(OpenMenu);
                        break;
                    case "tool":
                        var tool = Pick(screen.Tools, parts);
                        Touch(() =>
                        {
                            ((IMenuItemController)tool).Activate();
                            return null;
                        });
                        break;
                    case "answer":
                        Touch(() => Answer(rest));
                        break;
                    case "intent":
                        var intent = Extras(new Intent(Intent.ActionMain), rest);
                        // Every typed intent reaches the running activity through pause, new
                        // intent and resume, whatever the activity's launch mode; Android does
                        // this only when the launch mode or the intent's flags reuse the activity
                        // on top, and otherwise creates a new activity instance.
                        activity.PerformPause();
                        activity.PerformNewIntent(intent);
                        activity.PerformResume();
                        break;
                    case "broadcast":
                        var broadcast = Extras(new Intent("FBR-IMAGE"), rest);
                        broadcast.Action = broadcast.GetStringExtra("action") ?? broadcast.Action;
                        application.SendBroadcast(broadcast);
                        break;
                    case "scan":
                        ZXing.Mobile.MobileBarcodeScanner.NextCode = rest;
                        return;
                    case "photo":
                        Xamarin.Essentials.MediaPicker.NextPhotoPath = Path.GetFullPath(rest);
                        return;
                    case "sign":
                        // A stroke across the signature pad on the screen.
                        var pad = screen.Chain.Last().Descendants().OfType<SignaturePad.Forms.SignaturePadView>().FirstOrDefault();
                        if (pad == null)
                        {
                            throw new UsageException("no signature pad on the screen");
                        }
                        pad.Strokes.Add(new[] { new Point(10, 40), new Point(60, 10), new Point(110, 40) });
                        break;
                    case "drag":
                        // A finger put down on line N's view at the first point, moved through the others and lifted (device-independent pixels from the view's corner).
                        var held = Line(parts);
                        var touched = (VisualElement)held.Element;
                        var list = held.ItemRoot as Syncfusion.ListView.XForms.SfListView;
                        var rows = list == null ? new List<View>() : Screen.DragRows(list);
                        var row = rows.FirstOrDefault(r => r == touched || r.Descendants().Contains(touched));
                        if (row != null)
                        {
                            // A row of a list whose rows drag: from the row's top, it is dropped on the row under the last point.
                            var y = row.Y + double.Parse(parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries).Last(), System.Globalization.CultureInfo.InvariantCulture);
                            var under = rows.LastOrDefault(r => r.Y <= y) ?? rows[0];
                            var items = (System.Collections.IList)list.ItemsSource;
                            Touch(() =>
                            {
                                list.SendItemDragged(items.IndexOf(row.BindingContext), items.IndexOf(under.BindingContext));
                                return null;
                            });
                            break;
                        }
                        var handler = Exported(touched, typeof(IVisualElementRenderer));
                        var renderer = handler == null ? new Android.Views.View() : (Android.Views.View)Activator.CreateInstance(handler, (Context)activity);
                        (renderer as IVisualElementRenderer)?.SetElement(touched);
                        var path = (parts.Length > 2 ? parts[2] : "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => (float)(double.Parse(x, System.Globalization.CultureInfo.InvariantCulture) * Device.Info.ScalingFactor)).ToArray();
                        Touch(() =>
                        {
                            for (var i = 0; i + 1 < path.Length; i += 2)
                            {
                                renderer.OnTouchEvent(new Android.Views.MotionEvent(i == 0 ? Android.Views.MotionEventActions.Down : Android.Views.MotionEventActions.Move, path[i], path[i + 1]));
                            }
                            renderer.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, path[path.Length - 2], path[path.Length - 1]));
                            return null;
                        });
                        break;
                    case "location":
                        var fix = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                        Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(fix[0], fix[1]);
                        return;
                    case "network":
                        Xamarin.Essentials.Connectivity.NetworkAccess = rest == "off" ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet;
                        break;
                    case "sleep":
                        if (!paused)
                        {
                            paused = true;
                            activity.PerformPause();
                            activity.PerformStop();
                        }
                        break;
                    case "resume":
                        if (paused)
                        {
                            paused = false;
                            activity.PerformRestart();
                            activity.PerformStart();
                            activity.PerformResume();
                        }
                        break;
                    case "wait":
                        if (parts.Length > 1)
                        {
                            looper.RunFor(TimeSpan.FromSeconds(double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)));
                        }
                        else
                        {
                            looper.RunUntilIdle(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(60));
                        }
                        break;
                    default:
                        throw new UsageException("unknown command: " + command + " (commands: " + Commands + ")");
                }
            }
            catch (UsageException e)
            {
                output.WriteLine("? " + e.Message);
                return;
            }
            catch (Exception e)
            {
                // A failure in the app's code while it handles a command is printed and the host
                // reads the next command, where Android would stop the app.
                Report(e);
            }
            Settle();
            if (activity.IsFinishing)
            {
                output.WriteLine("(the activity finished)");
                return;
            }
            Show(false);
        }

        // A touch or key: the activity hears of the interaction first, then the action runs.
        private void Touch(Func<string> action)
        {
            activity.OnUserInteraction();
            var message = action();
            if (message != null)
            {
                output.WriteLine(message);
            }
            if (screen != null)
            {
                openPin = screen.OpenPin;
            }
        }

        private ScreenLine Line(string[] parts) => Pick(screen.Lines, parts);

        private static T Pick<T>(List<T> items, string[] parts)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > items.Count)
            {
                throw new UsageException("no number " + (parts.Length > 1 ? parts[1] : "") + " (1.." + items.Count + ")");
            }
            return items[number - 1];
        }

        private string Back()
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[0];
                return Answer(dialog is AlertArguments alert ? alert.Cancel ?? alert.Accept : ((ActionSheetArguments)dialog).Cancel, true);
            }
            // An open menu (the drawer) closes first.
            if (App?.MainPage is Shell shell && shell.FlyoutIsPresented)
            {
                shell.FlyoutIsPresented = false;
                return null;
            }
            var flyout = screen?.Chain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return null;
            }
            activity.OnBackPressed();
            return null;
        }

        private string OpenMenu()
        {
            foreach (var page in screen.Chain)
            {
                if (page is Shell shell && shell.FlyoutBehavior == FlyoutBehavior.Flyout)
                {
                    shell.FlyoutIsPresented = true;
                    return null;
                }
                if (page is FlyoutPage flyout)
                {
                    flyout.IsPresented = true;
                    return null;
                }
            }
            return "(this page has no menu)";
        }

        private string Answer(string text, bool dismiss = false)
        {
            if (dialogs.Count == 0)
            {
                return "(no alert is open)";
            }
            var dialog = dialogs[0];
            if (dialog is AlertArguments alert)
            {
                if (string.Equals(text, alert.Accept, StringComparison.OrdinalIgnoreCase) && !dismiss)
                {
                    dialogs.RemoveAt(0);
                    alert.SetResult(true);
                    return null;
                }
                if (string.Equals(text, alert.Cancel, StringComparison.OrdinalIgnoreCase) || dismiss)
                {
                    dialogs.RemoveAt(0);
                    alert.SetResult(false);
                    return null;
                }
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                var choice = new[] { sheet.Cancel, sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
                if (choice != null || dismiss)
                {
                    dialogs.RemoveAt(0);
                    sheet.SetResult(choice);
                    return null;
                }
            }
            return "(no button \"" + text + "\")";
        }

        private static Intent Extras(Intent intent, string text)
        {
            foreach (Match match in Regex.Matches(text, @"(\w+)=(.*?)(?=\s+\w+=|$)"))
            {
                intent.PutExtra(match.Groups[1].Value, match.Groups[2].Value);
            }
            return intent;
        }

        // Runs the app's queued work until it is quiet, and tells pages that came into view or left it, as the
        // platform does when it shows them.
        private void Settle()
        {
            // Android sets no such limit. After 20 rounds in which pages keep appearing, leaving
            // or gaining native views, settling stops and the screen is shown as it stands.
            for (var round = 0; round < 20; round++)
            {
                looper.RunUntilIdle(Quiet, TimeSpan.FromSeconds(10));
                if (!SyncPages())
                {
                    break;
                }
            }
        }

        private bool SyncPages()
        {
            var app = App;
            if (app?.MainPage is Shell shell && shellRenderer?.Shell != shell)
            {
                shellRenderer = CreateShellRenderer(shell);
            }
            var now = Screen.ShownPages(app);
            var made = 0;
            // The platform makes a native view for every page and view it shows (then lays them out, queued on the main thread).
            foreach (var page in now.Concat(app?.MainPage?.Navigation.ModalStack ?? new List<Page>()).ToList())
            {
                foreach (var visual in new[] { page }.Concat(page.Descendants()).OfType<VisualElement>().Where(v => !v.IsPlatformEnabled))
                {
                    visual.IsPlatformEnabled = true;
                    made++;
                    if (visual is ScrollView scroll)
                    {
                        ((IScrollViewController)scroll).ScrollToRequested += OnScrollToRequested;
                    }
                }
            }
            // Each shown page fills the screen, so its views (a map, for one) get their sizes.
            var size = Device.Info.ScaledScreenSize;
            foreach (var page in now.Where(p => p.Width != size.Width || p.Height != size.Height))
            {
                // Each shown page is laid out to the whole scaled screen. On a device, the status
                // bar and other bars such as the action bar take part of the height.
                page.Layout(new Rectangle(0, 0, size.Width, size.Height));
            }
            var gone = shown.Except(now).Reverse().ToList();
            var come = now.Except(shown).ToList();
            shown = now;
            try
            {
                gone.ForEach(p => p.SendDisappearing());
                if (come.Count > 0)
                {
                    // The page is on the screen when it hears that it appears.
                    Show(false);
                }
                come.ForEach(p => p.SendAppearing());
            }
            catch (Exception e)
            {
                Report(e);
            }
            return gone.Count + come.Count + made > 0;
        }

        // The renderer the app exports for its shell ([assembly: ExportRenderer]), else the plain one.
        private ShellRenderer CreateShellRenderer(Shell shell)
        {
            var renderer = (ShellRenderer)Activator.CreateInstance(Exported(shell, typeof(ShellRenderer)), (Context)activity);
            renderer.SetElement(shell);
            return renderer;
        }

        // A tabbed page's renderer, made once: the one the app exports for it, else the plain one.
        private TabbedPageRenderer TabbedRenderer(TabbedPage page)
        {
            if (!tabbedRenderers.TryGetValue(page, out var renderer))
            {
                renderer = tabbedRenderers[page] = (TabbedPageRenderer)Activator.CreateInstance(Exported(page, typeof(TabbedPageRenderer)), (Context)activity);
                renderer.SetElement(page);
            }
            return renderer;
        }

        private static Type Exported(Element element, Type renderer)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributesData())
                .Where(a => a.AttributeType == typeof(ExportRendererAttribute))
                .Select(a => new { Target = (Type)a.ConstructorArguments[0].Value, Handler = (Type)a.ConstructorArguments[1].Value })
                .Where(a => a.Target.IsInstanceOfType(element) && renderer.IsAssignableFrom(a.Handler))
                .OrderByDescending(a => Depth(a.Target))
                .Select(a => a.Handler)
                .FirstOrDefault() ?? (renderer.IsInterface ? null : renderer);
        }

        // A scroll view's native view scrolls as asked, within its content, and tells that it is done.
        private static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var scroll = (ScrollView)sender;
            var controller = (IScrollViewController)scroll;
            var point = e.Mode == ScrollToMode.Element ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
            controller.SetScrolledPosition(Math.Max(0, Math.Min(point.X, scroll.ContentSize.Width - scroll.Width)), Math.Max(0, Math.Min(point.Y, scroll.ContentSize.Height - scroll.Height)));
            controller.SendScrollFinished();
        }

        private static int Depth(Type type) => type.BaseType == null ? 0 : 1 + Depth(type.BaseType);

        private void Show(bool always)
        {
            lock (Android.Widget.Toast.Shown)
            {
                // Toasts are printed when the screen is next shown and then dropped, rather than
                // staying in view for their duration.
                Android.Widget.Toast.Shown.ForEach(t => output.WriteLine("toast: " + t));
                Android.Widget.Toast.Shown.Clear();
            }
            lock (Xamarin.Essentials.Launcher.Opened)
            {
                Xamarin.Essentials.Launcher.Opened.ForEach(f => output.WriteLine("-> outside the app: a viewer opens " + System.IO.Path.GetFileName(f)));
                Xamarin.Essentials.Launcher.Opened.Clear();
            }
            screen = Screen.Read(App, shellRenderer, TabbedRenderer, openPin);
            var lines = screen.Render().ToList();
            // Only the oldest open dialog is shown, and Answer and Back act only on it. On Android
            // a dialog shown later lies above earlier ones and takes input first.
            foreach (var dialog in dialogs.Take(1))
            {
                if (dialog is AlertArguments alert)
                {
                    lines.Add("alert: " + alert.Title + (string.IsNullOrEmpty(alert.Message) ? "" : ": " + alert.Message) + Buttons(alert.Accept, alert.Cancel));
                }
                else if (dialog is ActionSheetArguments sheet)
                {
                    lines.Add("action sheet: " + sheet.Title + Buttons(new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Cancel }).ToArray()));
                }
            }
            var text = string.Join(Environment.NewLine, lines);
            if (always || text != lastShown)
            {
                output.WriteLine(text);
            }
            lastShown = text;
        }

        private static string Buttons(params string[] buttons) => string.Concat(buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => " [" + b + "]"));

        private void OnActivityStarted(Intent intent)
        {
            output.WriteLine("-> outside the app: " + intent);
        }

        /// <summary>
        /// A reflection wrapper is removed first, so the printed lines are the app's own exception.
        /// Only the first 8 lines of its text are written, which are the message line and up to
        /// seven stack lines.
        /// </summary>
        private void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            foreach (var line in e.ToString().Split('\n').Take(8))
            {
                output.WriteLine("! " + line.TrimEnd());
            }
        }
    }

    internal sealed class UsageException : Exception
    {
        public UsageException(string message) : base(message)
        {
        }
    }
}
