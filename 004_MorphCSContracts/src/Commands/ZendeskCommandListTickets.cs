/*
 * Import command that lists Zendesk tickets and has no settings of its own: validation, dependency
 * collection and Read do nothing, Save writes an empty element, and Clone builds a new instance
 * for the given action. Its only real content is the documentation, which describes the connection
 * and lists the fixed set of columns the import yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("importzendesk-listtickets")]
    [ActionCapability(ActionCapability.ListTickets)]
    public class ZendeskCommandListTickets : ZendeskImportCommandBase
    {
        public ZendeskCommandListTickets(ImportZendeskAction action)
            : base(action)
        {
        }


        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }


        public override string GetDescription()
        {
            return "Import multiple tickets from Zendesk platform";
        }


        public override void CollectParameterNames(List<string> refParameterNames)
        {
        }


        public override void CollectColumnNames(List<string> refColumnNames)
        {
        }


        public override void Read(XElement data)
        {
        }


        public override XElement Save(string name)
        {
            // The element has no attributes or children because there is nothing to persist.
            var el = new XElement((XName)name);

            return el;
        }


        public override ZendeskImportCommandBase Clone(ImportZendeskAction action)
        {
            // There is no state to copy, so a new instance bound to the given action is enough.
            return new ZendeskCommandListTickets(action);
        }


        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Import multiple tickets from Zendesk platform");
            // Appends the connector's own description, built with the shared connectors and the
            // module parameters, so the action's project and module must be set.
            this.Action.DataConnectorDefinition!.GenerateDocumentation<ZendeskDataConnector>(step.Description, this.Action.Project!, sharedDataConnectors!,
                this.Action.Module!.Parameters);
            // There is no configurable filter, so the filter is always documented as None.
            step.Description.AddText(" Import requested columns using filter ");
            step.Description.AddText("None");
            // Column names shown to the reader, in the order listed here.
            step.AddUnorderedList(new[] {
                "Id",
                "Subject",
                "Ticket Type",
                "Due Date",
                "Description",
                "Requester",
                "Assignee",
                "Created Date",
                "Updated Date",
                "Closed Date",
                "Solved Date",
                "Zendesk Arguments"
            });
        }
    }
}
