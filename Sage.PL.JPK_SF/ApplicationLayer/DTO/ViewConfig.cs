/*
 * XmlSerializer fills these classes from the view config file: a root with generation params and
 * one entry per main element, each with view, presentation and comparison settings, plus the root
 * of the names map file. The view model looks up an element's entry by ConfigXPath and turns its
 * Columns into DataTable columns, so the names and types given here decide the shape of the table.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sage.PL.JPK_SF.Interfaces.Repositories;

namespace Sage.PL.JPK_SF.ApplicationLayer.DTO
{
    // The view config file is read by XmlSerializer straight into these classes.

    [XmlRoot("ViewConfig")]
    public class XmlConfigRepository : IXMLConfigRepository
    {
        public XmlGenParams XmlGenParams { get; set; }
        /// <summary>
        /// There is no wrapper element: each MainElement child of the root becomes one entry, in
        /// file order.
        /// </summary>
        [XmlElement("MainElement")]
        public List<MainElementConfig> MainElements { get; set; }
    }

    public class XmlGenParams
    {
        [XmlAttribute]
        public string RootElement { get; set; }
    }

    public class MainElementConfig
    {
        [XmlAttribute]
        public string ConfigXPath { get; set; }
        public ViewParams ViewParams { get; set; }
        public ViewPresentationParams ViewPresentationParams { get; set; }
        public ComparisonParameters ComparisonParameters { get; set; }
    }

    public class ViewParams
    {
        /// <summary>
        /// Null when the element is absent; callers compare it with true, so an absent value counts
        /// as false.
        /// </summary>
        public bool? TransformMultiRootToRow { get; set; }
        public string NameConvention { get; set; }
        public int MinElementLevel { get; set; }
        public int MaxElementLevel { get; set; }
        public string NameOfNameColumn { get; set; }
        public string NameOfValueColumn { get; set; }
        /// <summary>
        /// Read from a Columns element holding Column children, and their order becomes the
        /// DataTable's column order.
        /// </summary>
        [XmlArrayItem("Column")]
        public List<DataTableColumn> Columns { get; set; }
        /// <summary>
        /// Read from a ValueElements wrapper with Name children; because the list starts empty, a
        /// missing wrapper leaves it empty rather than null.
        /// </summary>
        [XmlArrayItem("Name")]
        public List<string> ValueElements { get; set; } = new List<string>();
    }

    public class DataTableColumn
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Title { get; set; }
        /// <summary>
        /// A System type name without its namespace, e.g. "Double"; empty for the element's default.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Prefixes "System." and throws when no such type exists, since throwOnError is true:
        /// "Double" gives System.Double, while "Money" throws TypeLoadException.
        /// </summary>
        public Type GetColumnType() => string.IsNullOrEmpty(Type) ? null : System.Type.GetType("System." + Type, true);
    }

    public class ViewPresentationParams
    {
        public MainTable MainTable { get; set; }
    }

    public class MainTable
    {
        public bool? ShowColumnDescription { get; set; }
        public string Style { get; set; }
    }

    public class ComparisonParameters
    {
        [XmlArrayItem("Name")]
        public List<string> KeyElements { get; set; } = new List<string>();
        [XmlArrayItem("Name")]
        public List<string> SkipedElements { get; set; } = new List<string>();
        [XmlArrayItem("Name")]
        public List<string> OrderElements { get; set; } = new List<string>();
        public bool? ShowUnmodifiedElements { get; set; }
        public string ModifiedRowsStyle { get; set; }
        public string NewRowsStyle { get; set; }
        public string DeletedRowsStyle { get; set; }
    }

    [XmlRoot("UINamesMap")]
    public class JPK_SFUINamesMap
    {
        [XmlElement("Element")]
        public List<UINameElement> EditorElements { get; set; }
    }

    public class UINameElement
    {
        [XmlAttribute]
        public string SchemaElementName { get; set; }
        [XmlAttribute]
        public string UIElementName { get; set; }
    }
}
