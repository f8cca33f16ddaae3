// Stand-in for DE.Hdodenhof.Circleimageview of the CircleImageView binding: a round ImageView with a border.
using Android.Content;
using Android.Widget;

namespace DE.Hdodenhof.Circleimageview
{
    public class CircleImageView : ImageView
    {
        public CircleImageView(Context? context) : base(context) { }
        public int BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public bool BorderOverlay { get; set; }
        public int CircleBackgroundColor { get; set; }
        public bool DisableCircularTransformation { get; set; }
    }
}
