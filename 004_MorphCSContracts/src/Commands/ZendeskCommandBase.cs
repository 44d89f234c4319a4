/*
 * Abstract base for Zendesk commands owned by a ZendeskCommandAction. It stores the owning action
 * once at construction and exposes that action's first input dataset. It gives no-op defaults for
 * dependency collection and validation, and leaves description, documentation, XML persistence and
 * cloning to each command.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public abstract class ZendeskCommandBase : IActionCommand
    {
        private ZendeskCommandAction? _action = null;


        protected ZendeskCommandBase(ZendeskCommandAction action)
        {
            Initialize(action);
        }


        /// <summary>
        /// Read-only, and set only by the constructor, so a command stays tied to one action; Clone
        /// takes the new owner as an argument instead.
        /// </summary>
        public ZendeskCommandAction? Action
        {
            get { return _action; }
        }


        private void Initialize(ZendeskCommandAction action)
        {
            _action = action;
        }


        /// <summary>
        /// Null when there is no action; commands pass it to the validation of their typed values.
        /// </summary>
        public MetaDataset? FirstInput => this.Action?.FirstInput;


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


        public abstract void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Project proj);


        public abstract void Read(XElement data);


        public abstract XElement Save(string name);


        public abstract ZendeskCommandBase Clone(ZendeskCommandAction action);

        /// <summary>
        /// Explicit interface member that exposes the same action, as an ActionBase, to code that
        /// works through IActionCommand.
        /// </summary>
        ActionBase? IActionCommand.Action => this.Action;
    }
}
