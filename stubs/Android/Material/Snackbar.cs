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
        public View View => _layout;
        public bool IsShown { get; private set; }
        public string? Text => _text.Text;
        /// <summary>A stand-in: a snackbar that is not indefinite goes away by itself, so the device may clear it once printed.</summary>
        public bool Transient => Duration != LengthIndefinite;

        public static Snackbar Make(View view, string? text, int duration) => new(FindSuitableParent(view), text, duration);
        public static Snackbar Make(View view, Java.Lang.ICharSequence? text, int duration) => Make(view, text?.ToString(), duration);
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

        public Snackbar SetText(string? text) { _text.Text = text; return this; }
        public Snackbar SetText(int resId) { _text.Text = Res.GetString(resId); return this; }
        public Snackbar SetDuration(int duration) { Duration = duration; return this; }
        public Snackbar SetActionTextColor(global::Android.Graphics.Color color) { _action.SetTextColor(color); return this; }
        public Snackbar SetActionTextColor(global::Android.Content.Res.ColorStateList? colors) { _action.SetTextColor(colors); return this; }
        public Snackbar SetTextColor(global::Android.Graphics.Color color) { _text.SetTextColor(color); return this; }
        public Snackbar SetBackgroundTint(int color) => this;
        public Snackbar SetAnchorView(View? anchor) => this;
        public Snackbar SetAnchorView(int anchorId) => this;

        public Snackbar SetAction(string? text, Action<View>? clickHandler)
        {
            _action.Text = text;
            _action.Visibility = string.IsNullOrEmpty(text) || clickHandler == null ? ViewStates.Gone : ViewStates.Visible;
            _action.Click += (_, _) =>
            {
                clickHandler?.Invoke(_action);
                Dismiss();
            };
            return this;
        }

        public Snackbar SetAction(int resId, Action<View>? clickHandler) => SetAction(Res.GetString(resId), clickHandler);
        public Snackbar SetAction(Java.Lang.ICharSequence? text, View.IOnClickListener? listener) => SetAction(text?.ToString(), listener == null ? null : v => listener.OnClick(v));
        public Snackbar SetAction(string? text, View.IOnClickListener? listener) => SetAction(text, listener == null ? null : v => listener.OnClick(v));
        public Snackbar SetAction(int resId, View.IOnClickListener? listener) => SetAction(Res.GetString(resId), listener);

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

        public void Dismiss()
        {
            IsShown = false;
            lock (Host.Overlays) Host.Overlays.Remove(this);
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
