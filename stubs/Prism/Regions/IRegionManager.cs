// Stand-in for Prism: the region manager interface, written from its callers in this tree.
using System;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RegisterViewWithRegion(string regionName, Type viewType);
    }
}
