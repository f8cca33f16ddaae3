// Stand-in for DE.Hdodenhof.Circleimageview of the CircleImageView binding: a round ImageView with a border.
using Android.Content;
using Android.Widget;

namespace DE.Hdodenhof.Circleimageview
{
    public class CircleImageView : ImageView
    {
        public CircleImageView(Context? context) : base(context) { }
    }
}
