// Stand-in for AndroidX.ViewPager2 of the AndroidX bindings: ViewPager2 binds the current page (and OffscreenPageLimit pages each
// side) of its RecyclerView.Adapter on the main looper, holding each page's view as a child, the current one visible and the
// others Gone; the device picks a page by index (IPickable). FragmentStateAdapter hosts each page's fragment through the
// fragment manager (the current page resumed, the others started).
using Android.Content;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using StandIn;

namespace AndroidX.ViewPager2.Widget
{
    using RecyclerView = global::AndroidX.RecyclerView.Widget.RecyclerView;

    public class ViewPager2 : ViewGroup, IPickable
    {
        public const int OrientationHorizontal = 0, OffscreenPageLimitDefault = -1;
        private readonly SortedDictionary<int, RecyclerView.ViewHolder> _pages = new();
        private readonly List<OnPageChangeCallback> _callbacks = new();
        private readonly Observer _observer;
        private RecyclerView.Adapter? _adapter;
        private IPageTransformer? _transformer;
        private int _limit = OffscreenPageLimitDefault;
        private bool _pending, _rebind, _selectedOnce;

        public ViewPager2(Context? context) : base(context) => _observer = new Observer(this);

        /// <summary>
        /// Orientation is only stored here and never changes the layout, unlike ViewPager2, which
        /// lays its pages out vertically when set to vertical.
        /// </summary>
        public int Orientation { get; set; }
        public bool UserInputEnabled { get; set; } = true;
        public int CurrentItem { get; private set; }

