/*
 * Gives grid positions 0, 5, 10 and so on two spans, others one.
 */
using AndroidX.RecyclerView.Widget;

namespace Wordpress.Helpers
{
    public class ASpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        public override int GetSpanSize(int position)
        {
            return (position % 5 != 0) ? 1 : 2;
        }
    }
}
