using System;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Base class for all file transfer commands.
    /// </summary>
    public abstract class FileTransferCommandBase : IActionCommand
    {
        #region Fields (1)

        /// <summary>
        /// The parent action may be null. The derived properties below guard against that.
        /// </summary>
        private FileTransferAction action;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileTransferCommandBase class..
        /// </summary>
        /// <param name="action">The parent file transfer action</param>
        public FileTransferCommandBase(FileTransferAction action)
        {
            // This goes through the property so a derived class sees the same path as a later
            // re-parenting.
            this.Action = action;
        }

        #endregion Constructors

        #region Properties (4)

        /// <summary>
        /// Gets or sets the parent file transfer action.
        /// </summary>
        public FileTransferAction Action
        {
            // The setter lets a command move to another parent. Clone instead takes the new parent
            // as an argument.
            get { return action; }
            set { action = value; }
        }

        /// <summary>
        /// Gets the parent project.
        /// </summary>
        public Project Project
        {
            // With no parent action, Project, Module and FirstInput return null instead of
            // throwing. Callers must allow for null.
            get { return Action?.Project; }
        }

        /// <summary>
        /// Gets the parent module.
        /// </summary>
        public Module Module
        {
            get { return Action?.Module; }
        }

        /// <summary>
        /// Gets first input source in the parent action.
        /// </summary>
        public MetaDataset FirstInput
        {
            get { return Action?.FirstInput; }
        }

        #endregion Properties

        #region Methods (8)

        // Public Methods (8) 

        /// <summary>
        /// Collect list of all column names used in this step.
        /// </summary>
        /// <param name="refColumnNames">Column name collection to which new column names should be added.</param>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {

        }

        /// <summary>
        /// Collect list of all parameter names used in this step.
        /// </summary>
        /// <param name="refParameterNames">Parameter name collection to which new parameter names should be added.</param>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {

        }

        /// <summary>
        /// Returns a string description of the file transfer command.
        /// </summary>
        /// <returns>A string description of the file transfer command.</returns>
        public abstract string GetDescription();

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">Action documentation step.</param>
        /// <param name="sharedDataConnectors">Data connectors shared between all actions.</param>
        public abstract void GenerateDocumentation(Documentation.Step step, DataConnectorCollection sharedDataConnectors);

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {

        }

        /// <summary>
        /// Read properties representing transfer command.
        /// </summary>
        /// <param name="data">XML data.</param>
        public abstract void Read(XElement data);

        /// <summary>
        /// Generate XML data from current transfer command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current step</returns>
        public abstract XElement Save(String name);

        /// <summary>
        /// Create a copy of current file transfer command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file transfer command</returns>
        public abstract FileTransferCommandBase Clone(FileTransferAction action);

        #endregion Methods

        #region IActionCommand Members 

        /// <summary>
        /// This explicit implementation exposes the typed FileTransferAction as ActionBase through
        /// IActionCommand. It compiles only because FileTransferAction converts to ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action
        {
            get { return Action; }
        }

        #endregion
    }
}
