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
    public enum TextDirection { Inherit = 0, FirstStrong = 1, AnyRtl = 2, Ltr = 3, Rtl = 4, Locale = 5 }
    [Flags] public enum SystemUiFlags { Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 256, LayoutFullscreen = 1024, ImmersiveSticky = 4096, LightStatusBar = 8192 }
    [Flags] public enum GravityFlags { NoGravity = 0, Center = 17, CenterHorizontal = 1, CenterVertical = 16, Left = 3, Right = 5, Top = 48, Bottom = 80, Start = 8388611, End = 8388613, FillHorizontal = 7, Fill = 119 }

    public class View : Java.Lang.Object
    {
        private ViewStates _visibility;
        private Action? _clickListener;
        public View(Context? context) => Context = context!;
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup? Parent { get; internal set; }
        public Java.Lang.Object? Tag { get; set; }
        public object? StandInTag { get; set; }
        public ViewGroup.LayoutParams? LayoutParameters { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; } = true;
        public bool Focusable { get; set; } = true;
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1;
        public float Rotation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float PivotX { get; set; }
        public float PivotY { get; set; }
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 200;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public LayoutDirection LayoutDirection { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextDirection TextDirection { get; set; }
        public Drawable? Background { get; set; }
        public Android.Content.Res.ColorStateList? BackgroundTintList { get; set; }
        public float Elevation { get; set; }
        public SystemUiFlags SystemUiVisibility { get; set; }
        public int ScrollY { get; set; }
        public Android.Views.Animations.Animation? Animation { get; set; }
        public View RootView => Parent?.RootView ?? this;
        public Android.Content.Res.Resources Resources => Context.Resources;
        public string? ContentDescription { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new();

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        /// <summary>Shown on the screen: visible itself and in every parent.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        public bool IsAttachedToWindow => RootView is DecorView;

        public event EventHandler? Click;
        public event EventHandler<LongClickEventArgs>? LongClick;

        public void SetOnClickListener(IOnClickListener? listener) => _clickListener = listener == null ? null : () => listener.OnClick(this);
        public void SetOnLongClickListener(IOnLongClickListener? listener) { }
        public void SetOnTouchListener(IOnTouchListener? listener) { }
        public virtual bool HasOnClickListeners => _clickListener != null || Click != null;

        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            var handled = _clickListener != null || Click != null;
            _clickListener?.Invoke();
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return args.Handled;
        }

        public T? FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual View? FindViewById(int id) => Id == id ? this : null;

        public T? FindViewWithTag<T>(Java.Lang.Object tag) where T : View => null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resId) => Background = new Drawable(Res.GetString(resId));
        public void SetBackgroundDrawable(Drawable? d) => Background = d;
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetPaddingRelative(int start, int top, int end, int bottom) { }
        public void SetMinimumHeight(int h) { }
        public void SetMinimumWidth(int w) { }
        public void SetLayerType(LayerType type, Paint? paint) { }
        public bool RequestFocus() => true;
        public void ClearFocus() { }
        public void Invalidate() { }
        public void RequestLayout() { }
        public void BringToFront() { }
        public void StartAnimation(Android.Views.Animations.Animation? animation) { animation?.RunOn(this); }
        public void ClearAnimation() { }
        public ViewPropertyAnimator Animate() => new(this);
        public bool Post(Action action) { Host.Post(action); return true; }
        public bool PostDelayed(Action action, long delay) { Host.PostDelayed(action, delay); return true; }
        public bool Post(Java.Lang.IRunnable r) => Post(r.Run);
        public void GetLocationOnScreen(int[] location) { }
        public void Measure(int w, int h) { }
        public void SetOnScrollChangeListener(IOnScrollChangeListener? listener) { }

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
        public interface IOnLongClickListener { bool OnLongClick(View? v); }
        public interface IOnTouchListener { bool OnTouch(View? v, MotionEvent? e); }
        public interface IOnScrollChangeListener { void OnScrollChange(View? v, int scrollX, int scrollY, int oldScrollX, int oldScrollY); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) => Handled = handled;
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public MotionEvent? Event { get; set; }
        }

        public static int Generate() => Res.Id("id", "generated_" + Guid.NewGuid().ToString("N"));
        public static int GenerateViewId() => Generate();
    }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Context? @base, int themeResId) : base(@base) { }
    }

    public class MotionEvent : Java.Lang.Object { public MotionEventActions Action { get; set; } }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public bool IsAlive => true;
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        public ViewPropertyAnimator(View view) => _view = view;
        public ViewPropertyAnimator Alpha(float v) { _view.Alpha = v; return this; }
        public ViewPropertyAnimator Rotation(float v) { _view.Rotation = v; return this; }
        public ViewPropertyAnimator TranslationY(float v) { _view.TranslationY = v; return this; }
        public ViewPropertyAnimator TranslationX(float v) { _view.TranslationX = v; return this; }
        public ViewPropertyAnimator ScaleX(float v) { _view.ScaleX = v; return this; }
        public ViewPropertyAnimator ScaleY(float v) { _view.ScaleY = v; return this; }
        public ViewPropertyAnimator SetDuration(long ms) => this;
        public ViewPropertyAnimator SetStartDelay(long ms) => this;
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable r) { Host.Post(r.Run); return this; }
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener? l) => this;
        public void Start() { }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new();
        public ViewGroup(Context? context) : base(context) { }
        public IReadOnlyList<View> Children => _children;
        public int ChildCount => _children.Count;
        public View? GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public int IndexOfChild(View? child) => child == null ? -1 : _children.IndexOf(child);
        public bool ClipToPadding { get; set; }
        public bool ClipChildren { get; set; }
        public void RequestDisallowInterceptTouchEvent(bool disallow) { }
        public Android.Animation.LayoutTransition? LayoutTransition { get; set; }

        public virtual void AddView(View? child) => AddView(child, -1);
        public void AddView(View? child, LayoutParams? p) { if (child != null) child.LayoutParameters = p; AddView(child); }
        public void AddView(View? child, int width, int height) => AddView(child);

        public virtual void AddView(View? child, int index)
        {
            if (child == null) return;
            child.Parent?.RemoveView(child);
            child.Parent = this;
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
        }

        public virtual void RemoveView(View? child)
        {
            if (child != null && _children.Remove(child)) child.Parent = null;
        }

        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        public void RemoveAllViewsInLayout() => RemoveAllViews();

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
            public const int WrapContent = -2;
            public const int FillParent = -1;
            public int Width { get; set; }
            public int Height { get; set; }
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams? source) : this(source?.Width ?? -1, source?.Height ?? -2) { }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams? source) : base(source) { }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
            public int MarginStart { get; set; }
            public int MarginEnd { get; set; }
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
        public WindowManagerLayoutParams Attributes { get; set; } = new();
        public Color StatusBarColor { get; set; }
        public Color NavigationBarColor { get; set; }
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetBackgroundDrawable(Drawable? d) { }
        public void SetLayout(int width, int height) { }
        public void SetGravity(GravityFlags g) { }
        public void RequestFeature(WindowFeatures f) { }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public float DimAmount { get; set; }
        public GravityFlags Gravity { get; set; }
    }

    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024, TranslucentStatus = 67108864, TranslucentNavigation = 134217728, DrawsSystemBarBackgrounds = int.MinValue, LayoutNoLimits = 512, Secure = 8192, DimBehind = 2 }
    [Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2, StateAlwaysHidden = 3 }
    public enum WindowFeatures { NoTitle = 1, ActionBar = 8 }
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
            public const int Text2 = 16908309;
            public const int Message = 16908299;
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Color
        {
            public const int White = 17170443;
            public const int Black = 17170444;
            public const int Transparent = 17170445;
        }

        public static class Attribute
        {
            public const int SelectableItemBackground = 16843534;
        }

        public static class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
        }

        public static class Drawable
        {
            public const int IcMenuShare = 17301586;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string Vibrate = "android.permission.VIBRATE";
        }
    }
}
