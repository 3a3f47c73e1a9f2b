/*
 * Tests the row-by-row comparison of two loaded JPK_V7 files. Each test opens hand-made files
 * through the base class and runs the comparison view model through Compare, which waits for
 * LoadingData to fall back to false. Only after that does the test read the view model's sales
 * table, counters or error message.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Unity;
using Sage.PL.JPK_V7.Viewer.ViewModel;
using Xunit;

namespace Sage.PL.JPK_V7.Tests
{
    public class CompareTests : Viewer
    {
        private const string Nip = "5213003700";

        /// <summary>
        /// Compares as the viewer does once the second file has loaded; returns the error raised, if any.
        /// </summary>
        private Exception Compare(JPK_V7XmlViewModel primary, JPK_V7XmlViewModel second, out JPK_V7CmpViewModel cmp)
        {
            Exception error = null;
            // The out parameter is copied to result because lambdas cannot capture out parameters.
            // Both handlers are attached before CompareAsync, so an early end or error is not
            // missed.
            var result = cmp = Container.Resolve<JPK_V7CmpViewModel>();
            var done = new ManualResetEventSlim();
            cmp.Error += (s, e) => error = e.GetException();
            cmp.PropertyChanged += (s, e) => { if (e.PropertyName == "LoadingData" && !result.LoadingData) done.Set(); };
            cmp.CompareAsync(primary, second);
            // A comparison still loading after 20 seconds fails the test here instead of hanging
            // it.
            Assert.True(done.Wait(20000));
            return error;
        }

        /// <summary>
        /// Joins each sales row's document number with its status mark, so "FV/2" and "!" give
        /// "FV/2!", while an unchanged row stays "FV/1".
        /// </summary>
        private static string[] Statuses(JPK_V7CmpViewModel cmp) =>
            cmp.MainElements.Single(x => x.Name == "SprzedazWiersz").Table.Rows.Cast<DataRow>()
                .Select(x => x["DowodSprzedazy"] + x[JPK_V7CmpViewModel.StatusColumnName].ToString()).ToArray();

        [Fact]
        public void MarksModifiedNewAndDeletedRows()
        {
            var primary = Open(JpkFile(Sale(1, Nip, "FV/1", "100") + Sale(2, Nip, "FV/2", "200") + Sale(3, Nip, "FV/3", "300")));
            var second = Open(JpkFile(Sale(1, Nip, "FV/1", "100") + Sale(2, Nip, "FV/2", "250") + Sale(3, Nip, "FV/4", "400")));

            Assert.Null(Compare(primary, second, out var cmp));

            // Primary rows keep their order. Changed FV/2 takes "!", and FV/3, found only in the
            // primary, takes "+". FV/4, found only in the second file, comes last with "-".
            Assert.Equal(new[] { "FV/1", "FV/2!", "FV/3+", "FV/4-" }, Statuses(cmp));
            Assert.Equal(1, cmp.CompareModResult);
            Assert.Equal(1, cmp.CompareNewResult);
            Assert.Equal(1, cmp.CompareDelResult);
            var sales = (MainElementDataForCompare)cmp.MainElements.Single(x => x.Name == "SprzedazWiersz");
            // The key is Nip and the document number joined by a null character. The tuple holds
            // column index 5 and the second file's value.
            Assert.Equal(Tuple.Create(5, "250"), sales.ModifiedCells[Nip + "\0FV/2"].Single());
            Assert.True(cmp.IsDataLoaded);
        }

        [Fact]
        public void PairsRowsWithoutContractorNumberByTheirContent()
        {
            // The Lp column is skipped, so the rows differ only in it; the second "brak" row has no pair.
            var primary = Open(JpkFile(Sale(1, "brak", "FV/9", "10") + Sale(2, "BRAK", "FV/9", "10")));
            var second = Open(JpkFile(Sale(5, "brak", "FV/9", "10")));

            Assert.Null(Compare(primary, second, out var cmp));

            // Both primary rows share FV/9 yet raise no duplicate error, unlike the Nip rows of
            // the next test. The row left without a pair is marked "+".
            Assert.Equal(new[] { "FV/9", "FV/9+" }, Statuses(cmp));
        }

        [Fact]
        public void RefusesRepeatedKeysNamingTheFileThatHasThem()
        {
            var single = Open(JpkFile(Sale(1, Nip, "FV/1", "100")));
            var repeated = Open(JpkFile(Sale(1, Nip, "FV/1", "110") + Sale(2, Nip, "FV/1", "120")));

            // Duplicates in the second file give a message with a prefix naming that file. The
            // reversed call below blames the primary instead.
            Assert.StartsWith($"W pliku wybranym do porównania znaleziono duplikat 'NIP kontrahenta: {Nip}, Dowód sprzedaży: FV/1' dla tabeli 'SprzedazWiersz'.",
                Compare(single, repeated, out _).Message);
            Assert.StartsWith($"Znaleziono duplikat 'NIP kontrahenta: {Nip}, Dowód sprzedaży: FV/1' dla tabeli 'SprzedazWiersz'.",
                Compare(repeated, single, out _).Message);
        }

        [Fact]
        public void RefusesTablesOfDifferentStructure()
        {
            var primary = Open(JpkFile(Sale(1, Nip, "FV/1", "100")));
            var second = Open(JpkFile(Sale(1, Nip, "FV/1", "100")));
            // Dropping K_20 after loading is by itself enough to make the two sales tables differ
            // in structure.
            second.MainElements.Single(x => x.Name == "SprzedazWiersz").Table.Columns.Remove("K_20");

            Assert.Equal("Brak możliwości porównania danych. Tabele 'SprzedazWiersz' mają różną strukturę.", Compare(primary, second, out _).Message);
        }
    }
}
