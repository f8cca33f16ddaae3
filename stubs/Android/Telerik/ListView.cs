// Stand-in for Com.Telerik.Widget.List of Telerik UI for Xamarin.Android (RadListView): a RecyclerView that binds
// every item, with load-on-demand (the device scrolling to the end) and swipe-to-refresh (the device pulling) behaviours.
using System.Collections;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using StandIn;

namespace Com.Telerik.Widget.List
{
    public class RadListView : RecyclerView, IRefreshable
    {
        private readonly List<ListViewBehavior> _behaviors = new();

        public RadListView(Context? context) : base(context) => SetLayoutManager(new LinearLayoutManager(context));

        public void AddBehavior(ListViewBehavior behavior)
        {
            if (behavior == null || _behaviors.Contains(behavior)) return;
            _behaviors.Add(behavior);
            behavior.Owner = this;
        }

        public override void SetAdapter(RecyclerView.Adapter? adapter)
        {
            if (GetAdapter() is ListViewAdapter old) old.Lists.Remove(this);
            base.SetAdapter(adapter);
            if (adapter is ListViewAdapter now && !now.Lists.Contains(this)) now.Lists.Add(this);
        }

        /// <summary>Scrolling to the end starts a load on demand (if a LoadOnDemandBehavior is added, enabled and not already loading).</summary>
        public override bool ScrollToEnd()
        {
            var scrolled = base.ScrollToEnd();
            var started = false;
            // Mode is never read, so Manual and Automatic both start a load when the end is
            // reached, whereas Telerik's Manual mode waits for its load-more button.
            foreach (var b in _behaviors.OfType<LoadOnDemandBehavior>().ToList())
                if (b.Enabled && !b.IsLoading)
                {
                    b.StartLoad();
                    started = true;
                }
            return scrolled || started;
        }

        /// <summary>Pulling the list down asks the SwipeRefreshBehavior's listeners for a refresh.</summary>
        public bool Pull()
        {
            var pulled = false;
            foreach (var b in _behaviors.OfType<SwipeRefreshBehavior>().ToList())
                if (b.Enabled && !b.IsRefreshing)
                {
                    b.Refresh();
                    pulled = true;
                }
            return pulled;
        }

        internal void LoadingFinished() { foreach (var b in _behaviors.OfType<LoadOnDemandBehavior>().ToList()) b.EndLoad(); }

        public override string? Describe()
        {
            var parts = new List<string?> { base.Describe() };
            if (_behaviors.OfType<SwipeRefreshBehavior>().Any(b => b.IsRefreshing)) parts.Add("refreshing");
            if (_behaviors.OfType<LoadOnDemandBehavior>().Any(b => b.IsLoading)) parts.Add("loading more");
            var s = string.Join(", ", parts.Where(p => p != null));
            return s.Length == 0 ? null : s;
        }
    }

    public abstract class ListViewBehavior : Java.Lang.Object
    {
        public RadListView? Owner { get; internal set; }
        public bool Enabled { get; set; } = true;
    }

    public class LoadOnDemandBehavior : ListViewBehavior
    {
        private readonly List<ILoadOnDemandListener> _listeners = new();
        public LoadOnDemandBehavior() { }
        public LoadOnDemandMode Mode { get; set; } = LoadOnDemandMode.Manual;
        public bool IsLoading { get; private set; }

        public void AddListener(ILoadOnDemandListener listener) { if (!_listeners.Contains(listener)) _listeners.Add(listener); }

        public void StartLoad()
        {
            IsLoading = true;
            foreach (var l in _listeners.ToList()) l.OnLoadStarted();
        }

        public void EndLoad()
        {
            if (!IsLoading) return;
            IsLoading = false;
            foreach (var l in _listeners.ToList()) l.OnLoadFinished();
        }

        public interface ILoadOnDemandListener
        {
            void OnLoadStarted();
            void OnLoadFinished();
        }

        public enum LoadOnDemandMode { Manual = 0, Automatic = 1 }
    }

    public class SwipeRefreshBehavior : ListViewBehavior
    {
        private readonly List<ISwipeRefreshListener> _listeners = new();
        public bool IsRefreshing { get; private set; }

        public void AddListener(ISwipeRefreshListener listener) { if (!_listeners.Contains(listener)) _listeners.Add(listener); }

        internal void Refresh()
        {
            IsRefreshing = true;
            foreach (var l in _listeners.ToList()) l.OnRefreshRequested();
        }

        /// <summary>
        /// shouldAnimate is ignored; the refresh flag simply clears, with no animation.
        /// </summary>
        public void EndRefresh(bool shouldAnimate) => IsRefreshing = false;

        public interface ISwipeRefreshListener
        {
            void OnRefreshRequested();
        }
    }

    /// <summary>Telerik's list adapter over an item list; it creates a plain text row unless overridden.</summary>
    public class ListViewAdapter : RecyclerView.Adapter
    {
        internal readonly List<RadListView> Lists = new();
        public ListViewAdapter(IList? items) => Items = items;

        public IList? Items { get; set; }
        public override int ItemCount => Items?.Count ?? 0;

        public virtual object? GetItem(int position) => Items?[position];

        public virtual bool Add(object? item)
        {
            Items!.Add(item);
            NotifyItemInserted(Items.Count - 1);
            return true;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => new ListViewHolder(new TextView(parent?.Context));

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ListViewHolder h) OnBindListViewHolder(h, position);
        }

        public virtual void OnBindListViewHolder(ListViewHolder holder, int position)
        {
            if (holder.ItemView is TextView text) text.Text = GetItem(position)?.ToString();
        }

        /// <summary>Ends the lists' load on demand (and shows the items added meanwhile).</summary>
        public void NotifyLoadingFinished()
        {
            NotifyDataSetChanged();
            foreach (var l in Lists.ToList()) l.LoadingFinished();
        }
    }

    public class ListViewHolder : RecyclerView.ViewHolder
    {
        public ListViewHolder(View itemView) : base(itemView) { }
    }

    public class FadeItemAnimator : RecyclerView.ItemAnimator { }
    public class SlideItemAnimator : RecyclerView.ItemAnimator { }
}
