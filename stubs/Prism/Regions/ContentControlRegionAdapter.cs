// Stand-in for Prism: the default adapter for a region declared on a ContentControl, written from
// the callers in this tree. The control shows the region's active view; a view added while none
// is active becomes the active one.
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;

namespace Prism.Regions
{
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            region.ActiveViews.CollectionChanged += (sender, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                {
                    region.Activate(e.NewItems[0]);
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new Region();
        }
    }
}
