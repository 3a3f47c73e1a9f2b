/*
 * Loads a JPK_V7 XML file read-only into per-main-element tables and validates it against its XSD.
 * It also runs business-rule checks through delegates supplied from outside and compares the file
 * with a second JPK_V7 file. OpenXml resolves the schema path from the XML file. The overridden
 * base hooks check both files and fill the rows: one table row per repeated occurrence, or a
 * recursive element tree. Comparison is a two-stage chain driven by helper view models'
 * LoadingData changes. The helper for the second file loads first, then DoCompareData starts a
 * JPK_V7CmpViewModel, and DoCompareResult hands that to ShowComparedResult. The vmComparedFile and
 * vmComparedResult fields hold the chain's state between those steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.XPath;
using System.Xml.Linq;
using Microsoft.Practices.Unity;
using DevExpress.Mvvm;
using Sage.PL.JPK_SF.Interfaces;
using Sage.PL.JPK_SF.Interfaces.DTO;
using Sage.PL.JPK_SF.Interfaces.Exceptions;
using Sage.PL.JPK_SF.Interfaces.Services;
using Sage.PL.JPK_SF.Interfaces.Repositories;
using Sage.PL.JPK_SF.ApplicationLayer.DTO;
using Sage.PL.JPK_SF.ApplicationLayer.XMLGenerator;
using Sage.PL.JPK_SF.ApplicationLayer.Extensions;
using Sage.PL.JPK_SF.ApplicationLayer.Services;
using Sage.PL.JPK_SF.ApplicationLayer.ViewModel;
using Sage.PL.JPK_V7.Viewer.Services;
using Sage.PL.JPK_SF.ApplicationLayer;

namespace Sage.PL.JPK_V7.Viewer.ViewModel
{
  /// <summary>
  /// Read-only JPK_V7 viewer view model; instances of it (and of JPK_V7CmpViewModel, cast to it)
  /// also serve as helpers during a comparison.
  /// </summary>
  public class JPK_V7XmlViewModel : JPK_SF_EditorViewModel
  {
    private IJPK_SFSchemaNamesMapRepository SchemaNamesMapRepository = null;
    private IJPK_SFFilesRepository FilesRepository = null;
    /// <summary>
    /// Helper that loads the second file during a comparison; null when no comparison is in
    /// progress.
    /// </summary>
    private JPK_V7XmlViewModel vmComparedFile = null;
    /// <summary>
    /// Helper running the comparison itself; stays null until the compared file has finished
    /// loading, and that null/non-null state picks the next step in
    /// Compare_ViewModel_PropertyChanged.
    /// </summary>
    private JPK_V7CmpViewModel vmComparedResult = null;

    #region Constructors

    /// <summary>
    /// CreateViewModel passes these ten arguments positionally through Activator, so this parameter
    /// order must stay identical here and in JPK_V7CmpViewModel's constructor.
    /// </summary>
    public JPK_V7XmlViewModel(IXmlConfigRepositoryCache configRepositoryCache,
                              IJPK_SF_DocumentContext documentContext,
                              ISchemaSetSource schemaSetSource,
                              IXmlConfigRedirectionService xmlConfigRedirectionService,
                              IJPK_SF_ReportConversionService reportConversionService,
                              IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository,
                              IJPK_SFSchemaUseService schemaUseService,
                              IJPK_SFVersionedSchemaRepository schemaRepository,
                              JPK_SF_NamespaceConverter namespaceConverter,
                              IJPK_SFFilesRepository filesRepository)
      : base(new JPK_V7UIService(),
             documentContext,
             configRepositoryCache,
             schemaSetSource,
             xmlConfigRedirectionService,
             null,
             null,
             null,
             null,
             reportConversionService,
             schemaUseService,
             schemaRepository,
             namespaceConverter)
    {
      SchemaNamesMapRepository = schemaNamesMapRepository;
      FilesRepository = filesRepository;
      JpkSFTypesConvention = false;
      // The viewer never edits; the loaded data is shown read-only.
      ReadOnly = true;

      // Until a host assigns a callback, a finished comparison is dropped because DoCompareResult
      // invokes it with ?.
      ShowComparedResult = null;

      CreateCommands();

      hasXmlConfig = false;
    }

    #endregion

    #region Commands Initialization

    //
    // commands
    //

    public ICommand OpenCommand
    {
      get;
      private set;
    }

    public ICommand ValidateBussinesRulesCommand
    {
      get;
      private set;
    }

    public ICommand CompareCommand
    {
      get;
      private set;
    }

    //
    // Commands Methods
    //

    private void CreateCommands()
    {
      //
      // commands
      //

      OpenCommand = new DelegateCommand(OpenCommandExecuted, CanExecuteOpenCommand);
      // Reuses the base validation runner but supplies this class's implementation, so schema
      // errors go through XMLSchamaValidationCallBack.
      ValidateWithXsdCommand = new DelegateCommand(() => base.ValidateWithXsdCommandExecuted(_ValidationWithXsdImplementation, "Trwa sprawdzenie poprawności rozliczenia JPK_V7"), base.CanExecuteValidateWithXsdCommand);
      ValidateBussinesRulesCommand = new DelegateCommand(ValidateBussinesRulesCommandExecuted, CanExecuteValidateBussinesRulesCommand);
      CompareCommand = new DelegateCommand(CompareCommandExecuted, CanExecuteCompareCommand);
    }

    /// <summary>
    /// Public so that a helper instance can load the compared file; the XSD path is derived from
    /// the XML file by the schema use service, not chosen by the user.
    /// </summary>
    public void OpenXml(string filename)
    {
      string xsdFullPath = schemaUseService.GetXmlSchemaPath(filename);
      SetXmlXsdFilePaths(filename, xsdFullPath, false);

      LoadData();
    }

    private void OpenCommandExecuted()
    {
      try
      {
        string FileName = uiService.OpenFile("Pliki xml(*.xml)| *.xml", "xml", null, FilesRepository.DefaultPath, "Wybierz plik xml JPK_V7");
        // A cancelled dialog returns an empty name, and the current document is left untouched.
        if (string.IsNullOrEmpty(FileName))
          return;

        OpenXml(FileName);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
    }

    private bool CanExecuteOpenCommand()
    {
      return !LoadingData;
    }

    #endregion

    #region XML Validation

    /// <summary>
    /// Maps each schema validation event to the main element whose rows match the offending node,
    /// records it, and aborts validation by throwing once the error count exceeds
    /// maxValidationErrors.
    /// </summary>
    private void XMLSchamaValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs e)
    {
      MainElementData medata = null;
      // Typed dynamic so Name.LocalName and Value can be read from either an attribute or an
      // element; for any other sender it is null and the result carries no element, value or
      // parent.
      dynamic xElement = (object)(sender as System.Xml.Linq.XAttribute) ?? sender as System.Xml.Linq.XElement;
      string xParentPath = String.Empty;
      if (xElement != null)
      {
        Tuple<MainElementData, XElemRow> _medata = null;
        if (sender is System.Xml.Linq.XElement)
        {
          xParentPath = (sender as System.Xml.Linq.XElement).Parent?.GetXPath();
          if (!String.IsNullOrEmpty(xParentPath))
          {
            // First try: the first main element that has a row whose XPath ends with the failing
            // element's local name.
            _medata = MainElements.Select(x => new Tuple<MainElementData, XElemRow>(x, x.XRows.FirstOrDefault(y => y.XPath.EndsWith(xElement.Name.LocalName)))).Where(x => x.Item2 != null).FirstOrDefault();
            if (_medata == null)
            {
              // Second try with the parent path: a path ending in "X" becomes "X[1]" so it can
              // match rows stored with indexed XPaths; the indexed form is kept only if it
              // matched.
              string _xParentPath = xParentPath + (xParentPath.EndsWith("]") ? "" : "[1]");
              _medata = MainElements.Select(x => new Tuple<MainElementData, XElemRow>(x, x.XRows.FirstOrDefault(y => _xParentPath.EndsWith(y.XPath)))).Where(x => x.Item2 != null).FirstOrDefault();
              if (_medata != null)
                xParentPath = _xParentPath;
            }
          }
        }
        else
        {
          xParentPath = (sender as System.Xml.Linq.XAttribute).Parent?.GetXPath();
          // For attributes only the last step of the parent path (text after the final '/') is
          // matched against row XPaths.
          if (!String.IsNullOrEmpty(xParentPath))
            _medata = MainElements.Select(x => new Tuple<MainElementData, XElemRow>(x, x.XRows.FirstOrDefault(y => y.XPath.EndsWith($"{Path.GetFileName(xParentPath)}")))).Where(x => x.Item2 != null).FirstOrDefault();
        }

        if (_medata != null)
        {
          medata = _medata.Item1;
        }
      }

      // Warnings are recorded too, but only errors raise the count below.
      xmlValidationResults.Add(new XmlValidationResult() { ValidationEventResult = e, MainElementData = medata, XmlParent = Path.GetFileName(xParentPath), XmlElement = xElement?.Name.LocalName, XmlElementValue = xElement?.Value });
      if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
        validationErrorsCount++;
      // The check follows the Add, so the error that crosses the limit is still recorded; with a
      // limit of 100 the 101st error is stored and then validation stops.
      if (validationErrorsCount > maxValidationErrors)
        throw new BrokenOperationException($"Liczba zgłoszonych błędów przekracza {maxValidationErrors}. Dalsze sprawdzenie poprawności rozliczenia JPK_V7 zostaje przerwane.");
    }

    private void _ValidationWithXsdImplementation()
    {
      XmlDoc.Validate(SchemaSet, XMLSchamaValidationCallBack);
    }

    #endregion

    #region Bussines Rules Validation

    /// <summary>
    /// Supplied by the host; while null the business-rule command stays disabled and does nothing.
    /// </summary>
    public Func<bool> ExecuteValidateBussinesRules { get; set; }

    public Func<bool> CanExecuteValidateBussinesRules { get; set; }

    private void ValidateBussinesRulesCommandExecuted()
    {
      try
      {
        if (ExecuteValidateBussinesRules != null)
          ExecuteValidateBussinesRules();
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
    }

    /// <summary>
    /// Disabled while loading, before any data is loaded, without a document, or without a host
    /// predicate; otherwise the host decides.
    /// </summary>
    private bool CanExecuteValidateBussinesRulesCommand()
    {
      if (LoadingData || !IsDataLoaded || XmlDoc == null || CanExecuteValidateBussinesRules == null)
        return false;

      return CanExecuteValidateBussinesRules();
    }

    #endregion

    #region Compare

    /// <summary>
    /// Receives the finished comparison view model, which still holds the data needed to display
    /// the result.
    /// </summary>
    public Action<JPK_V7CmpViewModel> ShowComparedResult { get; set; }

    /// <summary>
    /// Only detaches the three handlers attached in CreateViewModel, so a helper stops driving this
    /// instance; it does not dispose the helper.
    /// </summary>
    private void CloseViewModel(JPK_V7XmlViewModel vm)
    {
      if (vm != null)
      {
        vm.Error -= Compare_ViewModel_Error;
        vm.UserMessage -= Compare_ViewModel_UserMessage;
        vm.PropertyChanged -= Compare_ViewModel_PropertyChanged;
      }
    }

    /// <summary>
    /// Called before a new comparison, on a helper error and after the result is delivered, so the
    /// chain always restarts from both fields being null.
    /// </summary>
    private void CloseComparedData()
    {
      CloseViewModel(vmComparedFile);
      vmComparedFile = null;

      CloseViewModel(vmComparedResult);
      vmComparedResult = null;
    }

    /// <summary>
    /// Builds a helper of the given type with this instance's own dependencies and wires its events
    /// back here; its LoadingData changes then advance the comparison.
    /// </summary>
    private JPK_V7XmlViewModel CreateViewModel(Type vmType)
    {
      JPK_V7XmlViewModel vm = (JPK_V7XmlViewModel)Activator.CreateInstance(vmType, new object[] {
        configRepositoryCache,
        documentContext,
        schemaSetSource,
        xmlConfigRedirectionService,
        reportConversionService,
        SchemaNamesMapRepository,
        schemaUseService,
        schemaRepository,
        namespaceConverter,
        FilesRepository
      });
      vm.Error += Compare_ViewModel_Error;
      vm.UserMessage += Compare_ViewModel_UserMessage;
      vm.PropertyChanged += Compare_ViewModel_PropertyChanged;

      return vm;
    }

    /// <summary>
    /// Runs on the application dispatcher so the indicator and error display are updated there
    /// whatever thread raised the event; any helper error abandons the comparison.
    /// </summary>
    private void Compare_ViewModel_Error(object sender, ErrorEventArgs e)
    {
      System.Windows.Application.Current.Dispatcher.Invoke(() =>
      {
        ShowWaitIndicator = false;
        CloseComparedData();
        HandleException(e.GetException());
      });
    }

    private void Compare_ViewModel_UserMessage(object sender, UserMessageEventArgs e)
    {
      System.Windows.Application.Current.Dispatcher.Invoke(() =>
      {
        ShowWaitIndicator = false;
        SendMessageToUser(e.Message);
      });
    }

    /// <summary>
    /// Stage one, run once the compared file is loaded: both files must use the same XSD path,
    /// otherwise the user is warned and no comparison starts.
    /// </summary>
    private void DoCompareData()
    {
      if (!String.Equals(xsdFilePath, vmComparedFile.xsdFilePath))
      {
        Compare_ViewModel_UserMessage(null, new UserMessageEventArgs(new UserMessage("Nie można porównywać plików o różnych strukturach." + Environment.NewLine +
                                                                                     $"Plik bazowy został stworzony w oparciu o schemat '{Path.GetFileNameWithoutExtension(xsdFilePath)}', natomiast porównywany plik w oparciu o schemat '{Path.GetFileNameWithoutExtension(vmComparedFile.xsdFilePath)}'.",
                                                                                     MessageType.Warning, PossibleActions.OK)));
        return;
      }

      // From here only the comparison helper drives the chain; the compared file stays referenced
      // for CompareAsync and for the check in Compare_ViewModel_PropertyChanged.
      CloseViewModel(vmComparedFile);
      vmComparedResult = (JPK_V7CmpViewModel)CreateViewModel(typeof(JPK_V7CmpViewModel));

      vmComparedResult.CompareAsync(this, vmComparedFile);
    }

    /// <summary>
    /// Stage two, run once the comparison helper finishes loading: passes its result to the host
    /// and resets the comparison state.
    /// </summary>
    private void DoCompareResult()
    {
      ShowWaitIndicator = false;

      // wyczyść wskazanie do wyniku porównania, żeby go nie czyścić, bo wizualizacja wyniku porównania potrzebuje danych
      JPK_V7CmpViewModel vmResult = vmComparedResult;
      CloseComparedData();

      // With no callback assigned the result is discarded.
      ShowComparedResult?.Invoke(vmResult);
    }

    /// <summary>
    /// Shared by both helpers; mirrors their progress text and, on LoadingData changes, moves the
    /// comparison to its next stage.
    /// </summary>
    private void Compare_ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // If this document is gone or the comparison was cleared, late events from a helper only
      // hide the indicator.
      if (XmlDoc == null || vmComparedFile == null)
      {
        ShowWaitIndicator = false;
        return;
      }

      if (e.PropertyName == nameof(WaitIndicatorText))
      {
        // Shows the active helper's text (the comparison helper once it exists), with one word
        // replaced so the text refers to the compared file.
        WaitIndicatorText = (vmComparedResult ?? vmComparedFile).WaitIndicatorText.Replace("danych", "rozliczenia JPK_V7 do porównania");
      }
      else if (e.PropertyName == nameof(LoadingData))
      {
        // A change to LoadingData=true also lands here; the check below then waits until every
        // helper has finished.
        ShowWaitIndicator = true;

        if (vmComparedFile.LoadingData || (vmComparedResult != null && vmComparedResult.LoadingData))
          return;

        // No comparison helper yet means the compared file just finished loading; otherwise the
        // comparison itself has finished.
        if (vmComparedResult == null)
          DoCompareData();
        else
          DoCompareResult();
      }
    }

    /// <summary>
    /// Drops any earlier comparison, then loads the chosen file in a fresh helper; the rest
    /// continues through Compare_ViewModel_PropertyChanged.
    /// </summary>
    private void CompareCommandExecuted()
    {
      try
      {
        CloseComparedData();

        string FileName = uiService.OpenFile("Pliki xml(*.xml)| *.xml", "xml", null, FilesRepository.DefaultPath, "Wybierz porównywany plik rozliczenia JPK_V7");
        if (string.IsNullOrEmpty(FileName))
          return;

        vmComparedFile = CreateViewModel(typeof(JPK_V7XmlViewModel));
        vmComparedFile.OpenXml(FileName);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
    }

    private bool CanExecuteCompareCommand()
    {
      return !LoadingData && IsDataLoaded && XmlDoc != null;
    }

    #endregion

    #region Miscellaneous
    /// <summary>
    /// Progress state shared by StartProgress and SetProgress; the range is the step count from
    /// PrepeareMainElements.
    /// </summary>
    private int progressValue;
    private int progressRange;
    private string progressLabel;

    public void StartProgress(string label, int range)
    {
      progressLabel = label;
      progressValue = 0;
      progressRange = range;
    }

    /// <summary>
    /// Advances one step and shows the label with a percentage: with range 4 the first call gives
    /// "25 %", and extra calls stay capped at "100 %"; with range 0 only the label is shown.
    /// </summary>
    public void SetProgress()
    {
      progressValue++;

      string Label = progressLabel;
      if (progressValue > 0 && progressRange > 0)
        Label += " " + Math.Min(100, progressValue * 100 / progressRange).ToString() + " %";
      WaitIndicatorText = Label;
    }

    /// <summary>
    /// Looks up a display name in the common UI names map: it takes the distinct prefixes before
    /// ':' in schema element names and picks the first one the XSD file name starts with, ignoring
    /// case. With prefix "P" and file "P_1.xsd" it looks up "P:" plus the element name, and falls
    /// back to the element's own name.
    /// </summary>
    public string GetMainElementName(MainElementData mainElem)
    {
      string MainElemName = string.Empty;
      JPK_SFUINamesMap UINamesMap = SchemaNamesMapRepository.GetCommonUINamesMap();
      if (UINamesMap?.EditorElements != null)
      {
        string fileName = Path.GetFileName(xsdFilePath);
        string nameSpace = UINamesMap.EditorElements.Where(x => x.SchemaElementName.Contains(":")).Select(x => x.SchemaElementName.Split(':')[0]).Distinct().Where(x => fileName.StartsWith(x, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        if (!String.IsNullOrEmpty(nameSpace))
        {
          string uiName = $"{nameSpace}:{mainElem.Name}";
          MainElemName = UINamesMap.EditorElements.Where(x => String.Equals(x.SchemaElementName, uiName, StringComparison.InvariantCultureIgnoreCase)).Select(x => x.UIElementName).FirstOrDefault();
        }
      }

      if (!String.IsNullOrEmpty(MainElemName))
        return MainElemName;

      return mainElem.Name;
    }

    #endregion

    #region Loading Row Data

    /// <summary>
    /// Requires an XSD file name starting with "JPK_V7" (case-sensitive) that exists, and an
    /// existing XML file. On any failure the document and both paths are cleared before rethrowing,
    /// so the compare and business-rule commands become disabled.
    /// </summary>
    protected override void VerifyXmlAndXsdFilesAreSupplied()
    {
      try
      {
        string xsdName = Path.GetFileNameWithoutExtension(xsdFilePath);
        if (String.IsNullOrEmpty(xsdName) || !xsdName.StartsWith("JPK_V7"))
          throw new Exception("Wybrany plik nie jest rozliczeniem JPK_V7.");
        if (!File.Exists(xsdFilePath))
          throw new Exception($"Brak pliku ze schematem rozliczenia JPK_V7 '{xsdFilePath}'");

        if (String.IsNullOrEmpty(xmlFilePath) || !File.Exists(xmlFilePath))
          throw new Exception($"Brak pliku a rozliczeniem JPK_V7 '{xmlFilePath}'");
      }
      catch (Exception ex)
      {
        xmlDoc = null;
        xsdFilePath = string.Empty;
        xmlFilePath = string.Empty;

        throw ex;
      }
    }

    /// <summary>
    /// Must run before the fill loop: it clears old rows and loads each element's configuration,
    /// following any redirection of config and sub-path. It also returns the number of progress
    /// steps the fill will take: one per consecutive matching occurrence for multi-root elements,
    /// and one for each other element.
    /// </summary>
    private int PrepeareMainElements(XPathNavigator xPathRoot, IXMLConfigRepository xsdConfig)
    {
      int MaxRows = 0;
      foreach (MainElementData elementData in MainElements)
      {
        elementData.XRows.Clear(); // jak jeszcze były jakieś dane zaczytane, to zacznij od pustej struktury

        IXMLConfigRepository elementXsdConfig = xsdConfig;
        string subPath = string.Empty;
        xmlConfigRedirectionService.GetRedirection(elementData.ConfigXPath, ref elementXsdConfig, ref subPath);

        LoadConfigsForMainElement(elementData, elementXsdConfig, subPath);

        if (elementData.ViewParams.TransformMultiRootToRow == true)
        {
          string rootPath = GetIndexedXPath(elementData, null, elementData.InstElem.XPath, 1);
          XPathNavigator xRow = xPathRoot.SelectSingleNode(rootPath, NamespaceManager);
          while (xRow != null)
          {
            // Counting stops at the first sibling whose local name does not end the instance
            // XPath, matching where the fill loop stops.
            if (!elementData.InstElem.XPath.EndsWith(xRow.LocalName))
              break;

            MaxRows++;

            if (!xRow.MoveToNext())
              break;
          }
        }
        else
          MaxRows++;
      }

      return MaxRows;
    }

    /// <summary>
    /// Multi-root elements are read from the document root via an indexed path; the others are read
    /// relative to xRoot, which is the configured root element under the "tns" prefix, or the
    /// document root when none is configured.
    /// </summary>
    protected override void AddRowsToMainElements()
    {
      XPathDocument mainDoc = new XPathDocument(xmlFilePath);
      if (mainDoc == null)
        throw new Exception("Błąd tworzenia XPathDocument dla '" + xmlFilePath + "'.");
      XPathNavigator xPathRoot = mainDoc.CreateNavigator();
      if (xPathRoot == null)
        throw new Exception("Błąd tworzenia xPathDocument dla '" + xmlFilePath + "'.");

      string rootPath = XmlGenParams?.RootElement;
      XPathNavigator xRoot = String.IsNullOrEmpty(rootPath) ? xPathRoot : xPathRoot.SelectSingleNode("tns:" + rootPath, NamespaceManager); // przygotuj nawigację po stronie XML zawartości
      if (xRoot == null)
        throw new Exception("Brak elementu '" + rootPath + "' w '" + xmlFilePath + "'.");

      // The step count must equal the SetProgress calls below for the percentage to reach 100.
      StartProgress("Trwa odczyt danych", PrepeareMainElements(xPathRoot, xsdConfigRepository));

      foreach (MainElementData elementData in MainElements)
      {
        if (elementData.ViewParams.TransformMultiRootToRow == true)
        {
          string rootPath2 = GetIndexedXPath(elementData, null, elementData.InstElem.XPath, 1);
          XPathNavigator xRow = xPathRoot.SelectSingleNode(rootPath2, NamespaceManager);
          // Row positions start at the element's Index + 1 and rise by one per occurrence, so with
          // Index 0 three occurrences get positions 1, 2 and 3.
          int multiPosition = elementData.Index + 1;
          while (xRow != null)
          {
            if (!elementData.InstElem.XPath.EndsWith(xRow.LocalName))
              break;

            AddRowTableForElement(elementData, elementData.InstElem, multiPosition, xRow);
            // The element's XPath is set back to its form without indexes after each occurrence.
            elementData.XPath = elementData.XPath.RemoveIndexesFromXPath();

            SetProgress();

            if (!xRow.MoveToNext())
              break;

            multiPosition++;
          }
        }
        else
        {
          // Tree elements start at level 0 with insertion index 0, which appends rows.
          AddRowForElement(elementData, null, elementData.InstElem, 0, elementData.Index + 1, 0, xRoot); // dodaj wiersze do "tabeli" względem danego rodzaju zbioru danych - wiersze zależne od instancji

          // A multi-root element has made its step per row above.
          SetProgress();
        }
      }
    }

    /// <summary>
    /// Breadth-first walk over the instance tree, using the list as a queue, that copies schema
    /// documentation into columns of the same name. A column already holding a description keeps
    /// it, so the first match found wins.
    /// </summary>
    private void GetColumnDescription(MainElementData elementData, InstanceElement ie)
    {
      var queue = new List<InstanceGroup>();
      queue.Add(ie);
      while (queue.Count() > 0)
      {
        var item = queue[0];
        queue.RemoveAt(0);

        if (item is InstanceElement child)
        {
          DataTableColumn column = elementData.ViewParams.Columns.Where(x => x.Name.Equals(child.SchemaElement.Name)).FirstOrDefault();
          if (column != null && string.IsNullOrEmpty(column.Description) && !string.IsNullOrEmpty(child.Documentation))
            column.Description = child.Documentation;
        }

        for (int index = 0; index < item.NoOfChildren; index++)
          queue.Add(item.GetChild(index));
      }
    }

    /// <summary>
    /// Turns one occurrence into one table row: its direct children named in ValueElements fill
    /// that row's columns. The row is created at the first child, so an occurrence without children
    /// adds nothing and returns false.
    /// </summary>
    private bool AddRowTableForElement(MainElementData elementData, InstanceGroup ig, int multiPosition, XPathNavigator xPathNavigator)
    {
      InstanceElement ie = ig as InstanceElement;
      if (ie == null)
        return false;

      if (xPathNavigator == null)
        return false;

      if (!xPathNavigator.MoveToFirstChild())
        return false;

      XElemRow xElemRow = null;
      do
      {
        string name = xPathNavigator.LocalName;

        if (xElemRow == null)
        {
          string index = GetIndexedXPath(elementData, null, ie.XPath, multiPosition);
          xElemRow = new XElemRow() { InstElem = ie, XElem = null, XPath = index, Level = 0, Number = String.Empty, Name = Path.GetFileName(index) };
          xElemRow.DataRow = elementData.Table.NewRow();

          elementData.XRows.Add(xElemRow);
          elementData.Table.Rows.Add(xElemRow.DataRow);

          // Column descriptions are filled once, when the table gets its first row.
          if (elementData.Table.Rows.Count == 1)
          {
            if (elementData.ViewPresentationParams.MainTable?.ShowColumnDescription == true)
              GetColumnDescription(elementData, ie);
          }
        }

        if (elementData.ViewParams.ValueElements.Any(x => name.Equals(x)))
          AddTableValueToRow(elementData, xElemRow.DataRow, name, xPathNavigator.Value);
      }
      while (xPathNavigator.MoveToNext());

      // Returns the navigator to the occurrence itself, which the caller's MoveToNext relies on to
      // reach the next sibling.
      return xPathNavigator.MoveToParent();
    }

    /// <summary>
    /// Without a convention the schema documentation is preferred over the local name. With a
    /// convention like "{name} - {documentation}", name "P_1" and documentation "Kwota" give "P_1 -
    /// Kwota", and missing documentation leaves "P_1 - ".
    /// </summary>
    private string GetName(MainElementData elementData, InstanceElement ie)
    {
      if (String.IsNullOrEmpty(elementData.ViewParams.NameConvention))
      {
        if (!String.IsNullOrEmpty(ie.Documentation))
          return ie.Documentation;
        else
          return ie.QualifiedName.Name;
      }

      string name = ie.QualifiedName.Name;
      string doc = string.Empty;
      if (!String.IsNullOrEmpty(ie.Documentation))
        doc = ie.Documentation;

      return elementData.ViewParams.NameConvention.Replace("{name}", name).Replace("{documentation}", doc);
    }

    /// <summary>
    /// Recursively adds one row per found element, down to MaxElementLevel, and returns true if
    /// this element or any descendant was found. Value elements write into their parent's row
    /// instead of getting their own row. Rows above MinElementLevel are built and passed down as
    /// parents but not added to the table.
    /// </summary>
    private bool AddRowForElement(MainElementData elementData, XElemRow parentRow, InstanceGroup ig, int level, int multiPosition, int rowIndex, XPathNavigator xPathNavigatorParent)
    {
      if (level > elementData.ViewParams.MaxElementLevel)
        return false;

      int noOfIncluded = 0;
      bool isAdded = false;
      XElemRow xElemRow = null;
      XPathNavigator xPathNavigator = xPathNavigatorParent;

      InstanceElement ie = ig as InstanceElement;
      if (ie != null)
      {
        string index = GetIndexedXPath(elementData, parentRow, ie.XPath, multiPosition);
        // Only the last step is selected relative to the parent navigator: "/a/b[2]/c[1]" gives
        // "c[1]".
        int pos = index.LastIndexOf('/');
        string path = pos > 0 ? index.Substring(pos + 1) : index;
        xPathNavigator = xPathNavigatorParent.SelectSingleNode(path, NamespaceManager);
        // At the top level the element may sit anywhere below the start node, so a descendant
        // search is tried.
        if (xPathNavigator == null && level == 0)
          xPathNavigator = xPathNavigatorParent.SelectSingleNode("//" + path, NamespaceManager);
        // A missing element adds nothing, and its children are not visited.
        if (xPathNavigator == null)
          return false;

        // Here parentRow must already exist, because the value goes into its column named after
        // the element.
        if (elementData.ViewParams.ValueElements.Any(x => ie.SchemaElement.Name.Equals(x)))
          AddTableValueToRow(elementData, parentRow.DataRow, xPathNavigator.LocalName, xPathNavigator.Value);
        else
        {
          xElemRow = new XElemRow() { InstElem = ie, XElem = null, XPath = index, Level = level, Number = String.Empty, Name = GetName(elementData, ie) };
          DataRow dataRow = elementData.Table.NewRow();
          AddTextValueToRow(elementData, dataRow, elementData.ViewParams.NameOfNameColumn, xElemRow.NumberWithName, null, true, typeof(string));
          // The value column is filled only for non-empty elements that have a value generator,
          // and only when the table has such a column; the cell type comes from the generator's
          // datatype, or string.
          if (!xPathNavigator.IsEmptyElement && ig.ValueGenerator != null && elementData.Table.Columns.Contains(elementData.ViewParams.NameOfValueColumn))
            AddTextValueToRow(elementData, dataRow, elementData.ViewParams.NameOfValueColumn, xPathNavigator.Value, index, ig.IsFixed, ig.ValueGenerator?.Datatype != null ? ig.ValueGenerator.Datatype.ValueType : typeof(string));

          xElemRow.DataRow = dataRow;
          xElemRow.Parent = parentRow;

          if (level >= elementData.ViewParams.MinElementLevel)
          {
            // A positive rowIndex inserts at that position, keeping rows under the parent they
            // belong to; zero appends.
            if (rowIndex > 0)
            {
              elementData.XRows.Insert(rowIndex, xElemRow);
              elementData.Table.Rows.InsertAt(dataRow, rowIndex);
            }
            else
            {
              elementData.XRows.Add(xElemRow);
              elementData.Table.Rows.Add(dataRow);
            }
          }
        }

        isAdded = true;
      }

      if (ig.NoOfChildren > 0)
      {
        // Only a non-element group with a parent row passes its position down to its children; all
        // other cases give children position 0.
        int childMultiPosition = !isAdded && parentRow != null ? multiPosition : 0;

        for (int i = 0; i < ig.NoOfChildren; i++)
        {
          InstanceGroup child = ig.GetChild(i);
          // While inserting, each child after something was added moves the insertion point one
          // row further down.
          if (rowIndex > 0 && isAdded)
            rowIndex++;
          bool included = isAdded; // poniżej wywoływana metoda "AddRowForElement" musi być wywołana zawsze - żeby dodać element do struktury - dlatego najpierw "included"
          // Children of an element go one level deeper under its row (or under the parent row when
          // it got none); children of a non-element group restart at level 0.
          isAdded = included | AddRowForElement(elementData, xElemRow != null ? xElemRow : parentRow, child, ie != null ? level + 1 : 0, childMultiPosition, rowIndex, xPathNavigator); // wywołaj metode dla wszystkich elementów, nawet jeśli instancja (ciąg znaków po "XPath" bez indeksów) istnieje
        }
      }

      return isAdded;
    }

    /// <summary>
    /// Writes the value and registers a cell with its XPath, read-only flag and type; an empty
    /// column name, for example an unset name column, adds nothing.
    /// </summary>
    private void AddTextValueToRow(MainElementData elementData, DataRow dataRow, string name, string value, string xPath, bool readOnly, Type type)
    {
      if (!String.IsNullOrEmpty(name))
      {
        dataRow[name] = value;
        elementData.Cells.Add(new CellInfo(name, dataRow, readOnly, type, null, TemplateType.Color, null) { XPath = xPath });
      }
    }

    private void AddTableValueToRow(MainElementData elementData, DataRow dataRow, string name, string value)
    {
      if (!String.IsNullOrEmpty(name))
      {
        DataColumn col = dataRow.Table.Columns[name];
        if (col.DataType == typeof(double))
        {
          double result = 0;
          if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
            result = Convert.ToDouble(value);

          dataRow[name] = result;
        }
        else
        {
          if (elementData.ViewParams.Columns.Where(x => x.Name.Equals(name)).FirstOrDefault().GetColumnType() == typeof(Boolean))
          {
            value = value.Replace("0", "false");
            value = value.Replace("1", "true");
          }
          dataRow[name] = Convert.ChangeType(value, col.DataType);
        }
      }
    }

    #endregion
  }
}
