/*
 * Abstract base for SharePoint list commands. It stores the owning list action and requires
 * subclasses to validate, document, read, save and clone themselves. The parameter and column
 * collectors default to doing nothing, so subclasses override them only when they refer to names.
 */
using Morph.CSContracts.Documentation;
using System.Xml.Linq;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public abstract class SharePointListCommandBase : IActionCommand
    {
        private SharePointListCommandAction _action;

        public abstract void ValidateProperties(ErrorCollection res, ParameterCollection parameters);
        public abstract void GenerateDocumentation(Step step, Project proj);
        public abstract void Read(XElement data);
        public abstract XElement Save(string name);
        /// <summary>
        /// Clone takes the action that the copy is bound to, so a copy can belong to a different
        /// action.
        /// </summary>
        public abstract SharePointListCommandBase Clone(SharePointListCommandAction action);

        public SharePointListCommandBase(SharePointListCommandAction action)
        {
            Action = action;
        }

        public SharePointListCommandAction Action { get { return _action; } set { _action = value; } }

        public virtual void CollectParameterNames(List<string> refParameterNames)
        { }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        { }

        /// <summary>
        /// The explicit interface member exposes the typed action as ActionBase to callers that use
        /// IActionCommand.
        /// </summary>
        ActionBase IActionCommand.Action { get { return Action; } }
    }
}
