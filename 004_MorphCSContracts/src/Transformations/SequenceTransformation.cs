/*
 * Defines an action with no inputs that produces a sequence of numbers from 1 up to Count. Count
 * is a TypifiedNumber that can refer to a project parameter, and it must be 1 or more. It defaults
 * to 1 and is persisted under the child element "Number". The only column name it reports is
 * "Number".
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [Attributes.HelpTopic("sequence")]
    [Attributes.MiniHelp("Generate a sequence of numbers starting from 1.")]
    [Attributes.DisplayName("Sequence")]
    [Attributes.ActionCategory("Create", "Generate")]
	public class SequenceTransformation : ActionBase
	{
		public SequenceTransformation()
			: base(0, 1)
		{
			this.IsEdited = true; // consider always edited because of default parameters
		}

		/// <summary>
		/// The default of 1 matches the validation minimum, so a new action passes that check
		/// without edits.
		/// </summary>
		private TypifiedNumber _count = new TypifiedNumber(1);
		public TypifiedNumber Count
		{
			get { return _count; }
			set { _count = value; }
		}

	    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// The minimum is passed to validation and also used in its message. The null leaves no
			// upper limit.
			var min = 1;
			Count.ValidateProperties(res, "Number of rows", true, proj.Parameters, min, null, false, min.ToString() + TextConstants.OrMore);
		}

		public override string Description
		{
			get 
			{
				if (!ArePropertiesValid)
					return null;
				return TextConstants.SequenceTransformationDsc +
                    Count.ToQuantityString() + ".";
			}
		}

		public override void CollectParameterNames()
		{
			Count.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// Reports the fixed name "Number" rather than a user-chosen one.
			CollectColumnNames("Number");
		}

		public override void ReadOverride(XElement data)
		{
			// Count is stored under the element "Number", not "Count"; Save uses the same name.
			Count.Read(data.Element("Number"));
		}

		public override XElement Save(string name)
		{
			var result = base.Save(name);
			result.Add(Count.Save("Number"));
			return result;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
            step.Description.AddText(TextConstants.SequenceTransformationDsc2 +
                Count.ToQuantityString() + ".");
		}
	}
}
