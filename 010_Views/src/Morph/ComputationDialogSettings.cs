using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// What the computation dialogs (ComputationDialog, ComputationParametersWindow) keep between openings
    /// (CatalogConfiguration.GetComputationDialogSettings): their window placement and the text of the parameter
    /// fields, stored under one ComputationDialog element of the catalog configuration.
    /// </summary>
    internal sealed class ComputationDialogSettings
    {
        private const string ElementName = "ComputationDialog";
        private const string FieldsTextAttributeName = "FieldsText";

        private readonly LocationAndSize windowPlacement = new LocationAndSize("ComputationDialog", 600, 450);
        private string fieldsText = string.Empty;

        public LocationAndSize GetWindowPlacement() => windowPlacement;

        public string GetFieldsText() => fieldsText;

        public void SetFieldsText(string value) => fieldsText = value ?? string.Empty;

        /// <summary>
        /// A missing element keeps the current placement and text.
        /// </summary>
        public void Read(XElement parent)
        {
            XElement element = parent.Element(ElementName);
            if (element == null)
            {
                return;
            }
            windowPlacement.Read(element);
            SetFieldsText(XmlUtil.GetXAttributeValue(element, FieldsTextAttributeName, true, false));
        }

        public void Save(XElement parent)
        {
            var element = new XElement(ElementName);
            windowPlacement.Save(element);
            XmlUtil.AddStringAttributeIfNotEmpty(element, FieldsTextAttributeName, fieldsText, false);
            parent.Add(element);
        }
    }
}
