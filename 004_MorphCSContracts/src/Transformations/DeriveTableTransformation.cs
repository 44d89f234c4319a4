namespace Morph.CSContracts.Transformations
{
	using System.Xml.Linq;

	using Morph.CSContracts.Util;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.FSContracts;
	using Morph.CSContracts.Attributes;

	/// <summary>
	/// Implements an action that derives a table from another table.
	/// </summary>
	/// <seealso cref="ActionBase" />
	[DisplayName("Derive table")]
	[MiniHelp("Derive a new table from an existing table unconditionally or conditionally.")]
	[HelpTopic("derive")]
	public class DeriveTableTransformation : ActionBase
	{
		private Table _SourceTable;
		private string _SourceTableName = string.Empty;
		/// <summary>
		/// Derivation is unconditional by default; mode, condition and skip flag matter only when
		/// this is set.
		/// </summary>
		private bool _IsConditional = false;
		private ConditionalDeriveMode _ConditionalMode;
		private string _Condition = string.Empty;
		private bool _IsConditionFailed;
		private bool _SkipIfTableIsEmpty;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeriveTableTransformation"/> class.
		/// </summary>
		public DeriveTableTransformation() : base(1, 1)
		{
			// The action starts in the edited state on creation.
			base.IsEdited = true;
		}

		/// <summary>
		/// Gets or sets the name of a table the current table is being derived from.
		/// </summary>
		public string SourceTableName { get { return _SourceTableName; } set { _SourceTableName = value; } }

		/// <summary>
		/// Determines whether it's unconditional derivation or conditional.
		/// </summary>
		public bool IsConditional { get { return _IsConditional; } set { _IsConditional = value; } }

		/// <summary>
		/// A mode of conditional derivation.
		/// </summary>
		public ConditionalDeriveMode ConditionalMode { get { return _ConditionalMode; } set { _ConditionalMode = value; } }

		/// <summary>
		/// A condition for conditional derivation.
		/// </summary>
		public string Condition { get { return _Condition; } set { _Condition = value; } }

		/// <summary>
		/// Indicates whether condition check has failed.
		/// </summary>
		public bool IsConditionFailed { get { return _IsConditionFailed; } set { _IsConditionFailed = value; } }

		/// <summary>
		/// If <c>True</c> then empty output tables are skipped even if the condition is true.
		/// </summary>
		public bool SkipIfTableIsEmpty { get { return _SkipIfTableIsEmpty; } set { _SkipIfTableIsEmpty = value; } }

		/// <summary>
		/// Gets or sets the table the current table is being derived from.
		/// </summary>
		public Table SourceTable
		{
			get { return _SourceTable; }
			set
			{
				_SourceTable = value;
				if (_SourceTable != null)
				{
					// Setting the source also sets the first input and stores the name, so a later
					// save writes the current name.
					FirstInput = _SourceTable.Output;
					SourceTableName = _SourceTable.Name;
				}
				else
					FirstInput = null;
			}
		}

		/// <summary>
		/// Handles renaming of a table updating references to it statically in properties.
		/// </summary>
		/// <param name="table">A table being renamed..</param>
		/// <param name="newName">New table name.</param>
		public void HandleSourceTableRename(Table table, string newName)
		{
			// Only a rename of the table this action derives from updates the stored name.
			if (table == SourceTable)
				SourceTableName = newName;
		}

		/// <summary>
		/// Validates the action properties and return a collection of errors.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Errors collection.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			if (IsConditional)
			{
				// Only the OnCondition mode needs an expression; the empty and not-empty modes
				// rely on the table's state alone.
				if (ConditionalMode == ConditionalDeriveMode.OnCondition)
					ValidationUtil.ValidateRequiredStringProperty(res, Condition, "Condition", false);
			}
		}

		/// <summary>
		/// Gets the textual description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					string s = "Derive from table " + ContractsUtil.TableName(SourceTableName);
					if (IsConditional)
					{
						s += " if ";
						// An unexpected mode adds nothing after " if ".
						switch (ConditionalMode)
						{
							case ConditionalDeriveMode.TableEmpty:
								s += "table is empty.";
								break;
							case ConditionalDeriveMode.TableNotEmpty:
								s += "table is not empty.";
								break;
							case ConditionalDeriveMode.OnCondition:
								s += Condition;
								break;
						}
					}
					return s;
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Gets the suffix to append to image name of the action.
		/// </summary>
		public override string ImageNameSuffix
		{
			get
			{
				// The icon shows the conditional state only once the output is valid; otherwise
				// the base suffix is used.
				if (IsOutputValid && IsConditional)
				{
					if (IsConditionFailed)
						return "SkipIf";
					return "DeriveIf";
				}
				else
					return base.ImageNameSuffix;
			}
		}

		/// <summary>
		/// Collects the names of parameters that are referenced in action properties.
		/// </summary>
		public override void CollectParameterNames()
		{
			if (IsConditional)
			{
				if (ConditionalMode == ConditionalDeriveMode.OnCondition)
					CollectParameterNames(Syntax.CollectParamNames(Condition));
			}
		}

		/// <summary>
		/// Collects the names of columns that are referenced in action properties.
		/// </summary>
		public override void CollectColumnNames()
		{
			if (IsConditional)
			{
				if (ConditionalMode == ConditionalDeriveMode.OnCondition)
					CollectColumnNames(Syntax.CollectFieldNames(Condition));
			}
		}

		/// <summary>
		/// Read the properties describing the action.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		public override void ReadOverride(XElement data)
		{
			SourceTableName = data.GetXAttributeValue("SourceTableName", true, false);
			IsConditional = data.GetXAttributeBoolValue("IsConditional", false);
			if (IsConditional)
			{
				// A missing mode is read as TableNotEmpty when the derivation is conditional.
				ConditionalMode = data.GetXAttributeEnumValue<ConditionalDeriveMode>("ConditionalMode", ConditionalDeriveMode.TableNotEmpty);
				if (ConditionalMode == ConditionalDeriveMode.OnCondition)
				{
					// Condition and SkipIfTableIsEmpty are read only in OnCondition mode, matching
					// what Save writes.
					Condition = data.GetXAttributeValue("Condition", true, false);
					SkipIfTableIsEmpty = data.GetXAttributeBoolValue("SkipIfTableIsEmpty", false);
				}
			}
		}

		/// <summary>
		/// Reads action references from properties being instances of <c>ProjectObject</c> and its succeedors.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		/// <param name="proj">A project in which context the action is being read.</param>
		public override void ReadReferences(XElement data, Project proj)
		{
			// Runs after ReadOverride, since it looks the table up by the SourceTableName read
			// there; if no table is found SourceTable becomes null and FirstInput is cleared.
			SourceTable = proj.ModelObjects.FindTableByKey(SourceTableName);
		}

		/// <summary>
		/// Saves content of the action.
		/// </summary>
		/// <param name="name">Name of the top XML element.</param>
		/// <returns>An XML element containing the actions properties.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			// Without a resolved source table the stored name is written instead.
			if (SourceTable != null)
			{
				res.Add(new XAttribute("SourceTableName", SourceTable.Name));
			}
			else
				res.Add(new XAttribute("SourceTableName", SourceTableName ?? string.Empty));
			res.Add(new XAttribute("IsConditional", IsConditional));
			if (IsConditional)
			{
				res.Add(new XAttribute("ConditionalMode", ConditionalMode));
				if (ConditionalMode == ConditionalDeriveMode.OnCondition)
				{
					// Written only in OnCondition mode, so values kept in other modes are not
					// saved.
					res.Add(new XAttribute("Condition", Condition));
					res.Add(new XAttribute("SkipIfTableIsEmpty", SkipIfTableIsEmpty));
				}
			}
			return res;
		}

		/// <summary>
		/// Generates a documentation of the action.
		/// </summary>
		/// <param name="step">A documentation step the documentation of the action will be appended to.</param>
		/// <param name="appendices">Documentation appendices. If the action requires an appendix, it can add items to it.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			if (IsConditional)
			{
				step.Description.AddText("Derive from table ");
				step.Description.AddTableName(SourceTableName);
				string conditionMode = " the table is derived.";
				string description = string.Empty;
				switch (ConditionalMode)
				{
					case ConditionalDeriveMode.TableEmpty:
						description += ". If it is empty," + conditionMode;
						break;
					case ConditionalDeriveMode.TableNotEmpty:
						description += ". If it is not empty," + conditionMode;
						break;
					case ConditionalDeriveMode.OnCondition:
						// With SkipIfTableIsEmpty false, a true condition also derives an empty
						// output, e.g. a source with 0 rows still gives a table.
						description += ". If the specified condition is true," + conditionMode + " Empty output tables";
						description += SkipIfTableIsEmpty ? " are skipped." : " are also derived.";
						break;
				}
				step.Description.AddText(description);
				if (ConditionalMode == ConditionalDeriveMode.OnCondition)
					step.Items.Add(new Paragraph(new ExpressionText(Condition, false)));
			}
			else
			{
				step.Description.AddText("Derive from table ");
				step.Description.AddTableName(SourceTableName);
			}
		}
	}
}
