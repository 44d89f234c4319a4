/*
 * Describes a SQL command that runs a free-text statement, keeping only the statement string and
 * persisting it as CDATA.
 */
namespace Morph.CSContracts.Commands
{
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.DataServices;
    using System.Collections.Generic;
    using System.Xml.Linq;

    [HelpTopic("sqlcommand-custom")]
    [ActionCapability(ActionCapability.ExecuteSqlStatement)]
    public class SqlCommandCustom : SqlCommandBase
    {
        public SqlCommandCustom(SqlCommandAction action)
            : base(action)
        {
        }

        public string Statement { get; set; } = string.Empty;

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Parameter names are found by parsing placeholders in the statement text with
            // ParameterTextTemplate.
            refParameterNames.AddRange(ParameterTextTemplate.CollectParamNamesFromText(this.Statement));
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // The description is the statement cut down by AbbreviateWithEllipsis with a limit of
            // 15.
            return this.Statement.AbbreviateWithEllipsis(15);
        }

        public override void Read(XElement data)
        {
            this.Statement = XmlUtil.GetXElementValue(data, nameof(this.Statement));
        }

        public override XElement Save(string name)
        {
            var element = new XElement(name);
            // An empty statement adds no Statement element at all.
            element.AddCDataElementIfNotEmpty(nameof(this.Statement), this.Statement);
            return element;
        }

        public override SqlCommandBase Clone(SqlCommandAction action)
        {
            return new SqlCommandCustom(action)
            {
                Statement = this.Statement
            };
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The project's DocumentationAppendixThreshold is passed with the appendices, letting
            // the helper decide whether the statement goes into the step or an appendix; this
            // needs the command attached to an action within a table, group and project.
            this.Statement.AddLimitedSizeStringToDocumentationStep(step, appendices, this.Action.Table.Group.Project.DocumentationAppendixThreshold);
        }
    }
}
