/*
 * Common base for Amazon commands, tying each command to its owning AmazonCommandAction and a data
 * connector definition. It provides default parameter collection, validation, XML reading and
 * saving for that connector. Subclasses extend Read, Save and the Collect methods by calling the
 * base version first, and use CloneTo to copy the connector into their clones.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public abstract partial class AmazonCommandBase : IActionCommand
    {
        public AmazonCommandBase(AmazonCommandAction action)
        {
            this.Action = action;
        }
        
        public AmazonCommandAction Action { get; set; }
        
        public abstract string GetDescription();
        /// <summary>
        /// Null-conditional, so a command without an action yields null here instead of throwing.
        /// </summary>
        public MetaDataset FirstInput => this.Action?.FirstInput;
        public Project Project => this.Action?.Project;
        public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }
        
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
            this.DataConnectorDefinition.CollectParameterNames(refParameterNames);
        }
        
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validates against the parameters of the action's module, under the label datasource,
            // so Action and its Module must be set.
            this.DataConnectorDefinition.ValidateProperties(res, this.Action.Module.Parameters, "datasource");
        }

        public virtual void Read(XElement data)
        {
            this.DataConnectorDefinition.Read(data.Element(XML_ELEK_COMMANDAMAZONS3_DATASOURCE));
        }

        public virtual XElement Save(string name)
        {
           // Subclasses append their own children and attributes to this element after calling
           // base.
           return new XElement(
                name,
                this.DataConnectorDefinition.Save(XML_ELEK_COMMANDAMAZONS3_DATASOURCE)
            );
        }

        protected void CloneTo(AmazonCommandBase command)
        {
            command.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
        }
        
        public abstract AmazonCommandBase Clone(AmazonCommandAction action);

        public abstract void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors);

        /// <summary>
        /// Exposes Action through the interface as its ActionBase type.
        /// </summary>
        ActionBase IActionCommand.Action => this.Action;
    }
}
