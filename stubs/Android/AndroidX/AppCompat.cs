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

        /// <summary>
        /// Always returns false, so Up navigation does nothing unless a subclass overrides it;
        /// AppCompat's version starts the parent activity and finishes this one when a parent
        /// intent is declared.
        /// </summary>
        public virtual bool OnSupportNavigateUp() => false;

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
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => _toolbar.ShowNavigation(showHomeAsUp);
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightFollowSystem = -1, ModeNightNo = 1, ModeNightYes = 2;
        private static int _defaultNightMode = ModeNightFollowSystem;

        /// <summary>Kept for the app to read back; the stand-in draws nothing, so no activity is recreated for it.</summary>
        public static int DefaultNightMode
        {
            get => _defaultNightMode;
            set => _defaultNightMode = value;
        }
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
        internal AlertDialog(Android.App.AlertParams p) : base(p.Context) => p.Apply(this, _buttons);

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.AlertParams _p;
            public Builder(Context context) => _p = new Android.App.AlertParams { Context = context };
            private Builder Do(Action a) { a(); return this; }
            public Builder SetTitle(string? title) => Do(() => _p.Title = title);
            public Builder SetMessage(string? message) => Do(() => _p.Message = message);
            public Builder SetIcon(int resId) => Do(() => _p.IconName = Res.Name(resId));
            public Builder SetCancelable(bool cancelable) => Do(() => _p.Cancelable = cancelable);
            public Builder SetPositiveButton(string? text, IDialogInterfaceOnClickListener? l) => Do(() => _p.Buttons[-1] = (text ?? "", Android.App.AlertParams.Of(l)));
            public Builder SetNegativeButton(string? text, IDialogInterfaceOnClickListener? l) => Do(() => _p.Buttons[-2] = (text ?? "", Android.App.AlertParams.Of(l)));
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

        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar? toolbar, int openRes, int closeRes)
        {
            _activity = activity;
            _drawer = drawerLayout;
            _toolbar = toolbar ?? (activity as AppCompatActivity)?.SupportActionBarToolbar;
            // The click always toggles the start drawer, even when DrawerIndicatorEnabled is
            // false; the library's toggle only toggles while the indicator is enabled.
            _toolbar?.SetNavigationOnClickListener(new Click(Toggle));
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;
        public event EventHandler<AndroidX.DrawerLayout.Widget.DrawerLayout.DrawerOpenedEventArgs>? DrawerOpened;
        public event EventHandler<AndroidX.DrawerLayout.Widget.DrawerLayout.DrawerClosedEventArgs>? DrawerClosed;

        /// <summary>
        /// Only shows or hides the navigation button; the library also sets the indicator to match
        /// whether the drawer is open.
        /// </summary>
        public void SyncState() => _toolbar?.ShowNavigation(DrawerIndicatorEnabled);

        private void Toggle()
        {
            if (_drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) _drawer.CloseDrawer(AndroidX.Core.View.GravityCompat.Start);
            else _drawer.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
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
