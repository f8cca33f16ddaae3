// Stand-in for Android.Views menus and inflaters of Mono.Android, and AndroidX.Core.View's menu host.
using Android.Content;
using StandIn;

namespace Android.Views
{
    public interface IMenuItem
    {
        int ItemId { get; }
        string? Title { get; }
        Java.Lang.ICharSequence? TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        bool IsEnabled { get; }
        View? ActionView { get; }
        ISubMenu? SubMenu { get; }
        bool HasSubMenu { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetTitle(int resId);
        IMenuItem SetIcon(int resId);
        IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener? listener);
        bool ExpandActionView();
        bool CollapseActionView();
    }

    public interface IMenuItemOnActionExpandListener
    {
        bool OnMenuItemActionExpand(IMenuItem item);
        bool OnMenuItemActionCollapse(IMenuItem item);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem? GetItem(int index);
        IMenuItem? FindItem(int id);
        IMenuItem? Add(int groupId, int itemId, int order, string? title);
        ISubMenu? AddSubMenu(int groupId, int itemId, int order, string? title);
        void Clear();
    }

    public interface ISubMenu : IMenu { }

    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> _items = new();
        public Context? Context { get; }
        public Menu(Context? context) => Context = context;
        public IReadOnlyList<MenuItem> Items => _items;
        public int Size() => _items.Count;
        /// <summary>
        /// Out-of-range indices give null in this stub, unlike Android, which throws.
        /// </summary>
        public IMenuItem? GetItem(int index) => index >= 0 && index < _items.Count ? _items[index] : null;

        public IMenuItem? FindItem(int id)
        {
            foreach (var i in _items)
            {
                if (i.ItemId == id) return i;
                if (i.SubMenu?.FindItem(id) is { } found) return found;
            }
            return null;
        }

        /// <summary>
        /// The order argument is ignored in this stub, so items stay in insertion order, while
        /// Android sorts items by their order value.
        /// </summary>
        public IMenuItem? Add(int groupId, int itemId, int order, string? title)
        {
            var item = new MenuItem(this, groupId, itemId, title);
            _items.Add(item);
            return item;
        }

        public ISubMenu? AddSubMenu(int groupId, int itemId, int order, string? title)
        {
            // An existing item with the same id, sub menus included, is reused in this stub, while
            // Android adds a new item on every call.
            var item = (MenuItem?)FindItem(itemId) ?? (MenuItem)Add(groupId, itemId, order, title)!;
            return item.Sub ??= new SubMenu(Context, item);
        }

        public void Clear() => _items.Clear();

        /// <summary>All items, those of sub menus included, in order.</summary>
        public IEnumerable<MenuItem> AllItems() => _items.SelectMany(i => new[] { i }.Concat(i.Sub?.AllItems() ?? Enumerable.Empty<MenuItem>()));

        /// <summary>Checks one item and unchecks the others, as a checkable group does.</summary>
        internal void CheckOnly(MenuItem item) { foreach (var i in AllItems()) i.IsCheckedRaw = i == item; }
    }

    public class SubMenu : Menu, ISubMenu
    {
        public SubMenu(Context? context, IMenuItem item) : base(context) => Item = item;
        public IMenuItem Item { get; }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu _menu;
        private View? _actionView;
        private IMenuItemOnActionExpandListener? _expandListener;
        public MenuItem(Menu menu, int groupId, int itemId, string? title) { _menu = menu; GroupId = groupId; ItemId = itemId; Title = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public string? Title { get; private set; }
        public Java.Lang.ICharSequence? TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
        public bool IsVisible { get; private set; } = true;
        internal bool IsCheckedRaw { get; set; }
        public bool IsChecked => IsCheckedRaw;
        public bool IsCheckable { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsActionViewExpanded { get; private set; }
        public string? IconName { get; set; }
        public System.Type? ActionViewType { get; set; }
        internal SubMenu? Sub { get; set; }
        public ISubMenu? SubMenu => Sub;
        public bool HasSubMenu => Sub != null;

        public View? ActionView
        {
            get
            {
                if (_actionView == null && ActionViewType != null && _menu.Context != null)
                    _actionView = (View)Activator.CreateInstance(ActionViewType, _menu.Context)!;
                return _actionView;
            }
        }

        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        /// <summary>An item of a group with checkableBehavior "single": checking it unchecks the group's others.</summary>
        internal bool Exclusive { get; set; }
        public IMenuItem SetChecked(bool isChecked)
        {
            if (isChecked && Exclusive) foreach (var i in _menu.Items.Where(i => i.Exclusive && i.GroupId == GroupId)) i.IsCheckedRaw = false;
            IsCheckedRaw = isChecked;
            return this;
        }
        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public IMenuItem SetTitle(int resId) { Title = Res.GetString(resId); return this; }
        public IMenuItem SetIcon(int resId) { IconName = Res.Name(resId); return this; }
        public IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener? listener) { _expandListener = listener; return this; }

        /// <summary>
        /// The listener's return value is ignored in this stub, while on Android a false return
        /// from the listener stops the expand, and likewise the collapse.
        /// </summary>
        public bool ExpandActionView()
        {
            if (ActionView == null || IsActionViewExpanded) return false;
            IsActionViewExpanded = true;
            _expandListener?.OnMenuItemActionExpand(this);
            return true;
        }

        public bool CollapseActionView()
        {
            if (!IsActionViewExpanded) return false;
            IsActionViewExpanded = false;
            _expandListener?.OnMenuItemActionCollapse(this);
            return true;
        }

        public override string ToString() => Title ?? "";
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context? _context;
        public MenuInflater(Context? context) => _context = context;
        public void Inflate(int menuRes, IMenu? menu)
        {
            if (menu != null) Res.InflateMenu(_context, menuRes, menu);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public Context Context { get; }
        public LayoutInflater(Context context) => Context = context;
        public static LayoutInflater From(Context? context) => context is Android.App.Activity a ? a.LayoutInflater : new LayoutInflater(context!);
        public View? Inflate(int resource, ViewGroup? root) => Inflate(resource, root, root != null);
        public View? Inflate(int resource, ViewGroup? root, bool attachToRoot) => Res.Inflate(Context, resource, root, attachToRoot);
    }
}

namespace AndroidX.Core.View
{
    using Android.Views;

    public interface IMenuProvider
    {
        void OnCreateMenu(IMenu menu, MenuInflater menuInflater);
        bool OnMenuItemSelected(IMenuItem menuItem);
        void OnPrepareMenu(IMenu menu) { }
    }

    public interface IMenuHost
    {
        void AddMenuProvider(IMenuProvider provider);
        void AddMenuProvider(IMenuProvider provider, AndroidX.Lifecycle.ILifecycleOwner owner, AndroidX.Lifecycle.Lifecycle.State state);
    }
}
