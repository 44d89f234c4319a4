/*
 * Base class for Tableau commands. It holds the TableauCommandAction that owns the command.
 * Validation and name collection default to doing nothing, while description, documentation, XML
 * read/save and cloning must be supplied by each subclass. IActionCommand gets the same action
 * through an explicit member.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public abstract class TableauCommandBase : IActionCommand
    {
        #region Private Properties

        private TableauCommandAction action;

        #endregion

        #region Constructor

        public TableauCommandBase(TableauCommandAction action)
        {
            this.Action = action;
        }

        #endregion

        #region Public Properties

        public TableauCommandAction Action
        {
            get { return action; }
            set { action = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The default adds no errors; subclasses override it to check their own settings.
        /// </summary>
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public abstract string GetDescription();

        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        public abstract void GenerateDocumentation(Step step);

        public abstract void Read(XElement data);

        public abstract XElement Save(string name);

        /// <summary>
        /// The action argument lets the copy be bound to a different owning action than the
        /// original.
        /// </summary>
        public abstract TableauCommandBase Clone(TableauCommandAction action);
        #endregion

        #region IActionCommand Members

        /// <summary>
        /// Explicit implementation returns the typed Action through the interface as an ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action
        {
            get { return this.Action; }
        }

        #endregion
    }
}
