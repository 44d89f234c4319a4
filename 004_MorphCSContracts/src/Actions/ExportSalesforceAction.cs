/*
 * Describes a project step that inserts the current dataset's records into a Salesforce object
 * through a data connector, which may refer to a shared connector. Column mapping is either
 * automatic, using dataset column names as field names, or explicit, using a list of
 * dataset-to-Salesforce name pairs. The mode gates the mapping list throughout: it is validated,
 * collected, saved, read and documented only in explicit mode. Besides validation, XML persistence
 * and cloning, the action produces descriptions and project documentation and declares an outbound
 * dependency and side effects.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// This Morph action exports data from current dataset into a Salesforce object.
	/// </summary>
	[DisplayName("Export to Salesforce")]
	[HelpTopic("exportsalesforce")]
    [MiniHelp("Insert records into a Salesforce object.")]
    [ActionCategory("Export", "App/Cloud")]
	[ActionCapability(ActionCapability.ExportData)]
	public class ExportSalesforceAction : ActionBase, IActionWithDataConnector<DataConnectors.SalesforceDataConnector>
	{
		#region Members

		private DataConnectors.DataConnectorDefinition _connector = new DataConnectors.DataConnectorDefinition();
		private TypifiedText _objectName = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// The field initialisers leave this and the mapping mode at their enum zero value.
		/// ReadOverride instead falls back to Fail and Automatic when the attributes are missing.
		/// </summary>
		private SalesforceResultHandlingOption _resultHandlingOption;
		private ExportDbColumnMappingMode _columnMappingMode;
		/// <summary>
		/// The list is kept and cloned in both modes, but it is only used when the mapping mode is
		/// Explicit.
		/// </summary>
		private SalesforceColumnMappingCollection _columnMappings = new SalesforceColumnMappingCollection();

		#endregion

		#region Constructors

		public ExportSalesforceAction()
			: base(1, 1)
		{
		}

		#endregion

		#region Properties

		#region IActionWithDataConnector Members

		public DataConnectors.DataConnectorDefinition DataConnectorDefinition
		{
			get { return _connector; }
			set { _connector = value; }
		}

        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

		/// <summary>
		/// Outbound because the action sends data to the Salesforce account rather than reading
		/// from it.
		/// </summary>
		public DependencyKind DependencyKind
		{
			get { return DependencyKind.Outbound; }
		}

		#endregion

		public TypifiedText ObjectName
		{
			get { return _objectName; }
			set { _objectName = value; }
		}

		public SalesforceResultHandlingOption ResultHandlingOption
		{
			get { return _resultHandlingOption; }
			set { _resultHandlingOption = value; }
		}

		public ExportDbColumnMappingMode ColumnMappingMode
		{
			get { return _columnMappingMode; }
			set { _columnMappingMode = value; }
		}

		public SalesforceColumnMappingCollection ColumnMappings
		{
			get { return _columnMappings; }
			set { _columnMappings = value; }
		}
		
		#endregion

		#region ActionBase methods

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Salesforce account");
			this.ObjectName.ValidateProperties(res, "Salesforce object name", true, this.Module.Parameters, this.FirstInput);

			// Mappings are checked against the first input only in explicit mode. In automatic
			// mode the list is ignored even if it holds entries.
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit
				&& this.ColumnMappings != null)
				this.ColumnMappings.ValidateProperties(res, this.FirstInput);
		}

		public override string? Description
		{
			get
			{
				if (this.ArePropertiesValid)
					return "Export to Salesforce object " + this.ObjectName.ToString("object", "dataset", false, string.Empty) + " via " + this.DataConnectorDefinition.Description;

				return null;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				// Unlike Description, this depends only on the connector being valid, not on all
				// properties. Otherwise it reports Salesforce with an empty description.
				if (this.DataConnectorDefinition.ArePropertiesValid(this.Module.Parameters))
					return new InputOutputDescription("Salesforce", this.DataConnectorDefinition.Description, true);

				return new InputOutputDescription("Salesforce", string.Empty, false);
			}
		}

		public override bool CausesSideEffects
		{
			get { return true; }
		}

		#endregion

		#region Column and parameter names

		public override void CollectColumnNames()
		{
			this.ObjectName.CollectColumnNames(this.RefColumnNames);
			// Only the dataset-side names (Names1) of explicit mappings are collected as column
			// references; Salesforce field names are left out.
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
				this.CollectColumnNames(this.ColumnMappings.Names1);
		}

		public override void CollectParameterNames()
		{
			this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
			this.ObjectName.CollectParameterNames(this.RefParameterNames);
		}

		#endregion

		#region Save & Read

		public override void ReadOverride(XElement data)
		{
			this.DataConnectorDefinition.Read(data.Element("Connector"));
			this.ObjectName.Read(data.Element("ObjectName"));
			this.ResultHandlingOption = XmlUtil.GetXAttributeEnumValue<SalesforceResultHandlingOption>(data, "ResultHandlingOption", SalesforceResultHandlingOption.Fail);
			this.ColumnMappingMode = XmlUtil.GetXAttributeEnumValue<ExportDbColumnMappingMode>(data, "ColumnMappingMode", ExportDbColumnMappingMode.Automatic);

			// Mappings are read only in explicit mode, matching Save, which writes them only in
			// that mode. Switching to automatic and saving therefore drops any mappings from the
			// XML.
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
				this.ColumnMappings.Read(data.Element("ColumnMappings"));
		}

		public override XElement Save(string name)
		{
			XElement result = base.Save(name);
			result.Add(this.DataConnectorDefinition.Save("Connector"));
			result.Add(this.ObjectName.Save("ObjectName"));
			result.Add(XmlUtil.CreateAttribute("ResultHandlingOption", this.ResultHandlingOption));
			result.Add(XmlUtil.CreateAttribute("ColumnMappingMode", this.ColumnMappingMode));
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
				result.Add(this.ColumnMappings.Save("ColumnMappings"));
			return result;
		}

		public override ActionBase Clone()
		{
			var result = base.Clone<ExportSalesforceAction>();
			result.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
			result.ObjectName = this.ObjectName.Clone();
			result.ResultHandlingOption = this.ResultHandlingOption;
			result.ColumnMappingMode = this.ColumnMappingMode;
			result.ColumnMappings = this.ColumnMappings.Clone();
			return result;
		}

		#endregion

		#region Project body documentation

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			// The texts added after the connector part each begin with a space so they follow on
			// in the same description.
			this.DataConnectorDefinition.GenerateDocumentation<DataConnectors.SalesforceDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, "Connector", ".");

			step.Description.AddText(" The following Salesforce object will be targetted: "
						+ this.ObjectName.ToString("object", "dataset", false, string.Empty) + ".");

			// States the result-handling choice using the description attached to its enum value.
			step.Description.AddText(" " + EnumUtil.GetEnumDescription(this.ResultHandlingOption) + ".", null);

			// Automatic mode gets a single sentence. Explicit mode gets a two-column table with a
			// header row and one row per mapping, with the dataset column first.
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
				step.AddParagraph("Fields used in export will be the names of the dataset columns, without any change.");
			else
			{
				step.AddParagraph("Columns used in export, from data set to Salesforce object are mapped like this:");

				var table = new Documentation.Table(2);
				table.AddRow("Column name in dataset", "Salesforce field name");
				foreach (var item in this.ColumnMappings)
					table.AddRow(ContractsUtil.ColumnName(item.Name1), ContractsUtil.ColumnName(item.Name2));

				step.Items.Add(table);
			}
		}

		#endregion
	}
}
