// Stand-in for Prism: a region and its view collections, written from their callers in this tree.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Prism.Regions
{
    public interface IRegion
    {
        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        RegionBehaviorCollection Behaviors { get; }

        void Add(object view);

        void Activate(object view);
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }
}
