// Stand-in for AndroidX.SwipeRefreshLayout of the AndroidX bindings: the pull-to-refresh container; the device pulls it.
using Android.Content;
using Android.Views;
using StandIn;

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup, IRefreshable
    {
        private IOnRefreshListener? _listener;
        public SwipeRefreshLayout(Context? context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler? Refresh;
        public void SetOnRefreshListener(IOnRefreshListener? listener) => _listener = listener;
        public void SetColorSchemeColors(params int[] colors) { }
        public void SetColorSchemeResources(params int[] colorResIds) { }

        /// <summary>The device pulls: the spinner shows and the listeners are asked to refresh.</summary>
        public bool Pull()
        {
            if (!Enabled || Refreshing) return false;
            Refreshing = true;
            _listener?.OnRefresh();
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public override string? Describe() => Refreshing ? "refreshing" : null;

        public interface IOnRefreshListener { void OnRefresh(); }
    }
}
