// Stand-in for Prism: the factory of region behaviors that the region adapters are built with,
// written from its callers in this tree, which only hand it on.
namespace Prism.Regions
{
    public interface IRegionBehaviorFactory
    {
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
    }
}
