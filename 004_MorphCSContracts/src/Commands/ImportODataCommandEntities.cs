using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// A command to retrieve a list of available OData entities.
    /// </summary>
    [HelpTopic("importodata-entities")]
    [ActionCapability(ActionCapability.ListEntities)]
    public class ImportODataCommandEntities : ImportODataCommandBase
    {
        /// <summary>
        /// This command has no settings of its own. It needs only its action, for the connector.
        /// </summary>
        public ImportODataCommandEntities(ImportODataAction action) : base(action)
        {
        }

        public override string GetDescription()
        {
            return Resources.GetAvailableEntitiesFromTheODataDataConnectorText;
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // none
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // none
        }

        public override void Read(XElement data)
        {
            // none
        }

        /// <summary>
        /// Saves as an empty element, and Read ignores the content, so any XML round-trips to the
        /// same command.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name);
        }

        /// <summary>
        /// There is no state to copy, so cloning is just a new command bound to the given action.
        /// </summary>
        public override ImportODataCommandBase Clone(ImportODataAction action)
        {
            return new ImportODataCommandEntities(action);
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            // Describes the action's connector (OData or web location), between the
            // entities-specific lead-in and postamble texts.
            this.Action.DataConnectorDefinition.GenerateDocumentation<MicrosoftODataConnector>(step.Description, proj, sharedDataConnectors, this.Action.Module.Parameters
                                                    , Resources.GetAvailableEntitiesFromTheHyphenText
                                                    , Resources.ODataDescriptionTextPostamble
                                                );
            step.AddParagraph(Resources.ThisBlockContainsAnODataCommandTypeEntitiesText);
            // The bullets list the block's steps in this order: connect, compute entities,
            // disconnect, convert enumerated values to labels, then error handling.
            step.Items.Add(new List(ListType.Unordered, new List<string>()
            { Resources.ConnectDataConnectorText
            , Resources.ComputesTheAvailableEntities
            , Resources.DisconnectDataConnectorText
            , Resources.ConvertEnumeratedValuesToLabelsText
            , Resources.ErrorHandlingText
            }));
        }
    }
}
