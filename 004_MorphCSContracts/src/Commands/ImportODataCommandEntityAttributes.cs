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
    /// A command to retrieve the attributes (columns) of one OData entity, named as in the entity command.
    /// </summary>
    [HelpTopic("importodata-entityattributes")]
    [ActionCapability(ActionCapability.ListEntityAttributes)]
    public class ImportODataCommandEntityAttributes : ImportODataCommandBase
    {
        private TypifiedText entityName = new TypifiedText(TypifiedTextType.Text);

        public ImportODataCommandEntityAttributes(ImportODataAction action) : base(action)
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

        public override ImportODataCommandBase Clone(ImportODataAction action)
        {
            return new ImportODataCommandEntityAttributes(action) { EntityName = this.EntityName.Clone() };
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            string entityName = this.EntityName.GetTextValue(this.Action.Module.Parameters, this.Action.FirstInput, false);
            step.Description.AddText(Resources.GetAttributesOfEntityText + entityName);

            this.Action.DataConnectorDefinition.GenerateDocumentation<MicrosoftODataConnector>(step.Description
                                                    , proj
                                                    , sharedDataConnectors
                                                    , this.Action.Module.Parameters
                                                    , Resources.GetAvailableEntitiesText
                                                    , string.Empty
                                                );
        }
    }
}
