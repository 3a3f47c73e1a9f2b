/*
 * Holds, for each main element, the schema node it came from, the DataTable built for it, the rows
 * read from the file and the edit info of its cells, along with the small types these need. The
 * view model makes one MainElementData per config entry the schema has and fills its params and
 * table. The spreadsheet control reads Table to draw the element and Cells to guard edits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Sage.PL.JPK_SF.ApplicationLayer.XMLGenerator;

namespace Sage.PL.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// One main element of the file and the table its rows are shown in.
    /// </summary>
    public class MainElementData
    {
        /// <summary>
        /// The schema node of the element; Name reads through it, so it must not be null.
        /// </summary>
        public InstanceElement InstElem { get; }
        /// <summary>
        /// Type of the columns whose configuration names none.
        /// </summary>
        public Type DefaultColumnType { get; }
        public string Name => InstElem.SchemaElement.Name;
        public string ConfigXPath { get; set; }
        /// <summary>
        /// Starts as the schema node's XPath, and GetIndexedXPath overwrites it with the last
        /// indexed path it builds.
        /// </summary>
        public string XPath { get; set; }
        public int Index { get; set; }
        public bool Multiplied { get; set; }
        public ViewParams ViewParams { get; set; }
        public ViewPresentationParams ViewPresentationParams { get; set; }
        public ComparisonParameters ComparisonParameters { get; set; }
        public DataTable Table { get; set; }
        public List<XElemRow> XRows { get; } = new List<XElemRow>();
        public List<CellInfo> Cells { get; } = new List<CellInfo>();

        public MainElementData(InstanceElement instElem, Type type)
        {
            InstElem = instElem;
            DefaultColumnType = type;
            XPath = instElem.XPath;
        }

        /// <summary>
        /// Stays false until LoadConfigsForMainElement builds the table; elements without a table
        /// get no worksheet.
        /// </summary>
        public bool HasDataTable() => Table != null;
    }

    public class XElemRow
    {
        public InstanceElement InstElem { get; set; }
        public System.Xml.Linq.XElement XElem { get; set; }
        public string XPath { get; set; }
        public int Level { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public DataRow DataRow { get; set; }
        public XElemRow Parent { get; set; }
        /// <summary>
        /// Number "3" and Name "Total" give "3 Total"; a null or empty Number gives just "Total".
        /// </summary>
        public string NumberWithName => string.IsNullOrEmpty(Number) ? Name : Number + " " + Name;
    }

    public enum TemplateType
    {
        Color
    }

    /// <summary>
    /// What the editor knows of one cell of a main element's table.
    /// </summary>
    public class CellInfo
    {
        public string Column { get; }
        public DataRow DataRow { get; }
        public bool IsReadOnly { get; }
        public Type Type { get; }
        public string XPath { get; set; }

        /// <summary>
        /// The row is kept by reference, so a lookup that compares DataRow matches only the same
        /// row object of the element's table.
        /// </summary>
        public CellInfo(string column, DataRow dataRow, bool isReadOnly, Type type, object format, TemplateType templateType = TemplateType.Color, object template = null)
        {
            Column = column;
            DataRow = dataRow;
            IsReadOnly = isReadOnly;
            Type = type;
        }
    }
}
