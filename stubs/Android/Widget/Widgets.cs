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
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) => Gravity = gravity;
            public GravityFlags Gravity { get; set; }
        }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context? context) : base(context) { }
        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context? context) : base(context) { }
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int subject) { }
        }
    }

    public enum LayoutRules { AlignParentBottom = 12, AlignParentTop = 10, CenterInParent = 13, Below = 3, Above = 2, AlignParentEnd = 21, AlignParentStart = 20 }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context? context) : base(context) { }
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context? context) : base(context) { }
        public void FullScroll(FocusSearchDirection direction) { }
        public void ScrollTo(int x, int y) => ScrollY = y;
        public void SmoothScrollTo(int x, int y) => ScrollY = y;
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context? context) : base(context) { }
    }

    public enum FocusSearchDirection { Up = 33, Down = 130 }

    public enum TextViewBufferType { Normal = 0, Spannable = 1, Editable = 2 }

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
                var old = _text;
                _text = value ?? "";
                if (old != _text)
                {
                    TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(new Java.Lang.String(_text), 0, old.Length, _text.Length));
                    AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(null));
                }
            }
        }

        public Java.Lang.ICharSequence? TextFormatted
        {
            get => new Java.Lang.String(_text);
            set => Text = value?.ToString();
        }

        public string? Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public Typeface? Typeface { get; set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public GravityFlags Gravity { get; set; }
        public int CurrentTextColor { get; private set; }
        public Android.Content.Res.ColorStateList? CompoundDrawableTintList { get; set; }
        public Android.Text.Method.IMovementMethod? MovementMethod { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public int MaxLines { get; set; }
        public Android.Text.TextUtils.TruncateAt? Ellipsize { get; set; }
        public string? Error { get; set; }
        public Android.Text.IEditable? EditableText => new Android.Text.Editable(_text);

        public void SetText(string? text, TextViewBufferType type) => Text = text;
        public void SetText(int resId) => Text = Res.GetString(resId);
        public void SetText(Java.Lang.ICharSequence? text, TextViewBufferType type) => Text = text?.ToString();
        public void SetTypeface(Typeface? tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        public void SetTypeface(Typeface? tf) => Typeface = tf;
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        public void SetTextColor(Android.Content.Res.ColorStateList? colors) => CurrentTextColor = colors?.DefaultColor ?? 0;
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
        public void SetTextIsSelectable(bool selectable) { }
        public void SetLines(int lines) { }
        public void SetMaxLines(int lines) => MaxLines = lines;
        public void SetSingleLine(bool single) { }
        public void SetError(string? error, Android.Graphics.Drawables.Drawable? icon) => Error = error;
        public void SetHint(int resId) => Hint = Res.GetString(resId);
        public void Append(string? text) => Text += text;
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Android.Graphics.Drawables.Drawable? l, Android.Graphics.Drawables.Drawable? t, Android.Graphics.Drawables.Drawable? r, Android.Graphics.Drawables.Drawable? b) { }
        public void SetTextAppearance(int resId) { }
        public void SetLinkTextColor(Color color) { }
        public void SetLineSpacing(float add, float mult) { }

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
        public void SetSelection(int index) { }
        public void SelectAll() { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context? context) : base(context) { }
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

        public void SetChecked(bool value) => Checked = value;
        public void Toggle() => Checked = !Checked;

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

    public class CheckBox : CompoundButton { public CheckBox(Context? context) : base(context) { } }
    public class RadioButton : CompoundButton { public RadioButton(Context? context) : base(context) { } }
    public class Switch : CompoundButton { public Switch(Context? context) : base(context) { } }
    public class ToggleButton : CompoundButton { public ToggleButton(Context? context) : base(context) { } }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context? context) : base(context) { }
        public int CheckedRadioButtonId => Children.OfType<RadioButton>().FirstOrDefault(r => r.Checked)?.Id ?? -1;
        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var other in Children.OfType<RadioButton>().Where(r => r != button && r.Checked)) other.Checked = false;
        }
        public void Check(int id) { if (FindViewById(id) is RadioButton r) r.Checked = true; }
    }

    public class ImageView : View
    {
        public ImageView(Context? context) : base(context) { }
        /// <summary>What the image shows: a URL loaded into it, or a resource's name.</summary>
        public string? ImageSource { get; set; }
        public ScaleType? CurrentScaleType { get; private set; }
        public Android.Content.Res.ColorStateList? ImageTintList { get; set; }
        public void SetImageResource(int resId) => ImageSource = "@" + Res.KindOf(resId) + "/" + Res.Name(resId);
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable? drawable) => ImageSource = drawable?.Describe();
        public void SetImageBitmap(Bitmap? bitmap) => ImageSource = "bitmap";
        public void SetImageURI(Android.Net.Uri? uri) => ImageSource = uri?.ToString();
        public void SetScaleType(ScaleType scaleType) => CurrentScaleType = scaleType;
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(ColorFilter? filter) { }
        public Android.Graphics.Drawables.Drawable? Drawable => ImageSource == null ? null : new Android.Graphics.Drawables.Drawable(ImageSource);

        public override void Inflated(XElement e)
        {
            base.Inflated(e);
            var src = (string?)e.Attribute(Res.AndroidNs + "src") ?? (string?)e.Attribute(Res.AppNs + "srcCompat");
            if (src != null) ImageSource = src;
        }

        public override string? Describe() => ImageSource == null ? null : "image " + ImageSource;

        public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitEnd, FitStart, FitXy, Matrix }
    }

    public class ImageButton : ImageView { public ImageButton(Context? context) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context? context) : base(context) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;
        public void SetProgress(int progress, bool animate) => Progress = progress;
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
    public class TableRow : LinearLayout { public TableRow(Context? context) : base(context) { } }

    public class Space : View { public Space(Context? context) : base(context) { } }
}
