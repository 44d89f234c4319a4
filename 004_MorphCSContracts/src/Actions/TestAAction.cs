/*
 * Defines a hidden placeholder action with no settings, a fixed description and a fixed
 * documentation line. Clone only copies what ActionBase handles, and nothing is read, saved or
 * validated beyond the base behaviour.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;


namespace Morph.CSContracts.Actions
{
	[HiddenFeature]
	[DisplayName("Test action A")]
	[HelpTopic("testa")]
	[MiniHelp("Test action A.")]
	[ActionCategory("Create", new string[] { "Generate" })]
	public class TestAAction : ActionBase
	{
		public TestAAction()
			: base(1, 1)
		{
			// The new instance starts with IsEdited set to true.
			this.IsEdited = true;
		} // constructor

		#region ActionBase Overrides

		public override string Description
		{
			get
			{
				return "testing A...";
			}
		} // property Description
		
		public override ActionBase Clone()
		{
			return base.Clone<TestAAction>();
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("testing A......");
		} // method GenerateDocumentation

		#endregion
	} // class TestAAction
} // Morph.CSContracts.Actions
