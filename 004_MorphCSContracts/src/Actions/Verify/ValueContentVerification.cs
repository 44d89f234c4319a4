/*
 * Configures a single content-type check on a column's values, with two flags that exempt empty
 * and error values. The single enum condition is always in use, and collecting names, validating,
 * reading, saving, documenting and cloning are all passed on to it. The flags are stored as
 * attributes next to the condition's child element.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using static Morph.CSContracts.Util.CollectionUtil;
using static Morph.CSContracts.Util.EnumUtil;

namespace Morph.CSContracts.Actions.Verify
{
    [HelpTopic("verify-valuecontent")]
    [ActionCapability(ActionCapability.VerifyData)]
    public class ValueContentVerification : VerificationBase
    {
        public ValueContentVerification(VerifyAction action) : base(action)
        {
            // Setting IsUsedAlways in the initializer also sets IsUsed to true. Read then ignores
            // any isused attribute for this condition, and Save writes none.
            ContentType = new VerificationConditionEnum<VerificationContentType>(this, "the value is a ", string.Empty) { IsUsedAlways = true };
        }

        public VerificationConditionEnum<VerificationContentType> ContentType { get; set; }
        public bool AllowEmptyValues { get; set; }
        public bool AllowErrorValues { get; set; }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            ContentType.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            ContentType.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ContentType.ValidateProperties(res, parameters);
        }

        public override void Read(XElement data)
        {
            // The contenttype child name must match the one Save writes, or the condition reads a
            // null element.
            ContentType.Read(data.Element("contenttype"));
            AllowEmptyValues = Util.XmlUtil.GetXAttributeBoolValue(data, "allowemptyvalues", false);
            AllowErrorValues = Util.XmlUtil.GetXAttributeBoolValue(data, "allowerrorvalues", false);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                ContentType.Save("contenttype"),
                Util.XmlUtil.CreateAttribute("allowemptyvalues", AllowEmptyValues),
                Util.XmlUtil.CreateAttribute("allowerrorvalues", AllowErrorValues));
        }

        public override void GenerateDocumentation(Step step)
        {
            step.AddParagraph("If this condition is not met, then the entire value column is marked as incorrect:");
            List list = new(ListType.Unordered);
            step.Items.Add(list);
            // The text passed here has no trailing space, unlike the display text given in the
            // constructor.
            ContentType.GenerateDocumentation(list, "the value is a");
            AddAllowEmptyAndErrorValuesToDocumentation(step, AllowEmptyValues, AllowErrorValues);
        }

        public override VerificationBase Clone(VerifyAction action)
        {
            var cloned = new ValueContentVerification(action);
            // The copy is bound to cloned so that it reaches the new action. IsUsedAlways is
            // carried over by the condition's own Clone.
            cloned.ContentType = ContentType.Clone<VerificationConditionEnum<VerificationContentType>>(cloned);
            cloned.AllowEmptyValues = AllowEmptyValues;
            cloned.AllowErrorValues = AllowErrorValues;
            return cloned;
        }
    }
}
