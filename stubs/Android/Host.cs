// Stand-in for Android itself (the system side of an app): starts the app's [Application] class and its
// MainLauncher activity, keeps the activity stack and drives the lifecycle on the UI thread, shows dialogs
// over their activity, resolves intents (an intent no activity of the app takes goes "outside": a browser,
// the Bluetooth enable request), runs scheduled jobs, starts a tapped notification's intent, reads the app's
// resources back by name, and prints the screen as text. The phone (stubs/Phone) and the tests drive the app through this class.
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.App.Job;
using Android.Bluetooth;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Android.StandIn
{
    /// <summary>A window over an activity (a dialog); Back is what the back key does to it.</summary>
    internal sealed record Window(string Name, View Root, Action Back);

    /// <summary>Another app's screen on top of the app's activities, started by an intent the app sent.</summary>
    internal sealed record Outside(Intent Intent, Activity? Requester, int RequestCode);

    public static class Host
    {
        private static readonly List<object> _stack = new();
        private static readonly Dictionary<string, object?> _services = new();
        private static readonly Dictionary<int, Notification> _notifications = new();
        private static Looper Ui => Looper.MainLooper;

        /// <summary>Where toasts, alerts, notifications, outside intents, jobs and crashes are printed.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;
        /// <summary>Where Android.Util.Log goes.</summary>
        public static Action<string> LogOutput { get; set; } = Console.Error.WriteLine;

        internal static AppEnv App { get; private set; } = null!;

        internal static void Event(string text) => Output(text);
        internal static void Log(string text) => LogOutput(text);
        internal static void Crash(Exception e) => Output($"CRASH: {e}");

        /// <summary>Runs on the UI thread: at once when already there, else queued.</summary>
        internal static void OnUi(Action action)
        {
            if (Ui.IsCurrentThread) action();
            else Ui.Post(action);
        }

        internal static object? SystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                    _services[name] = service = name switch
                    {
                        Context.BluetoothService => new BluetoothManager(),
                        Context.NotificationService => new NotificationManager(),
                        Context.JobSchedulerService => new JobScheduler(),
                        _ => null,
                    };
                return service;
            }
        }

        /// <summary>
        /// Starts the app in <paramref name="app"/>: its resources are the Resources/ and Assets/ folders beside
        /// the assembly, its files and preferences go under <paramref name="dataDir"/>.
        /// </summary>
        public static void Start(Assembly app, string dataDir, string? bluetoothSettings = null)
        {
            if (bluetoothSettings is not null) LoadBluetooth(bluetoothSettings);
            App = new AppEnv(app, dataDir);
            var types = app.GetTypes();
            var appType = types.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute)) && t.IsSubclassOf(typeof(Application))) ?? typeof(Application);
            var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");
            Ui.Run(() =>
            {
                var application = (Application)Activator.CreateInstance(appType)!;
                Application.Context = application;
                application.OnCreate();
                StartActivity(application, new Intent(application, launcher) { Action = Intent.ActionMain }, -1);
            });
            Idle();
        }

        /// <summary>Reads the phone's Bluetooth settings (see Bluetooth.cs); otherwise PHONE_BLUETOOTH names the file.</summary>
        public static void LoadBluetooth(string settingsFile) => BluetoothAdapter.Load(settingsFile);

        /// <summary>Waits until the UI thread has handled what is queued (and what that queued).</summary>
        public static void Idle()
        {
            for (int i = 0; i < 20 && (i == 0 || Ui.Pending > 0); i++)
                Ui.Run(() => { });
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode, string? callingPackage = null) => Ui.Post(() =>
        {
            var caller = from as Activity;
            var type = intent.Component?.Type ?? Resolve(intent);
            if (type is null)
            {
                var requester = requestCode >= 0 ? caller : null;
                if (_stack.LastOrDefault() is Outside o && o.Requester == requester && o.Intent.Action == intent.Action) return;
                Event($"INTENT to outside: {intent}" + (requester is null ? "" : "  (allow | deny)"));
                Push(new Outside(intent, requester, requestCode));
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type)!;
            activity.Intent = intent;
            activity.CallingActivity = callingPackage is not null ? new ComponentName(callingPackage, callingPackage)
                : requestCode >= 0 && caller is not null ? new ComponentName(App.PackageName, caller.GetType().FullName!) : null;
            Push(activity);
            activity.DoCreate();
            if (activity.IsFinishing) return;
            activity.OnCreateOptionsMenu(new Menu());
            ResumeTop();
        });

        private static Type? Resolve(Intent intent) => App.Assembly.GetTypes().FirstOrDefault(t =>
            t.IsSubclassOf(typeof(Activity)) &&
            (intent.Action == Intent.ActionMain && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true ||
             t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                 f.Actions.Contains(intent.Action) && (f.DataScheme is null || f.DataScheme == intent.Data?.Scheme))));

        internal static void Finish(Activity activity) => Ui.Post(() =>
        {
            if (!_stack.Contains(activity)) return;
            Pause(activity);
            _stack.Remove(activity);
            activity.Windows.Clear();
            ResumeTop();
        });

        private static void Push(object entry)
        {
            if (_stack.LastOrDefault() is Activity top) Pause(top);
            _stack.Add(entry);
        }

        private static void Pause(Activity activity)
        {
            if (!activity.Resumed) return;
            activity.Resumed = false;
            activity.DoPause();
        }

        private static void ResumeTop()
        {
            if (_stack.LastOrDefault() is not Activity { Resumed: false, IsFinishing: false } top) return;
            top.Resumed = true;
            top.DoResume();
        }

        internal static void ShowWindow(Activity activity, Window window, string? alert = null)
        {
            activity.Windows.Add(window);
            if (alert is not null) Event($"ALERT: {alert}");
        }

        internal static void CloseWindow(Activity activity, View? root) => activity.Windows.RemoveAll(w => w.Root == root);

        /// <summary>The user answers the system request on top (e.g. enabling Bluetooth).</summary>
        public static bool Answer(bool ok)
        {
            bool done = false;
            Ui.Run(() => done = _stack.LastOrDefault() is Outside { Requester: not null } o && Deliver(o, ok));
            Idle();
            return done;
        }

        private static bool Deliver(Outside request, bool ok)
        {
            _stack.Remove(request);
            if (ok && request.Intent.Action == "android.bluetooth.adapter.action.REQUEST_ENABLE")
                BluetoothAdapter.DefaultAdapter.IsEnabled = true;
            request.Requester!.DoActivityResult(request.RequestCode, ok ? Result.Ok : Result.Canceled);
            ResumeTop();
            return true;
        }

        public static void Back()
        {
            Ui.Run(() =>
            {
                switch (_stack.LastOrDefault())
                {
                    case Activity a when a.Windows.Count > 0: a.Windows[^1].Back(); break;
                    case Activity a: a.Finish(); break;
                    case Outside { Requester: not null } o: Deliver(o, false); break;
                    case Outside o:
                        _stack.Remove(o);
                        ResumeTop();
                        break;
                }
            });
            Idle();
        }

        /// <summary>
        /// Taps the visible view with this id name (or "home", the toolbar's up button); with no such view, the visible
        /// button with this text (an item of a list, whose rows share one id).
        /// </summary>
        public static bool Tap(string idName)
        {
            bool found = false;
            Ui.Run(() =>
            {
                if (_stack.LastOrDefault() is not Activity a) return;
                if (idName == "home" && a.Windows.Count == 0 && a is AppCompatActivity { SupportActionBar.HomeAsUp: true })
                {
                    found = true;
                    a.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home));
                }
                else if ((FindVisible(a, idName) ?? FindVisible(a, idName, byText: true)) is { Enabled: true } view)
                {
                    found = true;
                    view.PerformClick();
                }
            });
            Idle();
            return found;
        }

        /// <summary>Types into the visible EditText with this id name.</summary>
        public static bool Type(string idName, string text)
        {
            bool found = false;
            Ui.Run(() =>
            {
                if (_stack.LastOrDefault() is Activity a && FindVisible(a, idName) is EditText { Enabled: true } edit)
                {
                    found = true;
                    edit.Text = text;
                }
            });
            Idle();
            return found;
        }

        /// <summary>A dialog takes the taps while it is shown.</summary>
        private static View? FindVisible(Activity a, string idName, bool byText = false)
        {
            View? Find(View v) => v.Visibility != ViewStates.Visible ? null
                : (byText ? v is Button b && b.Text == idName : v.IdName == idName) ? v
                : (v as ViewGroup)?.Children.Select(Find).FirstOrDefault(f => f is not null);
            var root = a.Windows.Count > 0 ? a.Windows[^1].Root : a.Content;
            return root is null ? null : Find(root);
        }

        /// <summary>Opens an intent as another app would; callingPackage is the caller's, when it asks for a result.</summary>
        public static bool OpenIntent(string action, string? data, string? callingPackage, IEnumerable<KeyValuePair<string, string>> extras)
        {
            var intent = new Intent(action, data is null ? null : Android.Net.Uri.Parse(data));
            foreach (var (key, value) in extras) intent.PutExtra(key, value);
            if (Resolve(intent) is null)
            {
                Event($"INTENT: no activity of the app takes {intent}");
                return false;
            }
            StartActivity(Application.Context, intent, -1, callingPackage);
            Idle();
            return true;
        }

        /// <summary>Runs every scheduled job now; returns how many were started.</summary>
        public static int RunJobs()
        {
            var scheduler = (JobScheduler)SystemService(Context.JobSchedulerService)!;
            JobInfo[] jobs;
            lock (scheduler.Jobs) jobs = scheduler.Jobs.Values.ToArray();
            Ui.Run(() =>
            {
                foreach (var job in jobs)
                {
                    var service = (JobService)Activator.CreateInstance(job.Service.Type!)!;
                    Event($"JOB {job.Id} {job.Service.Type!.Name} started");
                    service.OnStartJob(new JobParameters(job.Id, job.Extras));
                }
            });
            Idle();
            return jobs.Length;
        }

        internal static void Posted(int id, Notification notification)
        {
            lock (_notifications) _notifications[id] = notification;
        }

        /// <summary>Taps the posted notification with this id: it goes away and its content intent starts.</summary>
        public static bool TapNotification(int id)
        {
            Notification? notification;
            lock (_notifications) _notifications.Remove(id, out notification);
            if (notification is null) return false;
            if (notification.ContentIntent is { } pending) StartActivity(Application.Context, pending.Intent, -1);
            Idle();
            return true;
        }

        /// <summary>The screen as text: the top activity's visible views, then its dialogs (id name, type, text).</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            Ui.Run(() =>
            {
                switch (_stack.LastOrDefault())
                {
                    case null:
                        sb.AppendLine("[home screen: no activity of the app is open]");
                        break;
                    case Outside o:
                        sb.AppendLine($"[outside the app] {o.Intent}" + (o.Requester is null ? "  (back returns)" : "  (allow | deny)"));
                        break;
                    case Activity a:
                        sb.AppendLine($"[{a.GetType().Name}]");
                        if (a.Content is not null) Print(a.Content, 1, sb);
                        foreach (var w in a.Windows)
                        {
                            sb.AppendLine($"  [dialog {w.Name}]");
                            Print(w.Root, 2, sb);
                        }
                        break;
                }
            });
            return sb.ToString();
        }

        private static void Print(View v, int depth, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible) return;
            sb.Append(' ', depth * 2).Append(v.IdName ?? "-").Append(' ').Append(v.GetType().Name);
            if (v.Describe() is { Length: > 0 } text) sb.Append(' ').Append(text);
            if (!v.Enabled) sb.Append(" (disabled)");
            sb.AppendLine();
            if (v is ViewGroup g)
                foreach (var child in g.Children) Print(child, depth + 1, sb);
        }
    }

    /// <summary>
    /// The running app's package: ids from its generated ResourceConstant, values and layouts from the
    /// Resources/ folder beside its assembly, assets from Assets/, name and version from AndroidManifest.xml.
    /// </summary>
    internal sealed class AppEnv
    {
        private readonly string _dir;
        private readonly Dictionary<(string Kind, string Name), int> _ids = new();
        private readonly Dictionary<(string Kind, int Id), string> _names = new();
        private readonly Dictionary<(string Kind, string Name), string> _values = new();

        public AppEnv(Assembly assembly, string dataDir)
        {
            Assembly = assembly;
            _dir = Path.GetDirectoryName(assembly.Location)!;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Assets = new AssetManager(Path.Combine(_dir, "Assets"));

            var constants = assembly.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant");
            foreach (var kind in constants?.GetNestedTypes() ?? [])
                foreach (var field in kind.GetFields().Where(f => f.IsLiteral))
                {
                    var id = (int)field.GetRawConstantValue()!;
                    _ids[(kind.Name, field.Name)] = id;
                    _names[(kind.Name, id)] = field.Name;
                }

            var values = Path.Combine(_dir, "Resources", "values");
            if (Directory.Exists(values))
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root!.Elements())
                        if ((string?)e.Attribute("name") is { } name)
                            _values[(e.Name.LocalName, name)] = Unescape(e.Value);

            var manifest = Path.Combine(_dir, "AndroidManifest.xml");
            var root = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            PackageName = (string?)root?.Attribute("package") ?? assembly.GetName().Name!;
            VersionName = (string?)root?.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android")) ?? "1.0";
        }

        public Assembly Assembly { get; }
        public string DataDir { get; }
        public string PackageName { get; }
        public string VersionName { get; }
        public Resources Resources { get; } = new();
        public AssetManager Assets { get; }

        public int Id(string kind, string name) =>
            _ids.TryGetValue((kind, name), out var id) ? id : throw new InvalidOperationException($"No resource {kind}.{name}");

        private string Name(string kind, int id) =>
            _names.TryGetValue((kind, id), out var name) ? name : throw new InvalidOperationException($"No {kind} resource with id 0x{id:x8}");

        public string GetString(int id) => Value("string", Name("String", id));

        public ColorStateList GetColor(int id)
        {
            var name = Name("Color", id);
            _ = Value("color", name);
            return new ColorStateList(name);
        }

        private string Value(string kind, string name) =>
            _values.TryGetValue((kind, name), out var v) ? v : throw new InvalidOperationException($"No <{kind} name=\"{name}\"> in values/");

        public string LayoutFile(int id) => Path.Combine(_dir, "Resources", "layout", Name("Layout", id) + ".xml");

        /// <summary>View classes by lower-case simple and full name, as layout tags name them.</summary>
        public Dictionary<string, Type> ViewTypes()
        {
            var types = new Dictionary<string, Type>();
            foreach (var t in typeof(View).Assembly.GetTypes().Concat(Assembly.GetTypes()))
                if (t.IsSubclassOf(typeof(View)) && !t.IsAbstract && t.GetConstructor([typeof(Context)]) is not null)
                {
                    types[t.Name.ToLowerInvariant()] = t;
                    types[t.FullName!.ToLowerInvariant()] = t;
                }
            return types;
        }

        private static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
    }
}

namespace Android
{
    /// <summary>Stand-in for the framework's own resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}
