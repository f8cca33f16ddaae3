// Stand-in for AndroidX.Core.Widget.NestedScrollView of the AndroidX bindings: a scrolling FrameLayout (all its content is on the stand-in screen).
using Android.Content;
using Android.Widget;

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context? context) : base(context) { }
        public bool FillViewport { get; set; }
        public bool SmoothScrollingEnabled { get; set; } = true;
        public void ScrollTo(int x, int y) => ScrollY = y;
        public void SmoothScrollTo(int x, int y) => ScrollY = y;
        public bool FullScroll(int direction) => true;
    }
}
