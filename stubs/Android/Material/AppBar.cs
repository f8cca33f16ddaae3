// Stand-in for Google.Android.Material.AppBar of the Material binding: the app bar layouts (plain view groups) and MaterialToolbar.
using Android.Content;

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : global::Android.Widget.LinearLayout
    {
        public AppBarLayout(Context? context) : base(context) { }
    }

    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context? context) : base(context) { }
    }
}
