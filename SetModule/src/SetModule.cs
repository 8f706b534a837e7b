/*
 * Plugs the set views and the font importer service into the Prism shell. The constructor stores
 * the region manager and Unity container and registers the importer service straight away, so the
 * service can be resolved before Initialize runs. Initialize then maps each set view type to a
 * named region. Prism builds a view when its region is created, resolving the view's constructor
 * arguments through the container.
 */
using Eldalor.Core;
using Unity;
using Prism.Modularity;
using Prism.Regions;
using SetModule.Services;
using SetModule.Views;

namespace SetModule
{
    public class SetModule : IModule
    {
        private readonly IRegionManager regionManager;
        private readonly IUnityContainer container;

        public SetModule(IRegionManager regionManager, IUnityContainer container)
        {
            this.regionManager = regionManager;
            this.container = container;

            RegisterViewsAndServices();
        }

        private void RegisterViewsAndServices()
        {
            // No lifetime manager is given, so Unity hands out a new FontImporterService on each
            // resolve of IFontImporterService.
            container.RegisterType<IFontImporterService, FontImporterService>();
        }

        public void Initialize()
        {
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(SetListView));
            // Before the set lists, so the properties pane already follows the selection when the
            // All Fonts list selects its set on creation.
            regionManager.RegisterViewWithRegion("DocumentsRegion", typeof(SetPropertiesView));
            // Region names are matched by string against the names the regions are declared with.
            // A misspelt name raises no error here; the view just never appears.
            regionManager.RegisterViewWithRegion("ImportSetsRegion", typeof(ImportSetsListView));
            regionManager.RegisterViewWithRegion("MySetsRegion", typeof(MySetsListView));
            regionManager.RegisterViewWithRegion("AllFontsSetRegion", typeof(AllFontsSetView));
            regionManager.RegisterViewWithRegion("ActivatedFontsRegion", typeof(ActivatedSetListView));
            regionManager.RegisterViewWithRegion("AutoActivatedFontsRegion", typeof(AutoActivatedSetListView));
            regionManager.RegisterViewWithRegion("PlayerSetRegion", typeof(PlayerSetView));
            regionManager.RegisterViewWithRegion("SmartSetsRegion", typeof(SmartSetsView));
            regionManager.RegisterViewWithRegion("SharedFontsRegion", typeof(SharedFontsSetView));
            regionManager.RegisterViewWithRegion("SystemFontsRegion", typeof(SystemFontListView));
            regionManager.RegisterViewWithRegion("ImportedFontsRegion", typeof(ImportedFontsView));
            regionManager.RegisterViewWithRegion("TypekitFontsRegion", typeof(TypeKitSetView));
            regionManager.RegisterViewWithRegion("SkyFontsRegion", typeof(SkyFontsSetView));
        }
    }
}
