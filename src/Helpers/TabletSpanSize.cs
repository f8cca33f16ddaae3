using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace Wordpress.Helpers;

/// <summary>
/// The tablet grids' span sizes: 3 columns above 1200 dp and 2 below, as the grids are built. One
/// item across the full width, then two full rows of one-column items, and again; on 2 columns
/// this is ASpanSizeLookup's pattern.
/// </summary>
public class TabletSpanSize : GridLayoutManager.SpanSizeLookup
{
    private readonly int _columns;

    public TabletSpanSize(FragmentActivity activity)
    {
        _columns = Function.ScreenWidth(activity) > 1200 ? 3 : 2;
    }

    public override int GetSpanSize(int position)
    {
        return (position % (_columns * 2 + 1) != 0) ? 1 : _columns;
    }
}
