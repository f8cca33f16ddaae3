// Stand-in for Facebook.Shimmer of the Shimmer binding: ShimmerFrameLayout, a FrameLayout that keeps whether it shimmers.
using Android.Content;
using Android.Widget;

namespace Facebook.Shimmer
{
    public class ShimmerFrameLayout : FrameLayout
    {
        public ShimmerFrameLayout(Context? context) : base(context) { }
        public bool IsShimmerStarted { get; private set; }
        public bool IsShimmerVisible { get; private set; } = true;
        public void StartShimmer() { IsShimmerStarted = true; IsShimmerVisible = true; }
        public void StopShimmer() => IsShimmerStarted = false;
        public override string? Describe() => IsShimmerStarted && IsShimmerVisible ? "shimmering" : base.Describe();
    }
}
