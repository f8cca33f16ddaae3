// Stand-in for AndroidX.DrawerLayout.Widget.DrawerLayout and AndroidX.Core.View's GravityCompat/ViewCompat of the AndroidX bindings:
// a drawer child (android:layout_gravity start/left/end/right, or a NavigationView) is Gone while its drawer is closed and Visible
// while open, so the device prints and taps it only when open.
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using StandIn;

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        private readonly Dictionary<int, int> _drawerIndexes = new();
        private readonly Dictionary<Android.Views.View, int> _gravity = new();
        private readonly List<IDrawerListener> _listeners = new();
        private readonly HashSet<Android.Views.View> _open = new();

        public DrawerLayout(Context? context) : base(context) { }
        public event EventHandler<DrawerOpenedEventArgs>? DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs>? DrawerClosed;

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            var i = 0;
            foreach (var child in e.Elements())
            {
                var g = (string?)child.Attribute(Res.AndroidNs + "layout_gravity");
                if (g != null && (g.Contains("start") || g.Contains("left")))
                    _drawerIndexes[i] = Core.View.GravityCompat.Start;
                else if (g != null && (g.Contains("end") || g.Contains("right")))
                    _drawerIndexes[i] = Core.View.GravityCompat.End;
                i++;
            }
        }

        public override void AddView(Android.Views.View? child, int index)
        {
            var position = index < 0 ? ChildCount : index;
            base.AddView(child, index);
            if (child == null) return;
            if (_drawerIndexes.TryGetValue(position, out var gravity) || child is Google.Android.Material.Navigation.NavigationView)
            {
                _gravity[child] = gravity != 0 ? gravity : Core.View.GravityCompat.Start;
                child.Visibility = ViewStates.Gone;
            }
        }

        private Android.Views.View? Drawer(int gravity) =>
            _gravity.Where(kv => kv.Key.Parent == this && Matches(kv.Value, gravity)).Select(kv => kv.Key).FirstOrDefault();

        private static bool Matches(int drawerGravity, int gravity)
        {
            var start = gravity is Core.View.GravityCompat.Start or 3 /* Left */ or 8388608;
            return start ? drawerGravity == Core.View.GravityCompat.Start : drawerGravity == Core.View.GravityCompat.End;
        }

        public bool IsDrawerOpen(int gravity) => Drawer(gravity) is { } d && _open.Contains(d);
        public void OpenDrawer(int gravity) => OpenDrawer(gravity, true);
        /// <summary>
        /// When no drawer matches the gravity, this and CloseDrawer do nothing; DrawerLayout throws
        /// IllegalArgumentException in that case.
        /// </summary>
        public void OpenDrawer(int gravity, bool animate) { if (Drawer(gravity) is { } d) OpenDrawer(d); }
        public void CloseDrawer(int gravity) => CloseDrawer(gravity, true);
        public void CloseDrawer(int gravity, bool animate) { if (Drawer(gravity) is { } d) CloseDrawer(d); }
        public void Close() => CloseDrawer(Core.View.GravityCompat.Start);
        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        public void OpenDrawer(Android.Views.View drawer)
        {
            if (!_open.Add(drawer)) return;
            drawer.Visibility = ViewStates.Visible;
            foreach (var l in _listeners.ToList()) { l.OnDrawerSlide(drawer, 1); l.OnDrawerOpened(drawer); l.OnDrawerStateChanged(0); }
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
        }

        public void CloseDrawer(Android.Views.View drawer)
        {
            if (!_open.Remove(drawer)) return;
            drawer.Visibility = ViewStates.Gone;
            foreach (var l in _listeners.ToList()) { l.OnDrawerSlide(drawer, 0); l.OnDrawerClosed(drawer); l.OnDrawerStateChanged(0); }
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
        }

        public override string? Describe() => _open.Count > 0 ? "drawer open" : null;

        public interface IDrawerListener
        {
            void OnDrawerClosed(Android.Views.View drawerView);
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(Android.Views.View drawerView) => DrawerView = drawerView;
            public Android.Views.View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(Android.Views.View drawerView) => DrawerView = drawerView;
            public Android.Views.View DrawerView { get; }
        }
    }
}
