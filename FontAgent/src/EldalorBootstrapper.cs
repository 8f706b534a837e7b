/*
 * Starts the application with Prism on a Unity container. CreateShell registers the services,
 * resolves the shell window and registers it as IShell, and InitializeShell then makes that window
 * the main window and shows it. The module catalog lists three modules, and RadDocking hosts are
 * mapped to DockingRegionAdapter so docking controls can act as regions.
 */
using System.Windows;
using Authentication;
using Eldalor.Core;
using Eldalor.Orm;
using Eldalor.Properties;
using ServerContext;
using FontAgent.ViewModels;
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using Telerik.Windows.Controls;

namespace FontAgent
{
    public class EldalorBootstrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            // ContainerControlledLifetimeManager keeps one instance per container, so every
            // consumer of these four interfaces shares the same object.
            Container.RegisterType<ISettingsService, SettingsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFontService, FontService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFontUsageService, FontUsageService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IOidcService, OidcService>(new ContainerControlledLifetimeManager());
            // Registered with no lifetime manager, so each resolve builds a new view model.
            Container.RegisterType<ShellViewModel>();

            Shell shell = Container.Resolve<Shell>();
            // Registering the resolved window makes later resolves of IShell return this same
            // instance instead of building a second shell.
            Container.RegisterInstance<IShell>(shell);
            return shell;
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
            Application.Current.MainWindow = (Window)Shell;
          
            Application.Current.MainWindow.Show();

        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            var moduleCatalog = (ModuleCatalog)ModuleCatalog;
            moduleCatalog.AddModule(typeof(MainToolbarModule.MainToolbarModule));
            moduleCatalog.AddModule(typeof(FontModule.FontsModule));
            moduleCatalog.AddModule(typeof(SetModule.SetModule));
        }


        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var regionAdapterMappings = base.ConfigureRegionAdapterMappings();

            UnityContainerHelper.TryResolve<IRegionBehaviorFactory>(Container);
            // The adapter is resolved from the container so its constructor gets the behavior
            // factory and service locator injected.
            regionAdapterMappings.RegisterMapping(typeof(RadDocking), UnityContainerHelper.TryResolve<DockingRegionAdapter>(Container));

            return regionAdapterMappings;
        }
    }
}
