// Stand-in for DevExpress.Xpf.Spreadsheet: a control that holds a workbook and draws nothing.
using System;
using System.Windows.Controls;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet;

namespace DevExpress.Xpf.Spreadsheet
{
    public class SpreadsheetControl : Control
    {
        readonly Workbook document = new Workbook();

        public SpreadsheetControl()
        {
            document.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, e);
        }

        public IWorkbook Document => document;
        public Worksheet ActiveWorksheet => document.Worksheets.ActiveWorksheet;

        // With no renderer, the first 50 rows by 20 columns from the active sheet's scroll position.
        public Range VisibleRange
        {
            get
            {
                var sheet = ActiveWorksheet;
                return sheet?.Range.FromLTRB(sheet.ScrollColumn, sheet.ScrollRow, sheet.ScrollColumn + 19, sheet.ScrollRow + 49);
            }
        }

        // Nothing is drawn, so there is no redraw to hold back.
        public void BeginUpdate() { }
        public void EndUpdate() { }

        public event EventHandler SelectionChanged;
        // Raised by the editing and data binding of the real control, which this one has not.
#pragma warning disable 67
        public event EventHandler<SpreadsheetCellCancelEventArgs> CellBeginEdit;
        public event EventHandler<DataBindingWarningEventArgs> DataBindingWarning;
        public event EventHandler<SpreadsheetUnhandledExceptionEventArgs> UnhandledException;
#pragma warning restore 67
    }
}
