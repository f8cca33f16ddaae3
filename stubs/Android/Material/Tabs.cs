// Stand-in for Google.Android.Material.Tabs of the Material binding: TabLayout keeps its tabs (text, icon) and the selected one,
// which the device picks by index or text (IPickable); TabLayoutMediator links it with a ViewPager2 both ways.
using Android.Content;
using Android.Views;
using AndroidX.ViewPager2.Widget;
using StandIn;

namespace Google.Android.Material.Tabs
{
    using RecyclerView = global::AndroidX.RecyclerView.Widget.RecyclerView;

    public class TabLayout : global::Android.Widget.HorizontalScrollView, IPickable
    {
        public const int ModeScrollable = 0, ModeFixed = 1, ModeAuto = 2, GravityFill = 0, GravityCenter = 1, GravityStart = 2;
        private readonly List<Tab> _tabs = new();
        private readonly List<IOnTabSelectedListener> _listeners = new();
        private Tab? _selected;

        public TabLayout(Context? context) : base(context) { }
        public int TabCount => _tabs.Count;
        public int SelectedTabPosition => _selected?.Position ?? -1;
        public int TabMode { get; set; } = ModeFixed;
        public int TabGravity { get; set; }
        public bool TabIndicatorFullWidth { get; set; } = true;
        public global::Android.Content.Res.ColorStateList? TabTextColors { get; set; }
        public global::Android.Content.Res.ColorStateList? TabIconTint { get; set; }
        public event EventHandler<TabSelectedEventArgs>? TabSelected;
        public event EventHandler<TabUnselectedEventArgs>? TabUnselected;
        public event EventHandler<TabReselectedEventArgs>? TabReselected;

        public Tab NewTab() => new(this);
        public Tab? GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;
        public void AddTab(Tab tab) => AddTab(tab, _tabs.Count, _tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected) => AddTab(tab, _tabs.Count, setSelected);
        public void AddTab(Tab tab, int position) => AddTab(tab, position, _tabs.Count == 0);

        public void AddTab(Tab tab, int position, bool setSelected)
        {
            if (tab.Parent != this) throw new Java.Lang.IllegalArgumentException("Tab belongs to a different TabLayout.");
            _tabs.Insert(Math.Clamp(position, 0, _tabs.Count), tab);
            if (setSelected) SelectTab(tab);
        }

        public void RemoveTab(Tab tab)
        {
            _tabs.Remove(tab);
            if (_selected == tab) _selected = null;
        }

        public void RemoveTabAt(int position) { if (GetTabAt(position) is { } t) RemoveTab(t); }

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            _selected = null;
        }

