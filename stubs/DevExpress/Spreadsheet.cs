// Stand-in for DevExpress.Spreadsheet: a small in-memory document model with no WPF type; of formulas it calculates only a call of a custom function.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// An in-memory imitation of the spreadsheet model. Cells live in a per-sheet dictionary keyed
    /// by row and column and are created when first indexed. Tables, filters and sorts work
    /// directly on that dictionary and on a set of hidden rows. Nothing is rendered, and cell text
    /// is plain value text, where DevExpress applies number formats.
    /// </summary>
    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }
        StyleCollection Styles { get; }
        CustomFunctionCollection CustomFunctions { get; }
    }

    public class Workbook : IWorkbook
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
            foreach (var name in new[] { "Normal", "Good", "Bad", "Neutral" })
                Styles.Add(new Style(name));
            // The built-in table style names: Light1-21, Medium1-28, Dark1-11.
            foreach (var kind in new[] { Tuple.Create("Light", 21), Tuple.Create("Medium", 28), Tuple.Create("Dark", 11) })
                for (int i = 1; i <= kind.Item2; i++)
                    Styles.Add(new Style("TableStyle" + kind.Item1 + i));
        }

        public WorksheetCollection Worksheets { get; }
        public StyleCollection Styles { get; } = new StyleCollection();
        public CustomFunctionCollection CustomFunctions { get; } = new CustomFunctionCollection();

        // Lets the control raise its SelectionChanged without the model knowing WPF.
        internal event EventHandler SelectionChanged;
        internal void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public class WorksheetCollection : Collection<Worksheet>
    {
        readonly Workbook book;
        Worksheet active;

        internal WorksheetCollection(Workbook book) { this.book = book; }

        public Worksheet this[string name] => this.First(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(book, name);
            Add(sheet);
            return sheet;
        }

        // The first sheet is active until another one is chosen.
        public Worksheet ActiveWorksheet
        {
            get => Contains(active) ? active : this.FirstOrDefault();
            set { active = value; book.OnSelectionChanged(); }
        }
    }

    public interface IRangeProvider
    {
        Range FromLTRB(int leftColumnIndex, int topRowIndex, int rightColumnIndex, int bottomRowIndex);
        Range Parse(string reference);
    }

    public class Worksheet : IRangeProvider
    {
        readonly Workbook book;
        Range selection, selectedCell;

        internal Worksheet(Workbook book, string name)
        {
            this.book = book;
            Name = name;
            Cells = new CellCollection(this);
        }

        public IWorkbook Workbook => book;
        public string Name { get; set; }
        public object Tag { get; set; }
        public int Index => book.Worksheets.IndexOf(this);
        public CellCollection Cells { get; }
        public IRangeProvider Range => this;
        public TableCollection Tables { get; } = new TableCollection();
        public CommentCollection Comments { get; } = new CommentCollection();
        // Rows hidden by an auto-filter.
        public HashSet<int> HiddenRows { get; } = new HashSet<int>();
        public RowCollection Rows => new RowCollection(this);
        // The top-left cell shown, kept since nothing renders the sheet.
        public int ScrollRow { get; private set; }
        public int ScrollColumn { get; private set; }

        public Range Selection
        {
            get => selection;
            set { selection = value; selectedCell = new Range(this, value.LeftColumnIndex, value.TopRowIndex, value.LeftColumnIndex, value.TopRowIndex); book.OnSelectionChanged(); }
        }

        public Range SelectedCell
        {
            get => selectedCell;
            set { selection = selectedCell = value; book.OnSelectionChanged(); }
        }

        public void ScrollTo(Range range)
        {
            ScrollRow = range.TopRowIndex;
            ScrollColumn = range.LeftColumnIndex;
        }

        public void ScrollToRow(int rowIndex) => ScrollRow = rowIndex;

        // From A1 to the last row and column holding data.
        public Range GetDataRange()
        {
            var cells = Cells.map.Values.Where(x => x.HasData).ToList();
            return new Range(this, 0, 0, cells.Select(x => x.ColumnIndex).DefaultIfEmpty().Max(), cells.Select(x => x.RowIndex).DefaultIfEmpty().Max());
        }

        Range IRangeProvider.FromLTRB(int left, int top, int right, int bottom) => new Range(this, left, top, right, bottom);

        Range IRangeProvider.Parse(string reference)
        {
            var a = reference.Split(':').Select(ParseCell).ToList();
            return new Range(this, a[0].Item1, a[0].Item2, a.Last().Item1, a.Last().Item2);
        }

        // "B3" -> (column 1, row 2).
        static Tuple<int, int> ParseCell(string reference)
        {
            // Only a bare reference such as "B3" is read here. "$B$3" or "Sheet1!B3" makes
            // int.Parse throw, because the letter loop stops at once and leaves the whole string
            // to parse. DevExpress accepts absolute and sheet-qualified references.
            int i = 0, column = 0;
            for (; char.IsLetter(reference[i]); i++)
                column = column * 26 + char.ToUpperInvariant(reference[i]) - 'A' + 1;
            return Tuple.Create(column - 1, int.Parse(reference.Substring(i)) - 1);
        }
    }

    public class RowCollection
    {
        readonly Worksheet sheet;

        internal RowCollection(Worksheet sheet) { this.sheet = sheet; }

        public Row this[int index] => new Row { Visible = !sheet.HiddenRows.Contains(index) };
    }

    public class Row
    {
        public bool Visible { get; internal set; }
    }

    public class CellCollection
    {
        readonly Worksheet sheet;
        internal readonly Dictionary<(int, int), Cell> map = new Dictionary<(int, int), Cell>();

        internal CellCollection(Worksheet sheet) { this.sheet = sheet; }

        // Every cell can be reached; it is only stored once touched.
        public Cell this[int rowIndex, int columnIndex] => Find(rowIndex, columnIndex) ?? (map[(rowIndex, columnIndex)] = new Cell(sheet, rowIndex, columnIndex));

        internal Cell Find(int row, int column) => map.TryGetValue((row, column), out var cell) ? cell : null;
        internal string Text(int row, int column) => Find(row, column)?.DisplayText ?? string.Empty;
    }

    public class Range
    {
        internal Range(Worksheet sheet, int left, int top, int right, int bottom)
        {
            Worksheet = sheet;
            LeftColumnIndex = left;
            TopRowIndex = top;
            RightColumnIndex = right;
            BottomRowIndex = bottom;
        }

        public Worksheet Worksheet { get; }
        // Settable inside so that sorting can move cells between rows.
        public int LeftColumnIndex { get; internal set; }
        public int TopRowIndex { get; internal set; }
        public int RightColumnIndex { get; internal set; }
        public int BottomRowIndex { get; internal set; }

        // The cells holding a value or formula, row then column.
        public IEnumerable<Cell> ExistingCells
        {
            get
            {
                for (int r = TopRowIndex; r <= BottomRowIndex; r++)
                    for (int c = LeftColumnIndex; c <= RightColumnIndex; c++)
                    {
                        var cell = Worksheet.Cells.Find(r, c);
                        if (cell != null && cell.HasData)
                            yield return cell;
                    }
            }
        }

        public Style Style
        {
            get => Worksheet.Cells[TopRowIndex, LeftColumnIndex].style ?? Worksheet.Workbook.Styles["Normal"];
            set
            {
                for (int r = TopRowIndex; r <= BottomRowIndex; r++)
                    for (int c = LeftColumnIndex; c <= RightColumnIndex; c++)
                        Worksheet.Cells[r, c].style = value;
            }
        }

        public bool IsIntersecting(Range other) => other.Worksheet == Worksheet
            && LeftColumnIndex <= other.RightColumnIndex && other.LeftColumnIndex <= RightColumnIndex
            && TopRowIndex <= other.BottomRowIndex && other.TopRowIndex <= BottomRowIndex;

        public string GetReferenceA1()
        {
            string first = Column(LeftColumnIndex) + (TopRowIndex + 1);
            return LeftColumnIndex == RightColumnIndex && TopRowIndex == BottomRowIndex ? first : first + ":" + Column(RightColumnIndex) + (BottomRowIndex + 1);
        }

        static string Column(int index) => (index >= 26 ? Column(index / 26 - 1) : "") + (char)('A' + index % 26);
    }

    public class Cell : Range
    {
        CellValue value = CellValue.Empty;
        internal Style style;

        internal Cell(Worksheet sheet, int row, int column) : base(sheet, column, row, column, row) { }

        public int RowIndex => TopRowIndex;
        public int ColumnIndex => LeftColumnIndex;
        public CellValue Value { get => Calculate() ?? value; set => this.value = value ?? CellValue.Empty; }
        public string Formula { get; set; }
        public string DisplayText => Value.ToString();
        public Alignment Alignment { get; } = new Alignment();
        internal bool HasData => !value.IsEmpty || Formula != null;

        public void SetValue(object value) => Value = CellValue.FromObject(value);

        // Only =Name("text", 1.5) with Name one of the workbook's custom functions, calculated when
        // read, so that a function added after the formula counts; null for any other formula.
        CellValue Calculate()
        {
            int open = Formula?.IndexOf('(') ?? -1;
            var functions = Worksheet.Workbook.CustomFunctions;
            string name = open > 0 ? Formula.Substring(1, open - 1) : null;
            if (name == null || !Formula.StartsWith("=") || !Formula.EndsWith(")") || !functions.Contains(name))
                return null;
            var parameters = Formula.Substring(open + 1, Formula.Length - open - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim())
                .Select(x => x.StartsWith("\"") ? x.Trim('"') : (ParameterValue)double.Parse(x, CultureInfo.InvariantCulture)).ToList();
            return functions[name].Evaluate(parameters, new EvaluationContext());
        }
    }

    public class CellValue
    {
        // null, a double or a string.
        internal readonly object value;

        internal CellValue(object value) { this.value = value; }

        public static readonly CellValue Empty = new CellValue(null);

        public static CellValue FromObject(object value)
        {
            if (value == null || value is DBNull)
                return Empty;
            // Only type codes SByte to Decimal become numbers. A bool or DateTime falls through to
            // its ToString text, for example "True". DevExpress keeps these as boolean and
            // date-time cell values.
            var code = Convert.GetTypeCode(value);
            return new CellValue(code >= TypeCode.SByte && code <= TypeCode.Decimal ? Convert.ToDouble(value) : (object)value.ToString());
        }

        public bool IsEmpty => value == null;
        public bool IsNumeric => value is double;
        public string TextValue => value as string;
        public double NumericValue => value is double d ? d : 0;

        // The display text; numbers in the current culture.
        public override string ToString() => Convert.ToString(value);
    }

    public class Style
    {
        internal Style(string name) { Name = name; }
        public string Name { get; }
    }

    public class StyleCollection : KeyedCollection<string, Style>
    {
        protected override string GetKeyForItem(Style item) => item.Name;
    }

    public enum SpreadsheetHorizontalAlignment { General, Left, Center, Right }

    public class Alignment
    {
        public SpreadsheetHorizontalAlignment Horizontal { get; set; }
    }

    public class Comment
    {
        internal Comment(Cell cell, string text)
        {
            Cell = cell;
            Text = text;
        }

        internal Cell Cell { get; }
        public string Reference => Cell.GetReferenceA1();
        public string Text { get; }
    }

    // Listed row then column, also after a sort has moved the cells.
    public class CommentCollection : IEnumerable<Comment>
    {
        readonly List<Comment> list = new List<Comment>();

        // A comment belongs to the range's top-left cell; the author is not kept.
        public Comment Add(Range range, string author, string text)
        {
            var comment = new Comment(range.Worksheet.Cells[range.TopRowIndex, range.LeftColumnIndex], text);
            list.Add(comment);
            return comment;
        }

        public void Remove(Range range) => list.RemoveAll(x => x.Cell.IsIntersecting(range));

        public IEnumerator<Comment> GetEnumerator() => list.OrderBy(x => x.Cell.RowIndex).ThenBy(x => x.Cell.ColumnIndex).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableCollection : Collection<Table>
    {
        public Table Add(Range range, bool hasHeaders)
        {
            var table = new Table(range, hasHeaders, "Table" + (Count + 1));
            Add(table);
            return table;
        }
    }

    public class Table
    {
        readonly int headerRows;

        internal Table(Range range, bool hasHeaders, string name)
        {
            Range = range;
            Name = name;
            ShowHeaders = hasHeaders;
            headerRows = hasHeaders ? 1 : 0;
            // Columns are named by their header cells, as they read when the table is made.
            for (int i = 0; i <= range.RightColumnIndex - range.LeftColumnIndex; i++)
                Columns.Add(new TableColumn(this, i, hasHeaders ? range.Worksheet.Cells.Text(range.TopRowIndex, range.LeftColumnIndex + i) : "Column" + (i + 1)));
            AutoFilter = new TableAutoFilter(this);
        }

        public string Name { get; set; }
        public Range Range { get; }
        // The rows under the header row.
        public Range DataRange => Range.Worksheet.Range.FromLTRB(Range.LeftColumnIndex, Range.TopRowIndex + headerRows, Range.RightColumnIndex, Range.BottomRowIndex);
        public bool ShowHeaders { get; set; }
        public Collection<TableColumn> Columns { get; } = new Collection<TableColumn>();
        public TableAutoFilter AutoFilter { get; }
        public Style Style { get; set; }
        public bool ShowTableStyleRowStripes { get; set; }
        public bool ShowTableStyleFirstColumn { get; set; }
    }

    public class TableColumn
    {
        readonly Table table;

        internal TableColumn(Table table, int index, string name)
        {
            this.table = table;
            Index = index;
            Name = name;
        }

        public string Name { get; }
        public int Index { get; }

        public Range DataRange
        {
            get
            {
                var data = table.DataRange;
                int column = data.LeftColumnIndex + Index;
                return data.Worksheet.Range.FromLTRB(column, data.TopRowIndex, column, data.BottomRowIndex);
            }
        }
    }

    public class TableAutoFilter
    {
        readonly Table table;

        internal TableAutoFilter(Table table)
        {
            this.table = table;
            foreach (var column in table.Columns)
                Columns.Add(new AutoFilterColumn(this, column.Index));
            SortState = new SortState(table);
        }

        public Collection<AutoFilterColumn> Columns { get; } = new Collection<AutoFilterColumn>();
        public SortState SortState { get; }

        // Hides the data rows that some column's criteria do not list, shows the others.
        internal void Apply()
        {
            var data = table.DataRange;
            var sheet = data.Worksheet;
            for (int r = data.TopRowIndex; r <= data.BottomRowIndex; r++)
            {
                if (Columns.All(x => x.values == null || x.values.Contains(sheet.Cells.Text(r, data.LeftColumnIndex + x.index))))
                    sheet.HiddenRows.Remove(r);
                else
                    sheet.HiddenRows.Add(r);
            }
        }
    }

    public class AutoFilterColumn
    {
        readonly TableAutoFilter filter;
        internal readonly int index;
        internal HashSet<string> values;

        internal AutoFilterColumn(TableAutoFilter filter, int index)
        {
            this.filter = filter;
            this.index = index;
        }

        public bool HiddenButton { get; set; }

        public void Clear()
        {
            values = null;
            filter.Apply();
        }

        // Keeps the rows whose cell text is one of the values.
        public void ApplyFilterCriteria(FilterValue criteria)
        {
            values = new HashSet<string>(criteria.values.Select(x => x.ToString()));
            filter.Apply();
        }
    }

    public class FilterValue
    {
        internal CellValue[] values;

        public static implicit operator FilterValue(CellValue[] values) => new FilterValue { values = values };
    }

    public class SortState
    {
        readonly Table table;

        internal SortState(Table table) { this.table = table; }

        // Reorders the data rows by the column at that offset from the table's left edge; the
        // cells (with their styles and comments) move with their rows.
        public void Sort(int columnIndex, bool descending)
        {
            var data = table.DataRange;
            var cells = data.Worksheet.Cells;
            Func<int, CellValue> key = r => cells.Find(r, data.LeftColumnIndex + columnIndex)?.Value ?? CellValue.Empty;
            var comparer = Comparer<CellValue>.Create((a, b) => a.IsNumeric && b.IsNumeric ? a.NumericValue.CompareTo(b.NumericValue) : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));
            var rows = Enumerable.Range(data.TopRowIndex, data.BottomRowIndex - data.TopRowIndex + 1);
            var newRow = (descending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer))
                .Select((r, i) => Tuple.Create(r, data.TopRowIndex + i)).ToDictionary(x => x.Item1, x => x.Item2);
            var moved = cells.map.Values.Where(x => x.IsIntersecting(data)).ToList();
            foreach (var cell in moved)
                cells.map.Remove((cell.RowIndex, cell.ColumnIndex));
            foreach (var cell in moved)
            {
                cell.TopRowIndex = cell.BottomRowIndex = newRow[cell.RowIndex];
                cells.map[(cell.RowIndex, cell.ColumnIndex)] = cell;
            }
            table.AutoFilter.Apply();
        }
    }

    public class CustomFunctionCollection : KeyedCollection<string, ICustomFunction>
    {
        public CustomFunctionCollection() : base(StringComparer.OrdinalIgnoreCase) { }
        protected override string GetKeyForItem(ICustomFunction item) => item.Name;
    }

    public interface ICustomFunction
    {
        string Name { get; }
        ParameterValue Evaluate(IList<ParameterValue> parameters, EvaluationContext context);
    }

    public class ParameterValue : CellValue
    {
        ParameterValue(object value) : base(value) { }

        public static implicit operator ParameterValue(double value) => new ParameterValue(value);
        public static implicit operator ParameterValue(string value) => new ParameterValue(value);
    }

    public class EvaluationContext
    {
    }
}
