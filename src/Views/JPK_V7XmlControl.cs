/*
 * Shows a JPK_V7 XML settlement in a spreadsheet and reacts to callbacks from its view model. The
 * constructor wires the view model and binds a workbook-functions service to this control's
 * workbook. Each LoadData call hands the freshly loaded tables to that service. Schema validation
 * results either produce a success message or open a validation window; selecting an entry in that
 * window leads to the matching worksheet row through GetRow. Comparison results arrive through the
 * ShowComparedResult delegate, which Dispose and Uninitialize both clear.
 */
using DevExpress.Mvvm;
using DevExpress.Spreadsheet;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.ApplicationLayer.Services;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.DTO;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Interfaces.Services;
using Sage.PL.JPK_SF.ViewLayer;
using Sage.PL.JPK_V7.Viewer.Services;
using Sage.PL.JPK_V7.Viewer.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Sage.PL.JPK_V7.Viewer.Views
{
	/// <summary>
	/// Interaction logic for JPK_V7XmlControl.xaml
	/// </summary>
	public partial class JPK_V7XmlControl : JPK_V7BaseControl
	{
		/// <summary>
		/// Kept so the comparison and validation windows can later be created and initialized with
		/// the same navigator, repository and work context.
		/// </summary>
		IJPK_SF_ControlNavigator shellNavigator;
		ICompanyDataRepository companyDataRepository;
		IJPK_SFEditorWorkContext workContext;

		protected override DevExpress.Xpf.Spreadsheet.SpreadsheetControl SpreadsheetControl
		{
			get
			{
				return spreadsheet;
			}
		}
		bool _isWaitIndicatorVisible = false;
		public override bool IsWaitIndicatorVisible
		{
			get
			{
				return _isWaitIndicatorVisible;
			}
			set
			{
				// The wait indicator is only touched when the value actually changes, so repeated
				// assignments of the same value do nothing.
				if (_isWaitIndicatorVisible != value)
				{
					_isWaitIndicatorVisible = value;
					WaitIndicator.IsSplashScreenShown = value;
				}
			}
		}

		public override string Title
		{
			get
			{
				return "Podgląd rozliczenia JPK_V7";
			}
		}

		public override void Initialize(JPK_V7XmlViewModel viewModel, IJPK_SF_ControlNavigator shellNavigator, ICompanyDataRepository companyDataRepository, IJPK_SFEditorWorkContext workContext)
		{
			base.Initialize(viewModel, shellNavigator, companyDataRepository, workContext);
			// Paired with the unsubscription in Uninitialize; otherwise the view model would keep
			// calling into this control.
			viewModel.XmlValidated += ViewModel_XmlValidated;
		}

		public override void Uninitialize(JPK_V7XmlViewModel viewModel)
		{
			base.Uninitialize(viewModel);
			viewModel.ShowComparedResult = null;
			viewModel.XmlValidated -= ViewModel_XmlValidated;
		}

		protected override bool LoadData(bool designMode = false)
		{
			// The service is reset before loading, so it never refers to previous tables; if the
			// base load fails, it stays uninitialized.
			JPK_V7WorkbookFunctionsService.Uninitialize();
			if (base.LoadData(designMode))
			{
				JPK_V7WorkbookFunctionsService.Initialize(ViewModel.MainElements.Select(x => x.Table));
				return true;
			}
			return false;
		}

		public JPK_V7XmlControl(JPK_V7XmlViewModel viewModel, IJPK_SF_ControlNavigator shellNavigator, ICompanyDataRepository companyDataRepository, IJPK_SFEditorWorkContext workContext)
		{
			InitializeComponent();

			ShowOnlyTables = false;
			ShowTotals = true;

			this.shellNavigator = shellNavigator;
			this.companyDataRepository = companyDataRepository;
			this.workContext = workContext;

			Initialize(viewModel, shellNavigator, companyDataRepository, workContext);
			// Workbook is read after InitializeComponent, because the spreadsheet field is created
			// there.
			JPK_V7WorkbookFunctionsService.Create(Workbook);
			ViewModel.ShowComparedResult = ShowComparedResult;
		}

		private void spreadsheet_SelectionChanged(object sender, EventArgs e)
		{
			// The preview is shown only for an editable cell whose text passes CanPreviewText with
			// argument 1; the value is shown unchanged and the comment is left empty.
			ShowPreview(previewPane, (ci, value, comment) => ci != null && !ci.IsReadOnly && CanPreviewText(value, 1),
				value => value,
				comment => string.Empty);
		}

		public override void Dispose()
		{
			ViewModel.ShowComparedResult = null;
			base.Dispose();
		}

		private void ShowComparedResult(JPK_V7CmpViewModel vm)
		{
			// A positive CompareResult means differences were found. Each count is listed only
			// when positive; for example, Mod 3, New 0 and Del 1 give two detail lines. No is the
			// default button.
			if (vm.CompareResult > 0)
			{
				StringBuilder messageSB = new StringBuilder();
				messageSB.AppendLine("Porównywane pliki zawierają różnice: ");
				int value = vm.CompareModResult;
				if (value > 0)
				{
					messageSB.AppendLine(string.Format("   elementów zmodyfikowanych {0}", value));
				}
				value = vm.CompareNewResult;
				if (value > 0)
				{
					messageSB.AppendLine(string.Format("   elementów dodanych {0}", value));
				}
				value = vm.CompareDelResult;
				if (value > 0)
				{
					messageSB.AppendLine(string.Format("   elementów usuniętych {0}", value));
				}
				messageSB.AppendLine("Czy chcesz wyświetlić okno ze szczegółami analizy?");
				if (DevExpress.Xpf.Core.DXMessageBox.Show(this, messageSB.ToString(), Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
				{
					JPK_V7CmpControl cmpControl = shellNavigator.CreateControl<JPK_V7CmpControl>();
					cmpControl.Initialize(vm, shellNavigator, companyDataRepository, workContext);
					shellNavigator.ShowControl<JPK_V7CmpControl>(cmpControl, new ShowWindowParams("Wyniki porównania rozliczenia JPK_V7", true, new System.Windows.Size(800, 600)), false);
				}
			}
			else
			{
				DevExpress.Xpf.Core.DXMessageBox.Show(this, "Porównywane pliki zawierają takie same dane.", Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
			}
		}

		private void ViewModel_XmlValidated(object sender, XmlValidationResults xmlValidationResults)
		{
			// An empty result set means the file matched the schema.
			if (!(xmlValidationResults.Any()))
			{
				DevExpress.Xpf.Core.DXMessageBox.Show(this, "Plik rozliczenia JPK_V7 jest zgodny ze schematem.", Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
			}
			else
			{
				JPK_ValidationControl validationControl = null;
				try
				{
					validationControl = shellNavigator.CreateControl<JPK_ValidationControl>();
					validationControl.ChangeSelection += ValidationResults_ChangeSelection;
					// GroupName is the name of the worksheet whose Tag is the result's
					// MainElementData. It is empty when there is no element data and null when no
					// sheet matches.
					validationControl.Initialize(ViewModel.xmlFilePath, xmlValidationResults.Select(x => new XmlValidationInfo
					{
						ValidationEventResult = x.ValidationEventResult,
						GroupName = x.MainElementData == null ? string.Empty : Workbook.Worksheets.Where(y => y.Tag == x.MainElementData).Select(y => y.Name).FirstOrDefault(),
						XmlParent = x.XmlParent,
						XmlElement = x.XmlElement,
						XmlElementValue = x.XmlElementValue
					}));
					shellNavigator.ShowControl<JPK_ValidationControl>(validationControl, new ShowWindowParams("Wynik sprawdzenia ze schematem rozliczenia JPK_V7", true, new System.Windows.Size(640, 480)), false);
				}
				finally
				{
					if (validationControl != null)
						validationControl.ChangeSelection -= ValidationResults_ChangeSelection;
				}
			}
		}

		/// <summary>
		/// Narrows candidate cells key element by key element: the key name maps to a column title
		/// through ViewParams, and that title maps to a table column. For example, with keys A and
		/// B, if A matches rows 5 and 8 and B matches rows 8 and 9, only row 8 remains. It returns
		/// null when a key column yields no match, when no key column exists, or when more than one
		/// row remains.
		/// </summary>
		private Range GetRow(MainElementData mainElementData, XElemRow xElemRow, Table worksheetTable)
		{
			IEnumerable<Cell> rows = null;
			foreach (var name in mainElementData.ComparisonParameters.KeyElements)
			{
				string cName = mainElementData.ViewParams.Columns.Where(x => string.Equals(x.Name, name)).Select(x => x.Title).FirstOrDefault();
				var tableColumn = worksheetTable.Columns.Where(x => string.Equals(x.Name, cName)).FirstOrDefault();
				if (tableColumn != null)
				{
					string key = xElemRow.DataRow[tableColumn.Index].ToString();
					// ToList evaluates the filter immediately while rows still holds the previous
					// candidates; deferred evaluation would compare the reassigned variable with
					// itself.
					rows = tableColumn.DataRange.ExistingCells.Where(x => x.DisplayText.Equals(key) && (rows == null || rows.Any(y => y.RowIndex == x.RowIndex))).ToList();
					if ((rows == null || rows.Count() == 0))
						return null;
				}
			}
			if ((rows == null) || rows.Count() != 1)
				return null;
			// The returned range covers every data column of the table on the single matched row.
			return worksheetTable.DataRange.Worksheet.Range.FromLTRB(worksheetTable.DataRange.LeftColumnIndex, rows.First().RowIndex, worksheetTable.DataRange.RightColumnIndex, rows.First().RowIndex);
		}

		private void ValidationResults_ChangeSelection(object sender, Tuple<string, XmlValidationInfo> e)
		{
			// Selections coming from validation windows of other files are ignored.
			if (!string.Equals(e.Item1, ViewModel.xmlFilePath))
				return;

			DevExpress.Xpf.Ribbon.RibbonPage selectedRibbonPage = null;
			try
			{
				// Matched by EndUpdate in the finally block, which also runs on the early return
				// below.
				SpreadsheetControl.BeginUpdate();

				var ws = Workbook.Worksheets.Where(x => string.Equals(x.Name, e.Item2.GroupName)).FirstOrDefault();
				if (ws != null)
				{
					Workbook.Worksheets.ActiveWorksheet = Workbook.Worksheets[ws.Name];

					var mainElementData = ws.Tag as MainElementData;
					if (mainElementData != null && mainElementData.Table != null)
					{
						// The row is located by an XPath ending with the element name, falling
						// back to the parent name; exactly one match is required.
						var item = mainElementData.XRows.Where(x => x.XPath.EndsWith(e.Item2.XmlElement));
						if (item == null || item.Count() == 0)
						{
							item = mainElementData.XRows.Where(x => x.XPath.EndsWith(e.Item2.XmlParent));
						}
						if ((item != null) && item.Count() == 1)
						{
							var worksheetTable = PredefineTables.Where(x => string.Equals(x.DataRange.Worksheet.Name, ws.Name)).FirstOrDefault();
							if (worksheetTable != null)
							{
								var range = GetRow(mainElementData, item.First(), worksheetTable);
								if (range != null)
								{
									// The selected ribbon page is captured before the selection
									// changes. It is restored in finally through
									// Dispatcher.BeginInvoke, which queues the restore behind the
									// current dispatcher work.
									selectedRibbonPage = JPK_v7.Ribbon.SelectedPage;
									ws.Selection = range;
									// Sheets built with TransformMultiRootToRow always scroll to
									// the selected cell. Other sheets scroll to its row only when
									// the cell lies outside the visible range.
									if (mainElementData.ViewParams.TransformMultiRootToRow.Value)
									{
										ws.ScrollTo(ws.SelectedCell);
										return;
									}
									if (!ws.SelectedCell.IsIntersecting(SpreadsheetControl.VisibleRange))
									{
										ws.ScrollToRow(ws.SelectedCell.TopRowIndex);
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				SpreadsheetControl.EndUpdate();
				if (selectedRibbonPage != null)
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						JPK_v7.Ribbon.SelectedPage = selectedRibbonPage;
					}));
				}
			}
		}
	}
}
