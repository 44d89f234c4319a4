/*
 * Defines a step that exports the dataset to a 1010data table through a data connector. Mode is
 * Append or Create. The table definition holds the target table path and its column list.
 * InitializeProperties seeds the columns from the input's fields when the list is empty, mapping
 * each suggested column type to a 1010data type with a default format. The connector, mode and
 * table definition are read and saved in every mode. Mode only affects whether column names are
 * collected.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
	[ActionCategory("Export", "Database")]
	[DisplayName("Export to 1010data")]
	[MiniHelp("Export to a 1010data cloud database.")]
	[HelpTopic("export1010data")]
	public class ExportTenTenDataTransformation : ActionBase, IActionWithDataConnector
	{
		TenTenDataExportMode mode;
		DataConnectorDefinition dataConnector = new DataConnectorDefinition();
		TenTenDataTableDefinition tableDefinition = new TenTenDataTableDefinition();

		public ExportTenTenDataTransformation()
			: base(1, 1)
		{
		}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return dataConnector; }
			set { dataConnector = value; }
		}

		public TenTenDataExportMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public TenTenDataTableDefinition TableDefinition
		{
			get { return tableDefinition; }
			set { tableDefinition = value; }
		}

		public override void InitializeProperties(Project proj, Table table)
		{
			base.InitializeProperties(proj, table);

			// Columns are seeded only when the list is empty, so columns that were already defined
			// survive a later initialization.
			if (CollectionUtil.IsListNullOrEmpty(TableDefinition.Columns))
			{
				if (MetaDataset.IsCalculated(FirstInput))
				{
					foreach (Field field in FirstInput.Dataset.Fields)
					{
						// The type is found in two steps: a general column type is suggested for
						// the field, and that type is then converted to a 1010data column type.
						TenTenDataColumnType tt = ContractsUtil.GetTenTenDataColumnType(TypeDetector.SuggestColumnType(field));
						// Each column gets its own new default format object.
						TableDefinition.Columns.Add(new TenTenDataColumn(field.Name, tt, new TenTenDataFormat()));
					}
				}
			}
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "DataConnectorDefinition");
			// Unlike the connector check, the table definition also receives the first input.
			TableDefinition.ValidateProperties(res, proj.Parameters, FirstInput);
		}

		public override string Description
		{
			get
			{
				// The table path is rendered with ToString("") and followed by the connector
				// description.
				return ArePropertiesValid ? ("Export to table " + TableDefinition.TablePath.ToString("")
                    + " using: " + DataConnectorDefinition.Description) : null;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (ArePropertiesValid)
				{
					// A Constant connector name is shown as it is. Any other type is shown through
					// ContractsUtil.ParameterName.
					var cn = (DataConnectorDefinition.Type == TypifiedPathType.Constant) ? DataConnectorDefinition.Name : ContractsUtil.ParameterName(DataConnectorDefinition.Name);
					return new InputOutputDescription("1010data database", cn);
				}
				else
				{
					return null;
				}
			}
		}

		public override bool CausesSideEffects
		{
			get { return !IsSkipped; }
		}

		public override void CollectColumnNames()
		{
			// Column names are reported only in Create mode. In Append mode the table definition's
			// columns are not collected.
			if (Mode == TenTenDataExportMode.Create)
			{
				TableDefinition.CollectColumnNames(RefColumnNames);
			}
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			// The table definition's parameters are collected regardless of Mode.
			TableDefinition.CollectParameterNames(RefParameterNames);
		}

		public override void ReadOverride(XElement data)
		{
			DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
			// Append is used when the Mode attribute is missing.
			Mode = XmlUtil.GetXAttributeEnumValue(data, "Mode", TenTenDataExportMode.Append);
			TableDefinition.Read(data.Element("TableDefinition"));
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			elem.Add(DataConnectorDefinition.Save("DataConnectorDefinition"), new XAttribute("Mode", Mode), TableDefinition.Save("TableDefinition"));
			return elem;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			// Only the connector line is documented. The table path, mode and columns do not
			// appear in the generated documentation.
			DataConnectorDefinition.GenerateDocumentation<TenTenDataConnector>(step.Description, Project, "Export to 1010data via ", ".");
		}
	}
}
