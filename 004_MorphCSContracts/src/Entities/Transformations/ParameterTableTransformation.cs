/*
 * Defines a settings-free step that produces a one-line table with a column per project parameter
 * value; having no state to copy, Clone just returns a new instance.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	[Tags("Generate")]
	[HelpTopic("parametertable")]
	[StartTransformation]
	[MiniHelp("Create a 1-line table with project parameters values as columns.")]
	[DisplayName("Parameter table")]
	public class ParameterTableTransformation : TransformationBase
	{
		public override string Description
		{
			get { return "Get value of all parameters as columns in a one-line table"; }
		}

		public ParameterTableTransformation()
			: base(0, 1)
		{
			// Marked edited at creation, since the class has no properties to fill in.
			this.IsEdited = true;
		}

		public override TransformationBase Clone()
		{
			return new ParameterTableTransformation();
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("Creates a new one-line named Parameters that has the value of every parameter as a column.");
		}
	}
}
