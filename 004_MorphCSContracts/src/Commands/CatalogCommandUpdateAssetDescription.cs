using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Action command to update the short or long description of an asset in the catalog.
    /// </summary>
    [HelpTopic("catalogcommand-updateassetdescription")]
    [ActionCapability(ActionCapability.UpdateCatalogAssetMetadata)]
    public class CatalogCommandUpdateAssetDescription : CatalogCommandBase
    {
        /// <summary>
        /// Instantiates a new command.
        /// </summary>
        /// <param name="action">The action that owns this command.</param>
        public CatalogCommandUpdateAssetDescription(CatalogCommandAction action)
            : base(action)
        {
        }

        private CatalogAssetDefinition item = new CatalogAssetDefinition();

        /// <summary>
        /// Gets or sets the item to be changed.
        /// </summary>
        public CatalogAssetDefinition Item
        {
            get { return item; }
            set { item = value; }
        }

        private bool updateShortDescription;

        /// <summary>
        /// Gets or sets whether the short description should be altered.
        /// </summary>
        public bool UpdateShortDescription
        {
            get { return updateShortDescription; }
            set { updateShortDescription = value; }
        }

        private TypifiedText shortDescription = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Get/sets the value or parameter name for the short description.
        /// </summary>
        public TypifiedText ShortDescription
        {
            get { return shortDescription; }
            set { shortDescription = value; }
        }


        private bool updateLongDescription;

        /// <summary>
        /// Gets or sets whether the long description should be altered.
        /// </summary>
        public bool UpdateLongDescription
        {
            get { return updateLongDescription; }
            set { updateLongDescription = value; }
        }


        private TypifiedText longDescription = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Get/sets the value or parameter name for the long description.
        /// </summary>
        public TypifiedText LongDescription
        {
            get { return longDescription; }
            set { longDescription = value; }
        }


        /// <summary>
        /// Gets a description of the command.
        /// </summary>
        /// <returns>A string description to be used in the command or in other places that need a short description of the command.</returns>
        public override string GetDescription()
        {
            // The description ends with the word "with" and adds nothing after it.
            return "Update metadata for " + Item.ToString("") + " with ";
        }


        /// <summary>
        /// Collects any column names that are references in the command.
        /// </summary>
        /// <param name="refColumnNames">Place to place column names.</param>
        public override void CollectColumnNames(List<String> refColumnNames)
        {
            Item.CollectColumnNames(refColumnNames);
            // Columns and parameters are collected from both descriptions even when their flag is
            // off, so an unused description can still add references.
            ShortDescription.CollectColumnNames(refColumnNames);
            LongDescription.CollectColumnNames(refColumnNames);
        }


        /// <summary>
        /// Asks the command to collect any parameter names that are associated with it
        /// </summary>
        /// <param name="refParameterNames">Place to put parameter names.</param>
        public override void CollectParameterNames(List<String> refParameterNames)
        {
            Item.CollectParameterNames(refParameterNames);
            ShortDescription.CollectParameterNames(refParameterNames);
            LongDescription.CollectParameterNames(refParameterNames);
        }


        /// <summary>
        /// Validate the command and report problems.
        /// </summary>
        /// <param name="res">Place to put problems</param>
        /// <param name="parameters">parameter defintitions for the flow.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);

            // The asset is reported under the name ItemPath, the same as its XML element name.
            Item.ValidateProperties(res, "ItemPath", parameters, Action.FirstInput);

            // With both flags false the command would change nothing, so this is reported as an
            // error rather than passing silently.
            if (!UpdateShortDescription && !UpdateLongDescription)
            {
                res.Add("Nothing to do.  Please set short and/or long description to updated.");
            }

            if (UpdateShortDescription)
            {
                // Unlike the asset, the descriptions are validated with no input, so they may
                // refer to flow parameters but are not checked against input columns.
                ShortDescription.ValidateProperties(res, "Short Description", true, parameters, null);
            }

            if (UpdateLongDescription)
            {
                LongDescription.ValidateProperties(res, "Long Description", true, parameters, null);
            }
        }


        /// <summary>
        /// Add the documenation for this command to the step supplied
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("For catalog asset, ");
            Item.AddAsFileToDocumentation(step.Description);
            step.Description.AddText(": ");

            // Only the descriptions being updated are documented; each adds its text followed by a
            // colon.
            if (UpdateShortDescription)
            {
                step.Description.AddText("Update short description to " + ShortDescription.ToString(String.Empty, String.Empty, false, String.Empty) + ": ");
            }


            if (UpdateLongDescription)
            {
                step.Description.AddText("Update long description to " + LongDescription.ToString(String.Empty, String.Empty, false, String.Empty) + ": ");
            }

        }


        /// <summary>
        /// Reads the contents of the command from the XML file specified.
        /// </summary>
        /// <param name="data">XML data to use to load properties for the command.</param>
        public override void Read(XElement data)
        {
            Item.Read(data.Element("ItemPath"));

            // The flags are attributes and default to false when absent, so a command saved
            // without them loads with nothing to update.
            UpdateShortDescription = XmlUtil.GetXAttributeBoolValue(data, "UpdateShortDescription", false);
            // A description whose flag is false is not read and keeps its current value, since
            // Save never writes it.
            if (UpdateShortDescription)
            {
                // The short description is stored under the element name FolderShortDescription;
                // Save writes the same name, so the two must change together or saved flows stop
                // loading it.
                ShortDescription.Read(data.Element("FolderShortDescription"));
            }

            UpdateLongDescription = XmlUtil.GetXAttributeBoolValue(data, "UpdateLongDescription", false);
            if (UpdateLongDescription)
            {
                LongDescription.Read(data.Element("LongDescription"));
            }
        }


        /// <summary>
        /// Saves the contents of the command to its XML element form.
        /// </summary>
        /// <param name="name">The XML name to give the element.</param>
        public override XElement Save(string name)
        {
            XElement element = new XElement
                (name,
                    Item.Save("ItemPath"),
                    XmlUtil.CreateAttribute("UpdateShortDescription", UpdateShortDescription),
                    XmlUtil.CreateAttribute("UpdateLongDescription", UpdateLongDescription)
                );

            // Only descriptions marked for update are written, keeping the file free of unused
            // text; Read depends on the flags for the same reason.
            if (UpdateShortDescription)
            {
                element.Add(ShortDescription.Save("FolderShortDescription"));
            }

            if (UpdateLongDescription)
            {
                element.Add(LongDescription.Save("LongDescription"));
            }

            return element;
        }


        /// <summary>
        /// Creates a copy of the command with new references to all its properties.
        /// </summary>
        public override CatalogCommandBase Clone(CatalogCommandAction action)
        {
            return new CatalogCommandUpdateAssetDescription(action)
            {
                Item = Item.Clone(),
                UpdateShortDescription = UpdateShortDescription,
                UpdateLongDescription = UpdateLongDescription,
                ShortDescription = ShortDescription.Clone(),
                LongDescription = LongDescription.Clone()
            };
        }


    }
}
