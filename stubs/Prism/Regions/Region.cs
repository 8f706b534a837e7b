// Stand-in for Prism: the region that holds views and the active views among them, written from
// its callers in this tree.
using System.Collections.ObjectModel;

namespace Prism.Regions
{
    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
        }

        public IViewsCollection Views => views;

        public IViewsCollection ActiveViews => activeViews;

        public RegionBehaviorCollection Behaviors { get; }

        public void Add(object view)
        {
            views.Add(view);
        }

        public void Activate(object view)
        {
            if (!activeViews.Contains(view))
            {
                activeViews.Add(view);
            }
        }

        private class ViewsCollection : ObservableCollection<object>, IViewsCollection
        {
        }
    }
}
