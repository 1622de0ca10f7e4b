// Stand-in for Android.Content (Context, ContextWrapper, Intent, ComponentName, ISharedPreferences),
// Android.Content.Res (Resources, Configuration, ColorStateList, AssetManager), Android.Content.PM,
// Android.Net.Uri and Android.Util (Log, DisplayMetrics, ComplexUnitType). A context's files, preferences,
// assets and resources are the running app's, as the host laid them out (see Host.cs).
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string NotificationService = "notification";
        public const string JobSchedulerService = "jobscheduler";

        public Context ApplicationContext => Android.App.Application.Context;
        public Resources Resources => Host.App.Resources;
        public AssetManager Assets => Host.App.Assets;
        public PackageManager PackageManager { get; } = new();
        public string PackageName => Host.App.PackageName;

        public Java.IO.File FilesDir
        {
            get
            {
                var dir = Path.Combine(Host.App.DataDir, "files");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public object? GetSystemService(string name) => Host.SystemService(name);

        public Stream OpenFileOutput(string name, FileCreationMode mode) =>
            new FileStream(Path.Combine(FilesDir.Path, name), FileMode.Create);

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class cls)
        {
            PackageName = context.PackageName;
            ClassName = cls.Type.FullName!;
            Type = cls.Type;
        }

        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        internal Type? Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action) => Action = action;
        public Intent(string action, Android.Net.Uri? uri) : this(action) => Data = uri;
        public Intent(Context context, Type type) => Component = new ComponentName(context, Java.Lang.Class.FromType(type));

        public string? Action { get; internal set; }
        public Android.Net.Uri? Data { get; }
        public ComponentName? Component { get; }
        internal Bundle Extras { get; } = new();

        public Intent PutExtra(string name, string? value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public string? GetStringExtra(string name) => Extras.GetString(name, null);

        public override string ToString()
        {
            var extras = string.Join(" ", Extras.Values.Select(kv => $"{kv.Key}={kv.Value}"));
            return $"{Action ?? Component?.ClassName} {Data} {extras}".Trim();
        }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>Preferences kept as "key=value" lines in the app's data folder, one file per name.</summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> _open = new();
        private readonly string _file;
        private readonly Dictionary<string, string> _values = new();

        private SharedPreferences(string file)
        {
            _file = file;
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                    if (line.IndexOf('=') is var i and > 0)
                        _values[line[..i]] = line[(i + 1)..];
        }

        public static SharedPreferences Open(string name)
        {
            var file = Path.Combine(Host.App.DataDir, "shared_prefs", name + ".txt");
            lock (_open)
            {
                if (!_open.TryGetValue(file, out var prefs))
                    _open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        public int GetInt(string key, int defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var v) ? int.Parse(v) : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor(SharedPreferences prefs) : ISharedPreferencesEditor
        {
            private readonly Dictionary<string, string> _changes = new();

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes[key] = value.ToString();
                return this;
            }

            /// <summary>
            /// A failed write here throws from File.WriteAllLines instead of returning false, as
            /// Android's Commit does, so this method only ever returns true.
            /// </summary>
            public bool Commit()
            {
                lock (prefs._values)
                {
                    foreach (var (key, value) in _changes) prefs._values[key] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs._file)!);
                    File.WriteAllLines(prefs._file, prefs._values.Select(kv => $"{kv.Key}={kv.Value}"));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new();
        /// <summary>
        /// An id the app does not define throws InvalidOperationException from the host. Android
        /// throws Resources.NotFoundException in that case.
        /// </summary>
        public string GetString(int id) => Host.App.GetString(id);
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>The phone's screen: 411 dp wide, portrait.</summary>
        public int ScreenWidthDp { get; set; } = 411;
    }

    public class ColorStateList : Java.Lang.Object
    {
        internal ColorStateList(string name) => Name = name;

        /// <summary>The colour's resource name in values/colors.xml.</summary>
        internal string Name { get; }
    }

    public class AssetManager : Java.Lang.Object
    {
        private readonly string _dir;
        internal AssetManager(string dir) => _dir = dir;
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(_dir, fileName));
        /// <summary>The names of the assets in a folder ("" for the top one).</summary>
        public string[] List(string path) =>
            Directory.Exists(Path.Combine(_dir, path)) ? Directory.GetFileSystemEntries(Path.Combine(_dir, path)).Select(Path.GetFileName).ToArray()! : [];
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string? VersionName { get; internal set; }
    }

    /// <summary>
    /// Asking for any other package throws InvalidOperationException here, where Android throws
    /// PackageManager.NameNotFoundException.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Only the running app is installed on this phone.</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            packageName == Host.App.PackageName
                ? new PackageInfo { VersionName = Host.App.VersionName }
                : throw new InvalidOperationException($"NameNotFoundException: {packageName}");
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private Uri(string text) => _text = text;
        public static Uri Parse(string uriString) => new(uriString);
        public string? Scheme => _text.IndexOf(':') is var i and > 0 ? _text[..i] : null;
        public override string ToString() => _text;
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// This is a fixed value. On Android, ScaledDensity follows the device's screen density and
        /// the user's font size setting.
        /// </summary>
        public float ScaledDensity { get; set; } = 2.625f;
    }

    public static class Log
    {
        /// <summary>
        /// The stub always returns 0, where Android returns the number of bytes written to the log.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            Host.Log($"D/{tag}: {msg}");
            return 0;
        }
    }
}
