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

namespace Morph.CSContracts.Actions {
  /// <summary>
  /// Defines a SharePoint export action.
  /// </summary>
  [DisplayName("Export to SharePoint list")]
  [HelpTopic("exportsharepointlist")]
  [MiniHelp("Append rows to SharePoint list.")]
  [ActionCategory("Export", "App/Cloud")]
  [ActionCapability(ActionCapability.ExportData)]
  [LogicOwner(CodeOwners.Prileren_Zaltezo)]
  public class ExportSharePointListAction : ActionBase, IActionWithDataConnector<SharePointDataConnector> {
    private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
    private TypifiedText _listTitle = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// A new action resolves lookup columns, but ReadOverride falls back to Transparent when the
    /// ResolveLookupColumns attribute is missing, so a loaded action without it behaves differently
    /// from a new one.
    /// </summary>
    private SharePointLookupResolutionMode _lookupResolutionMode = SharePointLookupResolutionMode.Resolve;
    private ExportDbColumnMappingMode _columnMappingMode;
    private SharePointColumnMappingCollection _columnMappings = new SharePointColumnMappingCollection();

    /// <summary>
    /// Initializes a new action instance.
    /// </summary>
    public ExportSharePointListAction()
      : base(1, 1) {
    }

    /// <summary>
    /// Gets or sets data connector.
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition {
      get { return _dataConnectorDefinition; }
      set { _dataConnectorDefinition = value; }
    }

    /// <summary>
    /// Gets or sets the data connector for this action.
    /// </summary>
    /// <param name="name">A data connector name.</param>
    /// <param name="isShared">True for a shared data base connector.</param>
    public void SetDataConnectorReference(string name, bool isShared) {
      ProjectUtil.CreateReference(DataConnectorDefinition, name, isShared);
    }

    /// <summary>
    /// Gets the kind of dependency created by this action.
    /// </summary>
    public DependencyKind DependencyKind {
      get { return DependencyKind.Outbound; }
    }

    /// <summary>
    /// Gets or sets a SharePoint list title.
    /// </summary>
    public TypifiedText ListTitle {
      get { return _listTitle; }
      set { _listTitle = value; }
    }

    /// <summary>
    /// Gets or sets a resulution mode for lookup columns.
    /// </summary>
    public SharePointLookupResolutionMode LookupResolutionMode {
      get { return _lookupResolutionMode; }
      set { _lookupResolutionMode = value; }
    }

    /// <summary>
    /// Gets or sets a column mapping mode.
    /// </summary>
    public ExportDbColumnMappingMode ColumnMappingMode {
      get { return _columnMappingMode; }
      set { _columnMappingMode = value; }
    }

    /// <summary>
    /// Gets or sets the collection of mappings between input and target database table columns.
    /// </summary>
    public SharePointColumnMappingCollection ColumnMappings {
      get { return _columnMappings; }
      set { _columnMappings = value; }
    }

