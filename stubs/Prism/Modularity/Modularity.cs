// Stands in for Prism's Microsoft.Practices.Prism.Modularity: modules and the catalog that lists them in order.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    public interface IModuleCatalog
    {
        // Module types in the order they were added, which is the order they are initialised in.
        IEnumerable<Type> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> modules = new List<Type>();

        public IEnumerable<Type> Modules => modules;

        public void AddModule(Type moduleType)
        {
            modules.Add(moduleType);
        }
    }
}
