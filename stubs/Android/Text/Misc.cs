// Stand-in for Android.Animation, Android.Views.Animations and AndroidX.Lifecycle of Mono.Android: animations run at once.
namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public string? Name { get; set; }
        public long Duration { get; set; }
        public event EventHandler<AnimationEndEventArgs>? AnimationEnd;
        public void SetAnimationListener(IAnimationListener? listener) => Listener = listener;
        public IAnimationListener? Listener { get; private set; }
        internal void RunOn(View view)
        {
            Listener?.OnAnimationStart(this);
            Listener?.OnAnimationEnd(this);
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }
        public interface IAnimationListener
        {
            void OnAnimationStart(Animation? animation);
            void OnAnimationEnd(Animation? animation);
            void OnAnimationRepeat(Animation? animation);
        }
        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation a) => Animation = a;
            public Animation Animation { get; }
        }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Android.Content.Context? context, int id)
        {
            StandIn.Res.Xml("anim", id);
            return new Animation { Name = StandIn.Res.Name(id) };
        }
    }
}

namespace Android.Animation
{
    public class LayoutTransition : Java.Lang.Object { }
    public class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener { }
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner { }
}
