// Stand-in for Prism: the factory of the behaviors every region gets, written from its callers in this tree.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Prism.Regions
{
    public interface IRegionBehaviorFactory
    {
        IEnumerable<string> Keys { get; }

        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly Dictionary<string, Type> behaviorTypes = new Dictionary<string, Type>();
        private readonly IServiceLocator serviceLocator;

        public RegionBehaviorFactory(IServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        public IEnumerable<string> Keys => behaviorTypes.Keys;

        public void AddIfMissing(string key, Type behaviorType)
        {
            if (!behaviorTypes.ContainsKey(key))
            {
                behaviorTypes.Add(key, behaviorType);
            }
        }

        public IRegionBehavior CreateFromKey(string key)
        {
            return (IRegionBehavior)serviceLocator.GetInstance(behaviorTypes[key]);
        }
    }
}
