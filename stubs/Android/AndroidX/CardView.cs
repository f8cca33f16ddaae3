// Stand-in for AndroidX.CardView of the AndroidX bindings: CardView, a FrameLayout that keeps its card styling.
using Android.Content;
using Android.Widget;

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context? context) : base(context) { }
    }
}
