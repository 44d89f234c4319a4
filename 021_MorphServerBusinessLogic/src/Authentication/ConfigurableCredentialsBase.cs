using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Authentication {
    /// <summary>
    /// Represents base class for various, slightly heteregeneous, IdP general credentials and configuration.
    /// This includes connection details.
    /// </summary>
    public abstract class ConfigurableCredentialsBase : IConfigurableCredentials {
        /// <summary>
        /// Written as a child element, not an attribute, by PopulateToXml.
        /// </summary>
        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        public abstract IdPId IdPId { get; }
        public abstract IdPType Type { get; }

        /// <summary>
        /// The definition these credentials give their provider (the same one ConfigurableIdPBase builds).
        /// </summary>
        public IdPIdDefinition IdPIdDefinition => new IdPIdDefinition(this.IdPId, this.Type, this.Name);

        protected abstract string XmlName { get; }
        protected abstract int XmlVersion { get; }

        /// <summary>
        /// Populates any serialized values to the given (empty) xml element.
        /// </summary>
        protected virtual void PopulateToXml(XElement xElement) {
            // Id, type, version and enabled flag go first; PopulateFromXml rejects a document
            // whose type or version does not match this instance.
            this.IdPId.ToXml(xElement);
            this.Type.ToXml(xElement);
            xElement.Add(new XAttribute("Version", this.XmlVersion));
            xElement.Add(new XAttribute("IsEnabled", this.IsEnabled));
            xElement.Add(new XElement("Name", this.Name));
        }

        public bool IsComplete {
            get {
                // Any single error makes the configuration incomplete.
                return !GetValidationErrors().Any();
            }
        }

        public void ValidateIsComplete() {
            // Only the first error is thrown; later errors are not reported until it is resolved.
            var firstError = GetValidationErrors().FirstOrDefault();
            if (firstError != null) {
                throw firstError;
            }
        }

        /// <summary>
        /// Returns all validation errors. If there are no validation errors, this instance represents valid (optionally complete) configuration.
        /// Completeness means (depending on the IdP) that all properties are set to valid values.
        /// </summary>
        protected abstract IEnumerable<Exception> GetValidationErrors();

        /// <summary>
        /// Peels off any values from <paramref name="xElement"/> and repopulates this instance.
        /// </summary>
        protected virtual void PopulateFromXml(XElement xElement) {
            if (xElement == null) { throw new ArgumentNullException(nameof(xElement)); }
            // The type is checked before anything else is read, so settings for one IdP type can
            // never be loaded into another.
            var type = IdPType.NewFromXml(xElement);
            if (!type.Equals(this.Type)) {
                throw new InvalidOperationException("Wrong credentials type in xml.");
            }

            // Exact version match is required: a version 2 document read by version 1 code throws
            // instead of partially loading.
            var xmlVersion = xElement.GetXAttributeIntValue("Version");
            if (xmlVersion != this.XmlVersion) {
                throw new InvalidOperationException("Wrong xml version.");
            }

            // A missing IsEnabled attribute means enabled.
            this.IsEnabled = xElement.GetXAttributeBoolValue("IsEnabled", true);
            this.Name = xElement.GetXElementValue("Name");
        }

        public XDocument ToXml() {
            // The root element name comes from the subclass; the same name is expected when
            // reading back.
            var xSetupElem = new XElement(this.XmlName);
            PopulateToXml(xSetupElem);
            return new XDocument(xSetupElem);
        }
    }
}
