/*
 * Base view model for viewing a file. LoadData compiles the schema, reads the config and the file,
 * makes a MainElementData for each config entry the schema has, and leaves filling their rows to
 * the subclass's AddRowsToMainElements. The view listens to PropertyChanged, Error and
 * UserMessage, and redraws when LoadingData drops back to false with IsDataLoaded set. Validation
 * runs through ValidateWithXsdCommandExecuted, which gathers results in xmlValidationResults and
 * hands them on with XmlValidated. Both LoadData and validation must start on a thread that has a
 * synchronization context, because their endings are scheduled there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.ApplicationLayer.Services;
using Sage.PL.JPK_SF.ApplicationLayer.XMLGenerator;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.DTO;
using Sage.PL.JPK_SF.Interfaces.Exceptions;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.Interfaces.Services;

namespace Sage.PL.JPK_SF.ApplicationLayer.ViewModel
{
    /// <summary>
    /// Loads a file into its main elements' tables and checks it against its schema. The work runs
    /// on a worker task; the endings run on the caller's synchronization context.
    /// </summary>
    public abstract class JPK_SF_EditorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The error cap for validation runs; validationErrorsCount is reset to zero before each
        /// run.
        /// </summary>
        protected const int maxValidationErrors = 100;

        protected IJPK_SFUIService uiService;
        protected IJPK_SF_DocumentContext documentContext;
        protected IXmlConfigRepositoryCache configRepositoryCache;
        protected ISchemaSetSource schemaSetSource;
        protected IXmlConfigRedirectionService xmlConfigRedirectionService;
        protected IJPK_SF_ReportConversionService reportConversionService;
        protected IJPK_SFSchemaUseService schemaUseService;
        protected IJPK_SFVersionedSchemaRepository schemaRepository;
        protected JPK_SF_NamespaceConverter namespaceConverter;

        /// <summary>
        /// Loaded with line info, so each element's position in the file can still be read from it.
        /// </summary>
        protected XDocument xmlDoc;
        protected bool hasXmlConfig;
        /// <summary>
        /// Replaced by a new list at the start of every validation, so each run fills its own list.
        /// </summary>
        protected XmlValidationResults xmlValidationResults = new XmlValidationResults();
        protected int validationErrorsCount;

        private bool loadingData;
        private bool isDataLoaded;
        private bool showWaitIndicator;
        private string waitIndicatorText;

        public event PropertyChangedEventHandler PropertyChanged;
        public event ErrorEventHandler Error;
        public event EventHandler<UserMessageEventArgs> UserMessage;
        public event EventHandler<XmlValidationResults> XmlValidated;

        // The editor's own schema repository, files repository, work context and company data are
        // not used by a viewer.
        protected JPK_SF_EditorViewModel(IJPK_SFUIService uiService,
                                         IJPK_SF_DocumentContext documentContext,
                                         IXmlConfigRepositoryCache configRepositoryCache,
                                         ISchemaSetSource schemaSetSource,
                                         IXmlConfigRedirectionService xmlConfigRedirectionService,
                                         IJPK_SFSchemaRepository editorSchemaRepository,
                                         IJPK_SFFilesRepository filesRepository,
                                         IJPK_SFEditorWorkContext workContext,
                                         ICompanyDataRepository companyDataRepository,
                                         IJPK_SF_ReportConversionService reportConversionService,
                                         IJPK_SFSchemaUseService schemaUseService,
                                         IJPK_SFVersionedSchemaRepository schemaRepository,
                                         JPK_SF_NamespaceConverter namespaceConverter)
        {
            this.uiService = uiService;
            this.documentContext = documentContext;
            this.configRepositoryCache = configRepositoryCache;
            this.schemaSetSource = schemaSetSource;
            this.xmlConfigRedirectionService = xmlConfigRedirectionService;
            this.reportConversionService = reportConversionService;
            this.schemaUseService = schemaUseService;
            this.schemaRepository = schemaRepository;
            this.namespaceConverter = namespaceConverter;
        }

        public bool JpkSFTypesConvention { get; set; }
        public bool ReadOnly { get; set; }
        public ICommand ValidateWithXsdCommand { get; protected set; }

        public string xmlFilePath { get; set; }
        public string xsdFilePath { get; set; }
        public XDocument XmlDoc => xmlDoc;
        public List<MainElementData> MainElements { get; } = new List<MainElementData>();

        protected XmlSchemaSet SchemaSet { get; private set; }
        /// <summary>
        /// Binds the prefix tns to the schema root's namespace, so XPath queries against xmlDoc can
        /// name elements as tns:Name.
        /// </summary>
        protected XmlNamespaceManager NamespaceManager { get; private set; }
        protected XmlGenParams XmlGenParams { get; private set; }
        protected IXMLConfigRepository xsdConfigRepository { get; private set; }

        /// <summary>
        /// Each setter raises PropertyChanged even when the value does not change, on whatever
        /// thread sets it.
        /// </summary>
        public bool LoadingData { get => loadingData; set { loadingData = value; FirePropertyChanged(nameof(LoadingData)); } }
        public bool IsDataLoaded { get => isDataLoaded; set { isDataLoaded = value; FirePropertyChanged(nameof(IsDataLoaded)); } }
        public bool ShowWaitIndicator { get => showWaitIndicator; set { showWaitIndicator = value; FirePropertyChanged(nameof(ShowWaitIndicator)); } }
        public string WaitIndicatorText { get => waitIndicatorText; set { waitIndicatorText = value; FirePropertyChanged(nameof(WaitIndicatorText)); } }

        public void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void HandleException(Exception ex)
        {
            Error?.Invoke(this, new ErrorEventArgs(ex));
        }

        public void SendMessageToUser(UserMessage message)
        {
            UserMessage?.Invoke(this, new UserMessageEventArgs(message));
        }

        /// <summary>
        /// With loadData false the paths are only stored, ready for a later load.
        /// </summary>
        public void SetXmlXsdFilePaths(string xmlFile, string xsdFile, bool loadData)
        {
            xmlFilePath = xmlFile;
            xsdFilePath = xsdFile;
            if (loadData)
                LoadData();
        }

        protected abstract void VerifyXmlAndXsdFilesAreSupplied();

        protected abstract void AddRowsToMainElements();

        protected void LoadData()
        {
            // Set before the task starts so the view can show its wait indicator at once; the
            // continuation clears it whether the load failed or not.
            LoadingData = true;
            WaitIndicatorText = "Trwa wczytywanie danych";
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Cleared first, so a load that throws leaves IsDataLoaded false and the view
                    // does not redraw from a half-filled list.
                    IsDataLoaded = false;
                    MainElements.Clear();
                    VerifyXmlAndXsdFilesAreSupplied();

                    SchemaSet = schemaSetSource.GetSchemaSet(xsdFilePath);
                    // The root instance element comes from the compiled schema set, so the schema
                    // must be loaded before any config path can be looked up.
                    InstanceElement root = InstanceElement.Create(SchemaSet);
                    NamespaceManager = new XmlNamespaceManager(new NameTable());
                    NamespaceManager.AddNamespace("tns", root.QualifiedName.Namespace);
                    xsdConfigRepository = configRepositoryCache.GetConfig();
                    XmlGenParams = xsdConfigRepository.XmlGenParams;
                    xmlDoc = XDocument.Load(xmlFilePath, LoadOptions.SetLineInfo);

                    foreach (MainElementConfig config in xsdConfigRepository.MainElements)
                    {
                        // Config entries whose path finds nothing in this schema are skipped, and
                        // each element kept starts with string as its default column type.
                        InstanceElement instElem = root.Find(config.ConfigXPath);
                        if (instElem != null)
                            MainElements.Add(new MainElementData(instElem, typeof(string)) { ConfigXPath = config.ConfigXPath });
                    }
                    // Runs only after every main element is listed; an exception here or above
                    // reaches the Error event through HandleException instead of the caller.
                    AddRowsToMainElements();
                    IsDataLoaded = true;
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }).ContinueWith(t => LoadingData = false, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void LoadConfigsForMainElement(MainElementData element, IXMLConfigRepository config, string subPath)
        {
            // Takes the entry whose ConfigXPath equals subPath; First throws
            // InvalidOperationException when none does. With XmlConfigRedirectionService, subPath
            // is the element's own ConfigXPath, so its own entry is found.
            MainElementConfig elementConfig = config.MainElements.First(x => x.ConfigXPath == subPath);
            element.ViewParams = elementConfig.ViewParams;
            element.ViewPresentationParams = elementConfig.ViewPresentationParams;
            element.ComparisonParameters = elementConfig.ComparisonParameters;

            // A new table named after the element replaces any earlier one; that name also becomes
            // the worksheet table's name and the name of its workbook function.
            element.Table = new DataTable(element.Name);
            // Columns come in config order; a column without a Type gets DefaultColumnType, and
            // its Title becomes the caption the worksheet shows as the header.
            foreach (DataTableColumn column in element.ViewParams.Columns)
                element.Table.Columns.Add(new DataColumn(column.Name, column.GetColumnType() ?? element.DefaultColumnType) { Caption = column.Title });
        }

        /// <summary>
        /// The XPath below the parent row (or the given one) whose last step gets an index when the
        /// schema repeats that element; it is also left in the element's XPath.
        /// </summary>
        public string GetIndexedXPath(MainElementData element, XElemRow parentRow, string xpath, int multiPosition)
        {
            // Parent XPath "/tns:A/tns:B[2]" and xpath "/tns:A/tns:B/tns:C" give
            // "/tns:A/tns:B[2]/tns:C", since only the last step of xpath is kept below the parent.
            string result = parentRow == null ? xpath : parentRow.XPath + xpath.Substring(xpath.LastIndexOf('/'));
            // When the schema lets the element repeat, an index is added and positions below 1
            // become 1: multiPosition 0 gives "[1]" and 3 gives "[3]".
            if (element.InstElem.Find(xpath).SchemaElement.MaxOccurs > 1)
                result += $"[{Math.Max(multiPosition, 1)}]";
            return element.XPath = result;
        }

        public bool CanExecuteValidateWithXsdCommand()
        {
            // Blocks validation while a load is running or before a document exists.
            return !LoadingData && IsDataLoaded && XmlDoc != null;
        }

        /// <summary>
        /// Runs the validation on a worker task. Going over the error limit only cuts it short, so
        /// the results found until then are still handed on.
        /// </summary>
        public void ValidateWithXsdCommandExecuted(Action validation, string waitText)
        {
            // Reset on the calling thread before the task starts, so the validation action begins
            // with an empty list and a zero count.
            xmlValidationResults = new XmlValidationResults();
            validationErrorsCount = 0;
            WaitIndicatorText = waitText;
            ShowWaitIndicator = true;
            // Both lambdas capture this variable; the continuation runs only after the task ends,
            // so it reads the value the task wrote.
            Exception error = null;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    validation();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }).ContinueWith(t =>
            {
                ShowWaitIndicator = false;
                // A BrokenOperationException is shown as a warning and XmlValidated still reports
                // the results gathered so far. Any other exception goes to Error, and no results
                // are raised.
                if (error is BrokenOperationException)
                    SendMessageToUser(new UserMessage(error.Message, MessageType.Warning, PossibleActions.OK));
                else if (error != null)
                {
                    HandleException(error);
                    return;
                }
                XmlValidated?.Invoke(this, xmlValidationResults);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
