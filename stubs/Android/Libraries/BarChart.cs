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
        public IReadOnlyList<BarChartModel> Bars => _bars;
        public void AddBar(BarChartModel bar) => _bars.Add(bar);
        public void AddBar(IList<BarChartModel> bars) => _bars.AddRange(bars);
        public void AddBar(int position, BarChartModel bar) => _bars.Insert(Math.Clamp(position, 0, _bars.Count), bar);
        public void RemoveBar(int position) { if (position >= 0 && position < _bars.Count) _bars.RemoveAt(position); }
        public void ClearAll() => _bars.Clear();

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
