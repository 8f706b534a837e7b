// Stand-in for Prism: the Unity bootstrapper, written from its callers in this tree.
// Run builds the module catalog and a Unity container holding the shared services, points
// ServiceLocator at the container, sets up the region adapters, creates and initializes the shell,
// and then creates each module through the container and initializes it in catalog order.
using System;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        protected DependencyObject Shell { get; private set; }

        protected ModuleCatalog ModuleCatalog { get; private set; }

        public void Run(bool runWithDefaultConfiguration)
        {
            ModuleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog();

            Container = new UnityContainer();
            Container.RegisterInstance(ModuleCatalog);
            if (runWithDefaultConfiguration)
            {
                var serviceLocator = new UnityServiceLocatorAdapter(Container);

                Container.RegisterInstance<IServiceLocator>(serviceLocator);
                Container.RegisterInstance<IEventAggregator>(new EventAggregator());
                Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
                Container.RegisterInstance<IRegionBehaviorFactory>(new RegionBehaviorFactory());
                Container.RegisterInstance(new RegionAdapterMappings());
            }

            IServiceLocator locator = Container.Resolve<IServiceLocator>();
            ServiceLocator.SetLocatorProvider(() => locator);

            Container.RegisterInstance(ConfigureRegionAdapterMappings());

            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }

            foreach (Type moduleType in ModuleCatalog.ModuleTypes)
            {
                ((IModule)Container.Resolve(moduleType)).Initialize();
            }
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var regionAdapterMappings = Container.Resolve<RegionAdapterMappings>();
            regionAdapterMappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            return regionAdapterMappings;
        }
    }
}
