using System.Linq;
using DevExpress.Spreadsheet;
using Sage.PL.JPK_V7.Viewer.Services;
using Xunit;

namespace Sage.PL.JPK_V7.Tests
{
    public class WorkbookFunctionsTests : Viewer
    {
        [Fact]
        public void TableFunctionSumsTheNamedColumnUntilUninitialized()
        {
            var vm = Open(JpkFile(Sale(1, "5213003700", "FV/1", "100.50", "23.12") + Sale(2, "brak", "FV/2", "200", "46")));
            var workbook = new Workbook();

            // As JPK_V7XmlControl: created with its workbook, then filled with the loaded tables.
            JPK_V7WorkbookFunctionsService.Create(workbook);
            JPK_V7WorkbookFunctionsService.Initialize(vm.MainElements.Select(x => x.Table));
            var sum = workbook.CustomFunctions["SprzedazWiersz"].Evaluate(new ParameterValue[] { "K_20" }, new EvaluationContext());
            JPK_V7WorkbookFunctionsService.Uninitialize();

            Assert.Equal(69.12, sum.NumericValue, 6);
            Assert.False(workbook.CustomFunctions.Contains("SprzedazWiersz"));
        }
    }
}
