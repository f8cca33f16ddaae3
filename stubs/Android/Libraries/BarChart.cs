// Stand-in for Me.ITheBK of the ITheBK BarChart binding: a bar chart view that keeps its bars (text, value, colour)
// and shows them on the screen.
using Android.Content;
using Android.Widget;

namespace Me.ITheBK
{
    public class BarChart : FrameLayout
    {
        private readonly List<BarChartModel> _bars = new();
        public BarChart(Context? context) : base(context) { }
        public int BarMaxValue { get; set; } = 100;
        public void AddBar(BarChartModel bar) => _bars.Add(bar);

        public override string? Describe() => _bars.Count == 0 ? null
            : "bars " + string.Join(" | ", _bars.Select(b => (string.IsNullOrWhiteSpace(b.BarText) ? "" : b.BarText.Trim() + " ") + "[" + b.BarValue + "/" + BarMaxValue + "]"));
    }

    public class BarChartModel : Java.Lang.Object
    {
        public int BarValue { get; set; }
        public int BarColor { get; set; }
        public string? BarText { get; set; }
        public Java.Lang.Object? BarTag { get; set; }
    }
}
