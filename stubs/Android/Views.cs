// Stand-in for Android.Views (View, ViewGroup, LayoutInflater, menus) and Android.Widget (TextView, EditText,
// Button, CheckBox/ICheckable, ImageView, RelativeLayout, LinearLayout, Toast). LayoutInflater builds the view
// objects from the app's layout XML (Resources/layout/NAME.xml) and gives each view its id from the
// generated resource ids.
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public int Id { get; set; } = -1;
        /// <summary>The id's name in the layout (for the phone's screen and its "tap NAME").</summary>
        internal string? IdName { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Each view starts with margin layout params here, while a view made in code on Android
        /// has none (null) until a parent or inflater sets them.
        /// </summary>
        public ViewGroup.LayoutParams? LayoutParameters { get; set; } = new ViewGroup.MarginLayoutParams();
        public event EventHandler? Click;

        public View? FindViewById(int id) => Find(v => v.Id == id);
        public T? FindViewById<T>(int id) where T : View => (T?)FindViewById(id);

        internal virtual View? Find(Func<View, bool> match) => match(this) ? this : null;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click is not null;
        }

        /// <summary>What the phone prints after the view's id and type.</summary>
        internal virtual string Describe() => "";
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new();

        public ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// A negative index throws here; Android returns null for any index outside the children.
        /// </summary>
        public View? GetChildAt(int index) => index < _children.Count ? _children[index] : null;
        public void AddView(View child) => _children.Add(child);
        public void RemoveAllViews() => _children.Clear();
        internal IEnumerable<View> Children => _children;

        internal override View? Find(Func<View, bool> match) =>
            base.Find(match) ?? _children.Select(c => c.Find(match)).FirstOrDefault(v => v is not null);

        public class LayoutParams : Java.Lang.Object
        {
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin { get; set; }
            public int RightMargin { get; set; }
        }
    }

    public interface IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetEnabled(bool enabled);
    }

    internal sealed class Menu : IMenu
    {
    }

    internal sealed class MenuItem(int itemId) : IMenuItem
    {
        public int ItemId { get; } = itemId;
        /// <summary>
        /// The enabled state is ignored here; Android's menu item keeps it.
        /// </summary>
        public IMenuItem SetEnabled(bool enabled) => this;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private static Dictionary<string, Type>? _viewTypes;
        private readonly Context _context;

        private LayoutInflater(Context context) => _context = context;

        public static LayoutInflater From(Context context) => new(context);

        /// <summary>
        /// The root is used only for attaching here; Android also builds the inflated view's layout
        /// params from it.
        /// </summary>
        public View Inflate(int resource, ViewGroup? root, bool attachToRoot)
        {
            var xml = XDocument.Load(Host.App.LayoutFile(resource));
            var view = Build(xml.Root!);
            if (root is not null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Build(XElement element)
        {
            var types = _viewTypes ??= Host.App.ViewTypes();
            var tag = element.Name.LocalName.ToLowerInvariant();
            if (!types.TryGetValue(tag, out var type))
                throw new InvalidOperationException($"Layout: no view type {element.Name.LocalName}");
            var view = (View)Activator.CreateInstance(type, _context)!;

            string? Attr(string name) => (string?)element.Attribute(XName.Get(name, AndroidNs));
            if (Attr("id") is { } id && id.Split('/') is [_, var idName])
            {
                view.IdName = idName;
                view.Id = Host.App.Id("Id", idName);
            }
            view.Visibility = Attr("visibility") switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => ViewStates.Visible,
            };
            view.Enabled = Attr("enabled") != "false";
            if (view is Android.Widget.TextView text)
            {
                text.Text = Value(Attr("text"));
                if (Attr("textColor") is { } color && color.StartsWith("@color/"))
                    text.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(_context, Host.App.Id("Color", color[7..])));
            }
            if (view is Android.Widget.ICheckable checkable)
                checkable.Checked = Attr("checked") == "true";
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Build(child));
            return view;
        }

        private string? Value(string? text) =>
            text is not null && text.StartsWith("@string/") ? _context.GetString(Host.App.Id("String", text[8..])) : text;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string? Text { get; set; }
        internal ColorStateList? TextColor { get; private set; }

        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetTextColor(ColorStateList colors) => TextColor = colors;
        /// <summary>
        /// The size is ignored here, unlike Android, which changes the text size.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) { }

        internal override string Describe() => $"\"{Text}\"" + (TextColor is null ? "" : $" ({TextColor.Name})");
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public interface ICheckable
    {
        bool Checked { get; set; }
        void Toggle();
    }

    public class CheckBox : Button, ICheckable
    {
        public CheckBox(Context context) : base(context) { }

        public bool Checked { get; set; }
        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast is printed by the phone when shown.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private Toast(string text) => _text = text;

        /// <summary>
        /// The duration is ignored here; Android uses it for how long the toast stays up.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new(context.GetString(resId));

        public void Show() => Host.Event($"TOAST: {_text}");
        /// <summary>
        /// Cancel does nothing here; Android hides the toast.
        /// </summary>
        public void Cancel() { }
    }
}
