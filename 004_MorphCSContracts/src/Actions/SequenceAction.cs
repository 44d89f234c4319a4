/*
 * Configures an action that generates a numeric sequence whose length comes from Count, a
 * TypifiedNumber that starts at 1. Count is validated as an integer of at least 1, persisted under
 * a Count element and cloned into copies. It is also rendered with the n0 format in the
 * description and in the documentation.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// Generate an additive number sequence starting from 1.
	/// </summary>
	[DisplayName("Sequence")]
	[HelpTopic("sequence")]
	[MiniHelp("Generate a sequence of numbers starting from 1.")]
	[ActionCategory("Create", "Generate")]
	[ActionCapability(ActionCapability.GenerateData)]
	public class SequenceAction : ActionBase
	{
		TypifiedNumber count = new TypifiedNumber(1);

		public SequenceAction() : base(1, 1)
		{
			IsEdited = true;
		}

		public TypifiedNumber Count
		{
			get { return count; }
			set { count = value; }
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// Minimum 1 and no upper bound, since the maximum is passed as a null decimal.
			Count.ValidateProperties(res, "Total count of rows", true, Module.Parameters, FirstInput, 1,
				default(decimal?), false, "number (integer)");
		}

		public override string Description => ArePropertiesValid ? $"Additive sequence of number lasting until " +
			$"{Count.ToString("n0")}" : null;

		public override void CollectParameterNames()
		{
			Count.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// The literal name Count is registered alongside any column names that Count itself
			// refers to.
			CollectColumnNames("Count");
			Count.CollectColumnNames(RefColumnNames);
		}

		public override void ReadOverride(XElement data)
		{
			Count.Read(data.Element("Count"));
		}

		public override XElement Save(string name)
		{
			XElement e = base.Save(name);
			e.Add(Count.Save("Count"));
			return e;
		}

		public override ActionBase Clone()
		{
			var clone = CloneBaseForType<SequenceAction>();
			// The copy gets the result of Count.Clone rather than the same reference.
			clone.Count = Count.Clone();
			return clone;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("Generate an additive sequence number lasting until " +
				$"{Count.ToString("n0")}.");
		}
	}
}
