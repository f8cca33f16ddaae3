// Stand-in for AndroidX.AppCompat.Widget of the AndroidX AppCompat binding: the AppCompat views (bases of Material's),
// Toolbar, SearchView and PopupMenu.
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatTextView : TextView { public AppCompatTextView(Context? context) : base(context) { } }
    public class AppCompatButton : Button { public AppCompatButton(Context? context) : base(context) { } }
    public class SwitchCompat : CompoundButton { public SwitchCompat(Context? context) : base(context) { } }
    public class LinearLayoutCompat : LinearLayout { public LinearLayoutCompat(Context? context) : base(context) { } }

    public class Toolbar : ViewGroup
    {
        private ImageButton? _navigation;
        private View.IOnClickListener? _navigationListener;
        private IMenuItem? _expanded;
        private Menu? _menu;
        public Toolbar(Context? context) : base(context) { }
        public string? Title { get; set; }
        public string? Subtitle { get; set; }
        public IMenu Menu => _menu ??= new Menu(Context);
        public event EventHandler<NavigationClickEventArgs>? NavigationClick;

        public void InflateMenu(int resId) => Res.InflateMenu(Context, resId, Menu);
        public void SetNavigationOnClickListener(View.IOnClickListener? listener) => _navigationListener = listener;

        /// <summary>The navigation (home/drawer) button: an ImageButton with the framework id "home" that the device can tap.</summary>
        internal void ShowNavigation(bool show)
        {
            if (_navigation == null)
            {
                if (!show) return;
                _navigation = new ImageButton(Context) { Id = Android.Resource.Id.Home, ImageSource = "navigation" };
                _navigation.Click += (_, _) => NavigationClicked();
                AddView(_navigation, 0);
            }
            _navigation.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        private void NavigationClicked()
        {
            if (_navigationListener != null || NavigationClick != null)
            {
                _navigationListener?.OnClick(_navigation);
                NavigationClick?.Invoke(this, new NavigationClickEventArgs(_navigation));
            }
            else if (Context is Android.App.Activity a)
                a.OnMenuItemSelected(0, new MenuItem(new Menu(a), 0, Android.Resource.Id.Home, "home"));
        }

        /// <summary>An options menu item's action view (a SearchView) shown expanded in the bar, where the device can type into it.</summary>
        internal void ShowExpanded(IMenuItem item)
        {
            CollapseShown();
            if (item.ActionView == null) return;
            _expanded = item;
            // Addressable on the screen by the menu item's id name (e.g. action_search).
            if (item.ActionView.Id <= 0) item.ActionView.Id = item.ItemId;
            AddView(item.ActionView);
        }

        internal bool CollapseShown()
        {
            var item = _expanded;
            if (item == null) return false;
            _expanded = null;
            RemoveView(item.ActionView);
            item.CollapseActionView();
            (item.ActionView as SearchView)?.OnActionViewCollapsed();
            return true;
        }

        internal bool IsShowing(IMenuItem item) => _expanded == item && item.ActionView?.Parent == this;

        public override void Inflated(System.Xml.Linq.XElement e)
        {
            base.Inflated(e);
            var title = (string?)e.Attribute(Res.AppNs + "title") ?? (string?)e.Attribute(Res.AndroidNs + "title");
            if (title != null) Title = Res.Resolve(title);
            var menu = (string?)e.Attribute(Res.AppNs + "menu");
            if (menu != null) InflateMenu(Res.Ref(menu));
        }

        public override string? Describe() => Title is { Length: > 0 } t ? "\"" + TextView.Flatten(t) + "\"" + (Subtitle is { Length: > 0 } st ? " \"" + st + "\"" : "") : null;

        public class NavigationClickEventArgs : EventArgs
        {
            public NavigationClickEventArgs(View? view) => View = view;
            public View? View { get; }
        }
    }

    /// <summary>A search field; the device types into it (ITypeable): the query is set (QueryTextChange) and, on submit, QueryTextSubmit is raised.</summary>
    public class SearchView : LinearLayoutCompat, ITypeable
    {
        public SearchView(Context? context) : base(context) { }
        public string Query { get; private set; } = "";
        public string? QueryHint { get; set; }
        public bool Iconified { get; set; } = true;
        public event EventHandler<QueryTextChangeEventArgs>? QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs>? QueryTextSubmit;

        public void OnActionViewExpanded() => Iconified = false;
        public void OnActionViewCollapsed() { SetQuery("", false); Iconified = true; }

        public void SetQuery(string? query, bool submit)
        {
            var text = query ?? "";
            if (text != Query)
            {
                Query = text;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, text));
            }
            // Any non-empty query is submitted here, even one of only spaces; AppCompat's
            // SearchView submits only when the trimmed query is non-empty.
            if (submit && text.Length > 0)
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, text));
            }
        }

        public void Type(string text, bool submit)
        {
            Iconified = false;
            SetQuery(text, submit);
        }

        public override string? Describe() => Query.Length > 0 ? "query \"" + Query + "\"" : QueryHint != null ? "hint \"" + QueryHint + "\"" : "search";

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

    }

    /// <summary>A popup menu anchored to a view, shown as an overlay whose items the device picks (IMenuView).</summary>
    public class PopupMenu : Java.Lang.Object, IOverlay, IMenuView
    {
        private readonly Context _context;
        private readonly Menu _menu;
        // The field and helper that apps reach through Java reflection to force icons (mPopup.setForceShowIcon).
        private readonly MenuPopupHelper mPopup = new();

        public PopupMenu(Context context, View anchor) : this(context, anchor, 0) { }
        public PopupMenu(Context context, View anchor, int gravity)
        {
            _context = context;
            Anchor = anchor;
            Gravity = gravity;
            _menu = new Menu(context);
        }

        public View Anchor { get; }
        public int Gravity { get; set; }
        public IMenu Menu => _menu;
        public bool IsShowing { get; private set; }
        public event EventHandler<MenuItemClickEventArgs>? MenuItemClick;
        public event EventHandler<DismissEventArgs>? DismissEvent;

        public void Inflate(int menuRes) => Res.InflateMenu(_context, menuRes, _menu);
        public void SetForceShowIcon(bool force) => mPopup.SetForceShowIcon(force);

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            lock (Host.Overlays) Host.Overlays.Add(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (Host.Overlays) Host.Overlays.Remove(this);
            DismissEvent?.Invoke(this, new DismissEventArgs(this));
        }

        /// <summary>Choosing an item: the click listener and event run, then the popup closes.</summary>
        public bool Select(IMenuItem item)
        {
            if (!item.IsEnabled) return false;
            var args = new MenuItemClickEventArgs(true, item);
            MenuItemClick?.Invoke(this, args);
            if (!item.HasSubMenu) Dismiss();
            // The result ignores args.Handled and is true whenever a handler is attached; the
            // binding returns the Handled value the handler leaves.
            return MenuItemClick != null;
        }

        Android.App.Activity? IOverlay.Owner => Android.App.Dialog.ActivityOf(_context) ?? Android.App.Dialog.ActivityOf(Anchor.Context) ?? Host.Current;
        View? IOverlay.Content => null;
        public string Describe() => "popup menu" + (Anchor.Id > 0 && Res.Name(Anchor.Id) is { } n ? " at " + n : "");
        public void Back() => Dismiss();

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu) => Menu = menu;
            public PopupMenu Menu { get; }
        }
    }

    /// <summary>The popup's inner helper (androidx.appcompat.view.menu.MenuPopupHelper), reached by Java reflection.</summary>
    public class MenuPopupHelper : Java.Lang.Object
    {
        public bool ForceShowIcon { get; private set; }
        public void SetForceShowIcon(bool forceShowIcon) => ForceShowIcon = forceShowIcon;
    }
}
