/*
 * Defines a one-input row filter on a single column. It keeps only the rows whose cells are in
 * Values, or removes those rows when RemoveSelectedValues is set. Values is a CellSet and may be
 * empty, and the description then reads as filtering on empty cells. Only the column name is
 * required by validation. Read and Save persist the column as an attribute, the flag as an
 * attribute and the values as a child element.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using List = Morph.CSContracts.Documentation.List;

namespace Morph.CSContracts.Transformations
{
	[Attributes.ActionCategory("Transform", "Basic", "Filters")]
	[Attributes.HelpTopic("selectionfilter")]
    [Attributes.DisplayName("Filter")]
    [Attributes.MiniHelp("Remove or leave only rows with selected values in a column.")]
    public class SelectionFilterTransformation : ActionBase
	{
		public SelectionFilterTransformation() : base(1, 1)
		{ }

		/// <summary>
		/// Creates a filter already bound to a column and marks it as edited.
		/// </summary>
		public SelectionFilterTransformation(string columnName)
			: base(1, 1)
		{
			this.ColumnName = columnName;
			this.IsEdited = true;
		}

		private string _columnName = string.Empty;
		public string ColumnName
		{
			get { return _columnName; }
			set { _columnName = value; }
		}

		private bool _removeSelectedValues;
		public bool RemoveSelectedValues
		{
			get { return _removeSelectedValues; }
			set { _removeSelectedValues = value; }
		}

		private CellSet _values = new CellSet();
		public CellSet Values
		{
			get { return _values; }
			set { _values = value; }
		}

        /// <summary>
        /// Only the column is required. An empty Values set passes validation.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, TextConstants.ColumnProperty, false);
        }

		public override string Description
		{
			get 
			{
				if (ArePropertiesValid)
				{
					string result = TextConstants.SelectionFilterDescriptionStart + 
						ContractsUtil.ColumnName(this.ColumnName);
					result += (RemoveSelectedValues ? TextConstants.SelectionFilterDescriptionRemove 
						: TextConstants.SelectionFilterDescription);
                    // With no values the text ends in "empty cells.". Otherwise it names up to two
                    // values and counts the rest. For example, five values give the first, the
                    // second, then " and 3 more value(s).".
                    if (Values.Count == 0)
                        result += "empty cells.";
                    else
                    {
                        result += ContractsUtil.CellValue(this.Values.First());

                        if (this.Values.Count > 1)
                            result = result + TextConstants.AndValue + ContractsUtil.CellValue(this.Values.ElementAt(1));

                        if (this.Values.Count > 2)
                            result = result + " and " + (this.Values.Count - 2).ToString() + " more value(s).";
                    }
					return result;
				}
				return null;
			}
		}

		public override void CollectColumnNames()
		{
			CollectColumnNames(ColumnName);
		}

		public override void ReadOverride(XElement data)
		{
			ColumnName = XmlUtil.GetXAttributeValue(data,"ColumnName", true, false);
			// A missing RemoveSelectedValues attribute reads as false, so the filter defaults to
			// keeping the selected values.
			RemoveSelectedValues = XmlUtil.GetXAttributeBoolValue(data, "RemoveSelectedValues", false);
			Values.Read(data.Element("Values"));
		}

		public override XElement Save(string name)
		{
			var result = base.Save(name);
			XmlUtil.AddStringAttributeIfNotEmpty(result, "ColumnName", ColumnName, false);
			result.Add(new XAttribute("RemoveSelectedValues", RemoveSelectedValues));
			result.Add(Values.Save("Values"));
			return result;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			var predicate = RemoveSelectedValues ? "Removes values in column " : "Leaves only values in column ";
			step.Description.AddText(predicate);
			step.Description.AddColumnName(ColumnName);
			step.Description.AddText(":");
			// Each cell is listed through its ToString form, in the set's enumeration order.
			step.Items.Add(new List(ListType.Unordered, Values.Select(cell => cell.ToString())));
		}
	}
}
