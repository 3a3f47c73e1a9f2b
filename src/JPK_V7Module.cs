/*
 * Maps interfaces from the JPK_SF libraries to JPK_V7 implementations and attaches the XML view to
 * a named region. Unity injects the container and region manager through the constructor. They are
 * kept in fields for Initialize, which Prism calls when the module loads.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_V7.Viewer.Services;
using Sage.PL.JPK_V7.Viewer.Views;

namespace Sage.PL.JPK_V7.Viewer
{
    /// <summary>
    /// OnDemand = false makes Prism initialize this module at startup rather than on request.
    /// </summary>
    [Module(ModuleName = "JpkV7Module", OnDemand = false)]
    public class JPK_V7Module : IModule
    {
        private IUnityContainer container;
        private IRegionManager regionManager;
        public JPK_V7Module(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public virtual void Initialize()
        {
            // ContainerControlledLifetimeManager makes each mapping a singleton, so every consumer
            // of these four interfaces shares one instance per container.
            this.container.RegisterType<IJPK_SFSchemaRepository, JPK_V7SchemaRepository>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<IJPK_SFFilesRepository, JPK_V7FilesRepository>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<IJPK_SFEditorWorkContext, JPK_V7EditorWorkContext>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<ICompanyDataRepository, JPK_V7CompanyDataRepository>(new ContainerControlledLifetimeManager());
            // The view is created when a region named JPK_V7_ViewerControl is present, so this
            // string must match the region's declared name.
            this.regionManager.RegisterViewWithRegion("JPK_V7_ViewerControl", typeof(JPK_V7XmlControl));
        }
    }
}
