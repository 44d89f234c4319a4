/*
 * Keeps a connector title and a message string, and reports that string as error text when the
 * connector's documentation is generated. It reads nothing from XML, saves as null, and clones
 * through the base class's generic Clone.
 */
namespace Morph.CSContracts.DataConnectors.Cloud
{
    using System.Collections.Concurrent;
    using System.Xml.Linq;
    using global::Google.Apis.Auth.OAuth2;
    using global::Google.Apis.Auth.OAuth2.Flows;
    using global::Google.Apis.Auth.OAuth2.Responses;
    using global::Google.Apis.Util.Store;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    /// <summary>
    /// 'Missing connector' construct.
    /// </summary>
    [DisplayName("Missing connector")]
    [DataConnectorClass("Missing", "Missing connector", "", false)]
    [LogicOwner(CodeOwners.Galmeno_Belridor)]
    sealed class MissingConnector : DataConnectorBase
    {
        #region Fields

        /// <summary>
        /// Stays empty when the parameterless constructor is used, so the generated documentation
        /// then shows empty error text.
        /// </summary>
        private string brokenConnectorString = string.Empty;

        #endregion

        #region 1. Construction and destruction

        public MissingConnector()
            : base()
        {
        }

        public MissingConnector(string title, string brokenAppConnectorString)
        {
            base.Name = title;
            this.brokenConnectorString = brokenAppConnectorString;
        }

        #endregion

        #region 2. Public methods and operators

        /// <summary>
        /// Leaves the connector unchanged whatever the element holds.
        /// </summary>
        public override void Read(XElement xElement)
        {
        }

        public override XElement Save(string path)
        {
            // Callers get null instead of an element, so no XML is produced for this connector.
            return null;
        }

        public override DataConnectorBase Clone()
        {
            return this.Clone<MissingConnector>();
        }
        #endregion //2. Public methods and operators

        #region 3. Private methods

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            // The stored string is the whole documentation content for this connector, shown as
            // one error paragraph.
            subsection.Items.Add(
                new Paragraph(
                    new ErrorText(this.brokenConnectorString)));
        }
        #endregion //3. Private methods
    }
}
