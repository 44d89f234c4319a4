/*
 * Holds the settings for a pause step whose only value is Delay, a TypifiedNumber that starts at
 * 1. Validation hands Delay the project parameters and a minimum of 1. Delay also drives the
 * description, the collection of referenced parameter names, XML reading and saving under the
 * Delay key, and cloning.
 */
using System.ComponentModel;
using System.Xml.Linq;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Utility;
using Morph.FSContracts;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
	/// Transformation that pauses execution for a given number of seconds.
    /// </summary>
	[Tags("Workflow")]
	[MiniHelp("Pause project execution for specified number of seconds.")]
	[HelpTopic("wait")]
	[DisplayName("Wait")]
    public class WaitTransformation : TransformationBase
    {
        private TypifiedNumber _delay;
        /// <summary>
        /// <see cref="TransformationBase.TransformationBase"/>
        /// </summary>
        public WaitTransformation() : base(1, 1)
        {
            // The starting value of 1 equals definitionAllowedMinimum, which validation passes to
            // Delay.
            Delay = new TypifiedNumber(1);
            IsEdited = true;
        }

        /// <summary>
        /// Delay in seconds before continuing with execution.
        /// </summary>
        public TypifiedNumber Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        /// <summary>
        /// <see cref="TransformationBase.ValidatePropertiesOverride"/>
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            int definitionAllowedMinimum = 1;
            // proj.Parameters is passed because Delay can refer to project parameters. The minimum
            // of 1 is passed together with the TimeoutMustBeAtLeastOneSecond message resource.
            Delay.ValidateProperties(res, Properties.Resources.DelayValidate_Title, true, proj.Parameters, definitionAllowedMinimum,
				null, false, Properties.Resources.TimeoutMustBeAtLeastOneSecond, null, null);
        }

        /// <summary>
        /// <see cref="TransformationBase.Description"/>
        /// </summary>
        public override string Description
        {
            get
            {
                // Like the unpivot step, this returns null whenever the properties are not valid.
                if (!ArePropertiesValid) return null;
                return Properties.Resources.Wait + Delay.ToQuantityString(Properties.Resources.Second);
            }
        }

        /// <summary>
        /// <see cref="TransformationBase.CollectParameterNames"/>
        /// </summary>
        public override void CollectParameterNames()
        {
            // The parameter names that Delay refers to are added to RefParameterNames.
            Delay.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// <see cref="TransformationBase.ReadOverride"/>
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            // This reads into the existing Delay object from the element under the Delay key,
            // which is the same key Save writes.
            Delay.Read(data.Element(Properties.Resources.Delay));
        }

        /// <summary>
        /// <see cref="TransformationBase.Save"/>
        /// </summary>
        public override XElement Save(string name)
        {
            var elem = base.Save(name);
            elem.Add(Delay.Save(Properties.Resources.Delay));
            return elem;
        }

        /// <summary>
        /// <see cref="TransformationBase.Clone"/>
        /// </summary>
        public override TransformationBase Clone()
        {
            // Delay.Clone() is passed rather than the same reference. IsEdited is set only by the
            // constructor and is not copied from the source.
            return new WaitTransformation()
                {
                    Delay = Delay.Clone()
                };
        }

		/// <summary>
		/// <see cref="TransformationBase.GenerateDocumentation"/>
		/// </summary>
		public override void GenerateDocumentation(Step step)
		{
			// The same text as Description is followed by the RelesaseControl resource.
			step.Description.AddText(Properties.Resources.Wait +
			                         Delay.ToQuantityString(Properties.Resources.Second) + Properties.Resources.RelesaseControl);
		}

    }
}