        public RecyclerView.Adapter? Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterAdapterDataObserver(_observer);
                if (_adapter is FragmentStateAdapter old) old.Detached();
                ClearPages();
                _adapter = value;
                _adapter?.RegisterAdapterDataObserver(_observer);
                _selectedOnce = false;
                CurrentItem = 0;
                RequestRefresh();
            }
        }

        public int OffscreenPageLimit
        {
            get => _limit;
            set
            {
                if (value < 1 && value != OffscreenPageLimitDefault) throw new Java.Lang.IllegalArgumentException("Offscreen page limit must be OFFSCREEN_PAGE_LIMIT_DEFAULT or a number > 0");
                _limit = value;
                RequestRefresh();
            }
        }

        /// <summary>
        /// smoothScroll is ignored here, so the page changes at once and only OnPageSelected is
        /// fired. ViewPager2 instead animates a smooth scroll and also reports scroll progress and
        /// scroll state to its callbacks.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var count = _adapter?.ItemCount ?? 0;
            if (_adapter == null || count <= 0) return;
            item = Math.Clamp(item, 0, count - 1);
            if (item == CurrentItem)
            {
                if (!_selectedOnce) RequestRefresh();
                return;
            }
            CurrentItem = item;
            _selectedOnce = true;
            foreach (var c in _callbacks.ToList()) c.OnPageSelected(item);
            RequestRefresh();
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Add(callback);
        public void SetPageTransformer(IPageTransformer? transformer) { _transformer = transformer; RequestRefresh(); }

        /// <summary>The device swipes to a page: by its index, or "next" / "previous".</summary>
        public bool Pick(string what)
        {
            var count = _adapter?.ItemCount ?? 0;
            if (!UserInputEnabled || count == 0) return false;
            var target = what.Trim().ToLowerInvariant() switch
            {
                "next" => CurrentItem + 1,
                "previous" or "prev" => CurrentItem - 1,
                var s when int.TryParse(s, out var i) => i,
                _ => -1
            };
            if (target < 0 || target >= count) return false;
            SetCurrentItem(target, true);
            return true;
        }

        public override string? Describe() => _adapter == null ? null : "page " + CurrentItem + " of " + _adapter.ItemCount;

        private void RequestRefresh()
        {
            if (_pending) return;
            _pending = true;
            Host.Post(Refresh);
        }

        internal void DataChanged()
        {
            _rebind = true;
            RequestRefresh();
        }

        private void ClearPages()
        {
            foreach (var page in _pages.Values) page.Unbind();
            _pages.Clear();
            RemoveAllViews();
        }

        private void Refresh()
        {
            _pending = false;
            var adapter = _adapter;
            if (adapter == null) return;
            var count = adapter.ItemCount;
            if (_rebind && adapter is not FragmentStateAdapter) ClearPages();
            foreach (var gone in _pages.Keys.Where(p => p >= count).ToList())
            {
                RemoveView(_pages[gone].ItemView);
                _pages[gone].Unbind();
                _pages.Remove(gone);
            }
            if (count == 0)
            {
                _rebind = false;
                return;
            }
            CurrentItem = Math.Clamp(CurrentItem, 0, count - 1);
            var reach = _limit > 0 ? _limit : 0;
            for (var position = Math.Max(0, CurrentItem - reach); position <= Math.Min(count - 1, CurrentItem + reach); position++)
            {
                // A page that fails to bind is only written to the error stream, and the other
                // pages still bind, whereas on Android an exception thrown while binding on the
                // main thread ends the app.
                try
                {
                    if (!_pages.TryGetValue(position, out var holder))
                    {
                        holder = adapter.CreateViewHolder(this, adapter.GetItemViewType(position));
                        _pages[position] = holder;
                        AddView(holder.ItemView, _pages.Keys.TakeWhile(k => k < position).Count());
                        adapter.BindViewHolder(holder, position);
                    }
                    else if (_rebind) adapter.BindViewHolder(holder, position);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("main thread: binding page " + position + " of " + adapter.GetType().Name + ": " + e);
                }
            }
            _rebind = false;
            foreach (var (position, holder) in _pages)
            {
                holder.ItemView.Visibility = position == CurrentItem ? ViewStates.Visible : ViewStates.Gone;
                // TransformPage gets whole-page offsets once per refresh here, while ViewPager2
                // calls it throughout a scroll with fractional positions.
                _transformer?.TransformPage(holder.ItemView, position - CurrentItem);
            }
            if (adapter is FragmentStateAdapter fragments) fragments.SetPrimary(CurrentItem);
            if (!_selectedOnce)
            {
                _selectedOnce = true;
                foreach (var c in _callbacks.ToList()) c.OnPageSelected(CurrentItem);
            }
        }

        private sealed class Observer : RecyclerView.AdapterDataObserver
        {
            private readonly ViewPager2 _pager;
            public Observer(ViewPager2 pager) => _pager = pager;
            public override void OnChanged() => _pager.DataChanged();
        }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position) { }
        }

        public interface IPageTransformer
        {
            void TransformPage(View page, float position);
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    using RecyclerView = global::AndroidX.RecyclerView.Widget.RecyclerView;

    public sealed class FragmentViewHolder : RecyclerView.ViewHolder
    {
        internal FragmentViewHolder(Android.Widget.FrameLayout container) : base(container) => Container = container;
        public Android.Widget.FrameLayout Container { get; }
    }

    /// <summary>Pages that are fragments: each is made by CreateFragment and added to the fragment manager into its page's frame.</summary>
    public abstract class FragmentStateAdapter : RecyclerView.Adapter
    {
        private readonly FragmentManager _manager;
        private readonly Dictionary<long, Fragment.App.Fragment> _fragments = new();

        protected FragmentStateAdapter(FragmentActivity fragmentActivity) : this(fragmentActivity.SupportFragmentManager) { }
        protected FragmentStateAdapter(FragmentManager fragmentManager) => _manager = fragmentManager;

        public abstract Fragment.App.Fragment CreateFragment(int position);
        public override long GetItemId(int position) => position;

        public sealed override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new FragmentViewHolder(new Android.Widget.FrameLayout(parent.Context));

        public sealed override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var container = ((FragmentViewHolder)holder).Container;
            var id = GetItemId(position);
            foreach (var stale in _fragments.Where(kv => kv.Key != id && kv.Value.ContainerView == container).ToList())
                RemoveFragment(stale.Key);
            if (!_fragments.TryGetValue(id, out var fragment))
            {
                fragment = CreateFragment(position);
                _fragments[id] = fragment;
            }
            if (fragment.View != null && fragment.View.Parent == container) return;
            if (fragment.View != null)
            {
                container.RemoveAllViews();
                container.AddView(fragment.View);
            }
            fragment.MaxState = FragmentManager.Started;
            _manager.BeginTransaction().AddInto(container, fragment, "f" + id).CommitNow();
        }

        public override void OnViewRecycled(RecyclerView.ViewHolder holder)
        {
            var container = (holder as FragmentViewHolder)?.Container;
            foreach (var kv in _fragments.Where(kv => kv.Value.ContainerView == container).ToList())
                RemoveFragment(kv.Key);
        }

        private void RemoveFragment(long id)
        {
            // The fragment is dropped without saving its state, so a page that comes back gets a
            // fresh fragment from CreateFragment. FragmentStateAdapter instead saves a removed
            // fragment's state and restores it when the page is bound again.
            if (!_fragments.Remove(id, out var fragment)) return;
            if (fragment.Manager == _manager && !_manager.IsDestroyed) _manager.BeginTransaction().Remove(fragment).CommitNow();
        }

        /// <summary>The current page's fragment is resumed, the other pages' ones only started (as FragmentMaxLifecycleEnforcer does).</summary>
        internal void SetPrimary(int position)
        {
            var primary = GetItemId(position);
            foreach (var (id, f) in _fragments.Where(kv => kv.Key != primary).ToList()) _manager.SetMaxState(f, FragmentManager.Started);
            if (_fragments.TryGetValue(primary, out var current)) _manager.SetMaxState(current, FragmentManager.Resumed);
        }

        internal void Detached() { }
    }
}
