/*
 * Defines a server command that lists the server's tasks and has no settings of its own. Each of
 * its hooks is either empty or returns a fixed value. Save writes only an empty element with the
 * given name.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("morphservercommand-listtasks")]
    [ActionCapability(ActionCapability.ListTasks)]
    public class MorphServerCommandListTasks : MorphServerCommandBase
    {
        public MorphServerCommandListTasks(Actions.MorphServerCommandAction action)
            : base(action)
        {
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        /// <summary>
        /// The description depends only on the connector's description.
        /// </summary>
        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "List tasks in " + dataConnectorDefinition.Description;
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

        /// <summary>
        /// An empty element is enough because Read ignores its content.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name);
        }

        /// <summary>
        /// Nothing is copied, since the command holds no state beyond the action it is bound to.
        /// </summary>
        public override MorphServerCommandBase Clone(Actions.MorphServerCommandAction action)
        {
            return new MorphServerCommandListTasks(action);
        }

        public override void GenerateDocumentation(Documentation.Step step)
        {
            step.AddParagraph("List all the server tasks in the server. For each task the following information is provided :");
            // These six field names are fixed text and do not depend on the connector or on any
            // setting.
            step.AddUnorderedList(new string[] { "Name", "Source", "Operation", "Transaction", "NotificationEmailAddresses", "Enabled" });
        }
    }
}
