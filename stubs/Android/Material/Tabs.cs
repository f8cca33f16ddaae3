// Stand-in for Google.Android.Material.Tabs of the Material binding: TabLayout keeps its tabs (text, icon) and the selected one,
// which the device picks by index or text (IPickable); TabLayoutMediator links it with a ViewPager2 both ways.
using Android.Content;
using AndroidX.ViewPager2.Widget;
using StandIn;

namespace Google.Android.Material.Tabs
{
    using RecyclerView = global::AndroidX.RecyclerView.Widget.RecyclerView;

    public class TabLayout : global::Android.Widget.HorizontalScrollView, IPickable
    {
        private readonly List<Tab> _tabs = new();
        private readonly List<IOnTabSelectedListener> _listeners = new();
        private Tab? _selected;

        public TabLayout(Context? context) : base(context) { }
        public int TabCount => _tabs.Count;
        public int SelectedTabPosition => _selected?.Position ?? -1;
        public event EventHandler<TabSelectedEventArgs>? TabSelected;
        public event EventHandler<TabUnselectedEventArgs>? TabUnselected;
        public event EventHandler<TabReselectedEventArgs>? TabReselected;

        public Tab NewTab() => new(this);
        public Tab? GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;
        public void AddTab(Tab tab, bool setSelected) => AddTab(tab, _tabs.Count, setSelected);

        public void AddTab(Tab tab, int position, bool setSelected)
        {
            if (tab.Parent != this) throw new Java.Lang.IllegalArgumentException("Tab belongs to a different TabLayout.");
            // Out-of-range positions are clamped to the ends here; the Material TabLayout inserts
            // at that index in a Java list, so it throws for a position below zero or past the tab
            // count.
            _tabs.Insert(Math.Clamp(position, 0, _tabs.Count), tab);
            if (setSelected) SelectTab(tab);
        }

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            _selected = null;
        }

        internal int PositionOf(Tab tab) => _tabs.IndexOf(tab);
        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) { if (!_listeners.Contains(listener)) _listeners.Add(listener); }
        public void SelectTab(Tab? tab) => SelectTab(tab, true);

        /// <summary>
        /// This stub ignores updateIndicator because it draws no indicator; the Material TabLayout
        /// uses it to decide whether the indicator moves to the new tab.
        /// </summary>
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
            public int Position => Parent?.PositionOf(this) ?? -1;

            /// <summary>A stand-in: the icon's resource as "@drawable/name", for the screen.</summary>
            public string? IconName { get; private set; }
            public Tab SetIcon(int resId) { Icon = global::Android.Content.Res.Resources.Instance.GetDrawable(resId); IconName = "@" + Res.KindOf(resId) + "/" + Res.Name(resId); return this; }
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
            /// <summary>
            /// Only page selection is followed here; the Material callback also follows page
            /// scrolling to slide the tab indicator.
            /// </summary>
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

        /// <summary>
        /// The Material mediator's observer rebuilds the tabs on every adapter notification,
        /// whether items are changed, inserted, removed or moved; this one overrides only
        /// OnChanged.
        /// </summary>
        private sealed class Observer : RecyclerView.AdapterDataObserver
        {
            private readonly TabLayoutMediator _mediator;
            public Observer(TabLayoutMediator mediator) => _mediator = mediator;
            public override void OnChanged() => _mediator.PopulateTabs();
        }
    }
}
