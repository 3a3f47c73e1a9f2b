/*
 * These services let the view model find and read the format's files. They compile an XSD into a
 * schema set, match a file to the schema of its root namespace, read the view config once and the
 * names map on every call, and pass config paths through unchanged. Every path comes from
 * IJPK_SFSchemaRepository.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Interfaces.Services;

namespace Sage.PL.JPK_SF.ApplicationLayer.Services
{
    public class JPK_SF_NamespaceConverter
    {
    }

    public class JPK_SF_DocumentContext : IJPK_SF_DocumentContext
    {
    }

    public class JPK_SF_ReportConversionService : IJPK_SF_ReportConversionService
    {
    }

    public class JPK_SFVersionedSchemaRepository : IJPK_SFVersionedSchemaRepository
    {
    }

    public class SchemaSetSource : ISchemaSetSource
    {
        public XmlSchemaSet GetSchemaSet(string xsdFilePath)
        {
            var schemaSet = new XmlSchemaSet();
            // A null target namespace makes the set take it from the schema file itself. Compile
            // then resolves includes and imports and throws on an invalid schema before any
            // instance element is built from it.
            schemaSet.Add(null, xsdFilePath);
            schemaSet.Compile();
            return schemaSet;
        }
    }

    /// <summary>
    /// Picks the schema whose target namespace is the namespace of the file's root element.
    /// </summary>
    public class JPK_SFSchemaUseService : IJPK_SFSchemaUseService
    {
        private readonly IJPK_SFSchemaRepository schemaRepository;

        public JPK_SFSchemaUseService(IJPK_SFSchemaRepository schemaRepository)
        {
            this.schemaRepository = schemaRepository;
        }

        public string GetXmlSchemaPath(string xmlFileName)
        {
            string ns = ReadRoot(xmlFileName, x => x.NamespaceURI);
            // Each candidate XSD is opened just far enough to read targetNamespace from its root
            // element. The first match wins, and when nothing matches the result is an empty
            // string, not null.
            return schemaRepository.SchemaFiles.FirstOrDefault(x => ReadRoot(x, y => y.GetAttribute("targetNamespace")) == ns) ?? string.Empty;
        }

        private static string ReadRoot(string fileName, Func<XmlReader, string> read)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                // Skips the declaration, comments and whitespace, so the reader sits on the root
                // element when read runs.
                reader.MoveToContent();
                return read(reader);
            }
        }
    }

    /// <summary>
    /// The view config, read once.
    /// </summary>
    public class XmlConfigRepositoryCache : IXmlConfigRepositoryCache
    {
        private readonly IJPK_SFSchemaRepository schemaRepository;
        private IXMLConfigRepository config;

        public XmlConfigRepositoryCache(IJPK_SFSchemaRepository schemaRepository)
        {
            this.schemaRepository = schemaRepository;
        }

        public IXMLConfigRepository GetConfig()
        {
            // The first call deserializes the file and keeps the result; later calls return that
            // same object, so edits to the file are not seen while this instance lives.
            return config ?? (config = Deserialize<XmlConfigRepository>(schemaRepository.ViewConfigFile));
        }

        internal static T Deserialize<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    /// <summary>
    /// The config has no redirections: each main element keeps the config and its own path.
    /// </summary>
    public class XmlConfigRedirectionService : IXmlConfigRedirectionService
    {
        public void GetRedirection(string configXPath, ref IXMLConfigRepository config, ref string subPath)
        {
            subPath = configXPath;
        }
    }

    public class JPK_SFSchemaNamesMapRepository : IJPK_SFSchemaNamesMapRepository
    {
        private readonly IJPK_SFSchemaRepository schemaRepository;

        public JPK_SFSchemaNamesMapRepository(IJPK_SFSchemaRepository schemaRepository)
        {
            this.schemaRepository = schemaRepository;
        }

        public JPK_SFUINamesMap GetCommonUINamesMap()
        {
            // Unlike the view config, the names map is read from its file on every call.
            return XmlConfigRepositoryCache.Deserialize<JPK_SFUINamesMap>(schemaRepository.NamesMapFile);
        }
    }
}
