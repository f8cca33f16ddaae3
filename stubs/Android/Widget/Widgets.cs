// Stand-in for the basic Android.Widget views of Mono.Android: layouts, text, buttons, images, progress and seek bars.
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context? context) : base(context) { }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context? context) : base(context) { }
        public Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context? context) : base(context) { }
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context? context) : base(context) { }
    }

    public class TextView : View
    {
        private string _text = "";
        public TextView(Context? context) : base(context) { }
        public event EventHandler<Android.Text.TextChangedEventArgs>? TextChanged;
        public event EventHandler<Android.Text.AfterTextChangedEventArgs>? AfterTextChanged;

        public virtual string? Text
        {
            get => _text;
            set
            {
                CheckThread();
                var old = _text;
                _text = value ?? "";
                // Events fire only when the text changes in this stub, and the after-change event
                // carries no editable, while Android's setText raises them even for the same text.
                if (old != _text)
                {
                    TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(new Java.Lang.String(_text), 0, old.Length, _text.Length));
                    AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(null));
                }
            }
        }

        public string? Hint { get; set; }
        public Typeface? Typeface { get; set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public int CurrentTextColor { get; private set; }
        public Android.Content.Res.ColorStateList? TextColors { get; private set; }
        public Android.Content.Res.ColorStateList? CompoundDrawableTintList { get; set; }
        public string? Error { get; set; }

        public void SetTypeface(Typeface? tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        public void SetTextColor(Color color) => SetTextColor(Android.Content.Res.ColorStateList.ValueOf(color));
        public void SetTextColor(Android.Content.Res.ColorStateList? colors) { TextColors = colors; CurrentTextColor = colors?.DefaultColor ?? 0; }
        /// <summary>
        /// The icon is ignored in this stub, while Android shows it beside the error.
        /// </summary>
        public void SetError(string? error, Android.Graphics.Drawables.Drawable? icon) => Error = error;

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            var text = (string?)e.Attribute(Res.AndroidNs + "text");
            if (text != null) _text = Res.Resolve(text);
            var hint = (string?)e.Attribute(Res.AndroidNs + "hint");
            if (hint != null) Hint = Res.Resolve(hint);
        }

        public override string? Describe()
        {
            var parts = new List<string>();
            if (_text.Length > 0) parts.Add("\"" + Flatten(_text) + "\"");
            else if (Hint != null) parts.Add("hint \"" + Hint + "\"");
            if (Error != null) parts.Add("error \"" + Error + "\"");
            if (CurrentTextColor != 0) parts.Add("colour " + new Color(CurrentTextColor));
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }

        public static string Flatten(string s)
        {
            var one = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();
            return one.Length > 300 ? one[..300] + "…" : one;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context? context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context? context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        private bool _checked;
        public CompoundButton(Context? context) : base(context) { }
        public event EventHandler<CheckedChangeEventArgs>? CheckedChange;

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                (Parent as RadioGroup)?.ChildChecked(this);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;

        /// <summary>
        /// A disabled button gives false and an enabled one always true here, while Android's
        /// performClick toggles even when disabled and returns whether a click listener ran.
        /// </summary>
        public override bool PerformClick()
        {
            if (!Enabled) return false;
            if (this is RadioButton) Checked = true; else Toggle();
            base.PerformClick();
            return true;
        }

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            _checked = (string?)e.Attribute(Res.AndroidNs + "checked") == "true";
        }

        public override string? Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;
            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton { public RadioButton(Context? context) : base(context) { } }
    public class ToggleButton : CompoundButton { public ToggleButton(Context? context) : base(context) { } }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context? context) : base(context) { }
        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var other in Children.OfType<RadioButton>().Where(r => r != button && r.Checked)) other.Checked = false;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context? context) : base(context) { }
        /// <summary>What the image shows: a URL loaded into it, or a resource's name.</summary>
        public string? ImageSource { get; set; }
        public Android.Content.Res.ColorStateList? ImageTintList { get; set; }
        public void SetImageResource(int resId) => ImageSource = "@" + Res.KindOf(resId) + "/" + Res.Name(resId);

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            var src = (string?)e.Attribute(Res.AndroidNs + "src") ?? (string?)e.Attribute(Res.AppNs + "srcCompat");
            if (src != null) ImageSource = src;
        }

        public override string? Describe() => ImageSource == null ? null : "image " + ImageSource;
    }

    public class ImageButton : ImageView { public ImageButton(Context? context) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context? context) : base(context) { }
        /// <summary>
        /// Progress and Max are stored unclamped in this stub, while Android keeps progress within
        /// the bar's range when either is set.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;
        public override string? Describe() => Indeterminate ? "busy" : Progress + "/" + Max;
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context? context) : base(context) { Indeterminate = false; }
        public event EventHandler<ProgressChangedEventArgs>? ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs>? StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs>? StopTrackingTouch;

        /// <summary>What a user dragging the bar to a value does.</summary>
        public void Drag(int value)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs());
            Progress = Math.Clamp(value, 0, Max);
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, true));
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs());
        }

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            if (int.TryParse((string?)e.Attribute(Res.AndroidNs + "max"), out var max)) Max = max;
            if (int.TryParse((string?)e.Attribute(Res.AndroidNs + "progress"), out var p)) Progress = p;
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
        public class StartTrackingTouchEventArgs : EventArgs { }
        public class StopTrackingTouchEventArgs : EventArgs { }
    }

    public class TableLayout : LinearLayout { public TableLayout(Context? context) : base(context) { Orientation = Orientation.Vertical; } }
}
