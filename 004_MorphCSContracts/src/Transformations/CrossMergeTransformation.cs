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
	/// Implements an action that merges two tables in different ways.
	/// </summary>
	/// <seealso cref="ActionBase" />
	[MiniHelp("Create a table with all possible combinations (i.e. Cartesian product) of rows in two tables.")]
	[HelpTopic("crossmerge")]
	[ActionCategory("Transform", new string[] { "Advanced" })]
	[DisplayName("Cross merge")]
	public class CrossMergeTransformation : ActionBase
	{
		private Table _SecondTable;
		private string _SecondTableName = string.Empty;
		// Merging all columns is the default, so Columns is ignored until this is switched off.
		private bool _MergeAllColumns = true;
		private StringCollection _Columns = new StringCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="CrossMergeTransformation"/> class.
		/// </summary>
		public CrossMergeTransformation() : base(2, 1) { }

		/// <summary>
		/// Merge all columns flag.
		/// </summary>
		public bool MergeAllColumns { get { return _MergeAllColumns; } set { _MergeAllColumns = value; } }

		/// <summary>
		/// Columns to merge from the second table. Is used only with <c> MergeAllColumns = false</c>.
		/// </summary>
		public StringCollection Columns { get { return _Columns; } set { _Columns = value; } }

		/// <summary>
		/// Gets or sets the second input table
		/// </summary>
		public override Table SecondTable
		{
			get { return _SecondTable; }
			set
			{
				_SecondTable = value;
				if (_SecondTable != null)
				{
					// Wiring the second input and copying the name together keeps SecondTableName
					// in step with the attached table.
					SecondInput = _SecondTable.Output;
					SecondTableName = _SecondTable.Name;
				}
				else
					SecondInput = null;
			}
		}

		/// <summary>
		/// Gets or sets the name of the second input table.
		/// </summary>
		public override string SecondTableName
		{
			get
			{
				// A live table reference wins over the stored name, so a rename of the table shows
				// here without a separate update.
				if (_SecondTable != null)
					return _SecondTable.Name;
				return _SecondTableName;
			}
			set { _SecondTableName = value; }
		}

		/// <summary>
		/// Handles renaming of a table updating references to it statically in properties.
		/// </summary>
		/// <param name="table">A table being renamed..</param>
		/// <param name="newName">New table name.</param>
		public override void HandleSecondTableRename(Table table, string newName)
		{
			if (table == SecondTable)
				SecondTableName = newName;
		}

		/// <summary>
		/// Validates the action properties and return a collection of errors.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Errors collection.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			if (!MergeAllColumns)
			{
				if (!Columns.Any())
					res.Add("At least one column to merge is required.");
				// Column existence can only be checked once the second input has a calculated
				// dataset; before that only emptiness is checked.
				if (IsSecondInputCalculated)
					ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, Columns);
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
					return "Join \"" + SecondTableName + "\" to table";
				else
					return null;
			}
		}

		/// <summary>
		/// Collects the names of columns that are referenced in action properties.
		/// </summary>
		public override void CollectColumnNames()
		{
			// Selected columns count as references only when they are actually used for the merge.
			if (!MergeAllColumns)
				CollectColumnNames(Columns);
		}

		/// <summary>
		/// Read the properties describing the action.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		public override void ReadOverride(XElement data)
		{
			MergeAllColumns = data.GetXAttributeBoolValue("MergeAllColumns", true);
			// Columns are read only in selective mode, matching Save, which writes them only then.
			if (!MergeAllColumns)
				Columns.Read(data.Element("Columns"));
		}

		/// <summary>
		/// Saves content of the action.
		/// </summary>
		/// <param name="name">Name of the top XML element.</param>
		/// <returns>An XML element containing the actions properties.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			// The flag is always written so that reading never has to rely on its default.
			res.Add(new XAttribute("MergeAllColumns", MergeAllColumns));
			if (!MergeAllColumns)
				res.Add(Columns.Save("Columns"));
			return res;
		}

		/// <summary>
		/// Generates a documentation of the action.
		/// </summary>
		/// <param name="step">A documentation step the documentation of the action will be appended to.</param>
		/// <param name="appendices">Documentation appendices. If the action requires an appendix, it can add items to it.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			step.Description.AddText("Join table ");
			step.Description.AddTableName(SecondTableName);
			step.Description.AddText(" to the current one.");
			// The list is documented only in selective mode, so a stale list left while merging all
			// columns is not documented as the joined columns.
			if (!MergeAllColumns && Columns.Any())
			{
				step.AddParagraph("The following columns will be joined:");
				step.Items.Add(new List(ListType.Unordered, Columns));
			}
			else
				step.Description.AddText(" All columns will be joined.");
		}
	}
}
