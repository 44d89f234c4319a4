namespace Morph.CSContracts.Transformations
{
	using System.Linq;
	using System.Collections.Specialized;
	using System.Xml.Linq;

	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Util;
	using Morph.CSContracts.Attributes;

	/// <summary>
	/// Class DeduplicateTransformation.
	/// </summary>
	/// <seealso cref="Morph.CSContracts.Transformations.ActionBase" />
	[HelpTopic("deduplicate")]
	[DisplayName("Deduplicate rows")]
	[MiniHelp("Remove duplicate rows in entire table based on all or selected columns.")]
	[ActionCategory("Transform", new string[] { "Filters" })]
	public class DeduplicateTransformation : ActionBase
	{
		private bool _CompareAllColumns;
		private StringCollection _ColumnNames;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeduplicateTransformation"/> class.
		/// </summary>
		public DeduplicateTransformation() : base(1, 1)
		{
			// A new instance compares all columns and starts with an empty, non-null list.
			CompareAllColumns = true;
			ColumnNames = new StringCollection();
			base.IsEdited = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeduplicateTransformation"/> class.
		/// </summary>
		/// <param name="columns">A collection of column names.</param>
		public DeduplicateTransformation(StringCollection columns) : base(1, 1)
		{
			CompareAllColumns = false;
			// The caller's collection is used directly, not copied, so later changes to it show up
			// in this action.
			ColumnNames = columns;
		}

		/// <summary>	
		/// Compare all columns flag.
		/// </summary>
		public bool CompareAllColumns { get { return _CompareAllColumns; } set { _CompareAllColumns = value; } }

		/// <summary>
		/// Collection of columns names that identify a row. Is used only with <c> CompareAllColumns = false</c>.
		/// </summary>
		public StringCollection ColumnNames { get { return _ColumnNames; } set { _ColumnNames = value; } }

		/// <summary>
		/// Validates the action properties and return a collection of errors.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Errors collection.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			if (!CompareAllColumns)
			{
				if (!ColumnNames.Any())
					res.Add("At least one column must be selected.");
				// Existence of the named columns is checked only when the first input has been
				// calculated.
				if (IsFirstInputCalculated)
					ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
			}
		}

		/// <summary>Gets the textual description of the action.</summary>
		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					if (CompareAllColumns)
						return "Remove duplicate rows from entire table";
					else
						return "Remove duplicate rows from rows using " + ContractsUtil.QuantityString(ColumnNames.Count, "column") + ".";
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Collects the names of columns that are referenced in action properties.
		/// </summary>
		public override void CollectColumnNames()
		{
			// Names are collected even when all columns are compared, so a leftover list still
			// counts as referenced.
			CollectColumnNames(ColumnNames);
		}

		/// <summary>
		/// Read the properties describing the action.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		public override void ReadOverride(XElement data)
		{
			CompareAllColumns = data.GetXAttributeBoolValue("CompareAllColumns", true);
			// A missing ColumnNames element leaves the current list as it is rather than failing.
			if (!CompareAllColumns && data.Element("ColumnNames") != null)
				ColumnNames.Read(data.Element("ColumnNames"));
		}

		/// <summary>
		/// Saves content of the action.
		/// </summary>
		/// <param name="name">Name of the top XML element.</param>
		/// <returns>An XML element containing the actions properties.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(new XAttribute("CompareAllColumns", CompareAllColumns));
			if (!CompareAllColumns)
				res.Add(ColumnNames.Save("ColumnNames"));
			return res;
		}

		/// <summary>
		/// Generates a documentation of the action.
		/// </summary>
		/// <param name="step">A documentation step the documentation of the action will be appended to.</param>
		/// <param name="appendices">Documentation appendices. If the action requires an appendix, it can add items to it.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			step.Description.AddText("Remove duplicate rows from " + (CompareAllColumns ? "entire table." : "the table using these columns:"));
			if (!CompareAllColumns)
				step.Items.Add(new List(ListType.Unordered, ColumnNames));
		}
	}
}
