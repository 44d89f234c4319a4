/*
 * Defines the transform step that trims a table at the first row where a formula condition holds.
 * It deletes the rows above that row, or below it when DeleteRowsBelow is set, and can also delete
 * the matching row itself. The condition is required. It feeds the description, the parameter and
 * column name collection, and the generated documentation. Its three settings go to XML
 * attributes, and the condition is left out when empty.
 */
using System;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Settings;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Trim table by condition")]
	[HelpTopic("trimbycondition")]
	[MiniHelp("Remove rows above or below the first row where a condition is satisfied.")]
	[ActionCategory("Transform", "Excel", "Filters")]
	[ActionCapability(ActionCapability.FilterData)]
	[ActionCapability(ActionCapability.TrimTable)]
	[ActionCapability(ActionCapability.Formula)]
	public class TrimByConditionAction : ActionBase
	{
		#region Action Properties

		private string _condition = string.Empty;
		private bool _deleteRowsBelow;
		/// <summary>
		/// When set, the first row that matches is also removed, in addition to the rows on the
		/// chosen side.
		/// </summary>
		private bool _deleteFirstMatchingRow;

		public TrimByConditionAction()
			: base(1, 1)
		{
		}

		public string Condition
		{
			get { return _condition; }
			set { _condition = value; }
		}

		public bool DeleteRowsBelow
		{
			get { return _deleteRowsBelow; }
			set { _deleteRowsBelow = value; }
		}

		public bool DeleteFirstMatchingRow
		{
			get { return _deleteFirstMatchingRow; }
			set { _deleteFirstMatchingRow = value; }
		}

		#endregion

		#region Validation

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// Condition must be non-empty before Description or documentation produce text based
			// on it.
			ValidationUtil.ValidateRequiredStringProperty(res, Condition, "Condition", false);
		}

		#endregion

		#region Description

		public override string Description
		{
			get
			{
				if (this.ArePropertiesValid)
				{
					// For example, "Delete below first row where [Amount] = 0" when
					// DeleteRowsBelow is set.
					return "Delete " + (this.DeleteRowsBelow ? "below" : "above") + " first row where " + this.Condition;
				}
				return null;
			}
		}

		#endregion

		#region Parameter/Column References

		public override void CollectParameterNames()
		{
			// The condition formula is parsed by FormulaModule so that any parameters it
			// references are recorded for this action.
			this.CollectParameterNames(FormulaModule.CollectParamNames(this.Condition));
		}

		public override void CollectColumnNames()
		{
			// Column names in the condition are collected the same way, so references to renamed
			// or missing columns can be tracked.
			this.CollectColumnNames(FormulaModule.CollectFieldNames(this.Condition));
		}

		#endregion

		#region SCW

		public override void ReadOverride(XElement data)
		{
			this.Condition = data.GetXAttributeValue(SerializationNames.Condition);
			this.DeleteRowsBelow = data.GetXAttributeBoolValue(SerializationNames.DeleteRowsBelow, false);
			this.DeleteFirstMatchingRow = data.GetXAttributeBoolValue(SerializationNames.DeleteFirstMatchingRow, false);
		}

		public override XElement Save(string name)
		{
			var root = base.Save(name);
			// An empty condition writes no attribute.
			root.AddStringAttributeIfNotEmpty(SerializationNames.Condition, this.Condition);
			root.Add(
				XmlUtil.CreateAttribute(SerializationNames.DeleteRowsBelow, this.DeleteRowsBelow),
				XmlUtil.CreateAttribute(SerializationNames.DeleteFirstMatchingRow, this.DeleteFirstMatchingRow)
			);
			return root;

		}

		#endregion

		#region ActionBase Overrides (cont'd.)

		public override ActionBase Clone()
		{
			var clone = this.Clone<TrimByConditionAction>();
			clone.Condition = this.Condition;
			clone.DeleteRowsBelow = this.DeleteRowsBelow;
			clone.DeleteFirstMatchingRow = this.DeleteFirstMatchingRow;
			return clone;
		}

		#endregion

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("Delete " + (this.DeleteRowsBelow ? "below" : "above") + " the first matching row of data where the following condition is true, are to be deleted:", null);
			// The condition is shown as a separate formatted expression paragraph rather than
			// inline in the sentence.
			step.Items.Add(new Paragraph(new ExpressionText(this.Condition, false)));
			if (this.DeleteFirstMatchingRow)
				step.Items.Add(new Paragraph("Then delete the first row where the condition is true."));
		}
	}
}
