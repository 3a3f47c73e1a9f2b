using System.Xml.Schema;
using Sage.PL.JPK_SF.Interfaces.Repositories;

namespace Sage.PL.JPK_SF.Interfaces.Services
{
    public interface IJPK_SF_DocumentContext
    {
    }

    public interface IJPK_SF_ReportConversionService
    {
    }

    public interface ISchemaSetSource
    {
        XmlSchemaSet GetSchemaSet(string xsdFilePath);
    }

    public interface IXmlConfigRedirectionService
    {
        void GetRedirection(string configXPath, ref IXMLConfigRepository config, ref string subPath);
    }

    public interface IJPK_SFSchemaUseService
    {
        /// <summary>
        /// Returns the schema for the file, or an empty string when none fits it.
        /// </summary>
        string GetXmlSchemaPath(string xmlFileName);
    }

    public interface IJPK_SFUIService
    {
        /// <summary>
        /// Returns null when the user cancels.
        /// </summary>
        string OpenFile(string filter, string defaultExt, string fileName, string initialDirectory, string title);
    }
}
