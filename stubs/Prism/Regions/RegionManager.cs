// Stand-in for Prism: the region manager, written from its callers in this tree.
// XAML declares a region with the attached property RegionName; the region is made at once by the
// adapter mapped to the control's type. A view type registered for a region name is built through
// the container for the region of that name, whether the region exists already or appears later.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;

namespace Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();
        private readonly Dictionary<string, List<Type>> registeredViews = new Dictionary<string, List<Type>>();
        private readonly IServiceLocator serviceLocator;

        public RegionManager(IServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (!registeredViews.TryGetValue(regionName, out List<Type> viewTypes))
            {
                viewTypes = new List<Type>();
                registeredViews.Add(regionName, viewTypes);
            }
            viewTypes.Add(viewType);

            if (regions.TryGetValue(regionName, out IRegion region))
            {
                region.Add(serviceLocator.GetInstance(viewType));
            }
        }

        private static void OnRegionNameChanged(DependencyObject regionTarget, DependencyPropertyChangedEventArgs e)
        {
            var regionManager = (RegionManager)ServiceLocator.Current.GetInstance<IRegionManager>();
            regionManager.CreateRegion(regionTarget, (string)e.NewValue);
        }

        private void CreateRegion(DependencyObject regionTarget, string regionName)
        {
            IRegionAdapter adapter = serviceLocator.GetInstance<RegionAdapterMappings>().GetMapping(regionTarget.GetType());
            IRegion region = adapter.Initialize(regionTarget, regionName);
            regions.Add(regionName, region);

            if (registeredViews.TryGetValue(regionName, out List<Type> viewTypes))
            {
                foreach (Type viewType in viewTypes)
                {
                    region.Add(serviceLocator.GetInstance(viewType));
                }
            }
        }
    }
}
