// Stand-in for AndroidX.AppCompat.App of the AndroidX AppCompat binding: AppCompatActivity with its support action bar over a
// Toolbar, AlertDialog (an overlay, see Android.App.Dialog), AppCompatDelegate's night mode (kept), ActionBarDrawerToggle.
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using StandIn;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        private Toolbar? _toolbar;
        public ActionBar? SupportActionBar { get; private set; }
        internal Toolbar? SupportActionBarToolbar => _toolbar;
        public AppCompatDelegate Delegate { get; } = new();

        public void SetSupportActionBar(Toolbar? toolbar)
        {
            _toolbar = toolbar;
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null && toolbar.Title == null) toolbar.Title = Title;
            InvalidateOptionsMenu();
        }

        public override string? Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                if (_toolbar != null) _toolbar.Title = value;
            }
        }

        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
        public virtual bool OnSupportNavigateUp() => false;
        public void SupportFinishAfterTransition() => Finish();
        public void SupportRequestWindowFeature(int featureId) { }

        /// <summary>Choosing an options item; one with an action view (a SearchView) also expands it into the toolbar.</summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            var handled = base.OnMenuItemSelected(featureId, item);
            if (item.ItemId == Android.Resource.Id.Home && !handled && OnSupportNavigateUp()) handled = true;
            if (item is MenuItem menuItem && item.ActionView != null && !IsFinishing)
            {
                var expanded = menuItem.IsActionViewExpanded || item.ExpandActionView();
                if (expanded && _toolbar != null && !_toolbar.IsShowing(item))
                {
                    _toolbar.ShowExpanded(item);
                    if (item.ActionView is Widget.SearchView sv) sv.OnActionViewExpanded();
                }
            }
            return handled;
        }

        /// <summary>Back first collapses an expanded action view, as AppCompat's window does.</summary>
        internal override bool StandInBackFirst() => _toolbar?.CollapseShown() ?? false;
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Toolbar _toolbar;
        internal ActionBar(Toolbar toolbar) => _toolbar = toolbar;
        public string? Title { get => _toolbar.Title; set => _toolbar.Title = value; }
        public string? Subtitle { get => _toolbar.Subtitle; set => _toolbar.Subtitle = value; }
        public bool IsShowing => _toolbar.Visibility == ViewStates.Visible;
        public float Elevation { get; set; }
        public Android.Views.View? CustomView { get; set; }
        public void SetTitle(int resId) => Title = Res.GetString(resId);
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => _toolbar.ShowNavigation(showHomeAsUp);
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayShowTitleEnabled(bool showTitle) { }
        public void SetDisplayShowCustomEnabled(bool showCustom) { }
        public void SetHomeAsUpIndicator(int resId) { }
        public void SetHomeAsUpIndicator(Android.Graphics.Drawables.Drawable? indicator) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable? d) { }
        public void Hide() => _toolbar.Visibility = ViewStates.Gone;
        public void Show() => _toolbar.Visibility = ViewStates.Visible;
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightFollowSystem = -1, ModeNightUnspecified = -100, ModeNightNo = 1, ModeNightYes = 2, ModeNightAutoBattery = 3, ModeNightAuto = 0;
        private static int _defaultNightMode = ModeNightFollowSystem;

        /// <summary>Kept for the app to read back; the stand-in draws nothing, so no activity is recreated for it.</summary>
        public static int DefaultNightMode
        {
            get => _defaultNightMode;
            set => _defaultNightMode = value;
        }

        public static void SetDefaultNightMode(int mode) => DefaultNightMode = mode;
        public static bool CompatVectorFromResourcesEnabled { get; set; }
        public int LocalNightMode { get; set; } = ModeNightUnspecified;
        public void SetLocalNightMode(int mode) => LocalNightMode = mode;
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    public class AppCompatDialogFragment : DialogFragment
    {
        public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState) => new AppCompatDialog(RequireContext(), Theme);
    }

    public class AlertDialog : AppCompatDialog
    {
        private readonly Dictionary<int, Android.Widget.Button> _buttons = new();
        protected AlertDialog(Context context) : base(context) { }
        internal AlertDialog(Android.App.AlertParams p) : base(p.Context) => p.Apply(this, _buttons);
        public Android.Widget.Button? GetButton(int whichButton) => _buttons.GetValueOrDefault(whichButton);
        public void SetMessage(string? message) { if (FindViewById<Android.Widget.TextView>(Android.Resource.Id.Message) is { } t) t.Text = message; }

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.AlertParams _p;
            public Builder(Context context) => _p = new Android.App.AlertParams { Context = context };
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context => _p.Context;
            private Builder Do(Action a) { a(); return this; }
            public Builder SetTitle(string? title) => Do(() => _p.Title = title);
            public Builder SetTitle(int resId) => Do(() => _p.Title = Res.GetString(resId));
            public Builder SetTitle(Java.Lang.ICharSequence? title) => Do(() => _p.Title = title?.ToString());
            public Builder SetMessage(string? message) => Do(() => _p.Message = message);
            public Builder SetMessage(int resId) => Do(() => _p.Message = Res.GetString(resId));
            public Builder SetMessage(Java.Lang.ICharSequence? message) => Do(() => _p.Message = message?.ToString());
            public Builder SetIcon(int resId) => Do(() => _p.IconName = Res.Name(resId));
            public Builder SetIcon(Android.Graphics.Drawables.Drawable? icon) => this;
            public Builder SetCancelable(bool cancelable) => Do(() => _p.Cancelable = cancelable);
            public Builder SetView(Android.Views.View? view) => Do(() => _p.View = view);
            public Builder SetView(int layoutResId) => Do(() => _p.ViewLayout = layoutResId);
            public Builder SetPositiveButton(string? text, IDialogInterfaceOnClickListener? l) => Do(() => _p.Buttons[-1] = (text ?? "", Android.App.AlertParams.Of(l)));
            public Builder SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? h) => Do(() => _p.Buttons[-1] = (text ?? "", Android.App.AlertParams.Of(h)));
            public Builder SetPositiveButton(int resId, IDialogInterfaceOnClickListener? l) => SetPositiveButton(Res.GetString(resId), l);
            public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs>? h) => SetPositiveButton(Res.GetString(resId), h);
            public Builder SetNegativeButton(string? text, IDialogInterfaceOnClickListener? l) => Do(() => _p.Buttons[-2] = (text ?? "", Android.App.AlertParams.Of(l)));
            public Builder SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? h) => Do(() => _p.Buttons[-2] = (text ?? "", Android.App.AlertParams.Of(h)));
            public Builder SetNegativeButton(int resId, IDialogInterfaceOnClickListener? l) => SetNegativeButton(Res.GetString(resId), l);
            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs>? h) => SetNegativeButton(Res.GetString(resId), h);
            public Builder SetNeutralButton(string? text, IDialogInterfaceOnClickListener? l) => Do(() => _p.Buttons[-3] = (text ?? "", Android.App.AlertParams.Of(l)));
            public Builder SetNeutralButton(string? text, EventHandler<DialogClickEventArgs>? h) => Do(() => _p.Buttons[-3] = (text ?? "", Android.App.AlertParams.Of(h)));
            public Builder SetNeutralButton(int resId, IDialogInterfaceOnClickListener? l) => SetNeutralButton(Res.GetString(resId), l);
            public Builder SetNeutralButton(int resId, EventHandler<DialogClickEventArgs>? h) => SetNeutralButton(Res.GetString(resId), h);
            public Builder SetItems(string[]? items, EventHandler<DialogClickEventArgs>? h) => Do(() => { _p.Items = items; _p.ItemsListener = Android.App.AlertParams.Of(h); });
            public Builder SetItems(string[]? items, IDialogInterfaceOnClickListener? l) => Do(() => { _p.Items = items; _p.ItemsListener = Android.App.AlertParams.Of(l); });
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs>? h) => SetItems(Res.GetStringArray(itemsId), h);
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener? l) => Do(() => _p.OnDismiss = l);
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener? l) => Do(() => _p.OnCancel = l);
            public AlertDialog Create() => new(_p);
            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }

    /// <summary>Links a DrawerLayout with the toolbar's navigation button: tapping it opens or closes the start drawer.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly Android.App.Activity _activity;
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout _drawer;
        private readonly Toolbar? _toolbar;

        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openRes, int closeRes)
            : this(activity, drawerLayout, null, openRes, closeRes) { }

        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar? toolbar, int openRes, int closeRes)
        {
            _activity = activity;
            _drawer = drawerLayout;
            _toolbar = toolbar ?? (activity as AppCompatActivity)?.SupportActionBarToolbar;
            _toolbar?.SetNavigationOnClickListener(new Click(Toggle));
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;
        public bool DrawerSlideAnimationEnabled { get; set; } = true;
        public event EventHandler<AndroidX.DrawerLayout.Widget.DrawerLayout.DrawerOpenedEventArgs>? DrawerOpened;
        public event EventHandler<AndroidX.DrawerLayout.Widget.DrawerLayout.DrawerClosedEventArgs>? DrawerClosed;

        public void SyncState() => _toolbar?.ShowNavigation(DrawerIndicatorEnabled);

        private void Toggle()
        {
            if (_drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) _drawer.CloseDrawer(AndroidX.Core.View.GravityCompat.Start);
            else _drawer.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
        }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled) return false;
            Toggle();
            return true;
        }

        public void OnDrawerOpened(Android.Views.View drawerView) => DrawerOpened?.Invoke(this, new(drawerView));
        public void OnDrawerClosed(Android.Views.View drawerView) => DrawerClosed?.Invoke(this, new(drawerView));
        public void OnDrawerSlide(Android.Views.View drawerView, float slideOffset) { }
        public void OnDrawerStateChanged(int newState) { }

        private sealed class Click : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            private readonly Action _action;
            public Click(Action action) => _action = action;
            public void OnClick(Android.Views.View? v) => _action();
        }
    }
}
