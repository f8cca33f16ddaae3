// Stand-in for the Material Components binding (Google.Android.Material.*): the plain Material widgets
// (text view, card, button, floating action button, switches, chip, shapeable image), on the AppCompat stand-ins.
using Android.Content;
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
        public override string? Describe() => Checkable ? (Checked ? "[x]" : "[ ]") : base.Describe();
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : AppCompatButton
    {
        public MaterialButton(Context? context) : base(context) { }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton
    {
        public FloatingActionButton(Context? context) : base(context) { }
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
