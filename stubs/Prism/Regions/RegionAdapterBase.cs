// Stand-in for Prism: the base of region adapters, written from its callers in this tree.
// A region gets the behaviors its adapter adds, then the factory's behaviors it lacks; host-aware
// behaviors are given the region's control before the adapter joins region and control.
using System.Linq;
using System.Windows;

namespace Prism.Regions
{
    public abstract class RegionAdapterBase<T> : IRegionAdapter
    {
        private readonly IRegionBehaviorFactory regionBehaviorFactory;

        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            this.regionBehaviorFactory = regionBehaviorFactory;
        }

        public IRegion Initialize(object regionTarget, string regionName)
        {
            IRegion region = CreateRegion();
            region.Name = regionName;
            foreach (string key in regionBehaviorFactory.Keys.Where(k => !region.Behaviors.ContainsKey(k)).ToList())
            {
                region.Behaviors.Add(key, regionBehaviorFactory.CreateFromKey(key));
            }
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
