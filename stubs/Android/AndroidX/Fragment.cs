// Stand-in for AndroidX.Activity (ComponentActivity, OnBackPressedDispatcher) and AndroidX.Fragment.App of the AndroidX bindings:
// fragments with their lifecycle (OnCreateView into the container view found by id in the activity's tree), the fragment
// manager's transactions (executed by posting to the main looper, as Android does) and back stack, and DialogFragment shown
// as an overlay.
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Lifecycle;
using StandIn;

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity, ILifecycleOwner
    {
        public ComponentActivity()
        {
            OnBackPressedDispatcher = new OnBackPressedDispatcher(this);
            // The computed state is only Destroyed, Resumed or Created, so between OnStart and
            // OnResume it reports Created; the library reports Started there.
            Lifecycle = new AndroidX.Lifecycle.Lifecycle(() => IsDestroyed ? AndroidX.Lifecycle.Lifecycle.State.Destroyed : IsResumed ? AndroidX.Lifecycle.Lifecycle.State.Resumed : AndroidX.Lifecycle.Lifecycle.State.Created);
        }
        public AndroidX.Lifecycle.Lifecycle Lifecycle { get; }
        public OnBackPressedDispatcher OnBackPressedDispatcher { get; }

        /// <summary>Back goes through the dispatcher: its enabled callbacks, then the fragment back stack, then Finish.</summary>
        public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();

        /// <summary>Stand-in: what back does before the callbacks (AppCompat collapses an expanded action view).</summary>
        internal virtual bool StandInBackFirst() => false;
        /// <summary>Stand-in: what back does when no callback took it (FragmentActivity pops the fragment back stack).</summary>
        internal virtual bool StandInBackFallback() => false;
    }

    public class OnBackPressedDispatcher : Java.Lang.Object
    {
        private readonly ComponentActivity? _activity;
        private readonly List<OnBackPressedCallback> _callbacks = new();
        internal OnBackPressedDispatcher(ComponentActivity activity) => _activity = activity;

        public void OnBackPressed()
        {
            if (_activity?.StandInBackFirst() == true) return;
            var callback = _callbacks.LastOrDefault(c => c.Enabled);
            if (callback != null)
            {
                callback.HandleOnBackPressed();
                return;
            }
            // Nothing in this stub adds to _callbacks, so the callback step never finds one and
            // back goes straight to the fallback; in the library, AddCallback registers callbacks
            // here.
            if (_activity == null) return;
            if (!_activity.StandInBackFallback()) _activity.Finish();
        }
    }

    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        public bool Enabled { get; set; }
        public abstract void HandleOnBackPressed();
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this, null);
        public FragmentManager SupportFragmentManager { get; }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Dispatch(FragmentManager.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.Dispatch(FragmentManager.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.Dispatch(FragmentManager.Resumed);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.Dispatch(FragmentManager.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.Dispatch(FragmentManager.ViewCreated);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.Destroy();
            base.OnDestroy();
        }

        internal override bool StandInBackFallback() =>
            SupportFragmentManager.BackStackEntryCount > 0 && SupportFragmentManager.PopBackStackImmediate();

        public virtual void OnAttachFragment(Fragment fragment) { }
    }

    public class Fragment : Java.Lang.Object, ILifecycleOwner
    {
        internal FragmentManager? Manager;
        internal int State;
        internal int MaxState = FragmentManager.Resumed;
        internal bool Removing;
        internal ViewGroup? ContainerView;

        public Fragment() { }

        public Bundle? Arguments { get; set; }
        public string? Tag { get; internal set; }
        public int Id { get; internal set; }
        public View? View { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool IsHidden { get; internal set; }
        public bool IsDetached { get; internal set; }
        public bool IsAdded => Manager != null && !Removing && State >= FragmentManager.Created;

        public FragmentActivity? Activity => Manager?.Activity;
        public Context? Context => Activity;
        /// <summary>
        /// Returns the fragment itself, so it also works before a view exists and after
        /// OnDestroyView; the library gives a separate owner for the view and throws
        /// IllegalStateException when no view exists.
        /// </summary>
        public ILifecycleOwner ViewLifecycleOwner => this;
        public AndroidX.Lifecycle.Lifecycle Lifecycle => new(() => State switch
        {
            >= FragmentManager.Resumed => AndroidX.Lifecycle.Lifecycle.State.Resumed,
            >= FragmentManager.Started => AndroidX.Lifecycle.Lifecycle.State.Started,
            >= FragmentManager.Created => AndroidX.Lifecycle.Lifecycle.State.Created,
            _ => Removing ? AndroidX.Lifecycle.Lifecycle.State.Destroyed : AndroidX.Lifecycle.Lifecycle.State.Initialized
        });
        public Android.Content.Res.Resources Resources => RequireContext().Resources;

        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle? savedInstanceState) { }
        public virtual View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle? savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle? savedInstanceState) { }
        public virtual void OnViewStateRestored(Bundle? savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }

        // Stand-in hooks for DialogFragment.
        internal virtual LayoutInflater StandInInflater() => LayoutInflater.From(Activity);
        internal virtual void StandInViewCreated() { }
        internal virtual void StandInStarted() { }
        internal virtual void StandInStopped() { }
        internal virtual void StandInViewDestroyed() { }

        public override string ToString() => GetType().Name + "{" + RuntimeHelpers.GetHashCode(this).ToString("x") + "}" + (Tag != null ? " tag=" + Tag : "");
    }

    internal static class RuntimeHelpers
    {
        public static int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;
        private readonly FragmentActivity? _activity;
        private readonly List<Fragment> _added = new();
        private readonly List<Fragment> _retained = new();
        private readonly List<FragmentTransaction> _backStack = new();
        private readonly List<FragmentTransaction> _pending = new();
        internal int HostState;

        internal FragmentManager(FragmentActivity? activity, Fragment? parent)
        {
            _activity = activity;
            Parent = parent;
        }

        internal Fragment? Parent { get; }
        internal FragmentActivity? Activity => Parent != null ? Parent.Activity : _activity;
        public bool IsDestroyed { get; private set; }
        public int BackStackEntryCount => _backStack.Count;
        public FragmentTransaction BeginTransaction() => new(this);

        public Fragment? FindFragmentByTag(string? tag) =>
            tag == null ? null : _added.LastOrDefault(f => f.Tag == tag) ?? _retained.LastOrDefault(f => f.Tag == tag);

        public Fragment? FindFragmentById(int id) => _added.LastOrDefault(f => f.Id == id);

        public void PopBackStack() => Host.Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0 || IsDestroyed) return false;
            var record = _backStack[^1];
            _backStack.RemoveAt(_backStack.Count - 1);
            Pop(record);
            return true;
        }

        public bool ExecutePendingTransactions()
        {
            List<FragmentTransaction> pending;
            lock (_pending)
            {
                pending = _pending.ToList();
                _pending.Clear();
            }
            foreach (var t in pending) Execute(t);
            return pending.Count > 0;
        }

        internal void Enqueue(FragmentTransaction t)
        {
            lock (_pending) _pending.Add(t);
            Host.Post(() => ExecutePendingTransactions());
        }

        internal void ExecuteNow(FragmentTransaction t)
        {
            // A call off the main thread is run on it here; the library's CommitNow throws
            // IllegalStateException unless called from the host's main thread.
            if (Host.IsMainThread) Execute(t); else Host.Invoke(() => Execute(t));
        }

        private void Execute(FragmentTransaction t)
        {
            if (IsDestroyed) return;
            var touched = new List<Fragment>();
            foreach (var op in t.Ops)
            {
                var f = op.Fragment;
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Replace:
                        foreach (var old in _added.Where(g => g.Id == op.ContainerId && g != f && op.ContainerId != 0).ToList())
                        {
                            RemoveFragment(old, t.AddedToBackStack);
                            t.Executed.Add(op with { Kind = FragmentTransaction.OpKind.Remove, Fragment = old });
                            touched.Add(old);
                        }
                        AddFragment(op);
                        t.Executed.Add(op with { Kind = FragmentTransaction.OpKind.Add });
                        break;
                    case FragmentTransaction.OpKind.Add:
                        AddFragment(op);
                        t.Executed.Add(op);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        if (!_added.Contains(f)) continue;
                        RemoveFragment(f, t.AddedToBackStack);
                        t.Executed.Add(op);
                        break;
                    case FragmentTransaction.OpKind.Show:
                    case FragmentTransaction.OpKind.Hide:
                        SetHidden(f, op.Kind == FragmentTransaction.OpKind.Hide);
                        t.Executed.Add(op);
                        break;
                    case FragmentTransaction.OpKind.Detach:
                        f.IsDetached = true;
                        t.Executed.Add(op);
                        break;
                    case FragmentTransaction.OpKind.Attach:
                        f.IsDetached = false;
                        t.Executed.Add(op);
                        break;
                }
                touched.Add(f);
            }
            if (t.AddedToBackStack) _backStack.Add(t);
            MoveAll(touched);
        }

        private void Pop(FragmentTransaction t)
        {
            var touched = new List<Fragment>();
            foreach (var op in Enumerable.Reverse(t.Executed))
            {
                var f = op.Fragment;
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        RemoveFragment(f, false);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        _retained.Remove(f);
                        if (!_added.Contains(f)) _added.Add(f);
                        f.Removing = false;
                        break;
                    case FragmentTransaction.OpKind.Show:
                    case FragmentTransaction.OpKind.Hide:
                        SetHidden(f, op.Kind == FragmentTransaction.OpKind.Show);
                        break;
                    case FragmentTransaction.OpKind.Detach:
                        f.IsDetached = false;
                        break;
                    case FragmentTransaction.OpKind.Attach:
                        f.IsDetached = true;
                        break;
                }
                touched.Add(f);
            }
            MoveAll(touched);
        }

        private void AddFragment(FragmentTransaction.Op op)
        {
            var f = op.Fragment;
            if (f.Manager != null && f.Manager != this && f.State > Initializing)
                throw new Java.Lang.IllegalStateException("Fragment " + f + " is already added to another FragmentManager");
            if (op.Tag != null) f.Tag = op.Tag;
            if (op.ContainerId != 0 || op.Container != null) f.Id = op.ContainerId != 0 ? op.ContainerId : Math.Max(0, op.Container!.Id);
            if (op.Container != null && f.ContainerView != op.Container)
            {
                f.ContainerView = op.Container;
                if (f.View != null) op.Container.AddView(f.View);
            }
            _retained.Remove(f);
            if (!_added.Contains(f)) _added.Add(f);
            f.Removing = false;
            f.Manager = this;
        }

        private void RemoveFragment(Fragment f, bool keep)
        {
            _added.Remove(f);
            if (keep)
            {
                if (!_retained.Contains(f)) _retained.Add(f);
            }
            else
            {
                _retained.Remove(f);
                f.Removing = true;
            }
        }

        private static void SetHidden(Fragment f, bool hidden)
        {
            if (f.IsHidden == hidden) return;
            f.IsHidden = hidden;
            if (f.View != null) f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            f.OnHiddenChanged(hidden);
        }

        private int Expected(Fragment f)
        {
            if (_added.Contains(f)) return Math.Min(HostState, f.IsDetached ? Created : f.MaxState);
            if (_retained.Contains(f)) return Math.Min(HostState, Created);
            return Initializing;
        }

        private void MoveAll(IEnumerable<Fragment> fragments)
        {
            // Removals first, so a replaced fragment's view leaves its container before the new one arrives.
            var list = fragments.Distinct().ToList();
            foreach (var f in list.Where(f => Expected(f) < f.State)) MoveTo(f, Expected(f));
            foreach (var f in list.Where(f => Expected(f) >= f.State)) MoveTo(f, Expected(f));
        }

        /// <summary>The host (activity or parent fragment) moved to a state: its fragments follow.</summary>
        internal void Dispatch(int state)
        {
            if (IsDestroyed) return;
            var up = state > HostState;
            HostState = state;
            var all = _added.Concat(_retained).ToList();
            if (!up) all.Reverse();
            foreach (var f in all) MoveTo(f, Expected(f));
        }

        internal void Destroy()
        {
            if (IsDestroyed) return;
            HostState = Initializing;
            foreach (var f in _added.Concat(_retained).Reverse().ToList())
            {
                f.Removing = true;
                MoveTo(f, Initializing);
            }
            _added.Clear();
            _retained.Clear();
            _backStack.Clear();
            lock (_pending) _pending.Clear();
            IsDestroyed = true;
        }

        /// <summary>Used by ViewPager2: the pages besides the current one stay started, the current one is resumed.</summary>
        internal void SetMaxState(Fragment f, int max)
        {
            f.MaxState = max;
            if (f.Manager == this && !IsDestroyed) MoveTo(f, Expected(f));
        }

        private ViewGroup? FindContainer(Fragment f)
        {
            if (f.ContainerView != null) return f.ContainerView;
            if (f.Id == 0) return null;
            var found = Parent != null ? Parent.View?.FindViewById(f.Id) : Activity?.FindViewById(f.Id);
            return found as ViewGroup ?? throw new Java.Lang.IllegalArgumentException(
                "No view found for id 0x" + f.Id.ToString("x") + " (" + Res.Name(f.Id) + ") for fragment " + f);
        }

        private void MoveTo(Fragment f, int target)
        {
            try
            {
                var resumed = f.State >= Resumed;
                while (f.State < target) Up(f);
                while (f.State > target) Down(f);
                if (resumed != f.State >= Resumed) Activity?.InvalidateOptionsMenu();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("fragment " + f + ": " + e);
            }
        }

        private void Up(Fragment f)
        {
            switch (f.State)
            {
                case Initializing:
                    f.Manager = this;
                    f.OnAttach(Activity!);
                    Activity?.OnAttachFragment(f);
                    f.OnCreate(null);
                    f.State = Created;
                    break;
                case Created:
                    var container = FindContainer(f);
                    var inflater = f.StandInInflater();
                    var view = f.OnCreateView(inflater, container, null);
                    f.View = view;
                    f.ContainerView = container;
                    if (view != null)
                    {
                        if (view == container) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
                        if (container != null && view.Parent != container) container.AddView(view);
                        if (f.IsHidden) view.Visibility = ViewStates.Gone;
                        f.OnViewCreated(view, null);
                    }
                    f.OnActivityCreated(null);
                    f.OnViewStateRestored(null);
                    f.State = ViewCreated;
                    f.StandInViewCreated();
                    break;
                case ViewCreated:
                    f.OnStart();
                    f.State = Started;
                    f.StandInStarted();
                    break;
                case Started:
                    f.OnResume();
                    f.State = Resumed;
                    break;
            }
        }

        private void Down(Fragment f)
        {
            switch (f.State)
            {
                case Resumed:
                    f.State = Started;
                    f.OnPause();
                    break;
                case Started:
                    f.State = ViewCreated;
                    f.OnStop();
                    f.StandInStopped();
                    break;
                case ViewCreated:
                    f.State = Created;
                    f.OnDestroyView();
                    f.StandInViewDestroyed();
                    f.View?.Parent?.RemoveView(f.View);
                    f.View = null;
                    break;
                case Created:
                    f.State = Initializing;
                    f.OnDestroy();
                    f.OnDetach();
                    f.Manager = null;
                    f.ContainerView = null;
                    f.Removing = false;
                    break;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum OpKind { Add, Replace, Remove, Show, Hide, Detach, Attach }
        internal sealed record Op(OpKind Kind, Fragment Fragment, int ContainerId = 0, string? Tag = null, ViewGroup? Container = null);
        private readonly FragmentManager _manager;
        private bool _committed;
        internal readonly List<Op> Ops = new();
        internal readonly List<Op> Executed = new();
        internal FragmentTransaction(FragmentManager manager) => _manager = manager;
        internal bool AddedToBackStack { get; private set; }
        internal string? BackStackName { get; private set; }

        private FragmentTransaction Do(Op op) { Ops.Add(op); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Do(new(OpKind.Add, fragment, containerViewId));
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string? tag) => Do(new(OpKind.Add, fragment, containerViewId, tag));
        public FragmentTransaction Add(Fragment fragment, string? tag) => Do(new(OpKind.Add, fragment, 0, tag));
        internal FragmentTransaction AddInto(ViewGroup container, Fragment fragment, string? tag) => Do(new(OpKind.Add, fragment, 0, tag, container));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do(new(OpKind.Replace, fragment, containerViewId));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string? tag) => Do(new(OpKind.Replace, fragment, containerViewId, tag));
        public FragmentTransaction Remove(Fragment fragment) => Do(new(OpKind.Remove, fragment));

        public FragmentTransaction AddToBackStack(string? name)
        {
            AddedToBackStack = true;
            BackStackName = name;
            return this;
        }

        /// <summary>
        /// The animations are ignored; the library records them for the transaction's operations.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        private void Check()
        {
            if (_committed) throw new Java.Lang.IllegalStateException("commit already called");
            _committed = true;
        }

        /// <summary>
        /// Never checks whether the activity's state was saved, so it does not throw after
        /// OnSaveInstanceState as the library's Commit does; that is why CommitAllowingStateLoss
        /// can simply call it.
        /// </summary>
        public int Commit()
        {
            Check();
            _manager.Enqueue(this);
            return AddedToBackStack ? _manager.BackStackEntryCount : -1;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow()
        {
            Check();
            if (AddedToBackStack) throw new Java.Lang.IllegalStateException("This transaction is already being added to the back stack");
            _manager.ExecuteNow(this);
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private bool _cancelable = true;
        private bool _dismissed;
        private bool _viewDestroyed;

        public DialogFragment() { }

        public Android.App.Dialog? Dialog { get; private set; }
        public bool ShowsDialog { get; set; } = true;
        public int Theme { get; private set; }

        public virtual Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState) => new(RequireContext(), Theme);

        public void Show(FragmentManager manager, string? tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss() => DismissInternal(false);

        private void DismissInternal(bool fromOnDismiss)
        {
            if (_dismissed) return;
            _dismissed = true;
            if (Dialog != null)
            {
                Dialog.SetOnDismissListener(null);
                Dialog.Dismiss();
                if (!fromOnDismiss) OnDismiss(Dialog);
            }
            _viewDestroyed = true;
            if (Manager != null && IsAdded) Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        public virtual void OnCancel(IDialogInterface? dialog) { }

        public virtual void OnDismiss(IDialogInterface? dialog)
        {
            if (!_viewDestroyed) DismissInternal(true);
        }

        internal override LayoutInflater StandInInflater()
        {
            if (ShowsDialog && Dialog == null)
            {
                _viewDestroyed = false;
                Dialog = OnCreateDialog(null);
                Dialog.StandInLabel = GetType().Name;
                Dialog.SetCancelable(_cancelable);
                Dialog.SetOnCancelListener(this);
                Dialog.SetOnDismissListener(this);
                Dialog.OwnerActivity = Activity;
            }
            return base.StandInInflater();
        }

        internal override void StandInViewCreated()
        {
            if (Dialog != null && View != null) Dialog.SetContentView(View);
        }

        internal override void StandInStarted()
        {
            if (Dialog == null) return;
            _viewDestroyed = false;
            Dialog.Show();
        }

        internal override void StandInStopped() => Dialog?.Hide();

        internal override void StandInViewDestroyed()
        {
            if (Dialog == null) return;
            _viewDestroyed = true;
            Dialog.SetOnDismissListener(null);
            Dialog.Dismiss();
            if (!_dismissed) OnDismiss(Dialog);
            Dialog = null;
        }
    }

}
