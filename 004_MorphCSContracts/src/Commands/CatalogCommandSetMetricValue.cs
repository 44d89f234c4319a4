/*
 * Holds the settings of a step that sets a metric's value: the metric item, given as a catalog
 * path, and the new value as typified text. Read and Save round-trip the two values through the
 * "repository" and "new-value" child elements. Clone rebinds copies of them to another action.
 * Validation, the description, the documentation and the column and parameter collectors each
 * delegate to the two objects in the same order, item first.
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

namespace Morph.CSContracts.Commands
{
    [ActionCapability(ActionCapability.SetMetric)]
    [HelpTopic("catalogcommand-setmetricvalue")]
    public class CatalogCommandSetMetricValue : CatalogCommandBase
    {
        #region public properties

        /// <summary>
        /// /path/item-2.ext
        /// Relative to ReletiveFolder
        /// </summary>
        private CatalogAssetDefinition _itemPath = new CatalogAssetDefinition();

        /// <summary>
        /// Starts as plain text; a loaded value replaces its contents through Read.
        /// </summary>
        private TypifiedText _newValue = new TypifiedText(TypifiedTextType.Text);

        #endregion

        #region Constructor

        public CatalogCommandSetMetricValue(CatalogCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// /path/item-2.ext
        /// Relative to ReletiveFolder
        /// </summary>
        public CatalogAssetDefinition ItemPath
        {
            get { return _itemPath; }
            set { _itemPath = value; }
        }

        public TypifiedText NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }

        #endregion

        /// <summary>
        /// Uses the same format arguments as the other catalog commands, so descriptions read alike
        /// across commands.
        /// </summary>
        public override string GetDescription()
        {
            return "Set the value of the metric " + ItemPath.ToString("id") + " to value: " + NewValue.ToString("id", "b", false);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            ItemPath.CollectColumnNames(refColumnNames);
            NewValue.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            ItemPath.CollectParameterNames(refParameterNames);
            NewValue.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Base checks run first; each later check adds its errors to the same collection.
            base.ValidateProperties(res, parameters);
            
            ItemPath.ValidateProperties(res, "path to the item", parameters, Action.FirstInput);

            // The value is checked against the action's first input, like the item path above.
            NewValue.ValidateProperties(res, "new value", true, parameters, Action.FirstInput);
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Set the value of the metric ");
            // The metric item is written in file style and the value in folder style with "b"
            // formatting, between fixed text pieces.
            ItemPath.AddAsFileToDocumentation(step.Description);
            step.Description.AddText("\nto value: ");
            NewValue.AddAsFolderToDocumentation(step.Description, "b");
            step.Description.AddText(".");
        }

        #region Reading / Writing

        public override void Read(XElement data)
        {
            // Element names must match those used in Save so a saved command loads back with the
            // same path and value.
            ItemPath.Read(data.Element("repository"));
            NewValue.Read(data.Element("new-value"));
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                ItemPath.Save("repository"),
                NewValue.Save("new-value"));
        }

        #endregion

        /// <summary>
        /// Create a copy of this command instance
        /// </summary>
        public override CatalogCommandBase Clone(CatalogCommandAction action)
        {
            // Both objects are cloned, so the copy can be edited without changing this instance.
            return new CatalogCommandSetMetricValue(action)
            {
                ItemPath = ItemPath.Clone(),
                NewValue = NewValue.Clone()
            };
        }
    }
}
