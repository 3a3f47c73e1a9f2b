// Stands in for Prism's Microsoft.Practices.Prism.UnityExtensions.UnityBootstrapper: the start-up sequence on a Unity container.
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Runs a shorter start-up than Prism's. There is no logger, region adapter mapping or module
    /// manager, and modules are resolved and initialized straight from the catalog after the shell.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        private IModuleCatalog moduleCatalog;

        protected IUnityContainer Container { get; private set; }

        protected DependencyObject Shell { get; private set; }

        public void Run()
        {
            moduleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();
            Container = new UnityContainer();
            ConfigureContainer();
            Shell = CreateShell();
            InitializeShell();
            // Catalog order, so a later module's registrations override an earlier one's.
            foreach (var moduleType in moduleCatalog.Modules)
                ((IModule)Container.Resolve(moduleType)).Initialize();
        }

        protected abstract IModuleCatalog CreateModuleCatalog();

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(Container);
            Container.RegisterInstance(moduleCatalog);
            Container.RegisterInstance<IRegionManager>(new RegionManager(Container));
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }
    }
}
