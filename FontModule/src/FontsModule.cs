/*
 * Plugs the font panes into the Prism shell. Prism constructs the module with the region manager
 * and Unity container, then calls Initialize, which registers eight view types under the region
 * name DocumentsRegion. Prism's view discovery then resolves each view through the container when
 * that region is created, so every view's constructor receives its view model by injection.
 */
using System.Windows;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using FontModule.Views;
using FontModule.ViewModels;

namespace FontModule
{
    public class FontsModule : IModule
    {
        private readonly IRegionManager regionManager;
        private readonly IUnityContainer container;

        public FontsModule(IRegionManager regionManager,
                            IUnityContainer container)
        {
            this.regionManager = regionManager;
            this.container = container;
        }

        public void Initialize()
        {
            // The region name must match the region declared by the shell, or these views are
            // never shown.
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontListView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontTileListView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontTileView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontPropertiesView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontPlayerView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontCompareView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontGlyphView));
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(FontTagView));

        }
    }
}
