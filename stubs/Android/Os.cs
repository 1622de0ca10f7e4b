// Stand-in for Android.OS: Looper (the one UI thread, run by the host), Handler, Message, Bundle,
// PersistableBundle and Build.VERSION. The main looper also installs a SynchronizationContext, so an await
// made on the UI thread comes back to it, as on Android.
using System.Collections.Concurrent;
using Android.StandIn;

namespace Android.OS
{
    public sealed class Looper
    {
        private static readonly Lazy<Looper> _main = new(() => new Looper("main"));
        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        private Looper(string name)
        {
            // The main looper runs on a background thread started here, not on the process's first
            // thread as on Android.
            _thread = new Thread(Loop) { IsBackground = true, Name = name };
            _thread.Start();
        }

        public static Looper MainLooper => _main.Value;

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;
        internal int Pending => _queue.Count;

        internal void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the action on this looper's thread and waits for it (the host's way in).</summary>
        internal void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                finally { done.Set(); }
            });
            done.Wait();
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Host.Crash(e); }
            }
        }

        private sealed class LooperContext(Looper looper) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object? state) => looper.Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper;

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public Message ObtainMessage(int what) => new() { What = what };

        public bool SendMessage(Message msg)
        {
            _looper.Post(() => HandleMessage(msg));
            return true;
        }

        public virtual void HandleMessage(Message msg) { }
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public Bundle Data { get; set; } = new();
    }

    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object?> Values = new();
        public void PutString(string key, string? value) => Values[key] = value;
        /// <summary>
        /// A key stored with null, or with a value that is not a string, gives null here, while
        /// Android's getString returns the default in both cases.
        /// </summary>
        public string? GetString(string key, string? defaultValue) => Values.TryGetValue(key, out var v) ? v as string : defaultValue;
    }

    public sealed class Bundle : BaseBundle
    {
    }

    public sealed class PersistableBundle : BaseBundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        S = 31,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 14.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}
