/*
 * Issue command that lists the boards in a project and has no settings of its own. Validation,
 * parameter and column collection, and Read all do nothing, so any XML content is ignored. Save
 * writes an empty element with the requested name, and Clone returns a new command bound to the
 * given action.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("boardissuecommand-listboards")]
    [ActionCapability(ActionCapability.ListBoards)]
    public class IssueCommandListBoards : IssueCommandBase
    {

        public IssueCommandListBoards(IssueCommandAction action)
            : base(action)
        {
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public override string GetDescription()
        {
            return "Lists boards in project.";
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
            // Example: Save("command") gives an empty element named command with no attributes or
            // children.
            return new XElement(name);
        }

        public override IssueCommandBase Clone(IssueCommandAction action)
        {
            // Nothing needs copying, so the clone differs only in the action it is bound to.
            return new IssueCommandListBoards(action) { };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Lists boards.");
        }
    }
}
