// Stand-in for Google.Android.Material.Navigation.NavigationView of the Material binding: the drawer's menu (app:menu) as an
// IMenuView the device picks items from, and its header (app:headerLayout) inflated as the first children so the device can tap it.
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using StandIn;

namespace Google.Android.Material.Navigation
{
    public class NavigationView : global::Android.Widget.FrameLayout, IMenuView
    {
        private readonly List<View> _headers = new();
        private readonly Menu _menu;
        private IOnNavigationItemSelectedListener? _listener;

        public NavigationView(Context? context) : base(context) => _menu = new Menu(context);
        public IMenu Menu => _menu;
        public int ItemTextAppearance { get; private set; }
        public event EventHandler<NavigationItemSelectedEventArgs>? NavigationItemSelected;

        public View? GetHeaderView(int index) => index >= 0 && index < _headers.Count ? _headers[index] : null;

        public View InflateHeaderView(int res)
        {
            var header = LayoutInflater.From(Context).Inflate(res, this, false)!;
            AddHeaderView(header);
            return header;
        }

        /// <summary>
        /// The Material NavigationView puts headers in a layout inside its menu list. This stub
        /// adds each header as a direct child of the view, after the earlier headers and ahead of
        /// every other child.
        /// </summary>
        public void AddHeaderView(View view)
        {
            _headers.Add(view);
            AddView(view, _headers.Count - 1);
        }

        public void InflateMenu(int resId) => Res.InflateMenu(Context, resId, _menu);
        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener? listener) => _listener = listener;
        public void SetItemTextAppearance(int resId) => ItemTextAppearance = resId;
        public void SetCheckedItem(int id) { if (_menu.FindItem(id) is MenuItem item) _menu.CheckOnly(item); }

        /// <summary>What tapping a drawer item does: it becomes the checked one and the listener is told.</summary>
        public bool Select(IMenuItem item)
        {
            if (!item.IsEnabled || !item.IsVisible) return false;
            if (item is MenuItem m && !item.HasSubMenu) _menu.CheckOnly(m);
            var handled = _listener?.OnNavigationItemSelected(item) ?? false;
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            return handled || NavigationItemSelected != null;
        }

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            var menu = (string?)e.Attribute(Res.AppNs + "menu");
            if (menu != null) InflateMenu(Res.Ref(menu));
            var header = (string?)e.Attribute(Res.AppNs + "headerLayout");
            if (header != null) InflateHeaderView(Res.Ref(header));
        }

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}
