/*
 * Lets a Prism region live on a RadDocking control by feeding the region's views to the control as
 * panes, and gives each new region a dock activation behavior from the service locator.
 */
using CommonServiceLocator;
using Telerik.Windows.Controls;
using Prism.Regions;

namespace FontAgent
{
    public class DockingRegionAdapter : RegionAdapterBase<RadDocking>
    {
        private readonly IServiceLocator serviceLocator;

        public DockingRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory, 
            IServiceLocator serviceLocator)
            : base(regionBehaviorFactory)
        {
            this.serviceLocator = serviceLocator;
        }

        protected override void Adapt(IRegion region, RadDocking regionTarget)
        {
            // Views is a change-notifying collection, so views later added to or removed from the
            // region show up as panes with no further code.
            regionTarget.PanesSource = region.Views;
        }
 
        protected override IRegion CreateRegion()
        {
            Region r = new Region();
            r.Behaviors.Add("DockActivationRegionBehavior", serviceLocator.GetInstance<DockActivationRegionBehavior>());
            return r;
        }
    }
}
