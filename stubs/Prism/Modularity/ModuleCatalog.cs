// Stand-in for Prism: the list of module types, kept in the order they are added, written from
// its callers in this tree.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public class ModuleCatalog
    {
        private readonly List<Type> moduleTypes = new List<Type>();

        internal IEnumerable<Type> ModuleTypes => moduleTypes;

        public void AddModule(Type moduleType)
        {
            moduleTypes.Add(moduleType);
        }
    }
}
