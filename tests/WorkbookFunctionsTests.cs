using System.Linq;
using DevExpress.Spreadsheet;
using Sage.PL.JPK_V7.Viewer.Services;
using Xunit;

namespace Sage.PL.JPK_V7.Tests
{
    public class WorkbookFunctionsTests : Viewer
    {
        [Fact]
        public void TotalCellSumsTheNamedColumnUntilUninitialized()
        {
            var vm = Open(JpkFile(Sale(1, "5213003700", "FV/1", "100.50", "23.12") + Sale(2, "brak", "FV/2", "200", "46")));
            var workbook = new Workbook();
            // As JPK_V7BaseControl writes a total, before the functions are registered.
            var total = workbook.Worksheets.Add("Sprzedaż").Cells[4, 6];
            total.Formula = "=SprzedazWiersz(\"K_20\")";

            // As JPK_V7XmlControl: created with its workbook, then filled with the loaded tables.
            JPK_V7WorkbookFunctionsService.Create(workbook);
            JPK_V7WorkbookFunctionsService.Initialize(vm.MainElements.Select(x => x.Table));
            Assert.Equal(69.12, total.Value.NumericValue, 6);

            JPK_V7WorkbookFunctionsService.Uninitialize();
            Assert.True(total.Value.IsEmpty);
        }
    }
}
