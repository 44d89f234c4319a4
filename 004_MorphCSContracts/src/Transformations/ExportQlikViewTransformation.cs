/*
 * Defines an export step that writes the current dataset to a Qlik .qvd file. It holds a target
 * path, an optional table name and the action to take when the file already exists. The table name
 * stays optional throughout the class: it is checked against Qlik naming rules only when it has a
 * value, read only when its element is present, and saved and documented only when it has a value.
 * FileName is always validated, read and saved.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
	[DisplayName("Export into Qlik file")]
	[ActionCategory("Export", "File")]
	[HelpTopic("exportqlikview")]
	[MiniHelp("Export current dataset into a Qlik data file (.qvd).")]
	public class ExportQlikViewTransformation : ActionBase
	{
		TypifiedPath fileName = new TypifiedPath();
		TypifiedText tableName = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// HaltProjectExecution is the default here and also the fallback in ReadOverride when the
		/// attribute is absent.
		/// </summary>
		FileExistsActionWithRename fileExistsAction = FileExistsActionWithRename.HaltProjectExecution;

		public ExportQlikViewTransformation()
			: base(1, 1)
		{
		}

		public TypifiedPath FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public TypifiedText TableName
		{
			get { return tableName; }
			set { tableName = value; }
		}

		public FileExistsActionWithRename FileExistsAction
		{
			get { return fileExistsAction; }
			set { fileExistsAction = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			FileName.ValidateProperties(res, "FileName", true, proj.Parameters);

			// FileName and TableName are validated with opposite boolean flags (true and false),
			// so the two fields are checked differently.
			TableName.ValidateProperties(res, "TableName", false, proj.Parameters);
			if (TableName.HasValue)
			{
				// The name check runs on the text after project parameters are resolved, not on
				// the raw stored value.
				ValidationUtil.ValidateQlikViewTableName(res, TableName.GetTextValue(proj.Parameters));
			}
		}

		public override string Description
		{
			get
			{
				return ArePropertiesValid ? ("Export to " + fileName.ToString(true) + ".") : null;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				return ArePropertiesValid ? new InputOutputDescription("Qlik .qvd file", fileName.ToString(false)) : null;
			}
		}

		public override bool CausesSideEffects
		{
			get { return !IsSkipped; }
		}

		public override void CollectParameterNames()
		{
			FileName.CollectParameterNames(RefParameterNames);
			TableName.CollectParameterNames(RefParameterNames);
		}

		public override void ReadOverride(XElement data)
		{
			FileName.Read(data.Element("FileName"));

			// When the element is absent, TableName stays the empty text object created by the
			// field initializer.
			if (data.Element("TableName") != null)
			{
				TableName.Read(data.Element("TableName"));
			}

			FileExistsAction = XmlUtil.GetXAttributeEnumValue(data, "FileExistsAction", FileExistsActionWithRename.HaltProjectExecution);
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			// The path is saved as a child element, while the file-exists choice is saved as an
			// attribute on the step element.
			elem.Add(FileName.Save("FileName"), new XAttribute("FileExistsAction", FileExistsAction));
			if (TableName.HasValue)
			{
				elem.Add(TableName.Save("TableName"));
			}
			return elem;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			step.Description.AddText("Export to ");
			step.Description.AddFileName(FileName.ToString(false));
			step.Description.AddText(".");

			if (TableName.HasValue)
			{
				step.Description.AddText(" Table name: ");
				// The table name is written from its stored Value, without resolving parameters.
				step.Description.AddTableName(TableName.Value, false);
				step.Description.AddText(".");
			}

			DocumentationHelper.DescribeFileExistsAction(step.Description, FileExistsAction);
		}
	}
}
