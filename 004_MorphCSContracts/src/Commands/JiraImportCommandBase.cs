/*
 * Base for Jira import commands. It holds the ImportJiraAction a command belongs to, set once in
 * the constructor through a private setter, and leaves description, documentation, XML loading and
 * saving, and cloning to each subclass. Parameter and column collection and validation default to
 * doing nothing, so commands without settings need not override them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public abstract class JiraImportCommandBase : IActionCommand
    {
        public abstract string GetDescription();
        public abstract void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors);
        public abstract void Read(XElement data);
        public abstract XElement Save(string name);
        public abstract JiraImportCommandBase Clone(ImportJiraAction action);

        protected JiraImportCommandBase(ImportJiraAction action)
        {
            SetAction(action);
        }

        public ImportJiraAction Action { get; private set; }

        private void SetAction(ImportJiraAction a)
        {
            Action = a;
        }

        /// <summary>
        /// Yields null when no action is set instead of throwing.
        /// </summary>
        public MetaDataset FirstInput => Action?.FirstInput;

        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
            // do nothing
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
            // do nothing
        }

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // do nothing
        }

        /// <summary>
        /// Explicit interface member that hands the same action to callers working through
        /// IActionCommand, typed as ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action => Action;
    }
}
