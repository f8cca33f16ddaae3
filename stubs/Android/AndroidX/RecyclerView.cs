// Stand-in for AndroidX.RecyclerView of the AndroidX bindings: RecyclerView binds EVERY item of its adapter
// (one holder per position, its ItemView a child) when the adapter is set or notified; layout managers report
// what is "visible"; ItemTouchHelper swipes rows for the device.
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using StandIn;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup, IScrollable, ISwipeable
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0, ScrollStateDragging = 1;

        private Adapter? _adapter, _bound;
        private LayoutManager? _layout;
        private ItemAnimator? _animator = new ItemAnimator();
        private readonly List<ViewHolder> _holders = new();
        private readonly List<OnScrollListener> _scrollListeners = new();
        private readonly List<IOnItemTouchListener> _touchListeners = new();
        private readonly Observer _observer;
        private bool _pending;
        internal ItemTouchHelper? TouchHelper;

        public RecyclerView(Context? context) : base(context) => _observer = new Observer(this);

        public bool HasFixedSize { get; set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public int ScrollState { get; private set; }

        public virtual void SetAdapter(Adapter? adapter)
        {
            _adapter?.UnregisterAdapterDataObserver(_observer);
            _adapter = adapter;
            _adapter?.RegisterAdapterDataObserver(_observer);
            RequestBind();
        }

        public Adapter? GetAdapter() => _adapter;

        public void SetLayoutManager(LayoutManager? layout)
        {
            if (_layout != null) _layout.Owner = null;
            _layout = layout;
            if (layout != null) layout.Owner = this;
            RequestBind();
        }

        /// <summary>
        /// The stored animator is never used, so rows change without animation whatever is set.
        /// </summary>
        public void SetItemAnimator(ItemAnimator? animator) => _animator = animator;
        public void AddOnItemTouchListener(IOnItemTouchListener listener) => _touchListeners.Add(listener);
        public void ScrollToPosition(int position) => _layout?.ScrollToPosition(position);
        public bool CanScrollHorizontally(int direction) => CanScroll(direction, true);

        private bool CanScroll(int direction, bool horizontal)
        {
            if (_layout == null || (_layout.CanScrollHorizontally() != horizontal)) return false;
            var count = _adapter?.ItemCount ?? 0;
            return direction < 0 ? _layout.First > 0 : _layout.LastVisible() < count - 1;
        }

        /// <summary>
        /// Any bound position gives its holder here, even one outside the "visible" window.
        /// AndroidX gives null for positions that are not laid out.
        /// </summary>
        public ViewHolder? FindViewHolderForAdapterPosition(int position) => position >= 0 && position < _holders.Count ? _holders[position] : null;

        /// <summary>Binds again on the main looper (as a layout pass would), once for any number of notifications.</summary>
        internal void RequestBind()
        {
            CheckThread();
            if (_pending) return;
            _pending = true;
            Host.Post(Bind);
        }

        /// <summary>A plain RecyclerView lays out nothing without a layout manager, as on Android.</summary>
        private void Bind()
        {
            _pending = false;
            var adapter = _adapter;
            // Android keeps no holder of an adapter that was swapped out (the view pool is cleared).
            var old = adapter == _bound ? _holders.ToList() : [];
            foreach (var h in _holders.Except(old)) h.Unbind();
            _bound = adapter;
            _holders.Clear();
            RemoveAllViews();
            if (adapter == null || _layout == null)
            {
                foreach (var h in old) h.Unbind();
                return;
            }
            var count = adapter.ItemCount;
            // Every position is bound here, unlike AndroidX, which binds only the rows its layout
            // manager lays out and recycles the rest. A holder is reused only at its own position
            // and only with the same view type.
            for (var i = 0; i < count; i++)
            {
                try
                {
                    var type = adapter.GetItemViewType(i);
                    var holder = i < old.Count && old[i] != null && old[i].ItemViewType == type ? old[i] : adapter.CreateViewHolder(this, type);
                    if (i < old.Count) old[i] = null!;
                    _holders.Add(holder);
                    AddView(holder.ItemView);
                    adapter.BindViewHolder(holder, i);
                }
                catch (Exception e)
                {
                    // An exception while creating or binding a row is only logged, and the loop
                    // goes on to the next row. On Android it propagates and ends the layout pass.
                    Console.Error.WriteLine("main thread: binding row " + i + " of " + adapter.GetType().Name + ": " + e);
                }
            }
            foreach (var h in old.Where(h => h != null)) h.Unbind();
            if (_layout.First >= count) _layout.First = Math.Max(0, count - 1);
        }

        /// <summary>The device scrolls to the last item: the layout manager then shows it, and the scroll listeners hear of it.</summary>
        public virtual bool ScrollToEnd()
        {
            var count = _adapter?.ItemCount ?? 0;
            if (_layout == null || count == 0) return false;
            var moved = _layout.LastVisible() < count - 1;
            _layout.First = Math.Max(0, count - _layout.Window);
            var horizontal = _layout.CanScrollHorizontally();
            foreach (var l in _scrollListeners.ToList()) l.OnScrollStateChanged(this, ScrollState = ScrollStateDragging);
            // Scroll distances are a fixed 1000 along the scroll axis rather than the pixels
            // moved, and the listeners hear all three calls even when nothing moves.
            foreach (var l in _scrollListeners.ToList()) l.OnScrolled(this, horizontal ? 1000 : 0, horizontal ? 0 : 1000);
            foreach (var l in _scrollListeners.ToList()) l.OnScrollStateChanged(this, ScrollState = ScrollStateIdle);
            return moved || _scrollListeners.Count > 0;
        }

        /// <summary>The device swipes a row: an attached ItemTouchHelper's callback hears OnSwiped if the row may be swiped that way.</summary>
        public bool SwipeRow(int index, bool toStart)
        {
            var helper = TouchHelper;
            var holder = FindViewHolderForAdapterPosition(index);
            if (helper == null || holder == null) return false;
            var swipe = (helper.TouchCallback.GetMovementFlags(this, holder) >> 8) & 0xFF;
            int direction;
            if (toStart) direction = (swipe & ItemTouchHelper.Start) != 0 ? ItemTouchHelper.Start : (swipe & ItemTouchHelper.Left) != 0 ? ItemTouchHelper.Left : 0;
            else direction = (swipe & ItemTouchHelper.End) != 0 ? ItemTouchHelper.End : (swipe & ItemTouchHelper.Right) != 0 ? ItemTouchHelper.Right : 0;
            if (direction == 0) return false;
            helper.TouchCallback.OnSwiped(holder, direction);
            return true;
        }

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            var manager = (string?)e.Attribute(Res.AppNs + "layoutManager");
            if (manager == null) return;
            var span = int.TryParse((string?)e.Attribute(Res.AppNs + "spanCount"), out var s) ? s : 1;
            var horizontal = (string?)e.Attribute(Res.AndroidNs + "orientation") == "horizontal";
            // Only orientation and spanCount are read from the XML, and any manager name
            // containing "Grid" picks a grid. The reverseLayout attribute that AndroidX reads is
            // ignored here.
            SetLayoutManager(manager.Contains("Grid") ? new GridLayoutManager(Context, span, horizontal ? 0 : 1, false)
                : new LinearLayoutManager(Context, horizontal ? 0 : 1, false));
        }

        public override string? Describe() => _adapter == null ? null : "items " + _adapter.ItemCount + (_layout is GridLayoutManager { SpanCount: > 1 } g
            ? $", {g.SpanCount} columns" + (g.GetSpanSizeLookup() is GridLayoutManager.DefaultSpanSizeLookup ? ""
                : ", spans " + string.Join(" ", Enumerable.Range(0, _adapter.ItemCount).Select(g.GetSpanSizeLookup().GetSpanSize)))
            : "");

        private sealed class Observer : AdapterDataObserver
        {
            private readonly RecyclerView _list;
            public Observer(RecyclerView list) => _list = list;
            public override void OnChanged() => _list.RequestBind();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<AdapterDataObserver> _observers = new();
            public abstract int ItemCount { get; }
            /// <summary>
            /// HasStableIds has no public setter in this stub, so it stays false and BindViewHolder
            /// never sets ItemId. In AndroidX, SetHasStableIds turns it on.
            /// </summary>
            public bool HasStableIds { get; private set; }
            public StateRestorationPolicy RestorationPolicy { get; private set; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public virtual void OnViewRecycled(ViewHolder holder) { }
            public void SetStateRestorationPolicy(StateRestorationPolicy policy) => RestorationPolicy = policy;

            public ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType);
                holder.ItemViewType = viewType;
                return holder;
            }

            public void BindViewHolder(ViewHolder holder, int position)
            {
                holder.Position = position;
                holder.BindingAdapter = this;
                if (HasStableIds) holder.ItemId = GetItemId(position);
                OnBindViewHolder(holder, position, Array.Empty<Java.Lang.Object>());
            }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) { if (!_observers.Contains(observer)) _observers.Add(observer); }
            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Remove(observer);
            private void Each(Action<AdapterDataObserver> a) { foreach (var o in _observers.ToList()) a(o); }

            public void NotifyDataSetChanged() => Each(o => o.OnChanged());
            public void NotifyItemInserted(int position) => Each(o => o.OnItemRangeInserted(position, 1));

            public enum StateRestorationPolicy { Allow = 0, PreventWhenEmpty = 1, Prevent = 2 }
        }

        /// <summary>Hears an adapter's notifications; by default every kind of change comes to OnChanged.</summary>
        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
            /// <summary>
            /// An insertion falls through to OnChanged and so to a full rebind, unlike AndroidX,
            /// whose default OnItemRangeInserted does nothing.
            /// </summary>
            public virtual void OnItemRangeInserted(int start, int count) => OnChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) => ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
            public View ItemView { get; }
            internal int Position { get; set; } = NoPosition;
            public Adapter? BindingAdapter { get; internal set; }
            public int ItemViewType { get; internal set; }
            public long ItemId { get; internal set; } = -1;
            public int AbsoluteAdapterPosition => Position;

            internal void Unbind()
            {
                BindingAdapter?.OnViewRecycled(this);
                Position = NoPosition;
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView? Owner { get; set; }
            /// <summary>The first "visible" position; the stand-in shows Window items from it.</summary>
            internal int First { get; set; }
            /// <summary>
            /// The "visible" window is a fixed five items (five rows of SpanCount for a grid), not
            /// measured from item and view sizes as on Android.
            /// </summary>
            internal virtual int Window => 5;
            internal int LastVisible() => Math.Min(First + Window, ItemCount) - 1;
            public int ItemCount => Owner?.GetAdapter()?.ItemCount ?? 0;
            public virtual void ScrollToPosition(int position) => First = Math.Max(0, Math.Min(position, Math.Max(0, ItemCount - 1)));
            public virtual bool CanScrollHorizontally() => false;
        }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public class ItemAnimator : Java.Lang.Object { }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public interface IOnItemTouchListener
        {
            bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent @event);
            void OnRequestDisallowInterceptTouchEvent(bool disallow);
            void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event);
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context? context) : this(context, Vertical, false) { }
        public LinearLayoutManager(Context? context, int orientation, bool reverseLayout) { Orientation = orientation; ReverseLayout = reverseLayout; }
        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
        public override bool CanScrollHorizontally() => Orientation == Horizontal;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        private SpanSizeLookup _lookup = new DefaultSpanSizeLookup();
        public GridLayoutManager(Context? context, int spanCount) : this(context, spanCount, Vertical, false) { }
        public GridLayoutManager(Context? context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) => SpanCount = spanCount;
        public int SpanCount { get; set; }
        internal override int Window => 5 * Math.Max(1, SpanCount);
        public void SetSpanSizeLookup(SpanSizeLookup? lookup) => _lookup = lookup ?? new DefaultSpanSizeLookup();
        public SpanSizeLookup GetSpanSizeLookup() => _lookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }

        public sealed class DefaultSpanSizeLookup : SpanSizeLookup
        {
            public override int GetSpanSize(int position) => 1;
        }
    }

    /// <summary>Drag and swipe for a RecyclerView; the stand-in only swipes, when the device asks (RecyclerView.SwipeRow).</summary>
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1, Down = 2, Left = 4, Right = 8, Start = 16, End = 32;
        public const int ActionStateIdle = 0, ActionStateSwipe = 1, ActionStateDrag = 2;
        private RecyclerView? _list;
        public ItemTouchHelper(Callback callback) => TouchCallback = callback;
        internal Callback TouchCallback { get; }

        public void AttachToRecyclerView(RecyclerView? recyclerView)
        {
            if (_list != null && _list.TouchHelper == this) _list.TouchHelper = null;
            _list = recyclerView;
            if (recyclerView != null) recyclerView.TouchHelper = this;
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public static int MakeFlag(int actionState, int directions) => directions << (actionState * 8);
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) =>
                MakeFlag(ActionStateIdle, swipeFlags | dragFlags) | MakeFlag(ActionStateSwipe, swipeFlags) | MakeFlag(ActionStateDrag, dragFlags);
        }
    }
}

namespace AndroidX.RecyclerView.Widget.Helper
{
    /// <summary>The support library's old home of ItemTouchHelper; kept so its using directive resolves.</summary>
    public interface IItemTouchUIUtil { }
}
