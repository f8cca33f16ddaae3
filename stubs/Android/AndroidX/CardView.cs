// Stand-in for AndroidX.CardView of the AndroidX bindings: CardView, a FrameLayout that keeps its card styling.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context? context) : base(context) { }
        public ColorStateList? CardBackgroundColor { get; set; }
        public float Radius { get; set; }
        public float CardElevation { get; set; }
        public float MaxCardElevation { get; set; }
        public bool UseCompatPadding { get; set; }
        public bool PreventCornerOverlap { get; set; } = true;
        public void SetCardBackgroundColor(Color color) => CardBackgroundColor = ColorStateList.ValueOf(color);
        public void SetCardBackgroundColor(ColorStateList? color) => CardBackgroundColor = color;
        public void SetContentPadding(int left, int top, int right, int bottom) { }
    }
}
