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
	/// Implements an action that creates new column.
	/// </summary>
	/// <seealso cref="ActionBase" />
	[ActionCategory("Create", new string[] { "Generate" })]
	[HelpTopic("createlist")]
	[DisplayName("Create list")]
	[MiniHelp("Create a new column by entering or pasting a list of up to 100 values.")]
	public class CreateListTransformation : ActionBase
	{
		/// <summary>
		/// Maximum number of values that an action can hold.
		/// </summary>
		public const int MaxValues = 100;
		// Defaults to empty so validation reports a missing name instead of failing on null.
		private string _ColumnName = string.Empty;
		private StringCollection _Values = new StringCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateListTransformation"/> class.
		/// </summary>
		public CreateListTransformation() : base(1, 1) { }

		/// <summary>
		/// Name of a column to create.
		/// </summary>
		public string ColumnName { get { return _ColumnName; } set { _ColumnName = value; } }

		/// <summary>
		/// A list of values.
		/// </summary>
		public StringCollection Values { get { return _Values; } set { _Values = value; } }

		/// <summary>
		/// Validates the action properties and return a collection of errors.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Errors collection.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "ColumnName", false);
			// MaxValues is not checked here, so a list longer than 100 passes validation.
			if (!Values.Any())
				res.Add("At least one value is required.");
		}

		/// <summary>
		/// Gets the textual description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				// Null is returned while properties are invalid, so callers must handle a missing
				// description.
				if (ArePropertiesValid)
					return "Create column " + ContractsUtil.ColumnName(ColumnName) +
						" with " + ContractsUtil.QuantityString(Values.Count, "value") + ".";
				else
					return null;
			}
		}

		/// <summary>
		/// Collects the names of columns that are referenced in action properties.
		/// </summary>
		public override void CollectColumnNames()
		{
			CollectColumnNames(ColumnName);
		}

		/// <summary>
		/// Read the properties describing the action.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		public override void ReadOverride(XElement data)
		{
			ColumnName = data.GetXAttributeValue("ColumnName", true, false);
			// Values is filled in place; anything already in the collection is not cleared here.
			Values.Read(data.Element("Values"));
		}

		/// <summary>
		/// Saves content of the action.
		/// </summary>
		/// <param name="name">Name of the top XML element.</param>
		/// <returns>An XML element containing the actions properties.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			// The attribute is omitted when the name is empty, and reading takes it back as empty,
			// so the round trip keeps the value.
			res.AddStringAttributeIfNotEmpty("ColumnName", ColumnName);
			res.Add(Values.Save("Values"));
			return res;
		}
		
		/// <summary>
		/// Generates a documentation of the action.
		/// </summary>
		/// <param name="step">A documentation step the documentation of the action will be appended to.</param>
		/// <param name="appendices">Documentation appendices. If the action requires an appendix, it can add items to it.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			step.Description.AddText("Create new column ");
			step.Description.AddColumnName(ColumnName);
			step.Description.AddText(" with the following values:");

			// The first row holds the column name as a header, so a list of 3 values gives a table
			// of 4 rows.
			Table tab = new Table(1);
			tab.AddRow(ColumnName);
			foreach (string s in Values)
				tab.AddRow(s);
			step.Items.Add(tab);
		}
	}
}