        internal int PositionOf(Tab tab) => _tabs.IndexOf(tab);
        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) { if (!_listeners.Contains(listener)) _listeners.Add(listener); }
        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Remove(listener);
        public void ClearOnTabSelectedListeners() => _listeners.Clear();
        public void SetScrollPosition(int position, float positionOffset, bool updateSelectedText) { }
        public void SetTabTextColors(global::Android.Graphics.Color normal, global::Android.Graphics.Color selected) { }
        public void SetSelectedTabIndicatorColor(global::Android.Graphics.Color color) { }
        public void SetSelectedTabIndicatorHeight(int height) { }
        public void SelectTab(Tab? tab) => SelectTab(tab, true);

        public void SelectTab(Tab? tab, bool updateIndicator)
        {
            if (tab == _selected)
            {
                if (tab == null) return;
                foreach (var l in _listeners.ToList()) l.OnTabReselected(tab);
                TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                return;
            }
            var previous = _selected;
            if (previous != null)
            {
                foreach (var l in _listeners.ToList()) l.OnTabUnselected(previous);
                TabUnselected?.Invoke(this, new TabUnselectedEventArgs(previous));
            }
            _selected = tab;
            if (tab == null) return;
            foreach (var l in _listeners.ToList()) l.OnTabSelected(tab);
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        /// <summary>The device taps a tab: by its index, its text, or its icon's name.</summary>
        public bool Pick(string what)
        {
            var tab = int.TryParse(what.Trim(), out var i) ? GetTabAt(i)
                : _tabs.FirstOrDefault(t => string.Equals(t.Text?.Trim(), what.Trim(), StringComparison.OrdinalIgnoreCase))
                  ?? _tabs.FirstOrDefault(t => t.IconName != null && t.IconName.EndsWith("/" + what.Trim(), StringComparison.OrdinalIgnoreCase));
            if (tab == null) return false;
            SelectTab(tab);
            return true;
        }

        /// <summary>The tabs (each its text or icon, the selected one starred); past ten tabs only the selected one.</summary>
        public override string? Describe()
        {
            if (_tabs.Count == 0) return null;
            string Label(Tab t) => t.Position + ":" + (t.Text is { Length: > 0 } s ? "\"" + s + "\"" : t.IconName ?? t.Icon?.Describe() ?? "") + (t == _selected ? "*" : "");
            return _tabs.Count <= 10 ? "tabs " + string.Join(" ", _tabs.Select(Label)) : "tab " + (_selected != null ? Label(_selected) : "-") + " of " + _tabs.Count;
        }

        public class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent) => Parent = parent;
            public TabLayout? Parent { get; }
            public string? Text { get; set; }
            public global::Android.Graphics.Drawables.Drawable? Icon { get; set; }
            public string? ContentDescription { get; set; }
            public View? CustomView { get; set; }
            public Java.Lang.Object? Tag { get; set; }
            public int Id { get; set; } = -1;
            public int Position => Parent?.PositionOf(this) ?? -1;
            public bool IsSelected => Parent?.SelectedTabPosition == Position && Position >= 0;
            public Java.Lang.ICharSequence? TextFormatted { get => Text == null ? null : new Java.Lang.String(Text); set => Text = value?.ToString(); }

            public Tab SetText(string? text) { Text = text; return this; }
            public Tab SetText(int resId) { Text = Res.GetString(resId); return this; }
            public Tab SetText(Java.Lang.ICharSequence? text) { Text = text?.ToString(); return this; }
            /// <summary>A stand-in: the icon's resource as "@drawable/name", for the screen.</summary>
            public string? IconName { get; private set; }
            public Tab SetIcon(int resId) { Icon = global::Android.Content.Res.Resources.Instance.GetDrawable(resId); IconName = "@" + Res.KindOf(resId) + "/" + Res.Name(resId); return this; }
            public Tab SetIcon(global::Android.Graphics.Drawables.Drawable? icon) { Icon = icon; IconName = null; return this; }
            public Tab SetContentDescription(string? description) { ContentDescription = description; return this; }
            public Tab SetContentDescription(int resId) { ContentDescription = Res.GetString(resId); return this; }
            public Tab SetCustomView(View? view) { CustomView = view; return this; }
            public Tab SetCustomView(int layoutResId) { CustomView = LayoutInflater.From(Parent?.Context).Inflate(layoutResId, null, false); return this; }
            public Tab SetTag(Java.Lang.Object? tag) { Tag = tag; return this; }
            public Tab SetId(int id) { Id = id; return this; }
            public void Select() => Parent?.SelectTab(this);
        }

        public interface IOnTabSelectedListener
        {
            void OnTabSelected(Tab? tab);
            void OnTabUnselected(Tab? tab);
            void OnTabReselected(Tab? tab);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) => Tab = tab;
            public Tab Tab { get; }
        }

        public class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab) => Tab = tab;
            public Tab Tab { get; }
        }

        public class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab) => Tab = tab;
            public Tab Tab { get; }
        }
    }

    /// <summary>Makes one tab per pager page (configured by the strategy) and keeps the selected tab and the current page together.</summary>
    public class TabLayoutMediator : Java.Lang.Object
    {
        private readonly TabLayout _tabs;
        private readonly ViewPager2 _pager;
        private readonly bool _autoRefresh, _smoothScroll;
        private readonly ITabConfigurationStrategy _strategy;
        private RecyclerView.Adapter? _adapter;
        private PageCallback? _pageCallback;
        private TabListener? _tabListener;
        private Observer? _observer;

        public TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, ITabConfigurationStrategy strategy) : this(tabLayout, viewPager, true, true, strategy) { }
        public TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, bool autoRefresh, ITabConfigurationStrategy strategy) : this(tabLayout, viewPager, autoRefresh, true, strategy) { }

        public TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, bool autoRefresh, bool smoothScroll, ITabConfigurationStrategy strategy)
        {
            _tabs = tabLayout;
            _pager = viewPager;
            _autoRefresh = autoRefresh;
            _smoothScroll = smoothScroll;
            _strategy = strategy;
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (IsAttached) throw new Java.Lang.IllegalStateException("TabLayoutMediator is already attached");
            _adapter = _pager.Adapter ?? throw new Java.Lang.IllegalStateException("TabLayoutMediator attached before ViewPager2 has an adapter");
            IsAttached = true;
            _pageCallback = new PageCallback(_tabs);
            _pager.RegisterOnPageChangeCallback(_pageCallback);
            _tabListener = new TabListener(_pager, _smoothScroll);
            _tabs.AddOnTabSelectedListener(_tabListener);
            if (_autoRefresh)
            {
                _observer = new Observer(this);
                _adapter.RegisterAdapterDataObserver(_observer);
            }
            PopulateTabs();
        }

        public void Detach()
        {
            if (_observer != null) _adapter?.UnregisterAdapterDataObserver(_observer);
            if (_tabListener != null) _tabs.RemoveOnTabSelectedListener(_tabListener);
            if (_pageCallback != null) _pager.UnregisterOnPageChangeCallback(_pageCallback);
            _observer = null;
            _tabListener = null;
            _pageCallback = null;
            _adapter = null;
            IsAttached = false;
        }

        private void PopulateTabs()
        {
            _tabs.RemoveAllTabs();
            if (_adapter == null) return;
            var count = _adapter.ItemCount;
            for (var i = 0; i < count; i++)
            {
                var tab = _tabs.NewTab();
                _strategy.OnConfigureTab(tab, i);
                _tabs.AddTab(tab, false);
            }
            if (count > 0)
            {
                var current = Math.Min(_pager.CurrentItem, _tabs.TabCount - 1);
                if (current != _tabs.SelectedTabPosition) _tabs.SelectTab(_tabs.GetTabAt(current));
            }
        }

        public interface ITabConfigurationStrategy
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }

        private sealed class PageCallback : ViewPager2.OnPageChangeCallback
        {
            private readonly TabLayout _tabs;
            public PageCallback(TabLayout tabs) => _tabs = tabs;
            public override void OnPageSelected(int position)
            {
                if (_tabs.SelectedTabPosition != position && position < _tabs.TabCount) _tabs.SelectTab(_tabs.GetTabAt(position));
            }
        }

        private sealed class TabListener : Java.Lang.Object, TabLayout.IOnTabSelectedListener
        {
            private readonly ViewPager2 _pager;
            private readonly bool _smooth;
            public TabListener(ViewPager2 pager, bool smooth) { _pager = pager; _smooth = smooth; }
            public void OnTabSelected(TabLayout.Tab? tab) { if (tab != null) _pager.SetCurrentItem(tab.Position, _smooth); }
            public void OnTabUnselected(TabLayout.Tab? tab) { }
            public void OnTabReselected(TabLayout.Tab? tab) { }
        }

        private sealed class Observer : RecyclerView.AdapterDataObserver
        {
            private readonly TabLayoutMediator _mediator;
            public Observer(TabLayoutMediator mediator) => _mediator = mediator;
            public override void OnChanged() => _mediator.PopulateTabs();
        }
    }
}
