/*
 * Defines an import action that reads a dataset file either from local input files or from a path
 * on a server, reached through a server link or a data connector. Mode decides which
 * sub-definitions are active, and validation, descriptions, name collection, XML reading and
 * writing, and documentation all branch on it. AllowColumns and AllowMetadata combine Mode and
 * ImportMode to decide whether column selection and the metadata flags apply. ReadOverride has to
 * read both modes before those gated settings, and Save writes the same gated attributes so a
 * saved action reads back the same way.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// One input and one output are passed to the base. It serves three interfaces: input-file
  /// selection, path dependencies, and a server data connector. Each of the three is active only in
  /// its matching Mode.
  /// </summary>
  [DisplayName("Import dataset")]
  [HelpTopic("importdataset")]
  [MiniHelp("Import dataset from a file in the native TordaNix format.")]
  [ActionCategory("Import", "File")]
  [ActionCapability(ActionCapability.ImportData)]
  [CSContracts.Capabilities.System(KnownSystem.TordaNixDataset)]
  public class ImportDatasetAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies, IActionWithDataConnector<MorphServerDataConnector>, IActionWithDataConnector, IActionWithOverrideOutput
  {
    private DatasetImportExportMode mMode;
    /// <summary>
    /// Set from outside and cleared again by InvalidateOutput.
    /// </summary>
    private FSContracts.Dataset mOverrideOutput;
    private InputFileDefinition mInputFileDefinition;
    private bool mUseServerLink;
    /// <summary>
    /// Created here so that Read, ValidateProperties and Clone can use it even when Server mode has
    /// not been set up through the constructor.
    /// </summary>
    private DataConnectorDefinition mDataConnectorDefinition = new DataConnectorDefinition();
    private TypifiedText mServerFilePath = new TypifiedText(TypifiedTextType.Text);
    private string mPassword = string.Empty;
    private ImportDatasetMode mImportMode;
    /// <summary>
    /// Defaults to true, the same default ReadOverride uses when the AllColumns attribute is
    /// missing.
    /// </summary>
    private bool mLoadAllColumns = true;
    private StringCollection mColumnNames = new StringCollection();
    /// <summary>
    /// Both metadata flags start true, which matches ReadOverride's defaults for their attributes.
    /// </summary>
    private bool mImportFileMetadata = true;
    private bool mImportCustomProperties = true;
    // Ctor
    public ImportDatasetAction() : base(1, 1)
    {
      InputFileDefinition = new InputFileDefinition(this);
    }
    public ImportDatasetAction(string fileName) : base(1, 1)
    {
      InputFileDefinition = new InputFileDefinition(this, fileName);
    }
    public ImportDatasetAction(string folderPath, IEnumerable<string> fileNames) : base(1, 1)
    {
      InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
    }
    /// <summary>
    /// Chains to the parameterless constructor so that InputFileDefinition exists even in Server
    /// mode. With a server link, the connector argument is ignored and the empty default definition
    /// stays in place.
    /// </summary>
    public ImportDatasetAction(bool useServerLink, DataConnectorDefinition dataconnectorDefinition, string serverFilePath) : this()
    {
      Mode = DatasetImportExportMode.Server;
      UseServerLink = useServerLink;
      if (!useServerLink)
      {
        DataConnectorDefinition = dataconnectorDefinition;
      }
      // Writes into the existing TypifiedText from the field initializer rather than replacing it.
      ServerFilePath.Value = serverFilePath;
    }
    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    /// <value>The mode.</value>
    public DatasetImportExportMode Mode
    {
      get { return mMode; }
      set { mMode = value; }
    }
    /// <summary>
    /// Gets or sets the override output.
    /// </summary>
    /// <value>The override output.</value>
    public FSContracts.Dataset OverrideOutput
    {
      get { return mOverrideOutput; }
      set { mOverrideOutput = value; }
    }
    /// <summary>
    /// Gets the kind of dependency.
    /// </summary>
    /// <value>The kind of dependency.</value>
    public DependencyKind DependencyKind
    {
      // Always inbound, which is the same kind CollectPathDependencies passes for local files.
      get { return DependencyKind.Inbound; }
    }
    /// <summary>
    /// Gets or sets the input file definition.
    /// </summary>
    /// <value>The input file definition.</value>
    public InputFileDefinition InputFileDefinition
    {
      get { return mInputFileDefinition; }
      set { mInputFileDefinition = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether [use server link].
    /// </summary>
    /// <value><c>true</c> if [use server link]; otherwise, <c>false</c>.</value>
    public bool UseServerLink
    {
      get { return mUseServerLink; }
      set { mUseServerLink = value; }
    }
    /// <summary>
    /// Gets or sets the data connection.
    /// </summary>
    /// <value>The data connection.</value>
    public DataConnectorDefinition DataConnectorDefinition
    {
      get { return mDataConnectorDefinition; }
      set { mDataConnectorDefinition = value; }
    }
    /// <summary>
    /// Gets or sets the server file path.
    /// </summary>
    /// <value>The server file path.</value>
    public TypifiedText ServerFilePath
    {
      get { return mServerFilePath; }
      set { mServerFilePath = value; }
    }
    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    /// <value>The password.</value>
    public string Password
    {
      get { return mPassword; }
      set { mPassword = value; }
    }
    /// <summary>
    /// Gets or sets the import mode.
    /// </summary>
    /// <value>The import mode.</value>
    public ImportDatasetMode ImportMode
    {
      get { return mImportMode; }
      set { mImportMode = value; }
    }
    /// <summary>
    /// Gets a value indicating whether [load all columns].
    /// </summary>
    /// <value><c>true</c> if [load all columns]; otherwise, <c>false</c>.</value>
    public bool LoadAllColumns
    {
      get { return mLoadAllColumns; }
      set { mLoadAllColumns = value; }
    }
    /// <summary>
    /// Gets the column names.
    /// </summary>
    /// <value>The column names.</value>
    public StringCollection ColumnNames
    {
      get { return mColumnNames; }
      set { mColumnNames = value; }
    }
    /// <summary>
    /// Gets a value indicating whether to import file metadata.
    /// </summary>
    /// <value><c>true</c> if to import file metadata; otherwise, <c>false</c>.</value>
    public bool ImportFileMetadata
    {
      get { return mImportFileMetadata; }
      set { mImportFileMetadata = value; }
    }
    /// <summary>
    /// Gets a value indicating whether to import custom properties.
    /// </summary>
    /// <value><c>true</c> if to import custom properties; otherwise, <c>false</c>.</value>
    public bool ImportCustomProperties
    {
      get { return mImportCustomProperties; }
      set { mImportCustomProperties = value; }
    }
    /// <summary>
    /// Checks only the definitions the current Mode uses; a connector that is not used is never
    /// checked. The column rule applies only when columns can be chosen. Example: Local mode, Data
    /// import, LoadAllColumns false and an empty or null ColumnNames list adds
    /// NoColumnsSelectedAndAllColumsAreUnchecked.
    /// </summary>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      if (Mode == DatasetImportExportMode.Local)
      {
        InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
      }
      else if (Mode == DatasetImportExportMode.Server)
      {
        if (!UseServerLink)
        {
          DataConnectorDefinition.ValidateProperties(res, Module.Parameters, RM.R.DataConnector);
        }
        ServerFilePath.ValidateProperties(res, Morph.CSContracts.RM.R.ServerPath, true, Module.Parameters, FirstInput);
      }
      if (AllowColumns(Mode, ImportMode) && !LoadAllColumns && CollectionUtil.IsListNullOrEmpty(ColumnNames))
      {
        res.Add(RM.E.NoColumnsSelectedAndAllColumsAreUnchecked);
      }
    }
    /// <summary>
    /// Returns null when the properties are invalid or Mode is neither Local nor Server. In Server
    /// mode the text names either the server link or the connector's own description.
    /// </summary>
    public override string Description
    {
      get
      {
        if (ArePropertiesValid)
        {
          if (Mode == DatasetImportExportMode.Local)
          {
            return "Import from " + InputFileDefinition.ToString(true);
          }
          else if (Mode == DatasetImportExportMode.Server)
          {
            string dataConnectionDesc = UseServerLink ? "Server link" : DataConnectorDefinition.Description;
            return "Import from " + ServerFilePath.ToString(string.Empty, "[", false, string.Empty) + " from " + dataConnectionDesc;
          }
        }
        return null;
      }
    }
    public override InputOutputDescription InputOutputDescription
    {
      get
      {
        if (Mode == DatasetImportExportMode.Local)
        {
          // Validity is checked directly here instead of through ArePropertiesValid, so the
          // description can be built even while other properties of the action are invalid.
          if (InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
          {
            return InputFileDefinition.ToInputOutputDescription(RM.R.InputFile);
          }
        }
        else if (Mode == DatasetImportExportMode.Server)
        {
          // The connector is checked here only when UseServerLink is false, as in
          // ValidatePropertiesOverride.
          if ((UseServerLink || DataConnectorDefinition.ArePropertiesValid(Module.Parameters)) && ServerFilePath.ArePropertiesValid(true, Module.Parameters, FirstInput))
          {
            string dataConnectionDesc = UseServerLink ? "server link" : DataConnectorDefinition.Description;
            string desc = ServerFilePath.ToString(string.Empty, "server path", false, string.Empty) + " from " + dataConnectionDesc;
            return new InputOutputDescription(RM.R.InputFile, desc, true);
          }
        }
        // Used for an invalid configuration or an unknown Mode: an empty description with false as
        // the third argument, where the valid branches pass true.
        return new InputOutputDescription(RM.R.InputFile, string.Empty, false);
      }
    }
    /// <summary>
    /// Collects path dependencies.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns>PathInfo[].</returns>
    public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
    {
      // Only local files create path dependencies. Every other Mode returns an empty array, not
      // null, so callers can enumerate the result directly.
      if (Mode != DatasetImportExportMode.Local)
      {
        return new PathInfo[0];
      }
      return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, FirstInput, DependencyKind.Inbound);
    }
    /// <summary>
    /// Collects the column names.
    /// </summary>
    public override void CollectColumnNames()
    {
      // In Local mode, names referenced by the input definition go into RefColumnNames, then the
      // chosen columns and the file-metadata column names go to the inherited overload. Any Mode
      // other than Local uses only the server path, including a Mode that is not Server.
      if (Mode == DatasetImportExportMode.Local)
      {
        InputFileDefinition.CollectColumnNames(RefColumnNames);
        // The selected column names are collected when LoadAllColumns is false and columns can be
        // chosen.
        if (AllowColumns(Mode, ImportMode) && !LoadAllColumns)
        {
          CollectColumnNames(ColumnNames);
        }
        // Only ImportFileMetadata adds names here. ImportCustomProperties adds no columns,
        // whatever its value.
        if (AllowMetadata(ImportMode) && ImportFileMetadata)
        {
          CollectColumnNames(FileMetaColumnNames.GetAllFileMetaColumnNames());
        }
      }
      else
      {
        ServerFilePath.CollectColumnNames(RefColumnNames);
      }
    }
    /// <summary>
    /// Collects the name of the parameter.
    /// </summary>
    public override void CollectParameterNames()
    {
      // A connector used through a server link adds no parameter names, the same rule
      // ValidatePropertiesOverride follows.
      if (Mode == DatasetImportExportMode.Local)
      {
        InputFileDefinition.CollectParameterNames(RefParameterNames);
      }
      else if (Mode == DatasetImportExportMode.Server)
      {
        if (!UseServerLink)
        {
          DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        }
        ServerFilePath.CollectParameterNames(RefParameterNames);
      }
    }
    /// <summary>
    /// Mode and ImportMode are read first because AllowColumns and AllowMetadata depend on them.
    /// Defaults are Local and Data when the attributes are missing. Settings outside the active
    /// branch are not touched, so they keep the values they had before the read.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
      Mode = XmlUtil.GetXAttributeEnumValue<DatasetImportExportMode>(data, RM.A.Mode, DatasetImportExportMode.Local);
      Password = XmlUtil.GetXAttributeStringSafeValue(data, RM.A.Password, string.Empty);
      ImportMode = XmlUtil.GetXAttributeEnumValue<ImportDatasetMode>(data, RM.A.ImportMode, ImportDatasetMode.Data);
      if (Mode == DatasetImportExportMode.Local)
      {
        InputFileDefinition.Read(data.Element(RM.A.Input));
      }
      else if (Mode == DatasetImportExportMode.Server)
      {
        // A missing LinkSource attribute means a data connector is used, so the DataConnector
        // element is then read.
        UseServerLink = XmlUtil.GetXAttributeBoolValue(data, RM.A.LinkSource, false);
        if (!UseServerLink)
        {
          DataConnectorDefinition.Read(data.Element(RM.A.DataConnector));
        }
        ServerFilePath.Read(data.Element(RM.A.ServerPath));
      }
      // Example: with Local mode and DataMetadata import the AllColumns flag is read; with Server
      // mode it is skipped, and LoadAllColumns keeps its earlier value.
      if (AllowColumns(Mode, ImportMode))
      {
        LoadAllColumns = XmlUtil.GetXAttributeBoolValue(data, RM.A.AllColumns, true);
        if (!LoadAllColumns)
        {
          // The Columns element is read only when specific columns were chosen. Otherwise
          // ColumnNames keeps whatever it already held.
          ColumnNames.Read(data.Element(RM.A.Columns));
        }
      }
      // Both flags default to true when their attributes are missing, including files that have
      // only one of them.
      if (AllowMetadata(ImportMode))
      {
        ImportFileMetadata = XmlUtil.GetXAttributeBoolValue(data, RM.A.ImportFileMetadata, true);
        ImportCustomProperties = XmlUtil.GetXAttributeBoolValue(data, RM.A.ImportCustomProperties, true);
      }
    }
    /// <summary>
    /// Saves the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>XElement.</returns>
    public override XElement Save(string name)
    {
      // The base builds the element. Every attribute and child added below goes onto it in the
      // order that ReadOverride looks them up by name.
      XElement res = base.Save(name);
      res.Add(
        XmlUtil.CreateAttribute(RM.A.Mode, Mode),
        XmlUtil.CreateAttribute(RM.A.ImportMode, ImportMode));
      // Password is written through the string-safe helper with an empty default, the counterpart
      // of GetXAttributeStringSafeValue in ReadOverride.
      XmlUtil.SetXAttributeStringSafeValue(res, RM.A.Password, Password, string.Empty);
      if (Mode == DatasetImportExportMode.Local)
      {
        res.Add(InputFileDefinition.Save(RM.A.Input));
        if (!LoadAllColumns && !AllowColumns(Mode, ImportMode))
        {
          // In Local mode the selected columns are written here only when AllowColumns does not
          // hold; otherwise they are written below. ReadOverride reads only the first Columns element it finds.
          res.Add(ColumnNames.Save(RM.A.Columns));
        }
      }
      else if (Mode == DatasetImportExportMode.Server)
      {
        // In Server mode LinkSource is always written. The connector element is added only without
        // a server link, which matches the condition ReadOverride checks before reading it.
        res.Add(
          XmlUtil.CreateAttribute(RM.A.LinkSource, UseServerLink),
          ServerFilePath.Save(RM.A.ServerPath));
        if (!UseServerLink)
        {
          res.Add(DataConnectorDefinition.Save(RM.A.DataConnector));
        }
      }
      // Gated by the same AllowColumns test as ReadOverride, so the AllColumns attribute exists
      // only where it will be read back.
      if (AllowColumns(Mode, ImportMode))
      {
        res.Add(XmlUtil.CreateAttribute(RM.A.AllColumns, LoadAllColumns));
        if (!LoadAllColumns)
        {
          res.Add(ColumnNames.Save(RM.A.Columns));
        }
      }
      // Both flags are written together whenever metadata can be imported, even when one of them
      // is unused in the current mode.
      if (AllowMetadata(ImportMode))
      {
        res.Add(
          XmlUtil.CreateAttribute(RM.A.ImportFileMetadata, ImportFileMetadata),
          XmlUtil.CreateAttribute(RM.A.ImportCustomProperties, ImportCustomProperties));
      }
      return res;
    }
    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>ActionBase.</returns>
    public override ActionBase Clone()
    {
      // Every setting is copied explicitly after the base clone, whichever Mode is active, so
      // switching Mode on the clone keeps the other branch's settings.
      ImportDatasetAction res = Clone<ImportDatasetAction>();
      res.Mode = Mode;
      // The new action is passed as the owner, because an InputFileDefinition is built with a
      // reference to its action, as the constructors show.
      res.InputFileDefinition = InputFileDefinition.Clone(res);
      res.UseServerLink = UseServerLink;
      res.DataConnectorDefinition = DataConnectorDefinition.Clone();
      res.ServerFilePath = ServerFilePath.Clone();
      res.Password = Password;
      res.ImportMode = ImportMode;
      res.LoadAllColumns = LoadAllColumns;
      // Cloned so that editing columns on the copy does not change this action's list.
      res.ColumnNames = ColumnNames.Clone();
      res.ImportFileMetadata = ImportFileMetadata;
      res.ImportCustomProperties = ImportCustomProperties;
      return res;
    }
    /// <summary>
    /// Runs the base invalidation first and then drops any override, so a stale override is not
    /// kept once the output is invalidated.
    /// </summary>
    public override void InvalidateOutput()
    {
      base.InvalidateOutput();
      OverrideOutput = null;
    }
    #region IActionWithDataConnector<MorphServerDataConnector> Members
    /// <summary>
    /// Returns null unless the action is in Server mode without a server link. Callers that list
    /// connectors therefore see only a connector that is actually used.
    /// </summary>
    DataConnectors.DataConnectorDefinition Actions.IActionWithDataConnector.DataConnectorDefinition
    {
      get
      {
        if (Mode != DatasetImportExportMode.Server || UseServerLink)
        {
          return null;
        }
        return DataConnectorDefinition;
      }
    }
    /// <summary>
    /// Sets the name of the data connector reference.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="isShared">if set to <c>true</c> [is shared].</param>
    public void SetDataConnectorReference(string name, bool isShared)
    {
      // Switches to Server mode but leaves UseServerLink as it is. If UseServerLink is already
      // true, the interface property above still returns null.
      Mode = DatasetImportExportMode.Server;
      DataConnectorDefinition.SetReference(name, isShared);
    }
    #endregion
    /// <summary>
    /// Generates the documentation.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="appendices">The appendices.</param>
    /// <param name="sharedDataConnectors">The shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
    {
      // Builds readable text per mode: Local describes columns and input files, and every other
      // Mode is described as a server import. Data and DataMetadata document the data; Metadata
      // documents only the metadata.
      if (Mode == DatasetImportExportMode.Local)
      {
        if (HelperUtil.IsOneOf(ImportMode, ImportDatasetMode.Data, ImportDatasetMode.DataMetadata))
        {
          // The column phrase is either "all columns" or a count of ColumnNames plus an inclusion
          // phrase. The file phrase depends on whether one file is read or several are merged.
          step.Description.AddText(string.Format(RM.DIS.ImportReadsColumns, LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames, RM.DOC.Column) + " " + HelperUtil.GetInclusionPhrase(true), InputFileDefinition.Mode == InputFileDefinitionMode.Single ? RM.DOC.InputFile : RM.DOC.InputFilesAreMerged), null);
          if (!LoadAllColumns)
          {
            // The chosen columns are listed only when not all columns are loaded, matching the
            // count used in the phrase above.
            step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
          }
          InputFileDefinition.GenerateDocumentation(step, RM.DOC.InputFromWhichTheColumnsAreLoaded);
          if (ImportMode == ImportDatasetMode.DataMetadata)
          {
            step.Items.Add(new Paragraph(RM.DOC.ImportAsColumnSpecifiedByTheUser + GetFileMetaDataString() + "."));
          }
        }
        else if (ImportMode == ImportDatasetMode.Metadata)
        {
          // In Metadata-only mode the metadata phrase from GetFileMetaDataString takes the place
          // of the column phrase in the same format string.
          step.Description.AddText(string.Format(RM.DIS.ImportReadsColumns, GetFileMetaDataString(), InputFileDefinition.Mode == InputFileDefinitionMode.Single ? RM.DOC.InputFile : RM.DOC.InputFilesAreMerged), null);
          InputFileDefinition.GenerateDocumentation(step, RM.DOC.InputFromWhichTheColumnsAreLoaded);
        }
      }
      else
      {
        if (HelperUtil.IsOneOf(ImportMode, ImportDatasetMode.Data, ImportDatasetMode.DataMetadata))
        {
          if (UseServerLink)
          {
            step.Description.AddText(RM.DIS.ImportFromOriginServer, null);
          }
          else
          {
            // Writes the connector's documentation text, using AndFrom and Dot as the surrounding
            // phrases.
            DataConnectorDefinition.GenerateDocumentation<MorphServerDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, RM.DOC.AndFrom, RM.DOC.Dot);
          }
          // The file path sentence follows either the server link text or the connector text, so
          // the description always ends with where the file is.
          step.Description.AddText(RM.DOC.AndFilePath + ServerFilePath.ToString(RM.DOC.File, RM.DOC.Path, false, string.Empty) + RM.DOC.Dot, null);
          if (ImportMode == ImportDatasetMode.DataMetadata)
          {
            step.Items.Add(new Paragraph(RM.DOC.ImportAsColumnSpecifiedByTheUser + GetFileMetaDataString() + "."));
          }
        }
        else if (ImportMode == ImportDatasetMode.Metadata)
        {
          if (UseServerLink)
          {
            step.Description.AddText(RM.DOC.MetaData + GetFileMetaDataString() + RM.DIS.ImportFromOriginServerMetadata, null);
          }
          else
          {
            // The metadata phrase is passed in as the connector text's leading fragment instead of
            // being added on its own, unlike the server-link branch.
            DataConnectorDefinition.GenerateDocumentation<MorphServerDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, RM.DOC.MetaData + GetFileMetaDataString() + RM.DIS.ImportMetadataFrom, RM.DOC.Dot);
          }
          step.Description.AddText(RM.DOC.AndFilePath + ServerFilePath.ToString(RM.DOC.File, RM.DOC.Path, false, string.Empty) + RM.DOC.Dot, null);
        }
      }
    }
    /// <summary>
    /// Determines if columns can be chosen for the specified import mode
    /// </summary>
    /// <param name="mode">The Import/Export mode</param>
    /// <param name="importMode">The ImportDataset mode</param>
    /// <returns><c>true</c> if user can choose columns; otherwise, <c>false</c>.</returns>
    public static bool AllowColumns(DatasetImportExportMode mode, ImportDatasetMode importMode)
    {
      return (mode == DatasetImportExportMode.Local) && HelperUtil.IsOneOf(importMode, ImportDatasetMode.Data, ImportDatasetMode.DataMetadata);
    }
    /// <summary>
    /// True for Metadata and DataMetadata and false for Data. Mode plays no part, so server imports
    /// can also carry the metadata flags.
    /// </summary>
    public static bool AllowMetadata(ImportDatasetMode importMode)
    {
      return HelperUtil.IsOneOf(importMode, ImportDatasetMode.Metadata, ImportDatasetMode.DataMetadata);
    }

    /// <summary>
    /// Open-file dialog filter in "label|pattern" form, built from the shared dataset file
    /// extension.
    /// </summary>
    public string Filter
    {
      get { return "TordaNix Dataset|*" + FSContracts.Import.DatasetFileExtension; }
    }

    public string DefaultExtension
    {
      get { return FSContracts.Import.DatasetFileExtension; }
    }

    /// <summary>
    /// The wildcard pattern made from the same extension, used for file searches.
    /// </summary>
    public string SearchExtensions
    {
      get { return "*" + FSContracts.Import.DatasetFileExtension; }
    }

    /// <summary>
    /// Builds the phrase describing which metadata is imported. Example: both flags true gives the
    /// "including" phrase; only ImportFileMetadata gives "excluding"; only ImportCustomProperties
    /// gives the properties phrase; neither gives an empty string. The leading and trailing spaces
    /// let the phrase sit between other fragments.
    /// </summary>
    private string GetFileMetaDataString()
    {
      string metadataString = string.Empty;
      if (ImportFileMetadata && ImportCustomProperties)
      {
        metadataString = " information, including user-defined properties, ";
      }
      else if (ImportFileMetadata)
      {
        metadataString = " information, excluding user-defined properties, ";
      }
      else if (ImportCustomProperties)
      {
        metadataString = " user-defined properties, ";
      }
      return metadataString;
    }

    /// <summary>
    /// Names of the columns that file metadata adds to the output, taken from resource strings.
    /// CollectColumnNames uses them in Local mode when file metadata is imported.
    /// </summary>
    public static class FileMetaColumnNames
    {
      public static readonly string Application = Morph.CSContracts.RM.IFM.Application;
      public static readonly string Creator = Morph.CSContracts.RM.IFM.Creator;
      public static readonly string CreatorModifiedDate = Morph.CSContracts.RM.IFM.CreatorModifiedDate;
      public static readonly string CreatorVersion = Morph.CSContracts.RM.IFM.CreatorVersion;
      public static readonly string CreatedDate = Morph.CSContracts.RM.IFM.CreatedDate;
      public static readonly string ModifiedDate = Morph.CSContracts.RM.IFM.ModifiedDate;
      public static readonly string CreatorAccount = Morph.CSContracts.RM.IFM.CreatorAccount;
      public static readonly string RunId = Morph.CSContracts.RM.IFM.RunId;
      public static readonly string TotalRows = Morph.CSContracts.RM.IFM.TotalRows;
      public static readonly string TotalColumns = Morph.CSContracts.RM.IFM.TotalColumns;
      public static readonly string EncryptedColumns = Morph.CSContracts.RM.IFM.EncryptedColumns;
      public static readonly string AnalysisView = Morph.CSContracts.RM.IFM.AnalysisView;
      public static readonly string MetadataValidation = Morph.CSContracts.RM.IFM.MetadataValidation;
      /// <summary>
      /// Returns the 13 names in a new array on each call, so a caller that changes the array does
      /// not affect other callers.
      /// </summary>
      public static string[] GetAllFileMetaColumnNames()
      {
        return new string[] {
          Application,
          Creator,
          CreatorModifiedDate,
          CreatorVersion,
          CreatedDate,
          ModifiedDate,
          CreatorAccount,
          RunId,
          TotalRows,
          TotalColumns,
          EncryptedColumns,
          AnalysisView,
          MetadataValidation
          };
      }
    }
  }
}
