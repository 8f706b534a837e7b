using Prism.Modularity;
using Prism.Regions;
using MainToolbarModule.Views;

namespace MainToolbarModule
{
    /// <summary>
    /// Prism module that puts the ribbon into the Shell's toolbar region. The ribbon takes no view
    /// model of its own: it binds to the Shell's DataContext, whose ShellViewModel derives from
    /// RibbonViewModel.
    /// </summary>
    public class MainToolbarModule : IModule
    {
        private readonly IRegionManager regionManager;

        public MainToolbarModule(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            regionManager.RegisterViewWithRegion("MainToolbarRegion", typeof(RibbonView));
        }
    }
}
