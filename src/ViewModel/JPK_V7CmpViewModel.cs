/*
 * Compares two loaded JPK_V7 view models table by table and fills this view model with merged
 * tables in which every output row carries a status marker in one extra column. CompareAsync takes
 * over the primary document's XML context and then runs Compare on a background task. That run
 * makes two passes. The first walks the primary file's elements against the second file and writes
 * new, modified and, if configured, unchanged rows. The second walks the second file against the
 * primary and writes its unpaired rows as deleted. A shared usedRows dictionary keeps pairs from
 * the first pass out of the second.
 */
using DevExpress.Mvvm;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.ApplicationLayer.Services;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Sage.PL.JPK_V7.Viewer.ViewModel
{
	public class JPK_V7CmpViewModel : JPK_V7XmlViewModel
	{
		/// <summary>
		/// True during the first pass (primary file as el1) and false during the second, so
		/// GetKeyMessage can name the right file in duplicate errors.
		/// </summary>
		private bool matchBaseToSelected;
		/// <summary>
		/// A key field ending with this text, ignoring case, makes GetKey fall back to matching the
		/// row on all its non-skipped columns instead of its key.
		/// </summary>
		private const string _ExceptionFieldName = "BRAK";

		/// <summary>
		/// Name of the extra column added by MainElementDataForCompare, and the markers AddRow
		/// writes into it: "+" for a row only in the primary file, "!" for a changed row, "-" for a
		/// row only in the second file.
		/// </summary>
		public static readonly string StatusColumnName = "+/-";
		public static readonly string StatusNew = "+";
		public static readonly string StatusModified = "!";
		public static readonly string StatusDeleted = "-";
		/// <summary>
		/// Static, so these display switches are shared by every instance; IsFiltered reads and
		/// writes ShowUnchangeData inverted.
		/// </summary>
		public static bool ShowUnchangeData { get; set; } = true;
		public static bool ShowModifiedData { get; set; } = true;
		public static bool ShowNewData { get; set; } = true;
		public static bool ShowDeletedData { get; set; } = true;

		/// <summary>
		/// Each sum casts elements to MainElementDataForCompare and adds up the counters AddRow
		/// increments.
		/// </summary>
		public int CompareResult => CompareModResult + CompareNewResult + CompareDelResult;
		public int CompareModResult => MainElements.Sum(x => (x as MainElementDataForCompare).CompareModResult);
		public int CompareNewResult => MainElements.Sum(x => (x as MainElementDataForCompare).CompareNewResult);
		public int CompareDelResult => MainElements.Sum(x => (x as MainElementDataForCompare).CompareDelResult);

		public bool IsFiltered { get => !ShowUnchangeData; set { ShowUnchangeData = !value; FirePropertyChanged(nameof(IsFiltered)); } }
		
		/// <summary>
		/// Hooks assigned from outside; while null, the matching commands do nothing.
		/// NavigateComparedData gets true for next and false for previous.
		/// </summary>
		public Action<JPK_V7CmpViewModel> FilterComparedData { get; set; }
        public Action<bool> NavigateComparedData { get; set; }

		public JPK_V7CmpViewModel(IXmlConfigRepositoryCache configRepositoryCache
			, IJPK_SF_DocumentContext documentContext
			, ISchemaSetSource schemaSetSource
			, IXmlConfigRedirectionService xmlConfigRedirectionService
			, IJPK_SF_ReportConversionService reportConversionService
			, IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository
			, IJPK_SFSchemaUseService schemaUseService
			, IJPK_SFVersionedSchemaRepository schemaRepository
			, JPK_SF_NamespaceConverter namespaceConverter
			, IJPK_SFFilesRepository filesRepository)
			: base(configRepositoryCache
					, documentContext
					, schemaSetSource
					, xmlConfigRedirectionService
					, reportConversionService
					, schemaNamesMapRepository
					, schemaUseService
					, schemaRepository
					, namespaceConverter
					, filesRepository)
		{
			FilterComparedData = null;
            NavigateComparedData = null;

			CreateCommands();
		}

		/// <summary>
		/// Sums the row counts of every table in both lists. Compare calls SetProgress() once per
		/// row it walks, so the steps reach this total; e.g. 3 primary rows plus 2 second-file rows
		/// give 5. A zero total starts no progress and makes the caller return early.
		/// </summary>
		private int SetProgress(List<MainElementData> ltBase, List<MainElementData> ltOther)
		{
			int MaxStep = 0;
			foreach (var item in ltBase)
			{
				if (item.HasDataTable())
				{
					MaxStep += item.Table.Rows.Count;
				}
			}
			foreach (var item in ltOther)
			{
				if (item.HasDataTable())
				{
					MaxStep += item.Table.Rows.Count;
				}
			}

			if (MaxStep > 0)
			{
				StartProgress("Trwa porównywanie wczytanych rozliczeń JPK_V7", MaxStep);
				ShowWaitIndicator = true;
			}

			return MaxStep;
		}

		private bool IsTheSameRow(DataRow row1, DataRow row2) => (row1[0].ToString() == row2[0].ToString());

		/// <summary>
		/// Looks up the output element by name and creates an empty compare copy on first use, so
		/// both passes write into one table per element name.
		/// </summary>
		private MainElementDataForCompare GetDestElement(MainElementData src)
		{
			MainElementData result = MainElements.Where(x => String.Equals(x.Name, src.Name)).FirstOrDefault();
			if (result == null)
			{
				result = new MainElementDataForCompare(src);
				MainElements.Add(result);
			}
			return result as MainElementDataForCompare;
		}

		/// <summary>
		/// Lists each key column by its view title (the raw name if no title is found) with its
		/// value, e.g. "Title1: a, Title2: b".
		/// </summary>
		private string GetKeyMessage(DataRow key, MainElementData src, bool baseFile)
		{
			string strKeyFields = String.Empty;
			foreach (var item in src.ComparisonParameters.KeyElements)
			{
				string FieldName = src.ViewParams.Columns
										.Where(x => String.Equals(x.Name, item))
										.Select(x => x.Title).FirstOrDefault() ?? item;

				if (!String.IsNullOrEmpty(strKeyFields)) strKeyFields += ", ";
				strKeyFields += FieldName + ": " + key.Field<string>(item);
			}

			// baseFile is true for the table being walked (el1) and false for the indexed one. In
			// the second pass el1 is the second file, so the flag is inverted to keep "duplicate
			// in the file chosen for comparison" pointing at the right file.
			if (!matchBaseToSelected) baseFile = !baseFile;
			string sError = String.Empty;
			if (baseFile) sError = $"Znaleziono duplikat '{strKeyFields}' dla tabeli '{src.Table.TableName}'.";
			else sError = $"W pliku wybranym do porównania znaleziono duplikat '{strKeyFields}' dla tabeli '{src.Table.TableName}'.";

			sError += Environment.NewLine + "Porównanie plików, które zawierają duplikaty, nie może zostać wykonane.";
			return sError;
		}

		/// <summary>
		/// Compare uses these flags to pick which rows to output. AddRow also receives them as a
		/// status, where AllFromSource means an unchanged row with an empty status cell.
		/// </summary>
		[Flags]
		private enum ProcessingFlags
		{
			None = 0,
			AllFromSource = 1,
			New = 2,
			Modified = 4,
			Deleted = 8,
		}

		/// <summary>
		/// Copies row1 into the destination table and fills the status column. The loop ends with
		/// iIdx equal to the source column count, which is the index of the extra status column.
		/// </summary>
		private void AddRow(DataRow row1, string key, 
										DataRow row2,
										MainElementData src,
										ProcessingFlags status)
		{
			MainElementDataForCompare destElement = GetDestElement(src);

			DataRow newRow = destElement.Table.NewRow();

			List<Tuple<int, string>> lstModifiedDestCell = null;
			if (status == ProcessingFlags.Modified && row2 != null)
			{
				// A second modified row with the same key means the walked file repeats that key,
				// so the comparison is stopped.
				if (destElement.ModifiedCells.ContainsKey(key))
				{
					throw new Exception(GetKeyMessage(row1, src, baseFile: true));
				}

				destElement.ModifiedCells.Add(key, lstModifiedDestCell = new List<Tuple<int, string>>());
			}

			int iIdx = 0;
			for (; iIdx< row1.ItemArray.Count(); iIdx++)
			{
				newRow[iIdx] = row1[iIdx];

				// Records each differing column index with the second row's text, across all
				// columns including key and skipped ones; the copied values stay those of row1.
				if (lstModifiedDestCell != null && !row1[iIdx].Equals(row2[iIdx]))
				{
					lstModifiedDestCell.Add(new Tuple<int, string>(iIdx, row2[iIdx].ToString()));
				}
			}

			if (status == ProcessingFlags.Modified)
			{
				newRow[iIdx] = StatusModified;
				destElement.CompareModResult++;
			}
			else if (status == ProcessingFlags.New)
            {
				newRow[iIdx] = StatusNew;
				destElement.CompareNewResult++;
			}
			else if (status == ProcessingFlags.Deleted)
            {
				newRow[iIdx] = StatusDeleted;
				destElement.CompareDelResult++;
			}

			destElement.Table.Rows.Add(newRow);

			// Copies the cell metadata that belongs to row1 and points it at the new row.
			destElement.Cells
						.AddRange(src.Cells
									.Where(x => x.DataRow == row1)
									.Select(x => new CellInfo(x.Column, newRow, x.IsReadOnly, x.Type, null)));
		}

		/// <summary>
		/// Joins the key column texts with NUL, e.g. keys "A" and "B" give "A\0B", and returns
		/// true. If any key field ends with the marker, it joins all non-skipped columns instead
		/// and returns false.
		/// </summary>
		private bool GetKey(DataRow row, List<int> keys, List<int> data, out string key)
		{
			key = string.Join("\0", keys.Select(x => row[x].ToString()));

			if (key.IndexOf(_ExceptionFieldName + "\0", StringComparison.InvariantCultureIgnoreCase) < 0 &&
				!key.EndsWith(_ExceptionFieldName, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			key = string.Join("\0", data.Select(x => row[x].ToString()));
			return false;
		}

		/// <summary>
		/// Names missing from the table are dropped. An empty result becomes column 0, so with no
		/// resolvable skip names, column 0 counts as skipped.
		/// </summary>
		private List<int> TranslateNameToIndex(List<string> ltNames, DataTable table)
		{
			List<int> result = new List<int>();
			foreach (var item in ltNames)
			{
				if (table.Columns.Contains(item))
				{
					result.Add(table.Columns.IndexOf(item));
				}
			}

			if (result.Count == 0)
			{
				result.Add(0);
			}
			return result;
		}
		/// <summary>
		/// Indexes the second table's rows by key. A repeated key throws, with the message naming
		/// the indexed file. Marker-key rows go to a list matched later by content.
		/// </summary>
		private void CreateIdx(MainElementData el, List<int> keys, List<int> data, out Dictionary<string, DataRow> indexRows, out List<Tuple<string, DataRow>> exceptionRows)
		{
			indexRows = new Dictionary<string, DataRow>();
			exceptionRows = new List<Tuple<string, DataRow>>();
			for (int iIdx = 0; iIdx < el.Table.Rows.Count; iIdx++)
			{
				DataRow row = el.Table.Rows[iIdx];

				string strKey = string.Empty;
				if (GetKey(row, keys, data, out strKey))
				{
					if (indexRows.ContainsKey(strKey))
					{
						throw new Exception(GetKeyMessage(row, el, baseFile: false));
					}

					indexRows.Add(strKey, row);
				}
				else
				{
					exceptionRows.Add(new Tuple<string, DataRow>(strKey, row));
				}
			}
		}
		/// <summary>
		/// Walks el1's rows, pairs each with a row of el2 and writes output rows according to
		/// flags; flagAsNew is the status given to unpaired rows.
		/// </summary>
		private void Compare(MainElementData el1, MainElementData el2, Dictionary<DataRow, DataRow> usedRows
													, ProcessingFlags flags, ProcessingFlags flagAsNew = ProcessingFlags.New)
		{
			if (el1 == null) throw new Exception("Brak podstawowego elementu do porównania.");
			if (!el1.HasDataTable()) return;

			// With no second table, no row of el1 can pair, so every row counts as unpaired.
			bool secondFile = (el2 != null && el2.HasDataTable());
			if (secondFile)
			{
				// Tables must match column for column in count, name and data type, because rows
				// are compared by column index.
				if (el1.Table.Columns.Count != el2.Table.Columns.Count)
				{
					throw new Exception($"Brak możliwości porównania danych. Tabele '{el1.Name}' mają różną strukturę.");
				}

				for (int i = 0; i < el1.Table.Columns.Count; i++)
				{
					DataColumn c1 = el1.Table.Columns[i];
					DataColumn c2 = el2.Table.Columns[i];
					if (!string.Equals(c1.ColumnName, c2.ColumnName) || c1.DataType != c2.DataType)
					{
						throw new Exception($"Brak możliwości porównania danych. Tabele '{el1.Name}' mają różną strukturę.");
					}
				}
			}

			var laKey = TranslateNameToIndex(el1.ComparisonParameters.KeyElements, el1.Table);
			var laSkipped = TranslateNameToIndex(el1.ComparisonParameters.SkipedElements, el1.Table);
			var listOfModifiableData = new List<int>();
			var listOfIgnorableData = new List<int>();

			// Modifiable columns (neither key nor skipped) decide whether a paired row changed;
			// ignorable columns (not skipped) build the fallback key for marker rows.
			for (int i = 0; i < el1.Table.Columns.Count; i++)
			{
				if (!laKey.Contains(i) && !laSkipped.Contains(i))
				{
					listOfModifiableData.Add(i);
				}

				if (!laSkipped.Contains(i))
				{
					listOfIgnorableData.Add(i);
				}
			}

			Dictionary<string, DataRow> indexRows2 = null;
			List<Tuple<string, DataRow>> exceptionRows2 = null;
			if (secondFile)
			{
				CreateIdx(el2, laKey, listOfIgnorableData, out indexRows2, out exceptionRows2);
			}

			foreach (DataRow row1 in el1.Table.Rows)
			{
				// Rows paired in an earlier call are skipped but still advance progress.
				if (!usedRows.ContainsKey(row1))
				{
					DataRow row2 = null;
					string key = string.Empty;

					bool strangeKey = !GetKey(row1, laKey, listOfIgnorableData, out key);
					if (secondFile)
					{
						if (!strangeKey)
						{
							if (indexRows2.ContainsKey(key))
							{
								row2 = indexRows2[key];
							}
						}
						else
						{
							// A marker-key row pairs with the first unused second-file row whose
							// content key matches ignoring case. Removing that row stops it from
							// pairing twice.
							var lstItem = exceptionRows2.Where(x => !usedRows.ContainsKey(x.Item2) && String.Equals(x.Item1, key, StringComparison.InvariantCultureIgnoreCase))
														.FirstOrDefault();
							if (lstItem != null)
							{
								row2 = lstItem.Item2;
								exceptionRows2.Remove(lstItem);
							}
						}
					}

					if (row2 == null)
					{
						if (flags.HasFlag(ProcessingFlags.New))
						{
							AddRow(row1, key, null, el1, flagAsNew);
						}
					}
					else
					{
						if (flags.HasFlag(ProcessingFlags.AllFromSource) || flags.HasFlag(ProcessingFlags.Modified))
						{
							// Marker-key pairs already match on all non-skipped columns, so they
							// count as unchanged. For normal keys, the row counts as unchanged
							// only when every modifiable column is equal.
							if (strangeKey || listOfModifiableData.All(x => object.Equals(row1[x], row2[x])))
							{
                                if (flags.HasFlag(ProcessingFlags.AllFromSource))
                                {
                                    AddRow(row1, key, null, el1, ProcessingFlags.AllFromSource);
                                }
							}
							else if (flags.HasFlag(ProcessingFlags.Modified))
							{
								AddRow(row1, key, row2, el1, ProcessingFlags.Modified);
							}
						}
					}

					if (row2 != null)
					{
						// A row of the other file paired already means this file repeats the key.
						if (usedRows.ContainsKey(row2))
							throw new Exception(GetKeyMessage(row1, el1, baseFile: true));

						// Stored in both directions so the second pass, which walks the second
						// file, skips both rows.
						usedRows.Add(row1, row2);
						usedRows.Add(row2, row1);
					}
				}
				// Paired rows count too, so the progress reaches its total.
				SetProgress();
			}
		}
		/// <summary>
		/// Exceptions, including duplicate-key errors, end the comparison and go to
		/// HandleException.
		/// </summary>
		private void Compare(List<MainElementData> ltBase, List<MainElementData> ltOther)
		{
			try
			{
				LoadingData = true;

				if (SetProgress(ltBase, ltOther) == 0) return;

				Dictionary<DataRow, DataRow> usedRows = new Dictionary<DataRow, DataRow>();
				matchBaseToSelected = true;
				foreach (var item1 in ltBase)
				{
					// Primary rows get New and Modified handling; unchanged rows are added only if
					// the element's comparison parameters ask for them.
					ProcessingFlags allFlags = ProcessingFlags.New | ProcessingFlags.Modified;
					if (item1.ComparisonParameters.ShowUnmodifiedElements.Value)
					{
						allFlags |= ProcessingFlags.AllFromSource;
					}

					MainElementData item2 = ltOther.Where(x => String.Equals(item1.Name, x.Name)).FirstOrDefault();
					Compare(item1, item2, usedRows, allFlags, ProcessingFlags.New);
				}

				matchBaseToSelected = false;
				foreach (var item2 in ltOther)
				{
					MainElementData item1 = ltBase.Where(x => String.Equals(item2.Name, x.Name)).FirstOrDefault();
					// Only unpaired second-file rows are output in this pass, marked as deleted.
					Compare(item2, item1, usedRows, ProcessingFlags.New, ProcessingFlags.Deleted);
				}

				IsDataLoaded = (CompareResult > 0);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}
		/// <summary>
		/// Runs on the captured synchronization context once the task ends, whether or not Compare
		/// threw.
		/// </summary>
		private void CompareFinshed(Task t)
		{
			LoadingData = false;
			IsDataLoaded = true;
		}

		/// <summary>
		/// Must be called on a thread with a SynchronizationContext, because
		/// TaskScheduler.FromCurrentSynchronizationContext throws without one. The continuation is
		/// attached before Start so it cannot miss the task's end.
		/// </summary>
		public Task CompareAsync(JPK_V7XmlViewModel vmPrimary, JPK_V7XmlViewModel vmSecond)
		{
			xmlDoc = vmPrimary.XmlDoc;
			xsdFilePath = vmPrimary.xsdFilePath;
			xmlFilePath = "Porównanie '" + Path.GetFileName(vmPrimary.xmlFilePath) + "' z '" + Path.GetFileName(vmSecond.xmlFilePath) + "'";
			LoadingData = true;
			IsDataLoaded = false;

			var t = new Task(() => { Compare(vmPrimary.MainElements, vmSecond.MainElements); });
			t.ContinueWith(CompareFinshed, TaskScheduler.FromCurrentSynchronizationContext());
			t.Start();
			return t;
		}

		public ICommand CompareFilterCommand { get; private set; }
        public ICommand PreviousDiffCommand { get; private set; }
        public ICommand NextDiffCommand { get; private set; }

		/// <summary>
		/// The three commands are enabled only after loading ends with data loaded.
		/// </summary>
		private void CreateCommands()
		{
			CompareFilterCommand = new DelegateCommand(CompareFilterCommandExecuted, CanExecuteCompareFilterCommand);
            PreviousDiffCommand = new DelegateCommand(PreviousDiffCommandExecuted, CanExecutePreviousDiffCommand);
            NextDiffCommand = new DelegateCommand(NextDiffCommandExecuted, CanExecuteNextDiffCommand);
		}
		private void CompareFilterCommandExecuted()
		{
			try
			{
				FilterComparedData?.Invoke(this);
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}
		private bool CanExecuteCompareFilterCommand()
		{
			return !LoadingData && IsDataLoaded;
		}
        private void PreviousDiffCommandExecuted()
        {
            try
            {
                NavigateComparedData?.Invoke(false);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private bool CanExecutePreviousDiffCommand()
        {
            return !LoadingData && IsDataLoaded;
        }

        private void NextDiffCommandExecuted()
        {
            try
            {
                NavigateComparedData?.Invoke(true);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private bool CanExecuteNextDiffCommand()
        {
            return !LoadingData && IsDataLoaded;
        }
    }

	/// <summary>
	/// Output element for one table name. It holds counters per status and ModifiedCells, which
	/// maps a row key to (column index, second file's value) pairs.
	/// </summary>
	internal class MainElementDataForCompare : MainElementData
	{
		public int CompareResult => CompareModResult + CompareNewResult + CompareDelResult;
		public int CompareModResult { get; set; }
		public int CompareNewResult { get; set; }
		public int CompareDelResult { get; set; }

		public Dictionary<string, List<Tuple<int, string>>> ModifiedCells { get; } = new Dictionary<string, List<Tuple<int, string>>>();

		/// <summary>
		/// Copies the source's view and comparison settings and builds an empty table with the same
		/// columns plus the string status column.
		/// </summary>
		public MainElementDataForCompare(MainElementData src) : base(src.InstElem, typeof(double))
		{
			CompareModResult = 0;
			CompareNewResult = 0;
			CompareDelResult = 0;

			XPath = src.XPath;
			ViewPresentationParams = src.ViewPresentationParams;
			ViewParams = src.ViewParams;
			ComparisonParameters = src.ComparisonParameters;
			Index = src.Index;
			Multiplied = src.Multiplied;

			Table = new DataTable(src.Table.TableName);
			foreach (DataColumn item in src.Table.Columns)
			{
				Table.Columns.Add(new DataColumn(item.ColumnName, item.DataType) { Caption = item.Caption });
			}
			Table.Columns.Add(new DataColumn(JPK_V7CmpViewModel.StatusColumnName, typeof(string)) { Caption = JPK_V7CmpViewModel.StatusColumnName});
		}
	}
}
