using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// A command to retrieve the attributes (columns) of one Dataverse entity, named as in the entity command.
    /// </summary>
    [HelpTopic("importmicrosoftdataverse-entityattributes")]
    [ActionCapability(ActionCapability.ListEntityAttributes)]
    public class ImportMicrosoftDataverseCommandEntityAttributes : ImportMicrosoftDataverseCommandBase
    {
        private TypifiedText entityName = new TypifiedText(TypifiedTextType.Text);

        public ImportMicrosoftDataverseCommandEntityAttributes(ImportMicrosoftDataverseAction action) : base(action)
        {
        }

        public TypifiedText EntityName
        {
            get { return this.entityName; }
            set { this.entityName = value; }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.entityName.ValidateProperties(res, Resources.EntityText, true, parameters, this.FirstInput);
        }

        public override string GetDescription()
        {
            return Resources.GetAttributesOfEntityText + this.entityName.ToString(Resources.QuoteText, Resources.NotSpecifiedText, false) + Resources.DotText;
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.EntityName.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.EntityName.CollectColumnNames(refColumnNames);
        }

        public override void Read(XElement data)
        {
            this.EntityName.Read(data.Element(Resources.EntityElementText));
        }

        public override XElement Save(string name)
        {
            return new XElement(name, this.EntityName.Save(Resources.EntityElementText));
        }

        public override ImportMicrosoftDataverseCommandBase Clone(ImportMicrosoftDataverseAction action)
        {
            return new ImportMicrosoftDataverseCommandEntityAttributes(action) { EntityName = this.EntityName.Clone() };
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            string entityName = this.EntityName.GetTextValue(this.Action.Module.Parameters, this.Action.FirstInput, false);
            step.Description.AddText(Resources.GetAttributesOfEntityText + entityName);

            this.Action.DataConnectorDefinition.GenerateDocumentation<MicrosoftDataverseDataConnector>(step.Description
                                                    , proj
                                                    , sharedDataConnectors
                                                    , this.Action.Module.Parameters
                                                    , Resources.GetAvailableEntitiesText
                                                    , string.Empty
                                                );
        }
    }
}
