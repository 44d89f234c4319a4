/*
 * Defines a step that either writes the dataset to a Tableau Data Extract file or publishes it as
 * a data source on Tableau Server through a data connector. The column list is used in both modes:
 * InitializeProperties fills it from the input's fields when it is empty, validation requires at
 * least one column, and documentation shows it as a table. The file mode uses the path and
 * file-exists action. Every other mode uses the connector, project name, data source and overwrite
 * flag. Read, Save, Description and documentation treat any Mode other than File as the server
 * case, while validation checks the server settings only when Mode is Server.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
	[ActionCategory("Export", "File")]
	[DisplayName("Export to Tableau")]
	[MiniHelp("Publish a data source to Tableau Server, or export into a Tableau Data Extract file.")]
	[HelpTopic("exporttableau")]
	public class ExportTableauTransformation : ActionBase, IActionWithDataConnector
	{
		/// <summary>
		/// Holds the enum's default value until it is set. ReadOverride uses File when the
		/// attribute is missing.
		/// </summary>
		TableauExportMode mode;
		TypifiedPath fileName = new TypifiedPath();
		ExportColumnCollection columns = new ExportColumnCollection();
		DataConnectorDefinition dataConnector = new DataConnectorDefinition();
		TypifiedText projectName = new TypifiedText();
		TypifiedText dataSource = new TypifiedText();
		FileExistsActionWithRename fileExistsAction = FileExistsActionWithRename.HaltProjectExecution;
		bool overwriteExistingDataSource;

		public ExportTableauTransformation()
			: base(1, 1)
		{
		}

		public TableauExportMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public TypifiedPath FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public ExportColumnCollection Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return dataConnector; }
			set { dataConnector = value; }
		}

		public TypifiedText ProjectName
		{
			get { return projectName; }
			set { projectName = value; }
		}

		public TypifiedText DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}

		public bool OverwriteExistingDataSource
		{
			get { return overwriteExistingDataSource; }
			set { overwriteExistingDataSource = value; }
		}
		
		public FileExistsActionWithRename FileExistsAction
		{
			get { return fileExistsAction; }
			set { fileExistsAction = value; }
		}

		public override void InitializeProperties(Project proj, Table table)
		{
			base.InitializeProperties(proj, table);

			// Columns are filled in only when the list is empty, so columns that were already
			// configured are kept when properties are initialized again.
			if (CollectionUtil.IsListNullOrEmpty(Columns))
			{
				// If the input's metadata is not calculated yet, the list stays empty and
				// validation reports that no columns are defined.
				if (MetaDataset.IsCalculated(FirstInput))
				{
					foreach (Field field in FirstInput.Dataset.Fields)
					{
						ColumnType t = TypeDetector.SuggestColumnType(field);
						// A field suggested as TenTenTime is exported as a Text column. Every
						// other suggested type is used unchanged.
						if (t == ColumnType.TenTenTime)
							t = ColumnType.Text;
						Columns.Add(new ExportColumn(field.Name, t));
					}
				}
			}
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			if (Mode == TableauExportMode.File)
			{
				// The file path is checked only in File mode. In server mode an empty path does
				// not cause an error.
				FileName.ValidateProperties(res, "FileName", true, proj.Parameters);
			}

			if (!Columns.Any())
			{
				res.Add("No columns to export are defined");
			}

			// The connector, project name and data source are validated only in Server mode.
			if (Mode == TableauExportMode.Server)
			{
				DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "DataConnectorDefinition");
				ProjectName.ValidateProperties(res, "ProjectName", true, proj.Parameters);
				DataSource.ValidateProperties(res, "DataSource", true, proj.Parameters);
			}
		}

		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					if (Mode == TableauExportMode.File)
					{
						return "Export to " + FileName.ToString(true);
					}
					else
					{
						return "Publish a data source: " + DataSource.ToString("") + ", via: " + DataConnectorDefinition.Description;
					}
				}
				else
				{
					return null;
				}
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (ArePropertiesValid)
				{
					if (Mode == TableauExportMode.File)
					{
						return new InputOutputDescription("Tableau Data Extract file", FileName.ToString(false));
					}
					else
					{
						return new InputOutputDescription("Tableau Server project =", DataConnectorDefinition.Description + ", project: " + ProjectName.ToString("") + ", data source: " + DataSource.ToString(""));
					}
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
			// Column names come from the configured export columns, not from the input dataset's
			// fields.
			CollectColumnNames(Columns.Select(col => col.Name));
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			// The connector's and file path's parameters are collected in every mode. The project
			// and data-source parameters are collected only for Server.
			FileName.CollectParameterNames(RefParameterNames);
			if (Mode == TableauExportMode.Server)
			{
				ProjectName.CollectParameterNames(RefParameterNames);
				DataSource.CollectParameterNames(RefParameterNames);
			}
		}

		public override void ReadOverride(XElement data)
		{
			// Mode is read first because it decides which group of elements is loaded below.
			Mode = XmlUtil.GetXAttributeEnumValue(data, "Mode", TableauExportMode.File);
			if (Mode == TableauExportMode.File)
			{
				FileName.Read(data.Element("FileName"));
				FileExistsAction = XmlUtil.GetXAttributeEnumValue(data, "FileExistsAction", FileExistsActionWithRename.HaltProjectExecution);
			}
			else
			{
				DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
				ProjectName.Read(data.Element("ProjectName"));
				DataSource.Read(data.Element("DataSource"));
				// A missing attribute means an existing data source is not overwritten.
				OverwriteExistingDataSource = XmlUtil.GetXAttributeBoolValue(data, "OverwriteExistingDataSource", false);
			}
			// Columns are read in both modes, after the mode-specific settings.
			Columns.Read(data.Element("Columns"));
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			// Mode and Columns are written in every mode. The settings for the other mode are not
			// saved, so they return to their defaults after a reload.
			elem.Add(new XAttribute("Mode", Mode), Columns.Save("Columns"));
			if (Mode == TableauExportMode.File)
			{
				elem.Add(FileName.Save("FileName"), new XAttribute("FileExistsAction", FileExistsAction));
			}
			else
			{
				elem.Add(DataConnectorDefinition.Save("DataConnectorDefinition"), ProjectName.Save("ProjectName"), DataSource.Save("DataSource"),
					new XAttribute("OverwriteExistingDataSource", OverwriteExistingDataSource));
			}
			return elem;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			if (Mode == TableauExportMode.File)
			{
				step.Description.AddText("Export to ");
				step.Description.AddFileName(FileName.ToString(false));
				step.Description.AddText(".");
				DocumentationHelper.DescribeFileExistsAction(step.Description, FileExistsAction);
			}
			else
			{
				// The connector text is wrapped by the given prefix and suffix inside the step
				// description.
				DataConnectorDefinition.GenerateDocumentation<TableauDataConnectorBase>(step.Description, Project, "Publish a data source via ", ".");
				step.Description.AddText("Load into project " + ProjectName.ToString("") + ".");
				step.Description.AddText("Data source " + DataSource.ToString("") + ".");
				if (OverwriteExistingDataSource)
				{
					step.Description.AddText("Overwrite existing data source. ");
				}
			}

			// The table has a header row plus one row per column, so three export columns produce
			// four rows. Each type is shown by its enum description.
			if (!CollectionUtil.IsListNullOrEmpty(Columns))
			{
				Documentation.Table table = new Documentation.Table(2);
				table.AddRow("Column name", "Column type");
				foreach (ExportColumn col in Columns)
				{
					table.AddRow(new Paragraph(col.Name), new Paragraph(EnumUtil.GetEnumDescription(col.Type)));
				}
				step.Items.Add(table);
			}
		}
	}
}
