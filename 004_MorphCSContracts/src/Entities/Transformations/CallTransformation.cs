/*
 * Holds the settings for a workflow step that runs another project file, passes it named parameter
 * values, and can take back a result table. The constructor sets the defaults. Validation checks
 * the target path and stops a project from calling itself. It also requires a table name only when
 * a named, non-default result table is wanted, and it requires every parameter pair to have a
 * unique name and an expression. Save writes the result-table settings nested under
 * ReturnResultTable, and ReadOverride reads them back with the same nesting. Description and
 * GenerateDocumentation build their text from the same settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.BI;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Call another project
	/// </summary>
	[MiniHelp("Run another project and return result table. The called project can use Input transformation to obtain dataset from the calling project.")]
	[HelpTopic("call")]
	[DisplayName("Call another project")]
	[Tags("Workflow")]
	public class CallTransformation : TransformationBase
	{
		/// <summary>
		/// Defaults are an empty path, an empty result table name, the default result table
		/// selected and no parameter pairs. ReturnResultTable keeps its default of false, so a new
		/// step returns no table.
		/// </summary>
		public CallTransformation() : base(1, 1)
		{
			this.ProjectFileName = new TypifiedPath();
			this.ResultTableName = String.Empty;
			this.UseDefaultResultTable = true;
			this.Parameters = new CallParameterPairCollection();
		}

		private TypifiedPath projectFileName;
		public TypifiedPath ProjectFileName
		{
			get { return this.projectFileName; }
			set { this.projectFileName = value; }
		}

		private Boolean returnResultTable;
		public Boolean ReturnResultTable
		{
			get { return this.returnResultTable; }
			set { this.returnResultTable = value; }
		}

		private Boolean useDefaultResultTable;
		public Boolean UseDefaultResultTable
		{
			get { return this.useDefaultResultTable; }
			set { this.useDefaultResultTable = value; }
		}

		private String resultTableName;
		public String ResultTableName
		{
			get { return this.resultTableName; }
			set { this.resultTableName = value; }
		}

		private CallParameterPairCollection parameters;
		public CallParameterPairCollection Parameters
		{
			get { return this.parameters; }
			set { this.parameters = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// The path is validated first and then resolved against the project. The resolved
			// value is compared with the current project's own file path, ignoring letter case, so
			// two spellings that differ only in case still count as the same project. The
			// comparison is skipped when the current project has no file path.
			this.ProjectFileName.ValidateProperties(res, TRCall.WorkflowName, true, proj.Parameters);
			var projPath = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, proj, true);
			if (!String.IsNullOrEmpty(proj.FilePath) && Util.AreStringsEqualCaseInsensitive(projPath, proj.FilePath))
				res.AddError(new InvalidPropertyValueError(TRCall.CallSameProjectIsForbidden, null, null));

			// A table name is only needed when a table is returned under a chosen name; with the
			// default result table, an empty ResultTableName is accepted.
			if (this.ReturnResultTable && (!this.UseDefaultResultTable))
				ValidationUtil.ValidateRequiredStringProperty(res, this.ResultTableName, TRCall.TableNameNotSpecified, false);

			// Each pair needs both a parameter name and a non-empty expression value. Duplicate
			// names are checked after the loop over ParameterNames1, so two pairs with the same
			// name give one duplicate error on top of the per-pair checks.
			foreach (var paramterPair in this.Parameters)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, paramterPair.ParameterName, TRCall.ParameterNotSpecified, false);
				ValidationUtil.ValidateRequiredStringProperty(res, paramterPair.TypifiedText.Value, TRCall.ExpressionNotSpecified, false);
			}
			ValidationUtil.ValidateDuplicateNames(res, this.Parameters.ParameterNames1, TRCall.DuplicateParameterName, false);

		}

		public override String Description
		{
			get
			{
				// Returns null instead of a partial sentence when validation has failed.
				if (!this.ArePropertiesValid)
					return null;
				var res = TR.CallDsc + this.ProjectFileName.ToString(true);
				if (this.ReturnResultTable)
				{
					res += TR.CallDscReturningTable;
					// The + binds tighter than ?:, so the quoted table name is appended only in
					// the non-default branch.
					res += this.UseDefaultResultTable ? TR.CallDscDefaultResultTable : TR.CallDscResultTable + ContractsUtil.TableName(this.ResultTableName);
				}
				return res;
			}
		}

		/// <summary>
		/// The path and the parameter collection go through their own Clone methods, not plain
		/// reference assignment. The other members are values or strings.
		/// </summary>
		public override TransformationBase Clone()
		{
			return new CallTransformation()
			{
				ProjectFileName = this.ProjectFileName.Clone(),
				ReturnResultTable = this.ReturnResultTable,
				UseDefaultResultTable = this.UseDefaultResultTable,
				ResultTableName = this.ResultTableName,
				Parameters = this.Parameters.Clone()
			};
		}

		/// <summary>
		/// Appends to RefParameterNames without clearing it. Only ParameterNames2 entries typed as
		/// Parameter are added, so pairs whose value is plain text contribute nothing.
		/// </summary>
		public override void CollectParameterNames()
		{
			this.ProjectFileName.CollectParameterNames(this.RefParameterNames);
			this.RefParameterNames.AddRange(this.Parameters.ParameterNames2.Where(p => p.Type == TypifiedTextType.Parameter).Select(p => p.Value));
		}

		/// <summary>
		/// Mirrors Save. When ReturnResultTable is false, UseDefaultResultTable and ResultTableName
		/// are not read and keep their current values, which are the constructor defaults for a new
		/// instance.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			this.ProjectFileName.Read(data.Element(XName.Get(SN.ProjectFileName)));
			this.ReturnResultTable = XmlUtil.GetXAttributeBoolValue(data, SN.ReturnResultTable);
			if (this.ReturnResultTable)
			{
				this.UseDefaultResultTable = XmlUtil.GetXAttributeBoolValue(data, SN.UseDefaultResultTable, true);
				if (!this.UseDefaultResultTable)
					this.ResultTableName = XmlUtil.GetXAttributeValue(data, SN.ResultTableName, true);
			}
			this.Parameters.Read(data.Element(XName.Get(SN.Parameters)));
		}

		public override void ReadReferences(XElement data, Project proj)
		{
		}

		public override XElement Save(String name)
		{
			var dataEl = base.Save(name);
			dataEl.Add(this.ProjectFileName.Save(SN.ProjectFileName));
			dataEl.Add(new XAttribute(SN.ReturnResultTable, this.ReturnResultTable));
			if (this.ReturnResultTable)
			{
				dataEl.Add(new XAttribute(SN.UseDefaultResultTable, this.UseDefaultResultTable));
				if (!this.UseDefaultResultTable)
					XmlUtil.AddStringAttributeIfNotEmpty(dataEl, SN.ResultTableName, this.ResultTableName);
			}
			dataEl.Add(this.Parameters.Save(SN.Parameters));
			return dataEl;
		}

		/// <summary>
		/// Writes a lead sentence that mentions parameter-sourced paths only when the path type is
		/// Parameter. It then adds a three-column table and, when a table is returned, a paragraph
		/// naming either the default result table or the chosen one.
		/// </summary>
		public override void GenerateDocumentation(Step step)
		{
			var text = TR.CallDoc + TR.CallDoc2;
			if (this.ProjectFileName.Type == TypifiedPathType.Parameter)
				text += TR.FileNameFromParameter;
			step.Description.AddText(text);
			step.Description.AddFileName(this.ProjectFileName.ToString(false));
			step.Description.AddText(TR.CallDoc15);

			// The header row carries the target path. Below it, a pair whose value is Text-typed
			// puts that value in the third column; any other type puts it in the second, leaving
			// the other cell empty.
			var propTable = new Table(3);
			propTable.AddRow(new String[] { TR.CallDoc3 + this.ProjectFileName.ToString(true), TR.Parameter, TR.PassedDataset });
			foreach (var pair in this.Parameters)
			{
				var typiText = pair.TypifiedText.Value;
				if (pair.TypifiedText.Type == TypifiedTextType.Text)
				{
					propTable.AddRow(new String[] { pair.ParameterName, String.Empty, pair.TypifiedText.Value });
				}
				else
					propTable.AddRow(new String[] { pair.ParameterName, pair.TypifiedText.Value, String.Empty });
			}
			step.Items.Add(propTable);

			if (this.ReturnResultTable)
			{
				if (this.UseDefaultResultTable)
					step.AddParagraph(TR.CallDoc18);
				else
				{
					step.AddParagraph(
						new Text(TR.CallDoc19),
						new TableNameText(this.ResultTableName, false),
						new Text(TR.CallDoc21));
				}
			}
		}
	}
}
