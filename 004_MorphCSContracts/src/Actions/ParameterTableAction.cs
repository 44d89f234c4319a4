/*
 * Produces a one-row table whose columns are the module's parameters. It has no options to
 * configure, so it is marked as edited from construction onward.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Parameter table")]
	[HelpTopic("parametertable")]
	[MiniHelp("Create a 1-line table with project or module parameters values as columns.")]
	[ActionCategory("Create", "Generate")]
	[ActionCapability(ActionCapability.GenerateData)]
	public class ParameterTableAction : ActionBase
	{
		public ParameterTableAction()
			: base(0, 1)
		{
			IsEdited = true;
		}

		/// <summary>
		/// Declares the module parameter names as the output column names, so the columns follow
		/// the parameter set defined when this runs.
		/// </summary>
		public override void CollectColumnNames()
		{
			CollectColumnNames(Module.Parameters.Names);
		}

		public override string Description
		{
			get { return "Parameters data"; }
		}

		public override ActionBase Clone()
		{
			return base.Clone<ParameterTableAction>();
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("This action writes the module parameters as columns.", null);
		}
	}
}
