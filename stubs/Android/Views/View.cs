// Stand-in for Android.Views.View and ViewGroup of Mono.Android: the view tree the device prints and taps.
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum LayoutDirection { Ltr = 0, Rtl = 1, Inherit = 2, Locale = 3 }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    [Flags] public enum GravityFlags { NoGravity = 0, Center = 17, CenterHorizontal = 1, CenterVertical = 16, Left = 3, Right = 5, Top = 48, Bottom = 80, Start = 8388611, End = 8388613, FillHorizontal = 7, Fill = 119 }

    public class View : Java.Lang.Object
    {
        private ViewStates _visibility;
        public View(Context? context) => Context = context!;
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup? Parent { get; internal set; }
        public ViewGroup.LayoutParams? LayoutParameters { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float PivotX { get; set; }
        public float PivotY { get; set; }
        /// <summary>
        /// Width and height start at fixed values here and never follow layout, while Android
        /// reports 0 until the view is laid out.
        /// </summary>
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 200;
        public LayoutDirection LayoutDirection { get; set; }
        public Drawable? Background { get; set; }
        public Android.Content.Res.ColorStateList? BackgroundTintList { get; set; }
        public Android.Views.Animations.Animation? Animation { get; set; }
        public Android.Content.Res.Resources Resources => Context.Resources;

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set { CheckThread(); _visibility = value; }
        }

        /// <summary>As Android's view root: a view shown in a window is touched on the main thread only.</summary>
        protected void CheckThread()
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            if (root is DecorView && !Host.IsMainThread)
                throw new Java.Lang.RuntimeException("Only the original thread that created a view hierarchy can touch its views.");
        }

        public event EventHandler? Click;

        /// <summary>
        /// A disabled view gives false here without raising Click, while Android's performClick
        /// runs the click listener whether or not the view is enabled.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            var handled = Click != null;
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public T? FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>
        /// An id of -1 matches a view whose Id is -1 here, while Android returns null at once for
        /// that id, which is View.NO_ID.
        /// </summary>
        public virtual View? FindViewById(int id) => Id == id ? this : null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resId) => Background = new Drawable(Res.GetString(resId));
        /// <summary>
        /// Always true in this stub, and ClearFocus does nothing, while Android returns false when
        /// the view cannot take focus.
        /// </summary>
        public bool RequestFocus() => true;
        public void ClearFocus() { }
        public void StartAnimation(Android.Views.Animations.Animation? animation) { animation?.RunOn(this); }

        /// <summary>Reads the layout XML attributes the stand-in keeps.</summary>
        public virtual void Inflated(XElement e)
        {
            var id = (string?)e.Attribute(Res.AndroidNs + "id");
            if (id != null) Id = Res.Ref(id);
            var visibility = (string?)e.Attribute(Res.AndroidNs + "visibility");
            if (visibility != null) Visibility = Res.ParseVisibility(visibility);
            var enabled = (string?)e.Attribute(Res.AndroidNs + "enabled");
            if (enabled != null) Enabled = enabled != "false";
        }

        protected internal virtual void OnFinishInflate() { }

        /// <summary>What the device prints for this view after its id and type, or null for nothing.</summary>
        public virtual string? Describe() => Background is { } b && b.Describe() is { } s ? s : null;

        public interface IOnClickListener { void OnClick(View? v); }
    }

    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Context? @base, int themeResId) : base(@base) { }
    }

    public class MotionEvent : Java.Lang.Object { public MotionEventActions Action { get; set; } }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new();
        public ViewGroup(Context? context) : base(context) { }
        public IReadOnlyList<View> Children => _children;
        public int ChildCount => _children.Count;
        public void RequestDisallowInterceptTouchEvent(bool disallow) { }

        public virtual void AddView(View? child) => AddView(child, -1);

        public virtual void AddView(View? child, int index)
        {
            // A null child is ignored and a child that already has a parent is moved here, while
            // Android throws in both cases.
            if (child == null) return;
            child.Parent?.RemoveView(child);
            child.Parent = this;
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
        }

        public virtual void RemoveView(View? child)
        {
            if (child != null && _children.Remove(child)) child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        public override View? FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children.ToList())
                if (child.FindViewById(id) is { } found) return found;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public int Width { get; set; }
            public int Height { get; set; }
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams? source) : this(source?.Width ?? -1, source?.Height ?? -2) { }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams? source) : base(source) { }
        }
    }

    /// <summary>The window's root: holds the content frame.</summary>
    public sealed class DecorView : Android.Widget.FrameLayout
    {
        public DecorView(Context context) : base(context) { }
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Decor = new DecorView(context);
            Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            Decor.AddView(Content);
        }
        internal DecorView Decor { get; }
        public View DecorView => Decor;
        internal ViewGroup Content { get; }
    }
}

namespace Android
{
    /// <summary>Framework resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
            public const int Content = 16908290;
            public const int Text1 = 16908308;
            public const int Message = 16908299;
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}
