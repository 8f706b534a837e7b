// Stand-in for Prism: region behaviors, written from their callers in this tree.
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Prism.Regions
{
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    /// <summary>
    /// A behavior that is also given the control its region was declared on.
    /// </summary>
    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        public IRegion Region { get; set; }

        public void Attach()
        {
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    /// <summary>
    /// The behaviors of one region by key; a behavior is attached to the region when it is added.
    /// </summary>
    public class RegionBehaviorCollection : IEnumerable<IRegionBehavior>
    {
        private readonly IRegion region;
        private readonly Dictionary<string, IRegionBehavior> behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region)
        {
            this.region = region;
        }

        public void Add(string key, IRegionBehavior behavior)
        {
            behaviors.Add(key, behavior);
            behavior.Region = region;
            behavior.Attach();
        }

        public IEnumerator<IRegionBehavior> GetEnumerator()
        {
            return behaviors.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
