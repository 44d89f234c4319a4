using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions {
  /// <summary>
  /// Defines a Tableau export action.
  /// </summary>
  [DisplayName("Export to Tableau")]
  [HelpTopic("exporttableau")]
  [MiniHelp("Publish a data source to Tableau Server/Online, or export into a Hyper or TDE file.")]
  [ActionCategory("Export", "App/Cloud", "File")]
  [ActionCapability(ActionCapability.ExportData)]
  [LogicOwner(CodeOwners.Caltavel_Wellazo)]
  public class ExportTableauAction : ActionBase, IActionWithDataConnector<TableauDataConnectorBase>, IActionWithPathDependencies {
    /// <summary>
    /// Maximum length of the data source description.
    /// </summary>
    public const int AboutMaxLength = 4000;

    /// <summary>
    /// ReadOverride treats a missing Mode attribute as File.
    /// </summary>
    private TableauExportMode _mode;
    private bool _useHyper;
    private TypifiedPath _fileName = new TypifiedPath();
    private ExportColumnCollection _columns = new ExportColumnCollection();
    private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
    private TypifiedText _projectName = new TypifiedText();
    private TypifiedText _dataSource = new TypifiedText();
    private TypifiedExpression _about = new TypifiedExpression(TypifiedExpressionType.Constant);
    private TableauDataSourceExistsOption _dataSourceExistsOption;
    private FileExistsOptionWithRename _fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;
    /// <summary>
    /// Static, so it is shared by every instance; it is read in the constructor.
    /// </summary>
    private static bool _isHyperAddonInstalled;

    /// <summary>
    /// Initializes a new action instance.
    /// </summary>
    public ExportTableauAction()
      : base(1, 1) {
      // Only actions created after IsHyperAddonInstalled is set pick up Hyper as the default. A
      // loaded file-mode action without a UseHyper attribute still gets false.
      UseHyper = IsHyperAddonInstalled;
    }

    /// <summary>
    /// Gets or sets Tableau export mode.
    /// </summary>
    public TableauExportMode Mode {
      get { return _mode; }
      set { _mode = value; }
    }

    /// <summary>
    /// Gets the kind of dependency created by this action.
    /// </summary>
    public DependencyKind DependencyKind {
      get { return DependencyKind.Outbound; }
    }

    /// <summary>
    /// Gets or sets a flag specifying whether to use Hyper instead of TDE.
    /// </summary>
    public bool UseHyper {
      get { return _useHyper; }
      set { _useHyper = value; }
    }

    /// <summary>
    /// Gets or sets a path to the export file.
    /// </summary>
    public TypifiedPath FileName {
      get { return _fileName; }
      set { _fileName = value; }
    }

    /// <summary>
    /// Gets or sets list of columns to export.
    /// </summary>
    public ExportColumnCollection Columns {
      get { return _columns; }
      set { _columns = value; }
    }

    /// <summary>
    /// Gets or sets data connector definition.
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition {
      get { return _dataConnectorDefinition; }
      set { _dataConnectorDefinition = value; }
    }

    /// <summary>
    /// Gets or sets the name of the Tableau project.
    /// </summary>
    public TypifiedText ProjectName {
      get { return _projectName; }
      set { _projectName = value; }
    }

    /// <summary>
    /// Gets or sets the name of the Tableau data source.
    /// </summary>
    public TypifiedText DataSource {
      get { return _dataSource; }
      set { _dataSource = value; }
    }

    /// <summary>
    /// Gets or sets data source description.
    /// </summary>
    public TypifiedExpression About {
      get { return _about; }
      set { _about = value; }
    }

    /// <summary>
    /// Gets or sets the behavior when the Tableau data source by the same name already exists.
    /// </summary>
    public TableauDataSourceExistsOption DataSourceExistsOption {
      get { return _dataSourceExistsOption; }
      set { _dataSourceExistsOption = value; }
    }

    /// <summary>
    /// Gets or sets the behavior when the data destination already exists.
    /// </summary>
    public FileExistsOptionWithRename FileExistsOption {
      get { return _fileExistsOption; }
      set { _fileExistsOption = value; }
    }

    /// <summary>
    /// Initializes action properties based on the specified table.
    /// </summary>
    /// <param name="table">A table.</param>
    public override void InitializeProperties(Table table) {
      base.InitializeProperties(table);  // always invoke the base method first

      // Columns are filled only when none are defined and the input dataset is calculated, so a
      // user-edited list is never overwritten.
      if (CollectionUtil.IsListNullOrEmpty(Columns) && MetaDataset.IsCalculated(FirstInput)) {
        foreach (var field in FirstInput.Dataset.Fields) {
          ColumnType columnType = TypeDetector.SuggestColumnType(field);
          if (columnType == ColumnType.Mixed) {
            columnType = ColumnType.Text;  // no direct match of a mixed type is available
          }
          Columns.Add(new ExportColumn(field.Name, columnType));
        }
      }
    }

    /// <summary>
    /// Checks whether the action's properties are valid and appends all detected errors to the specified collection.
    /// </summary>
    /// <param name="res">A collection of validation error messages.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // Each mode validates only its own destination settings. About is optional (false) but
      // capped at AboutMaxLength, 4000 characters.
      if (Mode == TableauExportMode.Server) {
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, StringResources.DataConnector);
        ProjectName.ValidateProperties(res, StringResources.ProjectName, true, Module.Parameters, FirstInput);
        DataSource.ValidateProperties(res, StringResources.DataSource, true, Module.Parameters, FirstInput);
        About.ValidateProperties(res, StringResources.About, false, AboutMaxLength);
      } else if (Mode == TableauExportMode.File) {
        FileName.ValidateProperties(res, StringResources.FileName, true, Project, Module.Parameters, FirstInput, true);
      }
      // At least one export column is required in both modes.
      if (!Columns.Any()) {
        res.Add(StringResources.ColumnsAreNotSpecified);
      }
    }

    /// <summary>
    /// Returns a human-readable action description.
    /// </summary>
    public override string Description {
      get {
        if (ArePropertiesValid) {
          if (Mode == TableauExportMode.File) {
            string fileType = UseHyper ? "Hyper" : "TDE";
            return String.Format(StringResources.ExportTableauActionFile, fileType, FileName.ToString(true, null));
          } else {
            return String.Format(StringResources.ExportTableauActionServer, DataSource.ToString(), DataConnectorDefinition.Description);
          }
        } else {
          return null;
        }
      }
    }

    /// <summary>
    /// Gets a description of the action's input/output.
    /// </summary>
    public override InputOutputDescription InputOutputDescription {
      get {
        if (Mode == TableauExportMode.File) {
          if (!FileName.ArePropertiesValid(true, Project, Module.Parameters, FirstInput, false)) {
            return new InputOutputDescription(StringResources.File, string.Empty, false);
          } else {
            return FileName.ToInputOutputDescription(StringResources.File);
          }
        } else {
          // The server entry is marked valid only when the connector, project and data source are
          // all valid. Its text reads "<connector> / Project: <project> / Data Source: <data
          // source>".
          if (
            !DataConnectorDefinition.ArePropertiesValid(Module.Parameters) ||
            !ProjectName.ArePropertiesValid(true, Module.Parameters, FirstInput) ||
            !DataSource.ArePropertiesValid(true, Module.Parameters, FirstInput)
          ) {
            return new InputOutputDescription(StringResources.Server, string.Empty, false);
          } else {
            return new InputOutputDescription(StringResources.Server,
              string.Format("{0} / Project: {1} / Data Source: {2}",
              DataConnectorDefinition.Description,
              ProjectName.ToString(),
              DataSource.ToString()),
              true);
          }
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether ability to perfrom the action depends on execution of preceding actions.
    /// </summary>
    public override bool CausesSideEffects {
      get { return true; }
    }

    /// <summary>
    /// Collects paths referenced by the action.
    /// </summary>
    /// <param name="parameters">A collection of project parameter objects.</param>
    /// <returns>A collection of paths.</returns>
    public PathInfo[] CollectPathDependencies(ParameterCollection parameters) {
      // Server mode writes no local file, so it reports no path dependency.
      if (Mode != TableauExportMode.File) {
        return new PathInfo[0];
      }
      return new PathInfo[] {
        PathInfo.FromTypifiedPath(FileName, Project, parameters, FirstInput, false, DependencyKind.Outbound)
      };
    }

    /// <summary>
    /// Collects column names references.
    /// </summary>
    public override void CollectColumnNames() {
      if (Mode == TableauExportMode.File) {
        FileName.CollectColumnNames(RefColumnNames);
      } else {
        ProjectName.CollectColumnNames(RefColumnNames);
        DataSource.CollectColumnNames(RefColumnNames);
      }
      // Export column names are collected in both modes.
      CollectColumnNames(Columns.Select(c => c.Name));
    }

    /// <summary>
    /// Collects parameterization property values.
    /// </summary>
    public override void CollectParameterNames() {
      // Only the settings of the current mode contribute parameter references.
      switch (Mode) {
        case TableauExportMode.File:
          FileName.CollectParameterNames(RefParameterNames);
          break;
        case TableauExportMode.Server:
          DataConnectorDefinition.CollectParameterNames(RefParameterNames);
          ProjectName.CollectParameterNames(RefParameterNames);
          DataSource.CollectParameterNames(RefParameterNames);
          break;
      }
    }

    /// <summary>
    /// Deserializes the action from a serialized representation.
    /// </summary>
    /// <param name="data">A serialized representation of the action.</param>
    public override void ReadOverride(XElement data) {
      // Mode is read first because it decides which of the elements below are read.
      Mode = XmlUtil.GetXAttributeEnumValue<TableauExportMode>(data, "Mode", TableauExportMode.File);
      if (Mode == TableauExportMode.File) {
        // The settings of the inactive mode are not read and keep their current values. In server
        // mode this includes UseHyper, which keeps the constructor's value.
        UseHyper = XmlUtil.GetXAttributeBoolValue(data, "UseHyper", false);
        FileName.Read(data.Element("File_name"));
        FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOption", FileExistsOptionWithRename.HaltProjectExecution);
      } else {
        DataConnectorDefinition.Read(data.Element("Data_connector"));
        ProjectName.Read(data.Element("Project_name"));
        DataSource.Read(data.Element("Data_source"));
        // About may be missing; it then keeps its initial constant expression.
        if (data.Element("About") != null) {
          About.Read(data.Element("About"));
        }
        DataSourceExistsOption = XmlUtil.GetXAttributeEnumValue<TableauDataSourceExistsOption>(data, "DataSourceExistsOption", TableauDataSourceExistsOption.HaltProjectExecution);
      }
      // Columns are read in both modes.
      Columns.Read(data.Element("Columns"));
    }

    /// <summary>
    /// Serializes the action.
    /// </summary>
    /// <param name="name">Node name.</param>
    /// <returns>A serialized representation of the action.</returns>
    public override XElement Save(string name) {
      XElement data = base.Save(name);
      // Mode and Columns are always written; the other settings are written only for the current
      // mode. Saving after a mode switch therefore drops the previous mode's settings.
      data.Add(
        XmlUtil.CreateAttribute("Mode", Mode),
        Columns.Save("Columns")
      );
      if (Mode == TableauExportMode.File) {
        data.Add(
          XmlUtil.CreateAttribute("UseHyper", UseHyper),
          FileName.Save("File_name"),
          XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption)
        );
      } else {
        data.Add(
          DataConnectorDefinition.Save("Data_connector"),
          ProjectName.Save("Project_name"),
          DataSource.Save("Data_source"),
          About.Save("About"),
          XmlUtil.CreateAttribute("DataSourceExistsOption", DataSourceExistsOption)
        );
      }
      return data;
    }

    /// <summary>
    /// Converts the action to a deep copy.
    /// </summary>
    /// <returns>A cloned action object.</returns>
    public override ActionBase Clone() {
      // Settings of both modes are copied, unlike Save, so a copy keeps the inactive mode's
      // values.
      ExportTableauAction res = Clone<ExportTableauAction>();
      res.Mode = Mode;
      res.UseHyper = UseHyper;
      res.FileName = FileName.Clone();
      res.Columns = Columns.Clone();
      res.DataConnectorDefinition = DataConnectorDefinition.Clone();
      res.ProjectName = ProjectName.Clone();
      res.DataSource = DataSource.Clone();
      res.About = About.Clone();
      res.DataSourceExistsOption = DataSourceExistsOption;
      res.FileExistsOption = FileExistsOption;
      return res;
    }

    /// <summary>
    /// Through the interface the connector exists only in Server mode; in File mode callers get
    /// null, while the public property still returns the definition.
    /// </summary>
    DataConnectorDefinition IActionWithDataConnector.DataConnectorDefinition {
      get {
        if (Mode != TableauExportMode.Server) {
          return null;
        } else {
          return DataConnectorDefinition;
        }
      }
    }

    /// <summary>
    /// Gets or sets the data connector for this action.
    /// </summary>
    /// <param name="name">A data connector name.</param>
    /// <param name="isShared">True for a shared data base connector.</param>
    public void SetDataConnectorReference(string name, bool isShared) {
      // Assigning a connector switches to Server mode; otherwise the interface property above
      // would keep returning null.
      Mode = TableauExportMode.Server;
      ProjectUtil.CreateReference(DataConnectorDefinition, name, isShared);
    }

    /// <summary>
    /// Generates action documentation.
    /// </summary>
    /// <param name="step">A governing step.</param>
    /// <param name="appendices">Documentation appendices (supporting topics).</param>
    /// <param name="sharedDataConnectors">A collection of shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
      if (Mode == TableauExportMode.File) {
        if (UseHyper) {
          step.Description.AddText("Export source to Hyper file ", null);
        } else {
          step.Description.AddText("Export source to Tableau Data Extract (TDE) file ", null);
        }
        FileName.AddToDocumentation(step.Description, null, null);
        step.Description.AddText(".", null);
        step.Description.AddDestinationFileExistsOptionDocumentation(FileExistsOption);
      } else {
        // The connector's runtime type decides how the connection is documented.
        DataConnectorBase connector = DataConnectorDefinition.GetDataConnector(sharedDataConnectors, Project.DataConnectors, Module.Parameters);
        DataConnectorDefinition.GenerateDocumentation(connector.GetType(), step.Description, Project, sharedDataConnectors, Module.Parameters, "Connect", ".");
        step.Description.AddText(" Import source into project " + ProjectName.ToString() + ".", null);
        step.Description.AddText(" Data source name: " + DataSource.ToString() + ".", null);
        if (About.HasValue) {
          step.Description.AddText(" Data source description:", null);
          step.Description.AddExpression(About.Value, About.Type == TypifiedExpressionType.Constant);
        }
        // The texts are picked by the option's integer value, so their order must follow the order
        // of the TableauDataSourceExistsOption members.
        step.Description.AddText(" When the data source by the same name already exists: " +
          HelperUtil.Choose((int)DataSourceExistsOption,
            "Halt project execution.", "Ignore.", "Overwrite."), null);
      }
      // The column table is emitted only when at least one column is defined.
      if (!CollectionUtil.IsListNullOrEmpty(Columns)) {
        Documentation.Table tblErrors = new Documentation.Table(2);
        tblErrors.AddRow("Column name", "Data type");
        foreach (ExportColumn column in Columns) {
          tblErrors.AddRow(ContractsUtil.ColumnName(column.Name), EnumUtil.GetEnumDescription(column.Type));
        }
        step.Items.Add(tblErrors);
      }
    }

    /// <summary>
    /// Gets or sets a flag indicating whether or not Tableau Hyper API is available.
    /// </summary>
    public static bool IsHyperAddonInstalled {
      // Process-wide setting; it affects only ExportTableauAction instances constructed
      // afterwards.
      get { return _isHyperAddonInstalled; }
      set { _isHyperAddonInstalled = value; }
    }
  }
}
