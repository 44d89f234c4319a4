/*
 * Describes the Jira import command that lists issues from the configured instance. Like the other
 * list commands it holds no settings. Its validation, collection and Read overrides are empty, and
 * Save writes an empty element under the requested name, which Read can accept back without
 * change. Its documentation differs only in the sentence and the longer column list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    [HelpTopic(@"importjira-listissues"), ActionCapability(ActionCapability.ListIssues)]
    public class JiraCommandListIssues : JiraImportCommandBase
    {
        public JiraCommandListIssues(ImportJiraAction action) : base(action)
        {
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public override string GetDescription()
        {
            return @"List issues";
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
            return new XElement(name);
        }

        public override JiraImportCommandBase Clone(ImportJiraAction action)
        {
            return new JiraCommandListIssues(action);
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(@"Import a metadataset with all the isssues available in the configured JIRA instance. ", null);
            // Hands the step description to the action's connector definition along with the
            // project, shared connectors and module parameters, so the connector's own text lands
            // in the middle of the sentence started above.
            Action.DataConnectorDefinition.GenerateDocumentation<JiraDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters, string.Empty, string.Empty);
            step.Description.AddText(@". ", null);
            step.Description.AddText(@"The result dataset has the following columns: ", null);
            // Eight columns are listed, from Key to Project Key.
            step.AddUnorderedList(new[]
            {
                @"Key", @"Title", @"Updated", @"Status", @"Issue Type", @"Project ID", @"Project Name", @"Project Key",
            });
        }
    }
}
