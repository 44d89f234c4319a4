using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
	/// <summary>
	/// This class represents a transformation action that re-orders columns in table.
	/// </summary>
	[ActionCategory("Transform", "Basic"), DisplayName("Reorder columns"), MiniHelp("Re-order columns in table."), HelpTopic("reorder")]
	public class ReorderColumnsTransformation : ActionBase
	{
		/// <summary>
		/// Assigned by each constructor: the parameterless one seeds a single blank rule; the other
		/// takes the given collection as is.
		/// </summary>
		private ColumnPositionRuleCollection mPositionRules;

		/// <summary>
		/// Initializes a new instance of ReorderColumnsTransformation.
		/// </summary>
		public ReorderColumnsTransformation()
			: base(1, 1)
		{
			// Gives the editor one rule to fill in; the collection's own validation decides
			// whether a blank rule is acceptable.
			this.PositionRules = new ColumnPositionRuleCollection(new ColumnPositionRule[] { new ColumnPositionRule() });
		}

		/// <summary>
		/// Initializes a new instance of ReorderColumnsTransformation with specified column map.
		/// </summary>
		/// <param name="positionRules">Column position rules collection to set</param>
		public ReorderColumnsTransformation(ColumnPositionRuleCollection positionRules)
			: base(1, 1)
		{
			this.PositionRules = positionRules;
		}

		/// <summary>
		/// Gets or sets collection of column ordering rules.
		/// </summary>
		public ColumnPositionRuleCollection PositionRules
		{
			get { return this.mPositionRules; }
			set { this.mPositionRules = value; }
		}

		/// <summary>
		/// When overridden in derived classes, validates action properties.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Collection of error message strings.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// The input is passed through even when not calculated, so the rule collection decides
			// how to handle that case.
			this.PositionRules.ValidateProperties(res, this.FirstInput);
		}

		/// <summary>
		/// When overridden in derived classes, gets human-readable description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				if (this.ArePropertiesValid)
				{
					// An empty rule list still counts as valid if the collection's validation
					// allows it, and then the display name is used.
					if (this.PositionRules.Any())
					{
						return "Reorder columns in source dataset.";
					}
					else
					{
						return DisplayName + ".";
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Collects names of all columns used in the action into column names collection.
		/// </summary>
		public override void CollectColumnNames()
		{
			// Only the columns named in rules count as used; the other columns are not collected.
			this.CollectColumnNames(this.PositionRules.Select(r => r.ColumnName));
		}

		#region Xml serialization routines

		/// <summary>
		/// Initializes the object from an Xml node.
		/// </summary>
		/// <param name="data">The Xml node containing object data.</param>
		public override void ReadOverride(XElement data)
		{
			// Reads into the existing collection, so PositionRules must not be null when loading.
			this.PositionRules.Read(data.Element("rules"));
		}

		/// <summary>
		/// Serializes the object to an Xml node.
		/// </summary>
		/// <param name="name">The name of the Xml node to serialize data into.</param>
		/// <returns>The Xml node containing object data.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(this.PositionRules.Save("rules"));
			return res;
		}

		#endregion

		/// <summary>
		/// Generates documentation for the action.
		/// </summary>
		/// <param name="step">The documentation step that represents the action.</param>
		/// <param name="appendices">Collection of Xml documentation appendices referenced by documentation step.</param>
		public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices)
		{
			step.Description.AddText("Reorder columns in input.");

			// Each rule describes itself; the list follows the order of the rules.
			step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, this.PositionRules.GetDescriptions()));
		}
	}
}
