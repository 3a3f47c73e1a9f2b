/*
 * Base for the viewer tests. Its constructor joins a Unity container the way the program does. Its
 * helpers write hand-made JPK_V7 files to disk and open them in a view model, blocking until
 * loading ends. Tests compose Sale and Purchase rows into JpkFile, then pass the path to Open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Unity;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Module;
using Sage.PL.JPK_V7.Viewer.Services;
using Sage.PL.JPK_V7.Viewer.ViewModel;
using Xunit;

namespace Sage.PL.JPK_V7.Tests
{
    /// <summary>
    /// The container as the program joins it (JPK_V7Module's registrations, without its view), and
    /// hand-made JPK_V7 files.
    /// </summary>
    public abstract class Viewer
    {
        /// <summary>
        /// JpkFile puts M into the root's namespace by default. K is the other choice for its ns
        /// parameter.
        /// </summary>
        public const string M = "http://crd.gov.pl/wzor/2021/12/27/11148/";
        public const string K = "http://crd.gov.pl/wzor/2021/12/27/11149/";

        /// <summary>
        /// Each test gets its own container, since xUnit creates a new class instance per test.
        /// </summary>
        protected readonly UnityContainer Container = new UnityContainer();

        protected Viewer()
        {
            // The endings posted by the view models run on the thread pool.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // Registered first, so JPK_SFModule and anything resolving IUnityContainer later
            // receive this same container.
            Container.RegisterInstance<IUnityContainer>(Container);
            new JPK_SFModule(Container).Initialize();
            // These come after Initialize, so each is the last mapping for its interface, which is
            // the one Unity resolves. ContainerControlledLifetimeManager makes each a single
            // instance shared by all view models of the test.
            Container.RegisterType<IJPK_SFSchemaRepository, JPK_V7SchemaRepository>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IJPK_SFFilesRepository, JPK_V7FilesRepository>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IJPK_SFEditorWorkContext, JPK_V7EditorWorkContext>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICompanyDataRepository, JPK_V7CompanyDataRepository>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Builds one sales row ending in a newline. Lp, number, document and K_19 vary, and K_20
        /// defaults to "23.00". The contractor name is built from the number, and the issue date is
        /// always the same.
        /// </summary>
        protected static string Sale(int lp, string nip, string doc, string k19, string k20 = "23.00") =>
            $"<tns:SprzedazWiersz><tns:LpSprzedazy>{lp}</tns:LpSprzedazy><tns:NrKontrahenta>{nip}</tns:NrKontrahenta>" +
            $"<tns:NazwaKontrahenta>Firma {nip}</tns:NazwaKontrahenta><tns:DowodSprzedazy>{doc}</tns:DowodSprzedazy>" +
            $"<tns:DataWystawienia>2022-01-10</tns:DataWystawienia><tns:K_19>{k19}</tns:K_19><tns:K_20>{k20}</tns:K_20></tns:SprzedazWiersz>\n";

        /// <summary>
        /// The purchase counterpart, with K_42 in place of the sales amounts. The supplier name is
        /// built from lp.
        /// </summary>
        protected static string Purchase(int lp, string nip, string doc, string k42) =>
            $"<tns:ZakupWiersz><tns:LpZakupu>{lp}</tns:LpZakupu><tns:NrDostawcy>{nip}</tns:NrDostawcy>" +
            $"<tns:NazwaDostawcy>Dostawca {lp}</tns:NazwaDostawcy><tns:DowodZakupu>{doc}</tns:DowodZakupu><tns:K_42>{k42}</tns:K_42></tns:ZakupWiersz>\n";

        protected static string JpkFile(string sales, string purchases = "", string ns = M)
        {
            // A Guid name makes every file unique in the temporary folder, so tests never share
            // one.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Header, Podmiot1 and Deklaracja are fixed. The control rows keep counts of 2 and 1
            // whatever rows are passed, so only the sales and purchase rows change between files.
            File.WriteAllText(path, $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<tns:JPK xmlns:tns=""{ns}"">
<tns:Naglowek>
<tns:KodFormularza kodSystemowy=""JPK_V7M (2)"" wersjaSchemy=""1-0E"">JPK_VAT</tns:KodFormularza>
<tns:WariantFormularza>2</tns:WariantFormularza>
<tns:DataWytworzeniaJPK>2022-02-20T10:00:00</tns:DataWytworzeniaJPK>
<tns:CelZlozenia>1</tns:CelZlozenia>
<tns:KodUrzedu>1471</tns:KodUrzedu>
<tns:Rok>2022</tns:Rok>
<tns:Miesiac>1</tns:Miesiac>
</tns:Naglowek>
<tns:Podmiot1 rola=""Podatnik"">
<tns:OsobaNiefizyczna><tns:NIP>5260001246</tns:NIP><tns:PelnaNazwa>Spółka</tns:PelnaNazwa><tns:Email>biuro@example.pl</tns:Email></tns:OsobaNiefizyczna>
</tns:Podmiot1>
<tns:Deklaracja>
<tns:Naglowek><tns:KodFormularzaDekl>VAT-7</tns:KodFormularzaDekl><tns:WariantFormularzaDekl>22</tns:WariantFormularzaDekl></tns:Naglowek>
<tns:PozycjeSzczegolowe><tns:P_19>300</tns:P_19><tns:P_51>69</tns:P_51></tns:PozycjeSzczegolowe>
<tns:Pouczenia>1</tns:Pouczenia>
</tns:Deklaracja>
<tns:Ewidencja>
{sales}<tns:SprzedazCtrl><tns:LiczbaWierszySprzedazy>2</tns:LiczbaWierszySprzedazy><tns:PodatekNalezny>69</tns:PodatekNalezny></tns:SprzedazCtrl>
{purchases}<tns:ZakupCtrl><tns:LiczbaWierszyZakupow>1</tns:LiczbaWierszyZakupow><tns:PodatekNaliczony>0</tns:PodatekNaliczony></tns:ZakupCtrl>
</tns:Ewidencja>
</tns:JPK>
");
            return path;
        }

        /// <summary>
        /// Opens the file as the viewer's OpenCommand does, and waits for the load to end.
        /// </summary>
        protected JPK_V7XmlViewModel Open(string path, JPK_V7XmlViewModel vm = null)
        {
            // A view model that is passed in is reused, letting another file be opened into it.
            vm = vm ?? Container.Resolve<JPK_V7XmlViewModel>();
            var done = new ManualResetEventSlim();
            // Attached before OpenXml so the end of loading is caught. The wait below fails after
            // 20 seconds if loading never ends.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "LoadingData" && !vm.LoadingData) done.Set(); };
            vm.OpenXml(path);
            Assert.True(done.Wait(20000));
            return vm;
        }

        /// <summary>
        /// Single throws unless exactly one main element has that name.
        /// </summary>
        protected static System.Data.DataTable Table(JPK_V7XmlViewModel vm, string name) =>
            vm.MainElements.Single(x => x.Name == name).Table;
    }
}
