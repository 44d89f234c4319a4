/*
 * Common base for OneDrive commands. It ties a command to its OneDriveCommandAction, exposes that
 * action's first input and project, and declares the hooks each concrete command overrides. The
 * collection and validation hooks are empty by default, so a subclass that needs none can leave
 * them out. Description, documentation, the XML round-trip and cloning are abstract and must be
 * implemented.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public abstract class OneDriveCommandBase
        : IActionCommand
    {
        /// <summary>
        /// Assigned only by the constructor, since the property setter is private.
        /// </summary>
        private OneDriveCommandAction _action;

        protected OneDriveCommandBase(OneDriveCommandAction action)
        {
            Action = action;
        }
        public OneDriveCommandAction Action
        {
            get { return _action; }
            private set { _action = value; }
        }

        /// <summary>
        /// Both this and Project return null instead of throwing when no action is attached.
        /// </summary>
        public MetaDataset FirstInput
        {
            get { return Action?.FirstInput; }
        }

        public Project Project
        {
            get { return Action?.Project; }
        }
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public abstract string GetDescription();
        public abstract void GenerateDocumentation(Step step, Project proj);
        public abstract void Read(XElement data);
        public abstract XElement Save(string name);
        public abstract OneDriveCommandBase Clone(OneDriveCommandAction action);

        /// <summary>
        /// Explicit interface member, so IActionCommand callers see the action as ActionBase while
        /// the public property keeps the concrete type.
        /// </summary>
        ActionBase IActionCommand.Action
        {
            get { return Action; }
        }
    }
}
