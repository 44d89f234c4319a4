/*
 * Configures a hidden-feature action that produces text from a template into which parameters,
 * field values and external files are inserted. Its only setting is the template string, which it
 * validates as a required property. It collects the parameter names the template references,
 * stores the template as a CDATA element and describes it in documentation.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Generate text
    /// </summary>
    [DisplayName("Generate text from template")]
    [HelpTopic("generatetext")]
    [MiniHelp("Generate text by inserting parameters, field values, and external files into a text template.")]
    [ActionCategory("Transform", "Advanced", "Web")]
    [HiddenFeature]
    public class GenerateTextAction : ActionBase
    {
        private string _textTemplate = string.Empty;

        public GenerateTextAction()
            : base(1, 1)
        {
        }

        public string TextTemplate
        {
            get { return _textTemplate; }
            set { _textTemplate = value; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, TextTemplate, "Text template", false);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return "Generate text from template";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// No column names are reported for this action; only parameters are gathered, from the
        /// template.
        /// </summary>
        public override void CollectColumnNames()
        {
        }

        public override void CollectParameterNames()
        {
            // Parameter names are found by scanning the template text itself, so any edit to
            // TextTemplate changes what is reported.
            CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(TextTemplate));
        }

        public override void ReadOverride(XElement data)
        {
            // When the template was empty, Save wrote no element, and the empty-string argument
            // here covers that case.
            TextTemplate = XmlUtil.GetXElementValue(data, "TextTemplate", string.Empty);
        }

        public override XElement Save(string name)
        {
            var ret = base.Save(name);
            // An empty template adds no element, which ReadOverride handles when the action is
            // read back.
            XmlUtil.AddCDataElementIfNotEmpty(ret, "TextTemplate", TextTemplate);
            return ret;
        }

        public override ActionBase Clone()
        {
            var ret = Clone<GenerateTextAction>();
            ret.TextTemplate = TextTemplate;
            return ret;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Generate text from the specified template:");
            // The appendix threshold comes from the project reached through the table's group.
            TemplateDocumentationUtil.GenerateDocumentation(TextTemplate, step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
        }
    }
}
