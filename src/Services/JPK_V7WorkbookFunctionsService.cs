/*
 * Keeps a single workbook and adds to it one custom function per element table, remembering the
 * names so that Uninitialize can remove them all. Create must be called before Initialize, and
 * because the state is static, only one workbook is served at a time.
 */
using DevExpress.Spreadsheet;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    /// <summary>
    /// Workbook functions named after the element tables: =Table("Column") sums that column.
    /// </summary>
    public static class JPK_V7WorkbookFunctionsService
    {
        private static IWorkbook workbook;
        /// <summary>
        /// The names of the functions currently added; only Uninitialize clears it.
        /// </summary>
        private static readonly List<string> names = new List<string>();

        public static void Create(IWorkbook workbook)
        {
            JPK_V7WorkbookFunctionsService.workbook = workbook;
        }

        // Elements without a table get no function.
        public static void Initialize(IEnumerable<DataTable> tables)
        {
            foreach (var table in tables.Where(x => x != null))
            {
                workbook.CustomFunctions.Add(new TableSumFunction(table));
                names.Add(table.TableName);
            }
        }

        public static void Uninitialize()
        {
            foreach (var name in names)
                workbook.CustomFunctions.Remove(name);
            names.Clear();
        }

        private class TableSumFunction : ICustomFunction
        {
            private readonly DataTable table;

            public TableSumFunction(DataTable table)
            {
                this.table = table;
            }

            public string Name => table.TableName;

            // Empty cells hold DBNull and are left out.
            public ParameterValue Evaluate(IList<ParameterValue> parameters, EvaluationContext context)
            {
                // The argument is a column name: =Sales("Net") reads the Net column of every row
                // and adds up the doubles, and a column name the table lacks throws.
                return table.Rows.Cast<DataRow>().Select(x => x[parameters[0].TextValue]).OfType<double>().Sum();
            }
        }
    }
}
