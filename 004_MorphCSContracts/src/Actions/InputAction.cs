/*
 * Starts a project with a dataset handed in by a calling project instead of reading one itself.
 * OverrideOutput and Dataset both read and write the same field, so a value set through either is
 * visible through the other. They differ only in that setting Dataset also invalidates the base
 * output, while InvalidateOutput discards the stored dataset.
 */
namespace Morph.CSContracts.Actions;


using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

using Attributes;
using Capabilities;

[DisplayName("Input")]
[HelpTopic("input")]
[MiniHelp("Obtain the input dataset from another project. That project should use the Call action to pass its dataset into this project.")]
[ActionCategory("Create", "Input")]
[ActionCapability(ActionCapability.ManageWorkflow)]
public class InputAction : ActionBase, IActionWithOverrideOutput
{
	private FSContracts.Dataset dataset;

	public InputAction() :
		base(0, 1)
	{
		IsEdited = true;
	}

	/// <summary>
	/// The output provided by the caller.
	/// </summary>
	public FSContracts.Dataset OverrideOutput
	{
		get
		{
			return dataset;
		}
		// Stores the caller's dataset without invalidating anything, unlike the Dataset setter.
		set 
		{
			dataset = value;
		}
	}

	/// <summary>
	/// The dataset output by this action.
	/// </summary>
	public FSContracts.Dataset Dataset
	{
		get
		{
			return dataset;
		}
		set
		{
			dataset = value;
			// The base method is called directly because this class's own override would set the
			// dataset just assigned back to null.
			base.InvalidateOutput();
		}
	}

	public override void InvalidateOutput()
	{
		base.InvalidateOutput();
		dataset = null;
	}

	public override string Description
	{
		get
		{
			return "Set the dataset to process";
		}
	}

	public override ActionBase Clone()
	{
		return base.Clone<InputAction>();
	}

	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
	{
		step.Description.AddText("Obtain the input dataset from another project. That project should use the Call action to pass its dataset into this project.");
	}
}
