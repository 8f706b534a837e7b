namespace FontAgent.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommonServiceLocator;

    /// <summary>
    /// Hands the program's code, through the service locator, the instances a test gives it.
    /// Tests that set it share the collection "SharedState" with those that use the stored settings, so they do not
    /// run at the same time.
    /// </summary>
    internal class InstanceLocator : ServiceLocatorImplBase
    {
        private readonly object[] instances;

        public InstanceLocator(params object[] instances)
        {
            this.instances = instances;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return instances.First(serviceType.IsInstanceOfType);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return instances.Where(serviceType.IsInstanceOfType);
        }
    }
}
