/*
 * A Prism module that registers the editor's services in the Unity container at initialization, so
 * view models and controls can be resolved with them. Every registration uses
 * ContainerControlledLifetimeManager, so each interface resolves to one shared instance for the
 * container's lifetime.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Sage.PL.JPK_SF.ApplicationLayer.Services;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Interfaces.Services;
using Sage.PL.JPK_SF.ViewLayer;

namespace Sage.PL.JPK_SF.Module
{
    /// <summary>
    /// Registers the editor's services; the format's module registers its repositories after it.
    /// </summary>
    [Module(ModuleName = "JpkSFModule", OnDemand = false)]
    public class JPK_SFModule : IModule
    {
        private readonly IUnityContainer container;

        public JPK_SFModule(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // Only the mappings are recorded here; instances are built on first resolve, and the
            // repositories their constructors take must be registered by then.
            container.RegisterType<IJPK_SF_DocumentContext, JPK_SF_DocumentContext>(new ContainerControlledLifetimeManager());
            // With one shared cache, the view config file is read once for the whole application.
            container.RegisterType<IXmlConfigRepositoryCache, XmlConfigRepositoryCache>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISchemaSetSource, SchemaSetSource>(new ContainerControlledLifetimeManager());
            container.RegisterType<IXmlConfigRedirectionService, XmlConfigRedirectionService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IJPK_SF_ReportConversionService, JPK_SF_ReportConversionService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IJPK_SFSchemaNamesMapRepository, JPK_SFSchemaNamesMapRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IJPK_SFSchemaUseService, JPK_SFSchemaUseService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IJPK_SFVersionedSchemaRepository, JPK_SFVersionedSchemaRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<JPK_SF_NamespaceConverter>(new ContainerControlledLifetimeManager());
            // The navigator receives the container itself, so it can resolve controls of any type.
            container.RegisterType<IJPK_SF_ControlNavigator, JPK_SF_ControlNavigator>(new ContainerControlledLifetimeManager());
        }
    }
}
