// Stand-in for Android.App (Application, Activity, Dialog, Service, notifications, PendingIntent, the
// manifest attributes), Android.App.Job (JobService, JobScheduler, JobInfo) and Android.Runtime's attributes.
// The activity lifecycle is driven by the host (Host.cs) on the UI thread.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; } = null!;
        public virtual void OnCreate() { }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Activity : ContextWrapper
    {
        private View? _content;
        internal readonly List<Window> Windows = new();

        public Intent Intent { get; set; } = null!;
        public ComponentName? CallingActivity { get; internal set; }
        public Application Application => (Application)Application.Context;
        public bool IsFinishing { get; private set; }
        internal bool Resumed;
        internal View? Content => _content;

        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        // The host's way into the protected lifecycle methods.
        internal void DoCreate() => OnCreate(null);
        internal void DoResume() => OnResume();
        /// <summary>
        /// Every pause also calls OnSaveInstanceState with a fresh bundle, even when the activity
        /// is finishing. On Android, state is saved only when the activity is stopped without
        /// finishing. OnCreate always receives a null savedInstanceState in this stub, so a saved
        /// bundle never comes back.
        /// </summary>
        internal void DoPause()
        {
            OnPause();
            OnSaveInstanceState(new Bundle());
        }
        /// <summary>
        /// The data intent is always null here. On Android, OnActivityResult receives the intent
        /// the answering activity returned.
        /// </summary>
        internal void DoActivityResult(int requestCode, Result resultCode) => OnActivityResult(requestCode, resultCode, null);

        public void SetContentView(int layoutResID) => _content = LayoutInflater.From(this).Inflate(layoutResID, null, false);

        public View? FindViewById(int id) => _content?.FindViewById(id);
        public T? FindViewById<T>(int id) where T : View => _content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action) => Host.OnUi(action);

        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);

        public virtual void Finish()
        {
            IsFinishing = true;
            Host.Finish(this);
        }
    }

    /// <summary>A window shown over its activity: an AlertDialog or a DialogFragment's view.</summary>
    public class Dialog : Java.Lang.Object
    {
        private readonly Activity _owner;
        private protected View? Content;
        internal bool Cancelable = true;

        /// <summary>
        /// This stub throws for a context that is not an activity. Android's Dialog constructor
        /// accepts any context and only fails once a dialog with a non-activity context is shown.
        /// </summary>
        public Dialog(Context context) => _owner = context as Activity ?? throw new InvalidOperationException("A dialog needs an activity context.");

        private bool _showing;

        public View? FindViewById(int id) => Content?.FindViewById(id);
        public void Show() => Host.OnUi(() =>
        {
            if (_showing || Content is null) return;
            _showing = true;
            Host.ShowWindow(_owner, new Window(GetType().Name, Content, () => { if (Cancelable) Dismiss(); }), Alert());
        });

        /// <summary>What the phone prints when the dialog is shown (an AlertDialog's message).</summary>
        private protected virtual string? Alert() => null;

        public void Dismiss() => Host.OnUi(() =>
        {
            _showing = false;
            Host.CloseWindow(_owner, Content);
        });
    }

    public class Service : ContextWrapper
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string? Label { get; set; }
        public string? Icon { get; set; }
        public string? Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public string? Theme { get; set; }
        public string? Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string? Name { get; set; }
        public string? Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
        public string[]? Categories { get; set; }
        public string? DataScheme { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent) => Intent = intent;
        internal Intent Intent { get; }
        /// <summary>
        /// The requestCode and flags are ignored and a new object is built on each call. On
        /// Android, they decide whether a matching PendingIntent is reused or updated, and whether
        /// it can be changed.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance) : Java.Lang.Object
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public string? Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal readonly Dictionary<string, NotificationChannel> Channels = new();
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels) Channels[channel.Id] = channel;
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string? ChannelId, Title, Text;
        internal PendingIntent? ContentIntent;
    }
}

namespace Android.App.Job
{
    public enum NetworkType
    {
        Any = 1,
    }

    public sealed class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId, PersistableBundle extras)
        {
            JobId = jobId;
            Extras = extras;
        }

        public int JobId { get; }
        public PersistableBundle Extras { get; }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>
        /// Here wantsReschedule is ignored and only an event is printed. On Android, true asks the
        /// scheduler to run the job again after a backoff.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) => Host.Event($"JOB {@params.JobId} finished");
    }

    public sealed class JobInfo : Java.Lang.Object
    {
        internal int Id;
        internal ComponentName Service = null!;
        internal long IntervalMillis;
        internal PersistableBundle Extras = new();

        public sealed class Builder(int jobId, ComponentName jobService) : Java.Lang.Object
        {
            private readonly JobInfo _info = new() { Id = jobId, Service = jobService };
            public Builder SetPeriodic(long intervalMillis) { _info.IntervalMillis = intervalMillis; return this; }
            /// <summary>
            /// This builder ignores isPersisted and the network type. On Android, a persisted job
            /// survives a reboot and a required network type holds the job back until such a
            /// network is available.
            /// </summary>
            public Builder SetPersisted(bool isPersisted) => this;
            public Builder SetRequiredNetworkType(NetworkType networkType) => this;
            public Builder SetExtras(PersistableBundle extras) { _info.Extras = extras; return this; }
            public JobInfo Build() => _info;
        }
    }

    /// <summary>Keeps the scheduled jobs; the phone's "jobs" command runs them (Host.RunJobs).</summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        internal readonly Dictionary<int, JobInfo> Jobs = new();

        public int Schedule(JobInfo job)
        {
            lock (Jobs) Jobs[job.Id] = job;
            return ResultSuccess;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace Android.Icu.Text
{
    /// <summary>Named only by a `using static` (CheckMyBaseStationStatus.cs); no member is called.</summary>
    public class Transliterator : Java.Lang.Object
    {
    }
}
