// Stand-in for the AndroidX libraries the project calls: AppCompat (AppCompatActivity, ActionBar, AlertDialog,
// Toolbar), Fragment (FragmentActivity, DialogFragment, FragmentManager, FragmentTransaction), Core
// (ContextCompat, NotificationCompat, NotificationManagerCompat), plus the ViewPager and DrawerLayout types
// that only `using` directives name.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        private FragmentManager? _fragments;
        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        internal FragmentManager(FragmentActivity activity) => Activity = activity;
        public FragmentTransaction BeginTransaction() => new(this);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal readonly FragmentManager Manager;
        internal FragmentTransaction(FragmentManager manager) => Manager = manager;
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity? Activity { get; internal set; }
        public bool IsAdded { get; internal set; }
        public bool IsVisible { get; internal set; }

        public virtual void OnCreate(Bundle? savedInstanceState) { }
        public virtual View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) => null;
    }

    /// <summary>Shown by the host as a window over its activity, built from OnCreateView.</summary>
    public class DialogFragment : Fragment
    {
        public const int StyleNoTitle = 1;
        private View? _view;

        /// <summary>
        /// Both arguments are ignored in this stub; in AndroidX, SetStyle sets the dialog's style
        /// and theme, which apply when its dialog is created.
        /// </summary>
        public void SetStyle(int style, int theme) { }

        /// <summary>
        /// The tag is ignored and the transaction is never committed here; in AndroidX, Show adds
        /// the fragment under that tag and commits the transaction.
        /// </summary>
        public void Show(FragmentTransaction transaction, string? tag)
        {
            var activity = transaction.Manager.Activity;
            Host.OnUi(() =>
            {
                Activity = activity;
                IsAdded = true;
                OnCreate(null);
                _view = OnCreateView(LayoutInflater.From(activity), null, null);
                IsVisible = _view is not null;
                if (_view is not null)
                    Host.ShowWindow(activity, new Window(GetType().Name, _view, Dismiss));
            });
        }

        public void Dismiss() => Host.OnUi(() =>
        {
            IsVisible = IsAdded = false;
            if (Activity is not null) Host.CloseWindow(Activity, _view);
        });
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar? SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar? toolbar) =>
            SupportActionBar = toolbar is null ? null : new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => _toolbar = toolbar;
        internal bool HomeAsUp => _toolbar.HomeAsUp;
        /// <summary>Shows the toolbar's "home" (up) button, which the phone can tap.</summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => _toolbar.HomeAsUp = showHomeAsUp;
        /// <summary>
        /// This does nothing in this stub; in AndroidX it turns the action bar's home button on or
        /// off.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public class AlertDialog : Android.App.Dialog
    {
        private AlertDialog(Context context) : base(context) { }

        private protected override string? Alert() =>
            ((Content as ViewGroup)?.Children.FirstOrDefault(v => v.IdName == "message") as TextView)?.Text ?? "";

        /// <summary>
        /// Lays the dialog out as a view named message, then the positive button, so that the phone prints and taps
        /// them like any other view.
        /// </summary>
        public class Builder(Context context) : Java.Lang.Object
        {
            private string? _message;
            private bool _cancelable = true;
            private readonly List<(string Name, string Text, EventHandler<DialogClickEventArgs>? Handler, int Which)> _buttons = new();

            public Builder SetMessage(string? message) { _message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs>? handler) => Button("positive", text, handler, -1);

            private Builder Button(string name, string text, EventHandler<DialogClickEventArgs>? handler, int which)
            {
                _buttons.Add((name, text, handler, which));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context) { Cancelable = _cancelable };
                var root = new LinearLayout(context);
                if (_message is not null) root.AddView(new TextView(context) { IdName = "message", Text = _message });
                foreach (var (name, text, handler, which) in _buttons)
                {
                    var button = new Android.Widget.Button(context) { IdName = name, Text = text };
                    button.Click += (s, e) =>
                    {
                        handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    };
                    root.AddView(button);
                }
                dialog.Content = root;
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs(int which) : EventArgs
    {
        public int Which { get; } = which;
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>Its child 0 is the title's TextView.</summary>
    public class Toolbar : ViewGroup
    {
        private readonly TextView _title;

        public Toolbar(Context context) : base(context) => AddView(_title = new TextView(context));

        public string? Title
        {
            get => _title.Text;
            set => _title.Text = value;
        }

        internal bool HomeAsUp { get; set; }

        internal override string Describe() => HomeAsUp ? "(tap home: up)" : "";
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Reads the colour from the app's values/colors.xml.</summary>
        public static ColorStateList GetColorStateList(Context context, int id) => Host.App.GetColor(id);
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder(Context context, string channelId) : Java.Lang.Object
        {
            private readonly Notification _notification = new() { ChannelId = channelId };

            /// <summary>
            /// Auto-cancel is ignored in this stub; in AndroidX it makes the notification go away
            /// when the user taps it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent? intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(Style? style)
            {
                if (style is BigTextStyle big)
                {
                    _notification.Title = big.Title;
                    _notification.Text = big.Text;
                }
                return this;
            }
            public Notification Build() => _notification;
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        /// <summary>
        /// The builder argument is ignored here; in AndroidX this constructor attaches the style to
        /// that builder, so the builder needs no SetStyle call.
        /// </summary>
        public class BigTextStyle(Builder builder) : Style
        {
            internal string? Title, Text;
            public BigTextStyle SetBigContentTitle(string? title) { Title = title; return this; }
            public BigTextStyle BigText(string? text) { Text = text; return this; }
        }
    }

    /// <summary>A notification is printed by the phone when posted.</summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat() { }

        public static NotificationManagerCompat From(Context context) => new();

        public void Notify(int id, Notification notification)
        {
            var manager = (NotificationManager)Host.SystemService(Context.NotificationService)!;
            string? channel;
            lock (manager.Channels) channel = manager.Channels.GetValueOrDefault(notification.ChannelId ?? "")?.Name;
            Host.Posted(id, notification);
            Host.Event($"NOTIFICATION {id} [{channel ?? notification.ChannelId}]: {notification.Title} | {notification.Text}");
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    /// <summary>Named only by a `using static` (AgriBusGToolsSettingActivity.cs); no member is called.</summary>
    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context) { }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>Named only by a `using` (AgriBusGToolsSettingActivity.cs); no member is called.</summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
    }
}
