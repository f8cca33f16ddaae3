// Stand-in for the Material Components binding (Google.Android.Material.*): the plain Material widgets
// (text view, card, button, floating action button, switches, chip, shapeable image), on the AppCompat stand-ins.
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace Google.Android.Material.TextView
{
    public class MaterialTextView : AppCompatTextView { public MaterialTextView(Context? context) : base(context) { } }
}

namespace Google.Android.Material.Card
{
    public class MaterialCardView : global::AndroidX.CardView.Widget.CardView
    {
        private bool _checked;
        public MaterialCardView(Context? context) : base(context) { }
        public bool Checkable { get; set; }
        public bool Checked { get => _checked; set { if (Checkable) _checked = value; } }
        public int StrokeColor { get; set; }
        public int StrokeWidth { get; set; }
        public void SetStrokeColor(ColorStateList? colors) => StrokeColor = colors?.DefaultColor ?? 0;
        public void Toggle() => Checked = !Checked;
        public override string? Describe() => Checkable ? (Checked ? "[x]" : "[ ]") : base.Describe();
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : AppCompatButton
    {
        public MaterialButton(Context? context) : base(context) { }
        public Drawable? Icon { get; set; }
        public ColorStateList? IconTint { get; set; }
        public int IconSize { get; set; }
        public int CornerRadius { get; set; }
        public bool Checkable { get; set; }
        public bool Checked { get; set; }
        public void SetIconResource(int resId) => Icon = new Drawable(global::StandIn.Res.GetString(resId));
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton
    {
        public FloatingActionButton(Context? context) : base(context) { }
        public bool Shown => Visibility == ViewStates.Visible;
        public bool IsOrWillBeShown => Shown;
        public bool IsOrWillBeHidden => !Shown;
        public int Size { get; set; }
        public bool Expanded { get; set; }
        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
    }

    public class ExtendedFloatingActionButton : Google.Android.Material.Button.MaterialButton
    {
        public ExtendedFloatingActionButton(Context? context) : base(context) { }
        public bool Extended { get; private set; } = true;
        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
        public void Extend() => Extended = true;
        public void Shrink() => Extended = false;
    }
}

namespace Google.Android.Material.SwitchMaterial
{
    public class SwitchMaterial : SwitchCompat { public SwitchMaterial(Context? context) : base(context) { } }
}

namespace Google.Android.Material.MaterialSwitch
{
    public class MaterialSwitch : SwitchCompat { public MaterialSwitch(Context? context) : base(context) { } }
}

namespace Google.Android.Material.Chip
{
    public class Chip : AppCompatCheckBox
    {
        public Chip(Context? context) : base(context) { }
        public bool CloseIconVisible { get; set; }
        public bool Checkable { get; set; } = true;
    }
}

namespace Google.Android.Material.ImageView
{
    public class ShapeableImageView : AppCompatImageView
    {
        public ShapeableImageView(Context? context) : base(context) { }
        public ColorStateList? StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }
}
