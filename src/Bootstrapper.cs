/*
 * Starts the WPF application with Prism and Unity. The container resolves MainWindow as the shell,
 * and InitializeShell makes it the application's main window. The module catalog is built in code
 * and lists JPK_SFModule, then JPK_V7Module.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using System.Windows;
using Microsoft.Practices.Unity;
using Sage.PL.JPK_SF.Module;

namespace Sage.PL.JPK_V7.Viewer
{
    public class Bootstrapper : UnityBootstrapper
    {
        public Bootstrapper()
        {
            
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
        }

        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
            // Shell is typed as DependencyObject, so it is cast to Window. The cast holds because
            // CreateShell resolves a MainWindow.
            Application.Current.MainWindow = (Window)this.Shell;
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Modules are added in code rather than read from configuration, so adding a module
            // means adding a line here.
            var moduleCatalog = new ModuleCatalog();
            moduleCatalog.AddModule(typeof(JPK_SFModule));
            moduleCatalog.AddModule(typeof(JPK_V7Module));
            return moduleCatalog;
        }
    }
}
