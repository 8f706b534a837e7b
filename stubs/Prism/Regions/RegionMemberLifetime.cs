// Stand-in for Prism: the RegionMemberLifetime attribute, written from its callers in this tree.
// Nothing removes or deactivates a view, so the attribute has no effect here.
using System;

namespace Prism.Regions
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegionMemberLifetimeAttribute : Attribute
    {
        public bool KeepAlive { get; set; } = true;
    }
}
