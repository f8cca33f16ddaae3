// Stand-in for Google.Android.Material.Snackbar of the Material binding: Show() puts a "snackbar: text [ACTION]" overlay over the
// activity, with the text (snackbar_text) and the tappable action button (snackbar_action) as its content; one snackbar at a time.
using Android.Views;
using StandIn;

namespace Google.Android.Material.Snackbar
{
    using TextView = global::Android.Widget.TextView;
    using Button = global::Android.Widget.Button;
    using FrameLayout = global::Android.Widget.FrameLayout;

    public class Snackbar : Java.Lang.Object, IOverlay
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
        private readonly global::Android.App.Activity? _owner;
        private readonly SnackbarLayout _layout;
        private readonly TextView _text;
        private readonly Button _action;

        private Snackbar(ViewGroup parent, string? text, int duration)
        {
            var context = parent.Context;
            _owner = global::Android.App.Dialog.ActivityOf(context) ?? Host.Current;
            Duration = duration;
            _layout = new SnackbarLayout(context) { Id = Res.Id("id", "snackbar_layout") };
            _text = new TextView(context) { Id = Res.Id("id", "snackbar_text"), Text = text };
            _action = new Button(context) { Id = Res.Id("id", "snackbar_action"), Visibility = ViewStates.Gone };
            _layout.AddView(_text);
            _layout.AddView(_action);
        }

        public int Duration { get; set; }
        public bool IsShown { get; private set; }
        /// <summary>A stand-in: a snackbar that is not indefinite goes away by itself, so the device may clear it once printed.</summary>
        public bool Transient => Duration != LengthIndefinite;

        public static Snackbar Make(View view, string? text, int duration) => new(FindSuitableParent(view), text, duration);
        public static Snackbar Make(View view, int resId, int duration) => Make(view, view.Resources.GetString(resId), duration);

        /// <summary>As Material does: the nearest CoordinatorLayout or content frame up the tree, else the last FrameLayout met; none throws.</summary>
        private static ViewGroup FindSuitableParent(View? view)
        {
            ViewGroup? fallback = null;
            while (view != null)
            {
                if (view.GetType().Name == "CoordinatorLayout") return (ViewGroup)view;
                if (view is FrameLayout frame)
                {
                    if (view.Id == global::Android.Resource.Id.Content) return frame;
                    fallback = frame;
                }
                view = view.Parent;
            }
            return fallback ?? throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
        }

        public void Show()
        {
            lock (Host.Overlays)
            {
                foreach (var other in Host.Overlays.OfType<Snackbar>().Where(s => s != this).ToList()) other.IsShown = false;
                Host.Overlays.RemoveAll(o => o is Snackbar);
                Host.Overlays.Add(this);
            }
            IsShown = true;
        }

        global::Android.App.Activity? IOverlay.Owner => _owner;
        View? IOverlay.Content => _layout;
        public string Describe() => "snackbar: " + _text.Text + (_action.Visibility == ViewStates.Visible ? " [" + _action.Text + "]" : "");
        public void Back() { }

        public class SnackbarLayout : FrameLayout
        {
            public SnackbarLayout(global::Android.Content.Context? context) : base(context) { }
        }
    }
}
