// Stand-in for Prism: the adapter used for each kind of region control, written from its callers in this tree.
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            mappings.Add(controlType, adapter);
        }

        /// <summary>
        /// The adapter registered for the control's type or, failing that, for its nearest base type.
        /// </summary>
        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type type = controlType; type != null; type = type.BaseType)
            {
                if (mappings.TryGetValue(type, out IRegionAdapter adapter))
                {
                    return adapter;
                }
            }
            throw new KeyNotFoundException("No region adapter is mapped to " + controlType.FullName + ".");
        }
    }
}
