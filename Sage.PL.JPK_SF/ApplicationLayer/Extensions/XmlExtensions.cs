using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Sage.PL.JPK_SF.ApplicationLayer.Extensions
{
    public static class XmlExtensions
    {
        /// <summary>
        /// The element's path in the form of the row XPaths: "tns:" steps, and an index only on
        /// an element that has siblings of its name, e.g. "/tns:JPK/tns:Ewidencja/tns:SprzedazWiersz[2]".
        /// </summary>
        public static string GetXPath(this XElement element)
        {
            string step = (element.Name.Namespace == XNamespace.None ? "" : "tns:") + element.Name.LocalName;
            if (element.Parent != null && element.Parent.Elements(element.Name).Skip(1).Any())
                step += $"[{element.ElementsBeforeSelf(element.Name).Count() + 1}]";
            return (element.Parent == null ? "" : element.Parent.GetXPath()) + "/" + step;
        }

        public static string RemoveIndexesFromXPath(this string xpath)
        {
            return Regex.Replace(xpath, @"\[\d+\]", string.Empty);
        }

        /// <summary>
        /// Validation of the loaded document; load it with line info for results to carry line numbers.
        /// </summary>
        public static void Validate(this XDocument document, XmlSchemaSet schemas, ValidationEventHandler validationEventHandler)
        {
            System.Xml.Schema.Extensions.Validate(document, schemas, validationEventHandler);
        }
    }
}
