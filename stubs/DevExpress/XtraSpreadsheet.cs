// Stand-in for the DevExpress.XtraSpreadsheet event data of the spreadsheet control's events.
using System;
using System.ComponentModel;
using DevExpress.Spreadsheet;

namespace DevExpress.XtraSpreadsheet
{
    public class SpreadsheetCellCancelEventArgs : CancelEventArgs
    {
        public Cell Cell { get; set; }
    }

    public class DataBindingWarningEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class SpreadsheetUnhandledExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public bool Handled { get; set; }
    }
}
