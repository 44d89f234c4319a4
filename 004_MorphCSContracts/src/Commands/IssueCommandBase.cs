/*
 * Abstract base for issue commands. The owning action is assigned in the constructor through a
 * private method, and the public Action property has no setter. The first input dataset is reached
 * through the action and is null when no action is set. Validation and name collection default to
 * doing nothing, and every subclass must supply a description, documentation, XML reading and
 * saving, and cloning onto another action.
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
using System;

namespace Morph.CSContracts.Commands
{
    public abstract partial class IssueCommandBase : IActionCommand
    {
        private IssueCommandAction _action;


        protected IssueCommandBase(IssueCommandAction action)
            
        {
           
            // Assignment goes through SetAction because Action exposes no setter.
            this.SetAction(action);

        }

        public IssueCommandAction Action => _action;

        private void SetAction(IssueCommandAction a)
        {
            _action = a;
        }

        public MetaDataset FirstInput
        {
            get
            {
                // Null-safe, so a command without an action gives null instead of throwing.
                return Action?.FirstInput;
            }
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
        public abstract IssueCommandBase Clone(IssueCommandAction action);


        /// <summary>
        /// Explicit implementation exposes the typed action to IActionCommand callers as
        /// ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action => Action;
    }
}
