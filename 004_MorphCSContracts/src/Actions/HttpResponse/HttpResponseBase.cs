using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions.HttpResponse
{
    /// <summary>
    /// Base command for constructing a response.
    /// </summary>
    public abstract class HttpResponseBase : Commands.IActionCommand
    {
        /// <summary>
        /// Initializes an instance.
        /// </summary>
        /// <param name="action">Action that owns the instance.</param>
        protected HttpResponseBase(ConstructHttpResponseAction action)
        {
            // Ties the command to its owning action; Clone takes the new action, so a cloned
            // command points at the cloned action and not at this one.
            Action = action;
        }

        /// <summary>
        /// Gets or sets action.
        /// </summary>
        public ConstructHttpResponseAction Action { get; set; }

        /// <summary>
        /// Gets the first input.
        /// </summary>
        public MetaDataset? FirstInput => Action?.FirstInput;

        /// <summary>
        /// Gets description.
        /// </summary>
        /// <returns></returns>
        public abstract string GetDescription();

        /// <summary>
        /// Gets errors.
        /// </summary>
        /// <param name="res"></param>
        /// <param name="parameters"></param>
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {

        }

        /// <summary>
        /// Collects column names.
        /// </summary>
        /// <param name="refColumnNames"></param>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        /// <summary>
        /// Collects parameter names.
        /// </summary>
        /// <param name="refParameterNames"></param>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {

        }

        /// <summary>
        /// Generates documentation.
        /// </summary>
        /// <param name="step">Docs where it will be added.</param>
        public abstract void GenerateDocumentation(Step step);

        /// <summary>
        /// Reads from xml.
        /// </summary>
        /// <param name="data">Xml element.</param>
        public abstract void Read(XElement data);

        /// <summary>
        /// Adds itself to an Xml element.
        /// </summary>
        /// <param name="name">Root element name.</param>
        /// <returns>Xml element with data added.</returns>
        public abstract XElement Save(string name);

        /// <summary>
        /// Converts to another instance.
        /// </summary>
        /// <param name="action">Cloned post data action.</param>
        /// <returns>Result.</returns>
        public abstract HttpResponseBase Clone(ConstructHttpResponseAction action);

        /// <summary>
        /// This exposes the owner as an ActionBase for IActionCommand, while the public property
        /// keeps the ConstructHttpResponseAction type for subclasses.
        /// </summary>
        ActionBase Commands.IActionCommand.Action => Action;
    }
}
