/*
 * Holds the settings of a filter step with one input and one output. The step keeps or removes
 * rows depending on whether one column's value contains, starts with, ends with or matches a
 * search text. The search text is a TypifiedText, so validation, parameter and column collection,
 * XML and cloning each hand that part to it. The case-sensitivity flag is saved, read and
 * documented only for the non-regex search types.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Filter by search")]
	[HelpTopic("searchfilter")]
	[MiniHelp("Search column values and keep or remove only the matching ones.")]
	[ActionCategory("Transform", "Filters")]
	[ActionCapability(ActionCapability.FilterData)]
	public class SearchFilterAction : ActionBase, IActionWithInitializableColumn
	{
		private string columnName = string.Empty;
		private SearchType searchType;
		/// <summary>
		/// Starts with the Text type. ReadOverride fills this same instance, while Clone gives the
		/// copy its own clone.
		/// </summary>
		private TypifiedText searchString = new TypifiedText(TypifiedTextType.Text);
		private bool caseSensitive;
		private bool removeMatching;

		public SearchFilterAction()
			: base(1, 1)
		{
		}

		public string ColumnName
		{
			get { return columnName; }
			set { columnName = value; }
		}

		public SearchType SearchType
		{
			get { return searchType; }
			set { searchType = value; }
		}

		public TypifiedText SearchString
		{
			get { return searchString; }
			set { searchString = value; }
		}

		public bool IsCaseSensitive
		{
			get { return caseSensitive; }
			set { caseSensitive = value; }
		}

		public bool RemoveMatching
		{
			get { return removeMatching; }
			set { removeMatching = value; }
		}

		/// <summary>
		/// Sets the column only while none is chosen, so a name already set is never overwritten.
		/// </summary>
		public void InitializeColumnName(string columnName)
		{
			if (string.IsNullOrEmpty(this.ColumnName))
				this.ColumnName = columnName;
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "masked column number or name");
			// The label passed to the search text's validation depends on the search type:
			// "regular expression" for regex searches and "value" otherwise.
			string stringType = this.SearchType == SearchType.RegularExpression ? "regular expression" : "value";
			this.SearchString.ValidateProperties(res, stringType, true, this.Module.Parameters, this.FirstInput);
		}

		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					// Produces text such as "keep rows where <column> starts with <text>". A
					// SearchType outside the four cases leaves desc empty, so the sentence ends
					// after the column name.
					string keep = RemoveMatching ? "rmv" : "keep";
					string desc = string.Empty;
					switch (this.SearchType)
					{
						case SearchType.Contains:
							desc = "contains " + SearchString.ToString(string.Empty, "text", false, string.Empty);
							break;
						case SearchType.StartsWith:
							desc = "starts with " + SearchString.ToString(string.Empty, "text", false, string.Empty);
							break;
						case SearchType.EndsWith:
							desc = "ends with " + SearchString.ToString(string.Empty, "text", false, string.Empty);
							break;
						case SearchType.RegularExpression:
							desc = "matches regex " + SearchString.ToString("expression", "pattern", false, string.Empty);
							break;
					}
					return $"{keep} rows where {ColumnName.ColumnName()} " + desc;
				}
				else
					return null;
			}
		}

		public override void CollectParameterNames()
		{
			SearchString.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// Collects the columns referenced inside the search text as well as the filtered
			// column itself.
			SearchString.CollectColumnNames(RefColumnNames);
			CollectColumnNames(new[] { ColumnName });
		}

		public override void ReadOverride(XElement data)
		{
			ColumnName = data.GetXAttributeValue("ColumnName");
			this.SearchType = data.GetXAttributeEnumValue<SearchType>("SearchType", SearchType.Contains);
			this.SearchString.Read(data.Element("SearchString"));
			// For regex searches CaseSensitive is not read, so IsCaseSensitive keeps the value it
			// already had.
			if (this.SearchType != SearchType.RegularExpression)
				IsCaseSensitive = data.GetXAttributeBoolValue("CaseSensitive");
			RemoveMatching = data.GetXAttributeBoolValue("RemoveMatching");
		}

		public override XElement Save(string name)
		{
			XElement data = base.Save(name);
			data.AddStringAttributeIfNotEmpty("ColumnName", ColumnName);
			data.Add(XmlUtil.CreateAttribute("SearchType", this.SearchType));
			data.Add(this.SearchString.Save("SearchString"));
			if (this.SearchType != SearchType.RegularExpression)
				data.Add(XmlUtil.CreateAttribute("CaseSensitive", this.IsCaseSensitive));
			data.Add(XmlUtil.CreateAttribute("RemoveMatching", this.RemoveMatching));
			return data;
		}

		public override ActionBase Clone()
		{
			SearchFilterAction newOne = Clone<SearchFilterAction>();
			newOne.ColumnName = ColumnName;
			newOne.SearchType = this.SearchType;
			newOne.SearchString = this.SearchString.Clone();
			newOne.IsCaseSensitive = IsCaseSensitive;
			newOne.RemoveMatching = RemoveMatching;
			return newOne;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			// Starts from the Description text, then adds the case-sensitivity sentence for
			// non-regex searches only.
			step.Description.AddText(Description + ". ");
			if (this.SearchType != SearchType.RegularExpression)
				step.Description.AddText(IsCaseSensitive ? "Search is case-sensitive." : "Search is not case-sensitive.");
		}
	}
}