    /// <summary>
    /// Checks whether the action's properties are valid and appends all detected errors to the specified collection.
    /// </summary>
    /// <param name="res">A collection of validation error messages.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // The connector and the list title are always checked; the list title is passed as required
      // (true).
      DataConnectorDefinition.ValidateProperties(res, Module.Parameters, StringResources.DataConnector);
      ListTitle.ValidateProperties(res, StringResources.ListTitle, true, Module.Parameters, FirstInput);
      // Stored mappings are checked only in Explicit mode; in Automatic mode they are ignored,
      // even if some are present.
      if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit) {
        ColumnMappings.ValidateProperties(res, FirstInput);
      }
    }

    /// <summary>
    /// Returns a human-readable action description.
    /// </summary>
    public override string Description {
      get {
        // Returns null rather than a partial sentence while any property is invalid.
        if (ArePropertiesValid) {
          return String.Format(StringResources.ExportSharePointListAction, ListTitle.ToString(), DataConnectorDefinition.Description);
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
        // Only the connector's validity decides this, so an empty or invalid list title still
        // yields a valid input/output entry.
        if (!DataConnectorDefinition.ArePropertiesValid(Module.Parameters)) {
          return new InputOutputDescription(StringResources.DataConnector, string.Empty, false);
        } else {
          return new InputOutputDescription(StringResources.DataConnector, DataConnectorDefinition.Description, true);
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
    /// Collects column names references.
    /// </summary>
    public override void CollectColumnNames() {
      // SharePoint list name
      ListTitle.CollectColumnNames(RefColumnNames);

      // column mappings
      if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit) {
        // Only Names1 are collected, because those are the source (input) columns; Names2 name
        // target list columns, as the documentation table below shows.
        CollectColumnNames(ColumnMappings.Names1);
      }
    }

    /// <summary>
    /// Collects parameterization property values.
    /// </summary>
    public override void CollectParameterNames() {
      DataConnectorDefinition.CollectParameterNames(RefParameterNames);
      ListTitle.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Deserializes the action from a serialized representation.
    /// </summary>
    /// <param name="data">A serialized representation of the action.</param>
    public override void ReadOverride(XElement data) {
      DataConnectorDefinition.Read(data.Element("Data_connector"));
      ListTitle.Read(data.Element("List_title"));
      // A missing ColumnMapping attribute reads as Automatic, which also skips reading
      // Column_mappings below.
      ColumnMappingMode = XmlUtil.GetXAttributeEnumValue<ExportDbColumnMappingMode>(data, "ColumnMapping", ExportDbColumnMappingMode.Automatic);
      LookupResolutionMode = XmlUtil.GetXAttributeEnumValue<SharePointLookupResolutionMode>(data, "ResolveLookupColumns", SharePointLookupResolutionMode.Transparent);

      // column mappings
      if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit) {
        // In Automatic mode the element is not read, so ColumnMappings keeps whatever it already
        // holds.
        ColumnMappings.Read(data.Element("Column_mappings"));
      }
    }

    /// <summary>
    /// Serializes the action.
    /// </summary>
    /// <param name="name">Node name.</param>
    /// <returns>A serialized representation of the action.</returns>
    public override XElement Save(string name) {
      XElement data = base.Save(name);
      // These attributes are always written, so ReadOverride finds them whatever the mapping mode.
      data.Add(DataConnectorDefinition.Save("Data_connector"),
        ListTitle.Save("List_title"),
        XmlUtil.CreateAttribute("ColumnMapping", ColumnMappingMode),
        XmlUtil.CreateAttribute("ResolveLookupColumns", LookupResolutionMode));

      // column mappings
      if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit) {
        // Mappings are written only in Explicit mode, so a save in Automatic mode drops any stored
        // mappings.
        data.Add(ColumnMappings.Save("Column_mappings"));
      }

      return data;
    }

    /// <summary>
    /// Converts the action to a deep copy.
    /// </summary>
    /// <returns>A cloned action object.</returns>
    public override ActionBase Clone() {
      // Reference-typed members are cloned below so the copy shares no mutable state with this
      // action; enum members are copied by value.
      ExportSharePointListAction res = Clone<ExportSharePointListAction>();
      res.DataConnectorDefinition = DataConnectorDefinition.Clone();
      res.ListTitle = ListTitle.Clone();
      res.ColumnMappingMode = ColumnMappingMode;
      // Mappings are cloned in every mode, unlike Save, so a copy keeps them even in Automatic
      // mode.
      res.ColumnMappings = ColumnMappings.Clone();
      res.LookupResolutionMode = LookupResolutionMode;
      return res;
    }

    /// <summary>
    /// Generates action documentation.
    /// </summary>
    /// <param name="step">A governing step.</param>
    /// <param name="appendices">Documentation appendices (supporting topics).</param>
    /// <param name="sharedDataConnectors">A collection of shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
      DataConnectorDefinition.GenerateDocumentation<SharePointDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, "Connection", ".");
      step.Description.AddText(" Titled " + ListTitle.ToString(), null);
      // Every mode other than Transparent is documented as resolving lookup columns.
      if (LookupResolutionMode != SharePointLookupResolutionMode.Transparent) {
        step.Description.AddText(" with option to resolve lookup columns", null);
      }
      if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic) {
        step.AddParagraph(StringResources.AutomaticColumnMappingMode);
      } else {
        step.AddParagraph(StringResources.ExplicitColumnMappingMode);
        // Two columns: the source (input) column, then the target list column it maps to.
        Documentation.Table tblErrors = new Documentation.Table(2);
        tblErrors.AddRow(StringResources.SourceColumn, StringResources.TargetColumn);
        foreach (NamePair mapping in ColumnMappings) {
          tblErrors.AddRow(ContractsUtil.ColumnName(mapping.Name1), ContractsUtil.ColumnName(mapping.Name2));
        }
        step.Items.Add(tblErrors);
      }
    }
  }
}
