using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Action command to set the state of an asset in the catalog
    /// </summary>
    [HelpTopic("catalogcommand-setstate")]
    [ActionCapability(ActionCapability.SetState)]
    public class CatalogCommandSetStateValue : CatalogCommandBase
    {
        /// <summary>
        /// Instantiates a new command.
        /// </summary>
        /// <param name="action">The action that owns this command.</param>
        public CatalogCommandSetStateValue(CatalogCommandAction action)
            : base(action)
        {
        }

        private CatalogAssetDefinition itemPath = new CatalogAssetDefinition();

        /// <summary>
        /// Gets or sets the full path to the asset to be changed.
        /// </summary>
        public CatalogAssetDefinition ItemPath
        {
            get { return itemPath; }
            set { itemPath = value; }
        }

        /// <summary>
        /// Starts as plain text rather than a parameter reference, so an unedited command still has
        /// a value to describe, save and clone.
        /// </summary>
        private TypifiedText newValue = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Get/sets the value or parameter name for assigning new state.
        /// </summary>
        public TypifiedText NewValue
        {
            get { return newValue; }
            set { newValue = value; }
        }


        /// <summary>
        /// Gets a description of the command.
        /// </summary>
        /// <returns>A string description to be used in the command or in other places that need a short description of the command.</returns>
        public override string GetDescription()
        {
            // Empty formatting arguments are passed so the description shows the raw path and
            // value text.
            return "Set state of " + ItemPath.ToString("") + " to " + NewValue.ToString("", "", false, String.Empty);
        }

        /// <summary>
        /// Collects any column names that are references in the command.
        /// </summary>
        /// <param name="refColumnNames">Place to place column names.</param>
        public override void CollectColumnNames(List<String> refColumnNames)
        {
            // Column names from both parts go into one list, so a column used by both may appear
            // twice.
            ItemPath.CollectColumnNames(refColumnNames);
            NewValue.CollectColumnNames(refColumnNames);
        }


        /// <summary>
        /// Asks the command to collect any parameter names that are associated with it
        /// </summary>
        /// <param name="refParameterNames">Place to put parameter names.</param>
        public override void CollectParameterNames(List<String> refParameterNames)
        {
            ItemPath.CollectParameterNames(refParameterNames);
            NewValue.CollectParameterNames(refParameterNames);
        }


        /// <summary>
        /// Validate the command and report problems.
        /// </summary>
        /// <param name="res">Place to put problems</param>
        /// <param name="parameters">parameter defintitions for the flow.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);

            // The asset path is checked against the first input, letting it refer to columns of
            // the incoming data.
            ItemPath.ValidateProperties(res, "Asset Path", parameters, Action.FirstInput);
            // The true argument and the first input are passed as given, so the new value is
            // checked against both the flow parameters and the columns of the first input.
            NewValue.ValidateProperties(res, "New Value", true, parameters, Action.FirstInput);
        }


        /// <summary>
        /// Add the documenation for this command to the step supplied
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Set state of ");
            ItemPath.AddAsFileToDocumentation(step.Description);
            step.Description.AddText(" to ");
            // The new value is documented with the folder formatting rather than the file
            // formatting used for the asset path.
            NewValue.AddAsFolderToDocumentation(step.Description, String.Empty);
            step.Description.AddText(".");
        }


        /// <summary>
        /// Reads the contents of the command from the XML file specified.
        /// </summary>
        /// <param name="data">XML data to use to load properties for the command.</param>
        public override void Read(XElement data)
        {
            // No check on the child elements: a missing ItemPath or NewValue element is passed on
            // as null to the Read of each part.
            ItemPath.Read(data.Element("ItemPath"));
            NewValue.Read(data.Element("NewValue"));
        }


        /// <summary>
        /// Saves the contents of the command to its XML element form.
        /// </summary>
        /// <param name="name">The XML name to give the element.</param>
        public override XElement Save(string name)
        {
            // Element names here must match those read back in Read, or a saved command reloads
            // with defaults.
            return new XElement
                (name,
                    ItemPath.Save("ItemPath"),
                    NewValue.Save("NewValue")
                );
        }


        /// <summary>
        /// Creates a copy of the command with new references to all its properties.
        /// </summary>
        public override CatalogCommandBase Clone(CatalogCommandAction action)
        {
            // Both parts are cloned so edits to the copy never reach this command; the copy
            // belongs to the action passed in, not to this command's action.
            return new CatalogCommandSetStateValue(action)
            {
                ItemPath = ItemPath.Clone(),
                NewValue = NewValue.Clone()
            };
        }

    }
}
