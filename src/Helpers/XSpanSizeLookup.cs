/*
 * For an odd item count the first grid item spans two and the rest one; an even count gives each
 * item one span.
 */
using AndroidX.RecyclerView.Widget;

namespace Wordpress.Helpers
{
    public class XSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly int _count;

        public XSpanSizeLookup(int count)
        {
            _count = count;
        }

        public override int GetSpanSize(int position)
        {

            if (_count % 2 == 0)
            {
                return 1;
            }

            return (position != 0) ? 1 : 2;
        }
    }
}
