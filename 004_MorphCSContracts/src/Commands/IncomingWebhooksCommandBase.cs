/*
 * Abstract base for the commands of an incoming-webhooks action. It keeps the owning action and
 * reaches the action's first input dataset and project through it, returning null for both when no
 * action is set. Its hooks default to no validation, no columns, no parameters, no path
 * dependencies and no side effects, so each subclass overrides only what it needs. Each subclass
 * must supply XML reading and saving, cloning onto another action, and documentation.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using System;
using Morph.CSContracts.Util;
using System.Collections.Generic;


namespace Morph.CSContracts.Commands
{
    public abstract class IncomingWebhooksCommandBase : IActionCommand
    {
        private IncomingWebhooksAction _action;

        public IncomingWebhooksCommandBase(IncomingWebhooksAction action)
        {
            
            this.Action = action;

        }

        public IncomingWebhooksAction Action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
            }
        }

        public MetaDataset FirstInput
        {
            get
            {
                // The null-conditional read lets a command that has no action yet return null
                // instead of throwing.
                return Action?.FirstInput;
            }
        }

        public Project Project
        {
            get
            {
                return Action?.Project;
            }
        }


        public virtual bool CausesSideEffects => false;

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        /// <summary>
        /// Each call returns a new empty array, so callers may change it without affecting later
        /// calls.
        /// </summary>
        public virtual PathInfo[] CollectPathDependencies(ParameterCollection parameters) => new PathInfo[0];

        public abstract void GenerateDocumentation(Morph.CSContracts.Documentation.Step step);

        public abstract void Read(XElement data);

        public abstract XElement Save(string name);
        public abstract IncomingWebhooksCommandBase Clone(IncomingWebhooksAction action);


        /// <summary>
        /// Explicit implementation so IActionCommand callers see the action as ActionBase, while
        /// this class exposes the typed action.
        /// </summary>
        ActionBase IActionCommand.Action => Action;
    }
}
