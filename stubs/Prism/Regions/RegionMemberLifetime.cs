// Stand-in for Prism: RegionMemberLifetime and the behavior that honours it, written from their
// callers in this tree. A view whose own type or whose DataContext's type says KeepAlive = false
// is removed from its region when it is deactivated.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Prism.Regions
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegionMemberLifetimeAttribute : Attribute
    {
        public bool KeepAlive { get; set; } = true;
    }

    public class RegionMemberLifetimeBehavior : RegionBehavior
    {
        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += OnActiveViewsChanged;
        }

        private void OnActiveViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            foreach (object view in e.OldItems)
            {
                if (!KeepAlive(view) || !KeepAlive((view as FrameworkElement)?.DataContext))
                {
                    Region.Remove(view);
                }
            }
        }

        private static bool KeepAlive(object item)
        {
            var lifetime = item?.GetType().GetCustomAttributes(typeof(RegionMemberLifetimeAttribute), true)
                .Cast<RegionMemberLifetimeAttribute>().FirstOrDefault();
            return lifetime == null || lifetime.KeepAlive;
        }
    }
}
