/*
 * Shows the results of comparing JPK_V7 settlements as spreadsheet tables, where each modified,
 * new or deleted row gets a style and a cell comment. The base control builds the tables and calls
 * CustomFormat for each one, which sorts, hides the filter buttons and styles the rows. Initialize
 * hands FilterComparedData and NavigateComparedData to the view model, and resets the four shared
 * status flags to show everything. FilterComparedData clears comments and styling, reapplies the
 * status filter and then restyles, in that order because styling skips rows the filter hides.
 * NavigateComparedData treats the comments as difference markers and steps through them across
 * worksheets, with GetNextComparedData picking the next or previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Ribbon;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.ViewLayer.Services;
using Sage.PL.JPK_SF.Interfaces.Services;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_V7.Viewer.ViewModel;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.DTO;
using DevExpress.Xpf.Spreadsheet;

namespace Sage.PL.JPK_V7.Viewer.Views
{
    /// <summary>
    /// Interaction logic for JPK_V7CmpControl.xaml
    /// </summary>
    public partial class JPK_V7CmpControl : JPK_V7BaseControl
    {
        /// <summary>
        /// Backing field for IsWaitIndicatorVisible, which mirrors its value into WaitIndicator.
        /// </summary>
        private bool _isWaitIndicatorVisible = false;


        protected override SpreadsheetControl SpreadsheetControl { get { return spreadsheet; } }
        public override bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set
            {
                // Only a real change reaches the splash indicator, so setting the same value twice
                // does not show or hide it again.
                if (_isWaitIndicatorVisible != value)
                {
                    _isWaitIndicatorVisible = value;
                    WaitIndicator.IsSplashScreenShown = value;
                }
            }
        }
        public override string Title { get { return "Wyniki porównania rozliczenia JPK_V7"; } }


        /// <summary>
        /// Konstruktor.
        /// </summary>
        public JPK_V7CmpControl()
        {
            InitializeComponent();

            ShowOnlyTables = true;
            ShowTotals = false;

        }

        private void spreadsheet_SelectionChanged(object sender, EventArgs e)
        {
            // A cell gets a preview when it is editable and its value can be previewed, or when
            // its comment can be previewed under the limit passed as 2; the value and comment are
            // shown as they are.
            ShowPreview(previewPane,
                (ci, value, comment) => ((ci != null && !ci.IsReadOnly && CanPreviewText(value)) || CanPreviewText(comment, 2)),
                (value) => value,
                (comment) => comment);
        }

        /// <summary>
        /// Rebuilds the status filter on the table's last column from the four static Show* flags
        /// of the view model.
        /// </summary>
        private void ApplyFilter(Table worksheetTable)
        {
            // Header visibility is forced on while the filter is changed and restored at the end,
            // so the table looks the same afterwards.
            bool saveShowHeaders = worksheetTable.ShowHeaders;
            // remove filter from last column
            worksheetTable.ShowHeaders = true;
            // The status column is always the table's last column, and its index selects the
            // matching AutoFilter column.
            var filterColumn = worksheetTable.AutoFilter.Columns[worksheetTable.Columns.Last().Index]; // store in the last column
            filterColumn.Clear();

            // add filter to last column
            var filterValues = new List<CellValue>();

            // Each enabled flag adds one status value to the allowed set; the empty value matches
            // rows with no status, which are unchanged rows.
            if (JPK_V7CmpViewModel.ShowUnchangeData)
                filterValues.Add(CellValue.FromObject(string.Empty));

            if (JPK_V7CmpViewModel.ShowModifiedData)
                filterValues.Add(CellValue.FromObject(JPK_V7CmpViewModel.StatusModified));

            if (JPK_V7CmpViewModel.ShowNewData)
                filterValues.Add(CellValue.FromObject(JPK_V7CmpViewModel.StatusNew));

            if (JPK_V7CmpViewModel.ShowDeletedData)
                filterValues.Add(CellValue.FromObject(JPK_V7CmpViewModel.StatusDeleted));

            // A filter is applied only for one to three values. With all four flags on the column
            // stays cleared and every row shows, and with none on it also stays cleared, so
            // nothing is hidden.
            if (filterValues.Count() > 0 && filterValues.Count() < 4)
                filterColumn.ApplyFilterCriteria(filterValues.ToArray());

            worksheetTable.ShowHeaders = saveShowHeaders;
        }
        /// <summary>
        /// Styles and comments the rows that carry a status, but only for compared elements that
        /// report a positive CompareResult.
        /// </summary>
        private void UpdateTableRowsStyles(Table worksheetTable, MainElementData mainElem)
        {
            MainElementDataForCompare data = mainElem as MainElementDataForCompare;
            if(data == null)
                return;
            if (data.CompareResult <= 0)
                return;

            // The status cell text is the lookup key that picks the style name for the row.
            Dictionary<string, string> tableStyle = new Dictionary<string, string>();
            tableStyle.Add(JPK_V7CmpViewModel.StatusModified, data.ComparisonParameters.ModifiedRowsStyle);
            tableStyle.Add(JPK_V7CmpViewModel.StatusNew, data.ComparisonParameters.NewRowsStyle);
            tableStyle.Add(JPK_V7CmpViewModel.StatusDeleted, data.ComparisonParameters.DeletedRowsStyle);

            // Key element names are mapped to column titles through ViewParams and then to table
            // column indices; names without a matching column are skipped.
            List<int> keys = new List<int>();
            foreach (string name in data.ComparisonParameters.KeyElements)
            {
                string cName = data.ViewParams.Columns.Where(x => string.Equals(x.Name, name)).Select(x => x.Title).FirstOrDefault();
                var col = worksheetTable.Columns.Where(x => string.Equals(x.Name, cName)).FirstOrDefault();
                if (col != null)
                    keys.Add(col.Index);
            }

            Worksheet worksheet = worksheetTable.DataRange.Worksheet;
            TableColumn statusCol = worksheetTable.Columns.Last();
            int leftColumnIndex = worksheetTable.DataRange.LeftColumnIndex;
            // Rows with an empty status are unchanged and rows hidden by the filter are not shown;
            // neither gets a style or comment, so navigation only reaches the shown differences.
            foreach (var cell in statusCol.DataRange.ExistingCells.Where(x => !string.IsNullOrEmpty(x.DisplayText) && worksheet.Rows[x.RowIndex].Visible))
            {
                // Covers the row from the table's left edge up to the column before the status
                // column, so the status cell itself keeps its own formatting.
                Range rowCells = worksheet.Range.FromLTRB(leftColumnIndex, cell.RowIndex, cell.ColumnIndex - 1, cell.RowIndex);

                string status = cell.DisplayText;
                rowCells.Style = Workbook.Styles[tableStyle[status]];
                cell.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                if (string.Equals(status, JPK_V7CmpViewModel.StatusModified))
                {
                    // Builds the row key by joining the key cells' texts with a NUL separator in
                    // KeyElements order. Key indices are relative to the table, so with the table
                    // starting at column C (index 2) key index 0 matches the cell at column index
                    // 2.
                    string id = string.Join("\0", keys.Select(x => rowCells.ExistingCells.Where(y => x == y.ColumnIndex - leftColumnIndex).Select(y => y.DisplayText).FirstOrDefault()));
                    // Each entry pairs a table-relative column index with the earlier value, which
                    // becomes the text of that cell's comment.
                    foreach (var kv in data.ModifiedCells[id])
                    {
                        Cell mCell = rowCells.ExistingCells.Where(y => kv.Item1 == y.ColumnIndex - leftColumnIndex).FirstOrDefault();
                        if (mCell != null)
                            worksheet.Comments.Add(mCell, string.Empty, "Zmodyfikowany z:" + Environment.NewLine + kv.Item2);
                    }
                }
                else
                {
                    // New and deleted rows get a single comment covering the whole row range
                    // rather than one per cell.
                    worksheet.Comments.Add(rowCells, string.Empty, (string.Equals(status, JPK_V7CmpViewModel.StatusNew) ? "Dodany" : "Usunięty"));
                }
            }
        }

        /// <summary>
        /// Per-table hook from the base control: when headers are shown it sorts by the order
        /// elements and hides every filter button, then it styles the changed rows.
        /// </summary>
        protected override void CustomFormat(MainElementData mainElem, Table worksheetTable)
        {
            if (worksheetTable.ShowHeaders)
            {
                // The elements are sorted one after another in ascending order, so the last one
                // found decides the final row order.
                foreach (string name in mainElem.ComparisonParameters.OrderElements)
                {
                    string cName = mainElem.ViewParams.Columns.Where(x => string.Equals(x.Name, name)).Select(x => x.Title).FirstOrDefault();
                    var col = worksheetTable.Columns.Where(x => string.Equals(x.Name, cName)).FirstOrDefault();
                    if (col != null)
                        worksheetTable.AutoFilter.SortState.Sort(col.Index, false);
                }

                foreach (var column in worksheetTable.AutoFilter.Columns)
                {
                    column.HiddenButton = true;
                }
            }

            UpdateTableRowsStyles(worksheetTable, mainElem);
        }
        /// <summary>
        /// Adds the number of differences to the sheet name when there are any, e.g. a sheet
        /// "Sales" with CompareResult 3 becomes "Sales (3)".
        /// </summary>
        protected override string GetCustomWorksheetName(MainElementData mainElem, string name)
        {
            if (mainElem is MainElementDataForCompare data && data.CompareResult > 0)
                name = $"{name} ({data.CompareResult})";

            return name;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="shellNavigator"></param>
        /// <param name="companyDataRepository"></param>
        /// <param name="workContext"></param>
        public override void Initialize(JPK_V7XmlViewModel viewModel, IJPK_SF_ControlNavigator shellNavigator,
            ICompanyDataRepository companyDataRepository, IJPK_SFEditorWorkContext workContext)
        {
            base.Initialize(viewModel, shellNavigator, companyDataRepository, workContext);
            // Only a comparison view model gets the filter and navigation callbacks.
            if(viewModel is JPK_V7CmpViewModel vm)
            {
                vm.FilterComparedData = FilterComparedData;
                vm.NavigateComparedData = NavigateComparedData;
            }

            // These flags are static, so every comparison view starts again with all rows shown.
            JPK_V7CmpViewModel.ShowUnchangeData = true;
            JPK_V7CmpViewModel.ShowModifiedData = true;
            JPK_V7CmpViewModel.ShowNewData = true;
            JPK_V7CmpViewModel.ShowDeletedData = true;
        }

        /// <summary>
        /// Uninitialize
        /// </summary>
        /// <param name="viewModel"></param>
        public override void Uninitialize(JPK_V7XmlViewModel viewModel)
        {
            base.Uninitialize(viewModel);
        }

        /// <summary>
        /// Re-runs filtering and marking on every predefined table inside a single
        /// BeginUpdate/EndUpdate pair, which the finally block always closes.
        /// </summary>
        private void FilterComparedData(JPK_V7CmpViewModel vm)
        {
            SpreadsheetControl.BeginUpdate();
            try
            {
                foreach (var worksheetTable in PredefineTables)
                {
                    Range dataRange = worksheetTable.DataRange;
                    Worksheet worksheet = dataRange.Worksheet;

                    // The worksheet Tag holds the element data the sheet was built from.
                    MainElementData mainElem = worksheet.Tag as MainElementData;
                    // Old difference comments are removed first so restyling does not add
                    // duplicate markers.
                    worksheet.Comments.Remove(dataRange);

                    // Sheets built by turning multiple roots into rows go back to the plain Normal
                    // style; others get their configured table style, or the default one when none
                    // is set.
                    if (mainElem.ViewParams.TransformMultiRootToRow.Value)
                    {
                        dataRange.Style = Workbook.Styles["Normal"];
                    }
                    else
                    {
                        string style = mainElem.ViewPresentationParams.MainTable.Style;
                        JPK_SF_SpreadsheetStylesService.ApplyTableStyle(worksheet,
                            worksheetTable,
                            string.IsNullOrEmpty(style) ? WorksheetTable.DefaultStyle : style,
                            false,
                            false);
                    }

                    // The filter has to be in place before restyling, because
                    // UpdateTableRowsStyles skips hidden rows.
                    ApplyFilter(worksheetTable);
                    UpdateTableRowsStyles(worksheetTable, mainElem);
                }
            }
            finally
            {
                SpreadsheetControl.EndUpdate();
            }
        }

        /// <summary>
        /// Moves the selection to the next or previous difference, moving on to neighbouring
        /// worksheets when the current one has no more, and shows a message when none is left.
        /// </summary>
        private void NavigateComparedData(bool next)
        {
            Worksheet worksheet = SpreadsheetControl.ActiveWorksheet;
            if (worksheet == null)
                return;

            // With no selection the search starts from A1.
            Range sel = worksheet.SelectedCell;
            if(sel == null)
            {
                sel = worksheet.Range.Parse("A1");
            }            

            try
            {
                SpreadsheetControl.BeginUpdate();

                Comment comment = null;
                while(true)
                {
                    // A null result means this sheet has nothing further in the chosen direction.
                    comment = GetNextComparedData(next, worksheet, sel);
                    if (comment != null)
                    {
                        Workbook.Worksheets.ActiveWorksheet = worksheet;
                        worksheet.SelectedCell = worksheet.Range.Parse(comment.Reference);
                        // For row-transformed sheets the view scrolls straight to the cell;
                        // otherwise it tries the least scrolling first.
                        if (worksheet.Tag is MainElementData)
                        {
                            if ((worksheet.Tag as MainElementData).ViewParams.TransformMultiRootToRow.Value)
                            {
                                worksheet.ScrollTo(worksheet.SelectedCell);
                                break;
                            }
                        }

                        // No scrolling when the cell is already visible, then only a vertical
                        // scroll, and a full scroll only if that is not enough.
                        if (worksheet.SelectedCell.IsIntersecting(SpreadsheetControl.VisibleRange))
                            break;

                        worksheet.ScrollToRow(worksheet.SelectedCell.TopRowIndex);
                        if (worksheet.SelectedCell.IsIntersecting(SpreadsheetControl.VisibleRange))
                            break;

                        worksheet.ScrollTo(worksheet.SelectedCell);
                        break;
                    }

                    // Forward search starts the following sheet at A1 and stops after the last
                    // sheet.
                    if (next)
                    {
                        if (worksheet.Index == Workbook.Worksheets.Count - 1)
                            break;

                        worksheet = Workbook.Worksheets[worksheet.Index + 1];
                        sel = worksheet.Range.Parse("A1");
                    }
                    else
                    {
                        if (worksheet.Index == 0)
                            break;

                        worksheet = Workbook.Worksheets[worksheet.Index - 1];
                        // Backward search starts just below the bottom-right corner of the
                        // previous sheet's data, so every comment on that sheet lies before the
                        // start point.
                        Range last = worksheet.GetDataRange();
                        sel = worksheet.Range.FromLTRB(last.RightColumnIndex, last.BottomRowIndex + 1, last.RightColumnIndex, last.BottomRowIndex + 1);
                    }
                }

                // Reached with a null comment only when every sheet in that direction has been
                // searched.
                if (comment == null)
                    DevExpress.Xpf.Core.DXMessageBox.Show(this, "Nie ma już więcej różnic.", Title, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

            }
            finally
            {
                SpreadsheetControl.EndUpdate();
            }
        }

        /// <summary>
        /// Walks the sheet's comments and stops at the first one whose top row is below the
        /// selection's, or which sits on the same row at or to the right of it (strictly to the
        /// right when moving forward). Forward returns that comment; backward returns the one just
        /// before it. Null means there is nothing in that direction.
        /// </summary>
        private Comment GetNextComparedData(bool next, Worksheet worksheet, Range sel)
        {
            int i = 0;
            List<Comment> comments = worksheet.Comments.ToList();
            for (i = 0; i < comments.Count(); i++)
            {
                Range rcomment = worksheet.Range.Parse(comments[i].Reference);

                if (next)
                {
                    if (sel.TopRowIndex < rcomment.TopRowIndex)
                        break;

                    if (sel.TopRowIndex == rcomment.TopRowIndex)
                    {
                        if (sel.LeftColumnIndex < rcomment.LeftColumnIndex)
                            break;
                        else
                            continue;
                    }
                }
                else
                {
                    if (sel.TopRowIndex < rcomment.TopRowIndex)
                        break;

                    if (sel.TopRowIndex == rcomment.TopRowIndex)
                    {
                        if (sel.LeftColumnIndex <= rcomment.LeftColumnIndex)
                            break;
                        else
                            continue;
                    }
                }
            }
            // When the walk reaches the end, forward has no later comment, while backward returns
            // the last one in the list.
            if (next)
            {
                if (i >= comments.Count())
                    return null;
                else
                    return comments[i];
            }
            else
            {
                // A stop at index 0 means no comment comes before the selection.
                if (i == 0)
                    return null;

                if (comments.Count() == 0)
                    return null;

                return comments[i - 1];
            }
        }
    }
}
