/*
 * Base class for the viewer's spreadsheet controls. It subscribes to a view model's events,
 * redraws the workbook when a load finishes and reports errors in message boxes. LoadData turns
 * each main element with a table into a worksheet and a spreadsheet table, and PredefineTables
 * keeps those tables. GetCellInfo then maps a sheet cell back to the element's DataRow and
 * CellInfo for edit guarding and previews. Subclasses supply the SpreadsheetControl, the title and
 * the wait indicator, and may rename sheets or format tables through the two virtual hooks.
 */
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Spreadsheet;
using DevExpress.XtraSpreadsheet;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.DTO;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Interfaces.Services;
using Sage.PL.JPK_SF.ViewLayer.Services;
using Sage.PL.JPK_V7.Viewer.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Sage.PL.JPK_V7.Viewer.Views
{
    /// <summary>
    /// Shows a view model's main elements in a spreadsheet, one worksheet and table per element.
    /// </summary>
    public abstract class JPK_V7BaseControl : UserControl, IDisposable
    {
        protected abstract SpreadsheetControl SpreadsheetControl { get; }
        public abstract bool IsWaitIndicatorVisible { get; set; }
        public abstract string Title { get; }

        public JPK_V7XmlViewModel ViewModel { get; private set; }
        public IWorkbook Workbook => SpreadsheetControl.Document;
        /// <summary>
        /// The tables LoadData made, in element order; GetCellInfo finds a sheet's table here.
        /// </summary>
        public List<Table> PredefineTables { get; } = new List<Table>();
        /// <summary>
        /// When false, each sheet gets its own name in A1 and the table starts two rows lower.
        /// </summary>
        public bool ShowOnlyTables { get; set; }
        public bool ShowTotals { get; set; }

        public virtual void Initialize(JPK_V7XmlViewModel viewModel, IJPK_SF_ControlNavigator shellNavigator, ICompanyDataRepository companyDataRepository, IJPK_SFEditorWorkContext workContext)
        {
            ViewModel = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.Error += ViewModel_Error;
            viewModel.UserMessage += ViewModel_UserMessage;
            // A compare result comes already loaded.
            if (viewModel.IsDataLoaded && !viewModel.LoadingData)
                LoadData(false);
        }

        /// <summary>
        /// Must be given the same view model as Initialize, so the handlers are removed from it.
        /// </summary>
        public virtual void Uninitialize(JPK_V7XmlViewModel viewModel)
        {
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel.Error -= ViewModel_Error;
            viewModel.UserMessage -= ViewModel_UserMessage;
        }

        /// <summary>
        /// The navigator calls this once the window closes, so the view model stops calling into a
        /// closed control.
        /// </summary>
        public virtual void Dispose()
        {
            if (ViewModel != null)
                Uninitialize(ViewModel);
        }

        // The compare view model raises its events on a worker thread; the per-row progress text
        // is left there.
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes return at once without touching the dispatcher.
            if (e.PropertyName != nameof(ViewModel.ShowWaitIndicator) && e.PropertyName != nameof(ViewModel.LoadingData))
                return;
            // Invoke runs this on the UI thread and blocks the raising thread until it is done.
            Dispatcher.Invoke(() =>
            {
                IsWaitIndicatorVisible = ViewModel.ShowWaitIndicator || ViewModel.LoadingData;
                // A load counts as finished when LoadingData turns false with IsDataLoaded set; a
                // failed load leaves IsDataLoaded false and so draws nothing.
                if (e.PropertyName == nameof(ViewModel.LoadingData) && !ViewModel.LoadingData && ViewModel.IsDataLoaded)
                    LoadData(false);
            });
        }

        private void ViewModel_Error(object sender, ErrorEventArgs e)
        {
            Dispatcher.Invoke(() => ShowMessage(e.GetException().Message, MessageBoxImage.Error));
        }

        private void ViewModel_UserMessage(object sender, UserMessageEventArgs e)
        {
            // Warning and Error map to their own icons; Information and any other type get the
            // information icon.
            Dispatcher.Invoke(() => ShowMessage(e.Message.Text, e.Message.Type == MessageType.Warning ? MessageBoxImage.Warning
                : e.Message.Type == MessageType.Error ? MessageBoxImage.Error : MessageBoxImage.Information));
        }

        private void ShowMessage(string text, MessageBoxImage icon)
        {
            DXMessageBox.Show(this, text, Title, MessageBoxButton.OK, icon);
        }

        /// <summary>
        /// Rebuilds the workbook: per main element a worksheet (Tag = the element) with a table
        /// whose columns are the element table's columns in the same order, headed by their
        /// captions.
        /// </summary>
        protected virtual bool LoadData(bool designMode)
        {
            // BeginUpdate holds off redraws until EndUpdate in the finally block, which runs on
            // success and on error alike.
            SpreadsheetControl.BeginUpdate();
            try
            {
                // Both are emptied first, so a reload replaces the sheets and tables instead of
                // adding to them.
                PredefineTables.Clear();
                Workbook.Worksheets.Clear();
                foreach (var elem in ViewModel.MainElements.Where(x => x.HasDataTable()))
                {
                    DataTable data = elem.Table;
                    // The sheet name is the view model's name for the element, passed through
                    // GetCustomWorksheetName.
                    Worksheet sheet = Workbook.Worksheets.Add(GetCustomWorksheetName(elem, ViewModel.GetMainElementName(elem)));
                    // The Tag lets GetCellInfo get from any cell back to its element.
                    sheet.Tag = elem;
                    int top = 0;
                    if (!ShowOnlyTables)
                    {
                        sheet.Cells[0, 0].SetValue(sheet.Name);
                        top = 2;
                    }
                    // The header goes in row top and data row r in row top+1+r: with
                    // ShowOnlyTables false, top is 2, so the header is the sheet's third row and
                    // the first data row is its fourth.
                    for (int c = 0; c < data.Columns.Count; c++)
                    {
                        sheet.Cells[top, c].SetValue(data.Columns[c].Caption);
                        for (int r = 0; r < data.Rows.Count; r++)
                            sheet.Cells[top + 1 + r, c].SetValue(data.Rows[r][c]);
                    }
                    // A table keeps at least one data row, even if empty.
                    int bottom = top + Math.Max(1, data.Rows.Count);
                    // The range spans every column and the rows from top to bottom, with the first
                    // row as the header: top 2 with 3 data rows gives rows 2 to 5, and totals,
                    // when drawn, go in row bottom+1, just under the table.
                    Table table = sheet.Tables.Add(sheet.Range.FromLTRB(0, top, data.Columns.Count - 1, bottom), true);
                    table.Name = data.TableName;

                    // Styled as JPK_V7CmpControl.FilterComparedData restyles it.
                    bool rowTable = elem.ViewParams.TransformMultiRootToRow == true;
                    // Row tables get the plain Normal style on their data; other tables use the
                    // configured style, or the default table style when none is set.
                    if (rowTable)
                        table.DataRange.Style = Workbook.Styles["Normal"];
                    else
                    {
                        string style = elem.ViewPresentationParams?.MainTable?.Style;
                        JPK_SF_SpreadsheetStylesService.ApplyTableStyle(sheet, table, string.IsNullOrEmpty(style) ? WorksheetTable.DefaultStyle : style, false, false);
                    }

                    // Each total calls the workbook function named after the element table.
                    if (ShowTotals && rowTable)
                        for (int c = 0; c < data.Columns.Count; c++)
                            if (data.Columns[c].DataType == typeof(double))
                                sheet.Cells[bottom + 1, c].Formula = $"={data.TableName}(\"{data.Columns[c].ColumnName}\")";

                    PredefineTables.Add(table);
                    // Runs after the table is stored, so an override already finds it in
                    // PredefineTables.
                    CustomFormat(elem, table);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure stops the rebuild at that element, and the sheets already made stay.
                ShowMessage(ex.Message, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                SpreadsheetControl.EndUpdate();
            }
        }

        protected virtual void CustomFormat(MainElementData mainElem, Table worksheetTable)
        {
        }

        protected virtual string GetCustomWorksheetName(MainElementData mainElem, string name)
        {
            return name;
        }

        /// <summary>
        /// The cell's CellInfo, or null. The row is found by its texts, since sorting may have put
        /// the sheet rows in another order than the element table's.
        /// </summary>
        private CellInfo GetCellInfo(Cell cell)
        {
            var elem = cell.Worksheet.Tag as MainElementData;
            // Only the first table on the cell's sheet is searched, which is the one LoadData made
            // there.
            var range = PredefineTables.Where(x => x.DataRange.Worksheet == cell.Worksheet).Select(x => x.DataRange).FirstOrDefault();
            if (elem == null || range == null || !cell.IsIntersecting(range))
                return null;
            // The shown texts of the cell's whole row across the table's columns, from left to
            // right.
            var texts = Enumerable.Range(range.LeftColumnIndex, range.RightColumnIndex - range.LeftColumnIndex + 1).Select(c => cell.Worksheet.Cells[cell.RowIndex, c].DisplayText);
            // A DataRow matches when each value's ToString equals the shown text in column order.
            // With duplicate rows the first one wins, and a value shown in a format other than its
            // ToString finds no row.
            DataRow row = elem.Table.Rows.Cast<DataRow>().FirstOrDefault(x => x.ItemArray.Select(y => y.ToString()).SequenceEqual(texts));
            // The column is found from the cell's offset to the table's left edge, so sheet
            // columns must stay in table order.
            string column = elem.Table.Columns[cell.ColumnIndex - range.LeftColumnIndex].ColumnName;
            return row == null ? null : elem.Cells.FirstOrDefault(x => x.DataRow == row && x.Column == column);
        }

        /// <summary>
        /// canShow decides from the cell's info, text and comment, and valueText and commentText
        /// shape what the pane then shows.
        /// </summary>
        protected void ShowPreview(JPK_V7PreviewControl previewPane, Func<CellInfo, string, string, bool> canShow, Func<string, string> valueText, Func<string, string> commentText)
        {
            Worksheet sheet = SpreadsheetControl.ActiveWorksheet;
            Range selected = sheet?.SelectedCell;
            if (selected == null)
            {
                previewPane.SetText(string.Empty);
                return;
            }
            // Only the top-left cell of a selected range is previewed.
            Cell cell = sheet.Cells[selected.TopRowIndex, selected.LeftColumnIndex];
            string text = cell.DisplayText;
            // The comment whose reference is this cell's A1 address, or an empty string when there
            // is none.
            string comment = sheet.Comments.Where(x => x.Reference == cell.GetReferenceA1()).Select(x => x.Text).FirstOrDefault() ?? string.Empty;
            if (canShow(GetCellInfo(cell), text, comment))
                previewPane.SetText(valueText(text), commentText(comment));
            else
                previewPane.SetText(string.Empty);
        }

        // True when the text has at least that many lines.
        protected bool CanPreviewText(string text, int lines = 1)
        {
            return !string.IsNullOrEmpty(text) && text.Split('\n').Length >= lines;
        }

        // The bindings read the view model only now, after the Initialize overrides have set its
        // static filter flags.
        protected void spreadsheet_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ViewModel;
        }

        protected void spreadsheet_CellBeginEdit(object sender, SpreadsheetCellCancelEventArgs e)
        {
            // Editing is blocked when the view model is read-only or the cell is read-only;
            // otherwise cells without CellInfo stay editable.
            if (ViewModel.ReadOnly || GetCellInfo(e.Cell)?.IsReadOnly == true)
                e.Cancel = true;
        }

        protected void spreadsheet_DataBindingWarning(object sender, DataBindingWarningEventArgs e)
        {
            ShowMessage(e.Message, MessageBoxImage.Warning);
        }

        protected void spreadsheet_UnhandledException(object sender, SpreadsheetUnhandledExceptionEventArgs e)
        {
            // Marked handled so the spreadsheet does not pass the exception on, and the user sees
            // its message instead.
            e.Handled = true;
            ShowMessage(e.Exception.Message, MessageBoxImage.Error);
        }
    }
}
