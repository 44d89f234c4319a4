/*
 * Holds the settings of a catalog rename step: the item to rename, the new name, and what to do
 * when an item with that name already exists. Read loads the three values from the "repository"
 * and "new-name" child elements and the "overwrite-behavior" attribute, and Save writes them back
 * under the same names. Clone copies them into a new instance bound to another action. Validation,
 * the description, the generated documentation and the column and parameter collectors all
 * delegate to the two path objects, and validation checks them against Action.FirstInput.
 */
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
    /// Suppose the user wants to rename a Catalog item from 'old-name.txt' to 'new-name.txt', and at first they only type 'new-name.txt'.
    /// With CatalogCommandRenameItem, they need to type in the full path <c>/my-folder/old-name.txt</c>
    /// </summary>
    [ActionCapability(ActionCapability.RenameCatalogAsset)]
    [HelpTopic("catalogcommand-renameitem")]
    public class CatalogCommandRenameItem : CatalogCommandBase
    {
        /// <summary>
        /// /path/folder1/item.ext
        /// Relative to ReletiveFolder
        /// </summary>
        private CatalogAssetDefinition _itemPath = new CatalogAssetDefinition();

        /// <summary>
        /// /path/folder2/item2.ext
        /// Relative to ReletiveFolder
        /// </summary>
        private TypifiedText _newName = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Starts as DoNothing, the same value Read falls back to when the attribute is absent, so
        /// a new command and one loaded without the attribute behave alike.
        /// </summary>
        private CatalogCommandOverwriteBehavior _overwriteBehavior = CatalogCommandOverwriteBehavior.DoNothing;

        #region Constructor

        /// <summary>
        /// The action goes to the base constructor; ValidateProperties later reads
        /// Action.FirstInput from it, so it should carry the input dataset before validation runs.
        /// </summary>
        public CatalogCommandRenameItem(CatalogCommandAction action)
            : base(action)
        {
        }

        #endregion

        /// <summary>
        /// /path/folder1/item.ext
        /// Relative to ReletiveFolder
        /// </summary>
        public CatalogAssetDefinition ItemPath
        {
            get { return _itemPath; }
            set { _itemPath = value; }
        }

        /// <summary>
        /// /path/folder2/item2.ext
        /// Relative to ReletiveFolder
        /// </summary>
        public TypifiedText NewName
        {
            get { return _newName; }
            set { _newName = value; }
        }

        public CatalogCommandOverwriteBehavior OverwriteBehavior
        {
            get { return _overwriteBehavior; }
            set { _overwriteBehavior = value; }
        }

        public override string GetDescription()
        {
            return "Rename " + ItemPath.ToString("id")
                             + "\nto have the name: " + NewName.ToString("id", "b", false);
        }

        /// <summary>
        /// Appends to the caller's list instead of returning a new one, so several commands can
        /// collect into one list; item path names come before new name names.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            ItemPath.CollectColumnNames(refColumnNames);
            NewName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            ItemPath.CollectParameterNames(refParameterNames);
            NewName.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Base checks run first, then each path object adds its own errors to the same collection
        /// against the action's first input.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);

            ItemPath.ValidateProperties(res, "path to the item", parameters, Action.FirstInput);
            NewName.ValidateProperties(res, "new name", true, parameters, Action.FirstInput);
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Rename ");
            ItemPath.AddAsPathToDocumentation(step.Description, string.Empty);
            step.Description.AddText("\nto have the name: ");
            NewName.AddAsPathToDocumentation(step.Description, "b", string.Empty, false);
            step.Description.AddText(".");

            // HelperUtil.Match picks the sentence paired with the current OverwriteBehavior; for
            // example, Overwrite yields "Overwrite Destination." before the trailing text is
            // added.
            step.AddParagraph("If the new already exists, then follow the behor indicated below: "
                              + HelperUtil.Match(OverwriteBehavior,
                                  (CatalogCommandOverwriteBehavior.Overwrite, "Overwrite Destination."),
                                  (CatalogCommandOverwriteBehavior.Fail, "Fail."),
                                  (CatalogCommandOverwriteBehavior.DoNothing, "Do not overwrite. Silently do nothing.")) + ".");
        }

        public override void Read(XElement data)
        {
            // These element names must stay in step with Save, otherwise a saved command would
            // lose its item path or new name when loaded again.
            ItemPath.Read(data.Element("repository"));
            NewName.Read(data.Element("new-name"));

            // A missing "overwrite-behavior" attribute gives DoNothing, which keeps older or
            // hand-written XML loadable.
            OverwriteBehavior = XmlUtil.GetXAttributeEnumValue(data, "overwrite-behavior", CatalogCommandOverwriteBehavior.DoNothing);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                ItemPath.Save("repository"),
                NewName.Save("new-name"),
                XmlUtil.CreateAttribute("overwrite-behavior",OverwriteBehavior));
        }

        /// <summary>
        /// Create a copy of this command instance
        /// </summary>
        public override CatalogCommandBase Clone(CatalogCommandAction action)
        {
            // Both path objects are cloned, so edits to the copy leave this instance untouched;
            // the enum is a value type and is copied as is.
            return new CatalogCommandRenameItem(action)
                       {
                           ItemPath = ItemPath.Clone(),
                           NewName = NewName.Clone(),
                           OverwriteBehavior = OverwriteBehavior
                       };
        }
    }
}
