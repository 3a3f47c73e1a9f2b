/*
 * Repository contracts that the services and the view model depend on. The format's own module
 * supplies the implementations, so every path and file comes from there.
 */
using System.Collections.Generic;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;

namespace Sage.PL.JPK_SF.Interfaces.Repositories
{
    public interface IJPK_SFFilesRepository
    {
        string DefaultPath { get; }
    }

    /// <summary>
    /// The format's schemas and the files that describe how they are shown.
    /// </summary>
    public interface IJPK_SFSchemaRepository
    {
        /// <summary>
        /// Every schema, as a file path, that GetXmlSchemaPath may match a file against.
        /// </summary>
        IEnumerable<string> SchemaFiles { get; }
        string ViewConfigFile { get; }
        string NamesMapFile { get; }
    }

    public interface ICompanyDataRepository
    {
    }

    public interface IJPK_SFVersionedSchemaRepository
    {
    }

    public interface IJPK_SFSchemaNamesMapRepository
    {
        JPK_SFUINamesMap GetCommonUINamesMap();
    }

    public interface IXMLConfigRepository
    {
        XmlGenParams XmlGenParams { get; }
        /// <summary>
        /// Searched by ConfigXPath when a main element's table is built.
        /// </summary>
        List<MainElementConfig> MainElements { get; }
    }

    public interface IXmlConfigRepositoryCache
    {
        IXMLConfigRepository GetConfig();
    }
}
