using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;
using System.Xml.Linq; 

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// A base class for all ImportOData commands.
    /// </summary>
    public abstract class ImportODataCommandBase : IActionCommand
    {
        /// <summary>
        /// This is set only through the constructor, so a command stays bound to one action. Clone
        /// is how a command moves to another action.
        /// </summary>
        private ImportODataAction action = null;

        /// <summary>
        /// The action may be null, in which case FirstInput returns null.
        /// </summary>
        protected ImportODataCommandBase(ImportODataAction action)
        {
            this.SetAction(action);
        }

        /// <summary>
        /// Gets the action that this command is a part of.
        /// </summary>
        public ImportODataAction Action
        {
            get { return this.action; }
        }

        private void SetAction(ImportODataAction ai)
        {
            this.action = ai;
        }

        /// <summary>
        /// Returns null rather than throwing when the command has no action.
        /// </summary>
        public MetaDataset FirstInput
        {
            get { return this.Action?.FirstInput; }
        }

        /// <summary>
        /// Returns a description of the command suitable for using in the property grid.
        /// </summary>
        public abstract string GetDescription();

        /// <summary>
        /// Gets the parameters that this command requires.
        /// </summary>
        /// <param name="refParameterNames">The collection to append parameter names to.</param>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
            // none by default
        }

        /// <summary>
        /// No columns are collected by default. Subclasses that reference columns override this.
        /// </summary>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        /// <summary>
        /// Validates all public properties of the command.
        /// </summary>
        /// <param name="res">An error collection to put any errors into.</param>
        /// <param name="parameters">The parameter collection to use when validating properties.</param>
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // default to no validation
        }

        public abstract void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors);

        public abstract void Read(XElement data);

        public abstract XElement Save(string name);

        public abstract ImportODataCommandBase Clone(ImportODataAction action);

        /// <summary>
        /// The interface sees the same action typed as ActionBase, so generic code can reach it
        /// without knowing the OData type.
        /// </summary>
        ActionBase IActionCommand.Action
        {
            get { return this.Action; }
        }
    }
}
