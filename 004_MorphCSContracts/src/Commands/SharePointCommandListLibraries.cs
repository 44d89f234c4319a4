/*
 * Describes a SharePoint command that lists libraries and has no settings of its own. Validation,
 * the collect methods and Read do nothing. Save writes a bare element under the given name, Clone
 * returns a fresh instance bound to the given action, and the documentation names only the data
 * connector.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("sharepointcommand-listlibraries")]
    [ActionCapability(ActionCapability.ListLibraries)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointCommandListLibraries : SharePointCommandBase
    {
        public SharePointCommandListLibraries(SharePointCommandAction action)
            : base(action)
        { }

        /// <summary>
        /// With nothing to check, this command never adds validation errors.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        { }

        public override string GetDescription()
        {
            return Resources.ListLibraries;
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        { }

        public override void CollectColumnNames(List<string> refColumnNames)
        { }

        public override void Read(XElement data)
        { }

        public override XElement Save(string name)
        {
            // An empty element is still written, so the command keeps a place under its name in
            // the saved XML even without settings.
            return new XElement(name);
        }

        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            // There is no state to copy, so a new instance is only bound to the given action.
            return new SharePointCommandListLibraries(action);
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            step.Description.AddText(Resources.ListLibraries);
            step.Description.AddText(Resources.outside_datahub_column);
            // A null connector name is written as an empty file name.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(Resources.column_lower);
        }
    }
}
