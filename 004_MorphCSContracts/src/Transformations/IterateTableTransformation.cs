namespace Morph.CSContracts.Transformations {
	using System;
	using System.Xml.Linq;
	using System.Linq;
	using System.Collections.Generic;
	using Util;
	using Errors;
	using FSContracts;
	using Attributes;
	using Documentation;
	using Morph.Converters;
	using Microsoft.FSharp.Core;
	using Microsoft.FSharp.Collections;
	using Table = Morph.CSContracts.Table;

	/// <summary>Iterate through table values passing them to another TordaNix project as parameters together with another table.</summary>
	/// <seealso cref="ActionBase" />
	[DisplayName("Iterate table")][HelpTopic("iteratetable")][MiniHelp("Iterate through table values passing them to another TordaNix project as parameters together with another table.")][ActionCategory("Workflow", new String[]{"Internal"})]
	public class IterateTableTransformation : ActionBase {

		private string otherTableName = string.Empty;
		private Table otherTable;
		private TypifiedPath projectFileName = new TypifiedPath();
		private IterationMode iterationMode;
		private bool useDefaultResultTable = true;
		private string resultTableName = String.Empty;
		private IterationParameterCollection iterationParameters = new IterationParameterCollection();

		/// <summary>Initializes a new instance of the <see cref="IterateTableTransformation"/> class.</summary>
		public IterateTableTransformation() : base(2, 1) { }

		/// <summary>Gets or sets the name of the project file.</summary>
		/// <value>The name of the project file.</value>
		public TypifiedPath ProjectFileName {
			get { return projectFileName; }
			set { projectFileName = value; }
		}

		/// <summary>Gets or sets the iteration mode.</summary>
		/// <value>The iteration mode.</value>
		public IterationMode IterationMode {
			get { return iterationMode; }
			set { iterationMode = value; }
		}

		/// <summary>Gets or sets a value indicating whether to use default result table for appending results.</summary>
		/// <value><c>true</c> if use default result table; otherwise, <c>false</c>.</value>
		public bool UseDefaultResultTable {
			get { return useDefaultResultTable; }
			set { useDefaultResultTable = value; }
		}

		/// <summary>Gets or sets the name of the table to accumulate iteration results in.</summary>
		/// <value>The name of the result table.</value>
		public string ResultTableName {
			get { return resultTableName; }
			set { resultTableName = value; }
		}

		/// <summary>Gets or sets the iteration parameters.</summary>
		/// <value>The iteration parameters.</value>
		public IterationParameterCollection IterationParameters {
			get { return iterationParameters; }
			set { iterationParameters = value; }
		}

		/// <summary>Gets or sets the other table.</summary>
		/// <value>The other table.</value>
		public Table OtherTable {
			get { return otherTable; }
			set {
				otherTable = value;
				if (otherTable != null) {
					// Binds the other table's output as the second input, which this step hands to
					// each run of the target project.
					this.SecondInput = otherTable.Output;
					this.OtherTableName = otherTable.Name;
				} else {
					this.SecondInput = null;
				}
			}
		}

		/// <summary>Gets or sets the name of the other table.</summary>
		/// <value>The name of the other table.</value>
		public string OtherTableName {
			// A live reference wins over the stored string, so renames show through without
			// updating the field.
			get { return otherTable != null ? otherTable.Name : otherTableName; }
			set { otherTableName = value; }
		}

		/// <summary>Gets or sets the second table.</summary>
		/// <value>The second table.</value>
		public override Table SecondTable {
			// The second-table slot of the base class is this step's other table; both names reach
			// the same fields.
			get { return OtherTable; }
			set { OtherTable = value; }
		}

		/// <summary>Gets or sets the second table name.</summary>
		/// <value>The name of the second table.</value>
		public override string SecondTableName {
			get { return OtherTableName; }
			set { OtherTableName = value; }
		}

		/// <summary>Gets the name of the second table property.</summary>
		/// <value>The name of the second table property.</value>
		public override string SecondTablePropertyName {
			get { return Resources.Labels.DynamicallyPassedTableName; }
		}

		/// <summary>Handles the second table rename.</summary>
		/// <param name="table">The table.</param>
		/// <param name="newName">The new name.</param>
		public override void HandleSecondTableRename(Table table, string newName) {
			if (table == SecondTable) OtherTableName = newName;
		}

		/// <summary>Collects column names being explicitly accessed by this transformation.</summary>
		public override void CollectColumnNames() {
			// Only list-typed values name columns of the iterated table; text and parameter values
			// add no column references.
			CollectColumnNames(IterationParameters
				.Where(p => p.Value.Type == TypifiedTextType.List)
				.Select(p => p.Value.Value)
			);
		}

		/// <summary>Collects parameter names being explicitly accessed by this transformation.</summary>
		public override void CollectParameterNames() {
			ProjectFileName.CollectParameterNames(RefParameterNames);
			// Parameter-typed values refer to this project's parameters, so they are reported here
			// with the parameters used by the project path.
			CollectParameterNames(IterationParameters
				.Where(p => p.Value.Type == TypifiedTextType.Parameter)
				.Select(p => p.Value.Value)
			);
		}

		/// <summary>Validates the properties of this transformation.</summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">The result of validation. This is an output parameter.</param>
		protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res) {
			ProjectFileName.ValidateProperties(res, Resources.Labels.ProjectFileName, true, proj.Parameters);
			// The resolved path is compared with this project's own file, without regard to case,
			// so a project cannot be set to run itself.
			string targetProjectFilePath = MorphUtil.SafeGetTypifiedPathValue(ProjectFileName, proj, true);
			// An unsaved project has no file path, so the self-reference check is skipped until it
			// is saved.
			if (!String.IsNullOrEmpty(proj.FilePath) && StringUtil.AreStringsEqualCaseInsensitive(targetProjectFilePath, proj.FilePath)) {
				res.AddError(new InvalidPropertyValueError(
					Resources.Errors.CantBindProjectToItself,
					null,
					null));
			}
			// A result table name is required only when appending results without the default
			// table; otherwise the field is ignored.
			if (this.IterationMode == IterationMode.IterateAndAppendResults && !UseDefaultResultTable) {
				ValidationUtil.ValidateRequiredStringProperty(res, this.ResultTableName, Resources.Labels.NameOfResultTable);
			}
			foreach (var param in IterationParameters)
				param.ValidateProperties(res, proj.Parameters);
			// Two values for the same target parameter would be ambiguous, so duplicate parameter
			// names are rejected.
			ValidationUtil.ValidateDuplicateNames(res, this.IterationParameters.ParameterNames, Resources.Messages.DuplicateNamesInIterationParametersList);
		}

		/// <summary>Gets the human-readable description of this transformation.</summary>
		/// <value>The description.</value>
		public override string Description {
			get {
				if (ArePropertiesValid) {
					string result = Resources.Labels.Call +
						ProjectFileName.ToString(true) +
						Resources.Labels.TwoDotsWith + ContractsUtil.TableName(this.OtherTableName);
					// Only the first column-bound parameter is named in the description, to keep
					// it short.
					IterationParameter pFirstValuePassed = IterationParameters.FirstOrDefault(p => p.Value.Type == TypifiedTextType.List);
					if (pFirstValuePassed != null) {
						result += Resources.Labels.Value + ContractsUtil.ColumnName(pFirstValuePassed.Value.Value);
					}
					if (this.IterationMode == IterationMode.IterateAndAppendResults) {
						result += Resources.Labels.PasingResultTogether;
					} else {
						result += Resources.Labels.AndAppendOriginalTable;
					}
					return result;
				}
				return null;
			}
		}

		/// <summary>Reads this instance from the specified XML element.</summary>
		/// <param name="data">The XML element to read the object from.</param>
		public override void ReadOverride(XElement data) {
			ProjectFileName.Read(data.Element("opf2"));
			// An older or missing attribute falls back to plain iteration.
			this.IterationMode = XmlUtil.GetXAttributeEnumValue<IterationMode>(data, "imd", IterationMode.Iterate);
			// The result-table settings only exist in append mode; in plain mode they keep
			// whatever values they had and are not saved.
			if ( this.IterationMode == IterationMode.IterateAndAppendResults ) {
				UseDefaultResultTable = XmlUtil.GetXAttributeBoolValue( data, "udrt", true );
				if ( !UseDefaultResultTable ) {
					ResultTableName = XmlUtil.GetXAttributeValue( data, "rtnm", true, false );
				}
			}
			IterationParameters.Read(data.Element("il"));
		}

		/// <summary>Saves this object to an XML element.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XML element representing this object.</returns>
		public override XElement Save(string name) {
			XElement result = base.Save(name);
			result.Add(ProjectFileName.Save("opf2"));
			result.Add(new XAttribute("imd", this.IterationMode));
			// Mirrors ReadOverride: result-table attributes are written only in append mode, and
			// the name only when the default is off.
			if ( this.IterationMode == IterationMode.IterateAndAppendResults ) {
				result.Add(new XAttribute("udrt", UseDefaultResultTable));
				if ( !UseDefaultResultTable ) {
					XmlUtil.AddStringAttributeIfNotEmpty( result, "rtnm", ResultTableName, false );
				}
			}
			result.Add(IterationParameters.Save("il"));
			return result;
		}

		/// <summary>Generates a documentation step for this action.</summary>
		/// <param name="step">The step to which the action steps are to be documented.</param>
		/// <param name="appendices">The appendices used to hold additional information needed for documentation.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices) {
			string t=Resources.Labels.ExecuteProject;
			if (ProjectFileName.Type == TypifiedPathType.Parameter) {
				t += Resources.Labels.FileNameInParameter;
			}
			step.Description.AddText(t);
			step.Description.AddFileName(ProjectFileName.ToString(false));
			step.Description.AddText(Resources.Labels.PassesIterationParameters);
			// This reads the other table's name, falling back to the stored name when no table
			// reference is set.
			step.Description.AddTableName(this.OtherTableName, true);
			step.Description.AddText(Resources.Labels.AsPartOfIterationParameters);
			Documentation.Table pTable = new Documentation.Table(2);
			pTable.AddRow(Resources.Labels.ParametersOfProject + ProjectFileName.ToString(true), Resources.Labels.Value);
			foreach (IterationParameter iter in IterationParameters) {
				string iterValue = string.Empty;
				// Any other value type leaves the cell empty rather than failing.
				switch (iter.Value.Type) {
					case TypifiedTextType.Parameter:
						iterValue = Resources.Labels.ParameterPrefix + ContractsUtil.ParameterName(iter.Value.Value);
						break;
					case TypifiedTextType.List:
						iterValue = Resources.Labels.ColumnPrefix + ContractsUtil.ColumnName(iter.Value.Value);
						break;
					case TypifiedTextType.Text:
						// An empty text value gets an explicit label so a blank cell is not
						// mistaken for a missing value.
						iterValue = String.IsNullOrEmpty(iter.Value.Value)
							? Resources.Labels.EmptyText
							: StringUtil.InAngleBrackets(iter.Value.Value);
						break;
				}
				pTable.AddRow(iter.ParameterName, iterValue);
			}
			step.Items.Add(pTable);
			if (this.IterationMode == IterationMode.IterateAndAppendResults) {
				string s = Resources.Labels.And;
				string e = Resources.Labels.IterationResultTablesAreAppended;
				if (UseDefaultResultTable) {
					step.AddParagraph(s + Resources.Labels.ResultTableSameAsOriginal + e);
				} else {
					step.AddParagraph(new ParagraphItemBase[]{
						new Text(s + Resources.Labels.ResultTableCalled),
						new TableNameText(ResultTableName),
						new Text(e)
					});
				}
			}
		}
	}
}
