/*
 * Checks XSD validation of a loaded JPK_V7 file. Validate runs the view model's command and waits
 * for its XmlValidated event. The tests then check the results, how each error leads back to its
 * sales row, and the cap on reported errors.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Sage.PL.JPK_SF.Interfaces.DTO;
using Sage.PL.JPK_V7.Viewer.ViewModel;
using Xunit;

namespace Sage.PL.JPK_V7.Tests
{
    public class ValidationTests : Viewer
    {
        private static XmlValidationResults Validate(JPK_V7XmlViewModel vm)
        {
            XmlValidationResults results = null;
            var done = new ManualResetEventSlim();
            // Subscribing before Execute keeps a fast result from being lost. The event's argument
            // is itself the result list.
            vm.XmlValidated += (s, e) => { results = e; done.Set(); };
            Assert.True(vm.ValidateWithXsdCommand.CanExecute(null));
            vm.ValidateWithXsdCommand.Execute(null);
            // Fails the test if validation does not finish within 20 seconds.
            Assert.True(done.Wait(20000));
            return results;
        }

        [Fact]
        public void ValidFileGivesNoResult()
        {
            // Covers a "brak" contractor and a decimal K_19 value, both of which must pass the
            // schema.
            var vm = Open(JpkFile(Sale(1, "5213003700", "FV/1", "100") + Sale(2, "brak", "FV/2", "50.25")));

            Assert.Empty(Validate(vm));
        }

        [Fact]
        public void ErrorsPointAtTheRowOfTheFailingElement()
        {
            // The second row has a malformed NIP and lacks the required DataWystawienia.
            string bad = Sale(2, "12345", "FV/2", "50").Replace("<tns:DataWystawienia>2022-01-10</tns:DataWystawienia>", "");
            var vm = Open(JpkFile(Sale(1, "5213003700", "FV/1", "100") + bad + Sale(3, "brak", "FV/3", "10")));

            var results = Validate(vm);

            Assert.Equal(2, results.Count);
            var sales = vm.MainElements.Single(x => x.Name == "SprzedazWiersz");
            Assert.All(results, x => Assert.Same(sales, x.MainElementData));
            Assert.All(results, x => Assert.Equal(System.Xml.Schema.XmlSeverityType.Error, x.ValidationEventResult.Severity));
            // The first result is the malformed number, carrying its element name and raw value.
            Assert.Equal("NrKontrahenta", results[0].XmlElement);
            Assert.Equal("12345", results[0].XmlElementValue);
            Assert.True(results[0].ValidationEventResult.Exception.LineNumber > 0);
            // As JPK_V7XmlControl looks the row up: by the element's name, else by its parent's.
            foreach (var result in results)
            {
                var rows = sales.XRows.Where(x => x.XPath.EndsWith(result.XmlElement)).ToList();
                if (rows.Count == 0)
                    rows = sales.XRows.Where(x => x.XPath.EndsWith(result.XmlParent)).ToList();
                // XPath segments carry a namespace prefix, so the part after the last ':' is the
                // local name with its index. Whichever lookup found it, it must be the second
                // sales row.
                Assert.Equal("SprzedazWiersz[2]", rows.Single().XPath.Split(':').Last());
                Assert.Equal("FV/2", rows.Single().DataRow["DowodSprzedazy"]);
            }
        }

        [Fact]
        public void TooManyErrorsEndWithAWarningAndTheResultsSoFar()
        {
            var rows = new StringBuilder();
            for (int i = 1; i <= 150; i++)
                rows.Append(Sale(i, "1", "FV/" + i, "1"));
            var vm = Open(JpkFile(rows.ToString()));
            UserMessage warning = null;
            vm.UserMessage += (s, e) => warning = e.Message;

            var results = Validate(vm);

            Assert.Equal(MessageType.Warning, warning.Type);
            Assert.StartsWith("Liczba zgłoszonych błędów przekracza 100.", warning.Text);
            // Only 101 results are kept even though every row fails, and the warning reports the
            // cut.
            Assert.Equal(101, results.Count);
        }
    }
}
