using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Eldalor.UI;
using Prism.Regions;
using Telerik.Windows.Controls;

namespace FontAgent
{
    /// <summary>
    /// Docks each pane added to a RadDocking region into the pane group of the split container
    /// whose InitialPosition is the pane's IPaneModel.Position, and activates it in the region.
    /// Document panes are left to the docking's document host.
    /// </summary>
    public class DockActivationRegionBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public DependencyObject HostControl { get; set; }

        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += OnViewsChanged;
        }

        private void OnViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            foreach (RadPane pane in e.NewItems.OfType<RadPane>())
            {
                var model = pane as IPaneModel;
                var group = (HostControl as RadDocking)?.Items.OfType<RadSplitContainer>()
                    .Where(c => model != null && !(pane is RadDocumentPane) && c.InitialPosition == model.Position)
                    .SelectMany(c => c.Items.OfType<RadPaneGroup>())
                    .FirstOrDefault();
                if (group != null && pane.Parent == null)
                {
                    group.Items.Add(pane);
                }
                Region.Activate(pane);
            }
        }
    }
}
