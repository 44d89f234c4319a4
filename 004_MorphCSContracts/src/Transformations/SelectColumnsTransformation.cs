/*
 * Defines an action that keeps only the listed columns of its one input. The chosen names live in
 * a single StringCollection. Validation, the description text, column-name collection, XML read
 * and save, and documentation all read that same collection. A non-empty list is required, and
 * when the input is already calculated each name must exist in its dataset.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using List = Morph.CSContracts.Documentation.List;

namespace Morph.CSContracts.Transformations
{
	[Attributes.DisplayName("Select columns")]
	[Attributes.HelpTopic("select")]
    [Attributes.MiniHelp("Remove all columns except selected.")]
    [Attributes.ActionCategory("Transform", "Basic")]
	public class SelectColumnsTransformation : ActionBase
	{
		public SelectColumnsTransformation()
			: base(1, 1)
		{ }

		private StringCollection _columnNames = new StringCollection();

		public StringCollection ColumnNames
		{
			get { return _columnNames; }
			set { _columnNames = value; }
		}

	    /// <summary>
	    /// Two separate checks add errors: an empty list, and, only when the first input has been
	    /// calculated, any listed name missing from its dataset. Both can be reported in one pass.
	    /// </summary>
	    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
            if (!ColumnNames.Any())
				res.Add(TextConstants.ColumnsRequired);
			if (this.IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.ColumnNames, null);
			}
		}

		public override string Description
		{
			get 
			{
				// ColumnNames[0] is read only once properties are valid, and validation reports an
				// empty list as an error. The text names at most two columns and counts the rest.
				// For example, four columns give the first, the second, then " and 2 more
				// column(s)".
				if (ArePropertiesValid)
				{
					var result = TextConstants.SelectColumnDsc + ContractsUtil.ColumnName(this.ColumnNames[0]);
					if (this.ColumnNames.Count > 1)
						result += TextConstants.AndColumn + ContractsUtil.ColumnName(this.ColumnNames[1]);
					if (this.ColumnNames.Count > 2)
						result += " and " + (this.ColumnNames.Count - 2).ToString() + " more column(s)";
					return result; 
				}
				return null;
			}
		}

		public override void CollectColumnNames()
		{
			CollectColumnNames(this.ColumnNames);
		}

		/// <summary>
		/// Reads the list from the child element "ColumnNames", the same name Save writes, so both
		/// must change together.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			ColumnNames.Read(data.Element("ColumnNames"));
		}

		public override XElement Save(string name)
		{
			var result = base.Save(name);
			result.Add(ColumnNames.Save("ColumnNames"));
			return result;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
            // QuantityString phrases the count of ColumnNames before the colon, and the full names
            // follow as a bullet list.
            step.Description.AddText(TextConstants.SelectColumnDsc +
                ContractsUtil.QuantityString(ColumnNames, "column")
                                     + ":");
			step.Items.Add(new List(ListType.Unordered, ColumnNames));
		}
	}
}
