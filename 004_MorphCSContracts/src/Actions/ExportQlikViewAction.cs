/*
 * Describes a project step that writes the current dataset to a Qlik data file (.qvd), with an
 * optional table name inside the file and a choice of what happens when the file already exists.
 * The settings are validated against the module's parameters and the first input, persisted to and
 * from XML, cloned, and turned into descriptions and project documentation. The target file is
 * also reported as an outbound path dependency, and the action declares that it causes side
 * effects.
 */
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Export into Qlik file")]
	[HelpTopic("exportqlikview")]
    [MiniHelp("Export current dataset into a Qlik data file (.qvd).")]
    [ActionCategory("Export", "File")]
	[ActionCapability(ActionCapability.ExportData)]
	[System(KnownSystem.LocalFileSystem, KnownSystem.QlikSense, KnownSystem.QlikCloud, KnownSystem.QlikView, KnownSystem.QvdFile)]
	public class ExportQlikViewAction : ActionBase, IActionWithPathDependencies
	{
		#region Members

		private TypifiedPath _fileName = new TypifiedPath();
		private TypifiedText _tableName = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// This default is used both for a new action and when the saved XML has no
		/// FileExistsOption attribute.
		/// </summary>
		private FileExistsOptionWithRename _fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

		#endregion
		
		#region Constructors

		public ExportQlikViewAction()
			: base(1, 1)
		{
		}

		#endregion

		#region Properties

		public TypifiedPath FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		public TypifiedText TableName
		{
			get { return _tableName; }
			set { _tableName = value; }
		}

		public FileExistsOptionWithRename FileExistsOption
		{
			get { return _fileExistsOption; }
			set { _fileExistsOption = value; }
		}
		
		#endregion

		#region ActionBase methods

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			this.FileName.ValidateProperties(res, "File name/path", true, this.Project, this.Module.Parameters, this.FirstInput, true);

			this.TableName.ValidateProperties(res, "Table name", false, this.Module.Parameters, this.FirstInput);
			// The table name is optional, so the Qlik-specific name rules run only when a value is
			// present. They check the text resolved from the module parameters and the first
			// input.
			if (this.TableName.HasValue)
				ValidationUtil.ValidateQlikViewTableName(res, this.TableName.GetTextValue(this.Module.Parameters, this.FirstInput, false));
		}

		public override string? Description
		{
			get
			{
				if (ArePropertiesValid)
					return "Export to Qlik file " + this.FileName.ToString(true, "file");

				return null;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (ArePropertiesValid)
					return this.FileName.ToInputOutputDescription("Qlik file");
				return null;
			}
		}

		

		public override bool CausesSideEffects
		{
			get { return true; }
		}

		#endregion

		#region IActionWithPathDependencies Members

		public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
		{
			var paths = new PathInfo[1];
			// There is a single entry for the destination file, marked Outbound because the action
			// writes the file rather than reading it.
			paths[0] = PathInfo.FromTypifiedPath(this.FileName, this.Project, parameters, this.FirstInput, false, DependencyKind.Outbound);
			return paths;
		}

		#endregion

		#region Column and parameter names

		public override void CollectColumnNames()
		{
			this.FileName.CollectColumnNames(this.RefColumnNames);
			this.TableName.CollectColumnNames(this.RefColumnNames);
		}

		public override void CollectParameterNames()
		{
			this.FileName.CollectParameterNames(this.RefParameterNames);
			this.TableName.CollectParameterNames(this.RefParameterNames);
		}

		#endregion

		#region Save and Read

		public override void ReadOverride(XElement data)
		{
			this.FileName.Read(data.Element("Dest"));
			// The TableName element is written only when a name was set, so when it is absent the
			// table name keeps its current value.
			if (data.Element("TableName") != null)
				this.TableName.Read(data.Element("TableName"));
			this.FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOption", FileExistsOptionWithRename.HaltProjectExecution);
		}

		public override XElement Save(string name)
		{
			var result = base.Save(name);
			result.Add(this.FileName.Save("Dest"));
			result.Add(XmlUtil.CreateAttribute("FileExistsOption", this.FileExistsOption));
			// This mirrors ReadOverride: an empty table name produces no TableName element.
			if (this.TableName.HasValue)
				result.Add(this.TableName.Save("TableName"));

			return result;
		}

		public override ActionBase Clone()
		{
			// The member objects are then replaced with their own Clone() results, so the copy
			// does not share this action's path and text instances.
			var result = base.Clone<ExportQlikViewAction>();
			result.FileName = this.FileName.Clone();
			result.TableName = this.TableName.Clone();
			result.FileExistsOption = this.FileExistsOption;
			return result;
		}

		#endregion

		#region Project body documentation

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("This action writes out the dataset into the following Qlik data (.qvd) file: ");
			this.FileName.AddToDocumentation(step.Description, "dataset", string.Empty);
			step.Description.AddText(".");

			// The table-name sentence is added to the documentation only when a name was given.
			if (this.TableName.HasValue)
			{
				step.Description.AddText("Table name inside Qlik file is: ");
				step.Description.AddTableName(this.TableName.Value);
				step.Description.AddText(".");
			}

			// Documents the chosen behaviour for an existing file.
			step.Description.AddRun(this.FileExistsOption);
		}

		#endregion
	}

}
