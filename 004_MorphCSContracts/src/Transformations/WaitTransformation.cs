/*
 * Defines a workflow action that pauses project execution for a Delay counted in seconds. The
 * delay is a TypifiedNumber, which carries out validation, parameter-name collection, XML reading
 * and saving and the quantity text, all under the element name "delay".
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Transformations
{
    [Morph.CSContracts.Attributes.MiniHelp("Pause project execution for the specified number of seconds.")]
    [Morph.CSContracts.Attributes.HelpTopic("wait")]
    [Morph.CSContracts.Attributes.DisplayName("Wait")]
    [Morph.CSContracts.Attributes.ActionCategory("Workflow", "Internal")]
    public class WaitTransformation : ActionBase
    {
        const int MinimumDelay = 1;

        public WaitTransformation() : base(new int?(1), new int?(1))
        {
            IsEdited = true;
        }

        TypifiedNumber delay = new TypifiedNumber(1);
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

        protected override void ValidatePropertiesOverride(Project proj, Morph.CSContracts.Errors.ErrorCollection res)
        {
            // Passes a lower bound of MinimumDelay (1 second) and no upper bound, so a delay below
            // 1 is flagged in res.
            Delay.ValidateProperties(res, "delay", true, proj.Parameters, new decimal?(MinimumDelay), default(decimal?), new bool?(false));
        }

        public override string Description
        {
            get
            {
                // Returns null until validation has passed, so an invalid delay produces no text.
                if (!ArePropertiesValid)
                    return null;
                return "Wait " + Delay.ToQuantityString("second");
            }
        }

        public override void CollectParameterNames()
        {
            Delay.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            // This element name must match the one written in Save, or a saved delay will not read
            // back.
            Delay.Read(data.Element("delay"));
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(Delay.Save("delay"));
            return result;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Pause project execution for " + Delay.ToQuantityString("second") + ".");
        }
    }
}
