using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// command <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='CommandBase']" />
    /// </summary>
    public abstract class DropboxCommandBase : IActionCommand
    {
        /// <summary>
        /// Always returns a string, never null.
        /// Suitable for general display - not intended to be used in serialization, even indirectly.
        /// <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='Implementation']" />
        /// </summary>
        public abstract string GetDescription();

        public abstract void GenerateDocumentation(Step step, Project proj);

        /// <summary>
        /// Implementations of this method should extract 
        /// all the proeprties of this actions from the specified XML tree <paramref name="data"/>.
        /// </summary>
        /// <param name="data">
        /// If this parameter is null, then nothing should be done.
        /// </param>
        public abstract void Read(XElement data);

        /// <summary>
        /// Implementations of this method are supposed to save the properties of this action into an XML element and return this element.
        /// </summary>
        /// <param name="name">
        /// If this parameter is null, then nothing to do.
        /// </param>
        public abstract XElement Save(string name);

        /// <summary>
        /// Implementors of this method should create a deep copy of the instance.
        /// </summary>
        public abstract DropboxCommandBase Clone(DropboxCommandAction action);

        #region Constructor

        /// <summary>
        /// The action is set only here, and SetAction is private. An instance stays bound to one
        /// action; Clone is used to move a command to another.
        /// </summary>
        protected DropboxCommandBase(DropboxCommandAction action)
        {
            SetAction(action);
        }

        #endregion

        #region public properties

        public DropboxCommandAction Action => _action;

        private void SetAction(DropboxCommandAction value)
        {
            _action = value;
        }

        public MetaDataset FirstInput
        {
            get
            {
                // Null when no action is set, rather than throwing.
                return Action?.FirstInput;
            }
        }

        public Project Project
        {
            get
            {
                // Also null when there is no action.
                return Action?.Project;
            }
        }

        #endregion

        /// <summary>
        /// The three virtual methods below do nothing by default. A command that references no
        /// columns or parameters, or has nothing to check, need not override them.
        /// </summary>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }
        
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        /// <summary>
        /// Explicit implementation, so the interface sees the action as ActionBase while the public
        /// property keeps its Dropbox type.
        /// </summary>
        ActionBase IActionCommand.Action { get { return Action; } }
        private DropboxCommandAction _action;
    }
}
