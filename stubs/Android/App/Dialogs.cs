// Stand-in for Android.App.Dialog and Android.App.AlertDialog of Mono.Android, and the Android.Content dialog interfaces:
// a shown dialog is an overlay (StandIn.IOverlay) over its activity; an alert's buttons are Button views with the framework ids
// button1 (positive), button2 (negative) and button3 (neutral), its message a TextView with the id message.
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Content
{
    public interface IDialogInterface { }

    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface? dialog, int which); }
    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface? dialog); }
    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface? dialog); }

    public static class DialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface, IOverlay
    {
        private bool _created;
        private IDialogInterfaceOnDismissListener? _dismissListener;
        private IDialogInterfaceOnCancelListener? _cancelListener;

        public Dialog(Context context) { Context = context; Window = new Window(context); }
        /// <summary>
        /// The theme is ignored here, unlike Android, which styles the dialog with the given theme.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public Activity? OwnerActivity { get; set; }
        public string? TitleText { get; private set; }
        public event EventHandler? DismissEvent;
        public event EventHandler? CancelEvent;
        public event EventHandler? ShowEvent;

        /// <summary>A stand-in: the name shown before the title (dialog, sheet...).</summary>
        protected virtual string Kind => "dialog";
        /// <summary>A stand-in: what the dialog shows, for the screen heading (e.g. the DialogFragment's class).</summary>
        public string? StandInLabel { get; set; }

        Activity? IOverlay.Owner => OwnerActivity ?? ActivityOf(Context) ?? Host.Current;

        /// <summary>The activity a context is or wraps (a ContextThemeWrapper around an activity, say).</summary>
        public static Activity? ActivityOf(Context? context)
        {
            for (var i = 0; context != null && i < 10; i++)
            {
                if (context is Activity a) return a;
                context = (context as ContextWrapper)?.BaseContext;
            }
            return null;
        }
        View? IOverlay.Content => Window.Content;
        public virtual string Describe() => Kind + (StandInLabel != null ? " " + StandInLabel : "") + (TitleText != null ? ": " + TitleText : "");
        public void Back() { if (Cancelable) Cancel(); }

        public void SetTitle(string? title) => TitleText = title;
        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void SetContentView(View? view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener? listener) => _dismissListener = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener? listener) => _cancelListener = listener;

        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public void Create()
        {
            if (_created) return;
            _created = true;
            OnCreate(null);
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                lock (Host.Overlays) if (!Host.Overlays.Contains(this)) Host.Overlays.Add(this);
                return;
            }
            Create();
            IsShowing = true;
            lock (Host.Overlays) Host.Overlays.Add(this);
            OnStart();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Takes the dialog off the screen without dismissing it.</summary>
        public void Hide()
        {
            // IsShowing stays true after Hide here, while Android's isShowing turns false once the
            // dialog is hidden.
            lock (Host.Overlays) Host.Overlays.Remove(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (Host.Overlays) Host.Overlays.Remove(this);
            OnStop();
            // The dismiss listener and DismissEvent run synchronously inside Dismiss here, whereas
            // Android posts the dismiss message to be handled later.
            _dismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            if (!IsShowing) return;
            // The cancel listener likewise runs at once here, where Android posts the cancel
            // message.
            _cancelListener?.OnCancel(this);
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    /// <summary>What an alert dialog builder gathers; builds the alert's views. Not Android API.</summary>
    public sealed class AlertParams
    {
        public Context Context = null!;
        public string? Title, Message, IconName;
        public bool Cancelable = true;
        public View? View;
        public int ViewLayout;
        public string[]? Items;
        public Action<IDialogInterface, int>? ItemsListener;
        public readonly Dictionary<int, (string text, Action<IDialogInterface, int>? listener)> Buttons = new();
        public IDialogInterfaceOnDismissListener? OnDismiss;
        public IDialogInterfaceOnCancelListener? OnCancel;

        public static Action<IDialogInterface, int>? Of(IDialogInterfaceOnClickListener? l) => l == null ? null : (d, w) => l.OnClick(d, w);

        /// <summary>Fills the dialog: message, custom view, items and the three buttons.</summary>
        public void Apply(Dialog dialog, Dictionary<int, Button> buttons)
        {
            dialog.SetTitle(Title);
            dialog.SetCancelable(Cancelable);
            if (OnDismiss != null) dialog.SetOnDismissListener(OnDismiss);
            if (OnCancel != null) dialog.SetOnCancelListener(OnCancel);
            var panel = new LinearLayout(Context) { Orientation = Orientation.Vertical, Id = Res.Id("id", "parentPanel") };
            if (Message != null) panel.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = Message });
            var custom = View ?? (ViewLayout != 0 ? LayoutInflater.From(Context).Inflate(ViewLayout, null, false) : null);
            if (custom != null) panel.AddView(custom);
            if (Items != null)
                for (var i = 0; i < Items.Length; i++)
                {
                    var which = i;
                    var item = new TextView(Context) { Id = Android.Resource.Id.Text1, Text = Items[i] };
                    item.Click += (_, _) => { ItemsListener?.Invoke(dialog, which); dialog.Dismiss(); };
                    panel.AddView(item);
                }
            var bar = new LinearLayout(Context) { Orientation = Orientation.Horizontal, Id = Res.Id("id", "buttonPanel") };
            foreach (var (which, id) in new[] { (DialogInterface.ButtonNeutral, Android.Resource.Id.Button3), (DialogInterface.ButtonNegative, Android.Resource.Id.Button2), (DialogInterface.ButtonPositive, Android.Resource.Id.Button1) })
            {
                var button = new Button(Context) { Id = id, Visibility = ViewStates.Gone };
                if (Buttons.TryGetValue(which, out var b))
                {
                    button.Text = b.text;
                    button.Visibility = ViewStates.Visible;
                    button.Click += (_, _) => { b.listener?.Invoke(dialog, which); dialog.Dismiss(); };
                }
                buttons[which] = button;
                bar.AddView(button);
            }
            panel.AddView(bar);
            dialog.SetContentView(panel);
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context) { }
    }
}
