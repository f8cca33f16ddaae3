// Stand-in for Google.Android.Material.BottomSheet and Google.Android.Material.Dialog of the Material binding: a bottom sheet is a
// dialog overlay shown as "sheet <Fragment>", MaterialAlertDialogBuilder builds AppCompat alert dialogs.
using Android.Content;
using Android.OS;

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog : AndroidX.AppCompat.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context, int theme) : base(context, theme) { }
        protected override string Kind => "sheet";
    }

    public class BottomSheetDialogFragment : AndroidX.AppCompat.App.AppCompatDialogFragment
    {
        public override global::Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState) => new BottomSheetDialog(RequireContext(), Theme);
    }
}

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        public MaterialAlertDialogBuilder(Context context) : base(context) { }
    }
}
