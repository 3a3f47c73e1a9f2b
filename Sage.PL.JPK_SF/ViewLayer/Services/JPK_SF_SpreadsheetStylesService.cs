using DevExpress.Spreadsheet;

namespace Sage.PL.JPK_SF.ViewLayer.Services
{
    public static class JPK_SF_SpreadsheetStylesService
    {
        // The data cells go back to Normal first, so row styles set earlier give way to the table
        // style.
        public static void ApplyTableStyle(Worksheet worksheet, Table table, string styleName, bool showRowStripes, bool showFirstColumn)
        {
            table.DataRange.Style = worksheet.Workbook.Styles["Normal"];
            table.Style = worksheet.Workbook.Styles[styleName];
            table.ShowTableStyleRowStripes = showRowStripes;
            table.ShowTableStyleFirstColumn = showFirstColumn;
        }
    }

    public static class WorksheetTable
    {
        public const string DefaultStyle = "TableStyleMedium2";
    }
}
