// Stand-in for Android.Widget.Toast of Mono.Android: Show() puts a "toast: text" overlay over the current activity
// (StandIn.IOverlay without content), which the device clears after printing it once.
using Android.Content;
using StandIn;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object, IOverlay
    {
        private readonly Context? _context;
        public Toast(Context? context) => _context = context;
        public string? Text { get; private set; }
        public ToastLength Duration { get; set; }
        /// <summary>A stand-in: toasts go away by themselves, so the device clears them once printed.</summary>
        public bool Transient => true;

        public static Toast MakeText(Context? context, string? text, ToastLength duration) => new(context) { Text = text, Duration = duration };
        public static Toast MakeText(Context? context, int resId, ToastLength duration) => MakeText(context, Res.GetString(resId), duration);

        public void Show()
        {
            lock (Host.Overlays) if (!Host.Overlays.Contains(this)) Host.Overlays.Add(this);
        }

        Android.App.Activity? IOverlay.Owner => Android.App.Dialog.ActivityOf(_context) ?? Host.Current;
        Android.Views.View? IOverlay.Content => null;
        public string Describe() => "toast: " + Text;
        public void Back() { }
    }
}
