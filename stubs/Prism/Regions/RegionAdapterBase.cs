// Stand-in for Prism: the base of region adapters, written from its callers in this tree.
// A region gets the behaviors its adapter adds; host-aware behaviors are given the region's control
// before the adapter joins region and control.
using System.Linq;
using System.Windows;

namespace Prism.Regions
{
    public abstract class RegionAdapterBase<T> : IRegionAdapter
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
        }

        public IRegion Initialize(object regionTarget, string regionName)
        {
            IRegion region = CreateRegion();
            foreach (IHostAwareRegionBehavior behavior in region.Behaviors.OfType<IHostAwareRegionBehavior>())
            {
                behavior.HostControl = regionTarget as DependencyObject;
            }
            Adapt(region, (T)regionTarget);
            return region;
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }
}
