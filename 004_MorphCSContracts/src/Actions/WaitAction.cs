/*
 * Pauses execution for the time given by a single TypifiedNumber delay, which starts from a value
 * built from 1 and can come from a column's first value. The action validates the delay and
 * collects its parameter and column names. It reads and saves the delay as one child element and
 * clones it for copies. A new instance starts with IsEdited set to true.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Wait")]
	[HelpTopic("wait")]
	[MiniHelp("Pause project execution for the specified number of seconds.")]
	[ActionCategory("Workflow", new string[] { "Internal" })]
	[ActionCapability(ActionCapability.Wait)]
	public class WaitAction : ActionBase
	{
		private TypifiedNumber delay = new TypifiedNumber(1);

		public TypifiedNumber Delay
		{
			get
			{
				return delay;
			}
			set
			{
				delay = value;
			}
		}

		public WaitAction()
			: base(1, 1)
		{
			IsEdited = true;
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// The same element name labels validation errors and the XML child read and written
			// below.
			Delay.ValidateProperties(res, dw.alr(14699117), true, base.Module.Parameters, FirstInput, 1m, null, false, dw.alr(14681782));
		}

		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					// Null while the properties are invalid, so no description is shown for an
					// unvalidated delay.
					return dw.alr(14681759) + Delay.ToQuantityString(dw.alr(14681839), dw.alr(14767645));
				}
				return null;
			}
		}

		public override void CollectParameterNames()
		{
			Delay.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			Delay.CollectColumnNames(RefColumnNames);
		}

		public override void ReadOverride(XElement data)
		{
			// Only the delay is read here, and it uses the same element name that Save writes.
			Delay.Read(data.Element((XName)dw.alr(14699117)));
		}

		public override XElement Save(string name)
		{
			XElement xElement = base.Save(name);
			xElement.Add(Delay.Save(dw.alr(14699117)));
			return xElement;
		}

		public override ActionBase Clone()
		{
			WaitAction waitAction = base.Clone<WaitAction>();
			// The delay is cloned, so the copy does not share its TypifiedNumber with this action.
			waitAction.Delay = Delay.Clone();
			return waitAction;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			string text = dw.alr(14681852);
			// When the delay comes from a column's first value, the text names that column from
			// Delay.Value instead of giving a quantity. Both branches end with the same closing
			// string.
			if (Delay.Type == TypifiedNumberType.FirstValue)
			{
				text = text + dw.alr(14681815) + ContractsUtil.ColumnName(Delay.Value) + dw.alr(14763319);
			}
			else
			{
				text = text + Delay.ToQuantityString(dw.alr(14681839), dw.alr(14767645)) + dw.alr(14763319);
			}
			step.Description.AddText(text);
		}
	}
}
