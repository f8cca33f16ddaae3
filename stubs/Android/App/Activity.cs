// Stand-in for Android.App of Mono.Android: activities and their lifecycle, the application, and the manifest attributes.
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Label { get; set; }
        public string? Theme { get; set; }
        public string? Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public string[] Actions { get; }
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[]? Categories { get; set; }
        public string? DataScheme { get; set; }
        public string? DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context => Host.Application;
    }

    public class Activity : Android.Views.ContextThemeWrapper, IMenuHost
    {
        private readonly List<(IMenuProvider provider, Func<bool> active)> _menuProviders = new();
        private IEnumerable<IMenuProvider> ActiveMenuProviders => _menuProviders.Where(p => p.active()).Select(p => p.provider).ToList();
        private LayoutInflater? _inflater;
        public Intent? Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public bool IsResumed { get; internal set; }
        public Window Window { get; }
        public virtual string? Title { get; set; }
        public LayoutInflater LayoutInflater => _inflater ??= new LayoutInflater(this);
        public virtual MenuInflater MenuInflater => new(this);
        /// <summary>The options menu as last built from OnCreateOptionsMenu and the menu providers.</summary>
        public IMenu? OptionsMenu { get; private set; }

        public Activity()
        {
            Window = new Window(this);
            var attribute = (ActivityAttribute?)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            Title = attribute?.Label != null ? Res.Resolve(attribute.Label) : StandIn.Manifest.Label;
        }

        /// <summary>
        /// Unlike Android, there is no OnRestoreInstanceState between OnStart and OnPostCreate, and
        /// no OnPostResume after OnResume.
        /// </summary>
        internal void Launch(Intent intent, Bundle? state)
        {
            Intent = intent;
            AttachBaseContext(Host.Application);
            OnCreate(state);
            OnStart();
            OnPostCreate(state);
            OnResume();
            IsResumed = true;
            InvalidateOptionsMenu();
        }

        internal void Pause()
        {
            if (!IsResumed) return;
            IsResumed = false;
            OnPause();
            OnStop();
        }

        internal void Resume()
        {
            if (IsResumed || IsFinishing) return;
            OnRestart();
            OnStart();
            OnResume();
            IsResumed = true;
        }

        internal void Destroy()
        {
            Pause();
            if (IsDestroyed) return;
            IsDestroyed = true;
            OnDestroy();
        }

        internal void DeliverNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle? savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent? intent) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void SetContentView(int layoutResId)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResId, Window.Content, true);
        }

        public T? FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public View? FindViewById(int id) => Window.DecorView.FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Host.IsMainThread) action(); else Host.Post(action);
        }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Host.Post(() => Host.Remove(this));
        }

        public void FinishAffinity()
        {
            foreach (var a in Host.Activities.ToList()) a.Finish();
        }

        public virtual void Recreate() => Host.Post(() => Host.Recreate(this));

        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>
        /// Every permission is reported as granted without any prompt, unlike Android, which asks
        /// the user and may report Denied.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));

        /// <summary>
        /// The return values of OnCreateOptionsMenu and OnPrepareOptionsMenu are ignored and the
        /// menu is always kept, whereas Android does not show the menu when either returns false.
        /// </summary>
        public virtual void InvalidateOptionsMenu()
        {
            Host.Post(() =>
            {
                if (IsDestroyed) return;
                var menu = new Menu(this);
                OnCreateOptionsMenu(menu);
                foreach (var p in ActiveMenuProviders) p.OnCreateMenu(menu, MenuInflater);
                OnPrepareOptionsMenu(menu);
                foreach (var p in ActiveMenuProviders) p.OnPrepareMenu(menu);
                OptionsMenu = menu;
            });
        }

        /// <summary>What choosing an item of the options menu does.</summary>
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (OnOptionsItemSelected(item)) return true;
            foreach (var p in ActiveMenuProviders)
                if (p.OnMenuItemSelected(item)) return true;
            return false;
        }

        public void AddMenuProvider(IMenuProvider provider) => AddMenuProvider(provider, () => true);

        /// <summary>A provider that takes part in the menu only while its owner is at least in the given state.</summary>
        public void AddMenuProvider(IMenuProvider provider, AndroidX.Lifecycle.ILifecycleOwner owner, AndroidX.Lifecycle.Lifecycle.State state) =>
            AddMenuProvider(provider, () => owner.Lifecycle.CurrentState.IsAtLeast(state));

        /// <summary>
        /// The active check is read only when the menu is built or an item is chosen. Unlike
        /// AndroidX, nothing rebuilds the menu when the owner's state changes, and nothing drops
        /// the provider when the owner is destroyed.
        /// </summary>
        private void AddMenuProvider(IMenuProvider provider, Func<bool> active)
        {
            _menuProviders.Add((provider, active));
            InvalidateOptionsMenu();
        }
    }
}

