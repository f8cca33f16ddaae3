// Stand-in for Android.Animation, Android.Views.Animations and AndroidX.Lifecycle of Mono.Android: animations run at once.
namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public string? Name { get; set; }
        public event EventHandler<AnimationEndEventArgs>? AnimationEnd;
        public IAnimationListener? Listener { get; private set; }
        internal void RunOn(View view)
        {
            // Start and end fire at once, one after the other, with no duration or frames in
            // between, where Android plays the animation over time before ending it.
            Listener?.OnAnimationStart(this);
            Listener?.OnAnimationEnd(this);
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }
        public interface IAnimationListener
        {
            void OnAnimationStart(Animation? animation);
            void OnAnimationEnd(Animation? animation);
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
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner
    {
        Lifecycle Lifecycle { get; }
    }

    /// <summary>A lifecycle whose state is read from its owner.</summary>
    public sealed class Lifecycle : Java.Lang.Object
    {
        private readonly Func<State> _state;
        public Lifecycle(Func<State> state) => _state = state;
        public State CurrentState => _state();

        public sealed class State : Java.Lang.Object
        {
            private readonly int _value;
            private State(int value) => _value = value;
            public static State Destroyed { get; } = new(0);
            public static State Initialized { get; } = new(1);
            public static State Created { get; } = new(2);
            public static State Started { get; } = new(3);
            public static State Resumed { get; } = new(4);
            public bool IsAtLeast(State state) => _value >= state._value;
        }
    }
}
