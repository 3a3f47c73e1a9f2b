/*
 * Validation results: a single schema error or warning, with the element and value it concerns and
 * the main element it belongs to. Also the list a validation run fills, and the row shape the
 * validation window shows.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;

namespace Sage.PL.JPK_SF.Interfaces.DTO
{
    public class XmlValidationResult
    {
        /// <summary>
        /// The validator's own event args, which hold the severity, the message and the exception.
        /// </summary>
        public ValidationEventArgs ValidationEventResult { get; set; }
        public MainElementData MainElementData { get; set; }
        public string XmlParent { get; set; }
        public string XmlElement { get; set; }
        public string XmlElementValue { get; set; }
    }

    public class XmlValidationResults : List<XmlValidationResult>
    {
    }

    /// <summary>
    /// One row of the validation window; GroupName is the worksheet of the failing element.
    /// </summary>
    public class XmlValidationInfo
    {
        public ValidationEventArgs ValidationEventResult { get; set; }
        public string GroupName { get; set; }
        public string XmlParent { get; set; }
        public string XmlElement { get; set; }
        public string XmlElementValue { get; set; }
    }
}
