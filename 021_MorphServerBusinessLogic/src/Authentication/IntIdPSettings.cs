/*
 * Holds the lockout and password-history options of the built-in identity provider and round-trips
 * them through XML. Writing goes through the base ToXml, which creates an element named by XmlName
 * and calls PopulateToXml. The base writes the id, type, version, enabled flag and name, and then
 * this class adds its six attributes. Reading starts at FromXml, which builds a default instance
 * and runs PopulateFromXml, where the base first rejects a wrong type or version.
 * GetValidationErrors yields nothing, so IsComplete is always true and ValidateIsComplete never
 * throws.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Authentication {
    /// <summary>
    /// IPd configuration, including connection settings.
    /// </summary>
    public class IntIdPSettings : ConfigurableCredentialsBase {

        /// <summary>
        /// Behavior specific options.
        /// </summary>
        public bool IsGenericUserLockApplicable { get; set; } = true;
        public bool IsAdminLockApplicable { get; set; } = true;
        /// <summary>
        /// Thresholds default to 10 for generic users and 5 for admins.
        /// </summary>
        public int GenericUserLockThreshold { get; set; } = DefaultGenericUserLockThreshold;
        public int AdminLockThreshold { get; set; } = DefaultAdminLockThreshold;
        public bool ShouldPasswordHistoryBeChecked { get; set; } = true;
        public int PasswordHistoryCheckDepth { get; set; } = DefaultPasswordHistoryCheckDepth;

        /// <summary>
        /// These constants feed both the property initializers and the read fallbacks in
        /// PopulateFromXml, so a missing attribute yields the same value a new instance has.
        /// </summary>
        private const int DefaultGenericUserLockThreshold = 10;
        private const int DefaultAdminLockThreshold = 5;
        private const int DefaultPasswordHistoryCheckDepth = 10;
        /// <summary>
        /// Returned by GetMaxPasswordsPerUser when history checking is off.
        /// </summary>
        public const int DefaultPasswordHistoryDepth = 1;

        /// <summary>
        /// This names the root element ToXml creates; the read path does not compare the element
        /// name, only the type and version.
        /// </summary>
        protected override string XmlName {
            get {
                return nameof(IntIdPSettings);
            }
        }

        /// <summary>
        /// Written as the Version attribute; loading throws InvalidOperationException on any other
        /// value, so changing it makes documents saved as version 1 fail to load.
        /// </summary>
        protected override int XmlVersion {
            get {
                // version 1: initial
                return 1;
            }
        }

        public override IdPId IdPId => WellKnownIdPId.IntIdPId;
        public override IdPType Type {
            get {
                return IdPType.IntIdPPwd;
            }
        }

        public IntIdPSettings() : base() {
            this.Name = WellKnownIdPName.IntIdP;
            this.IsEnabled = true;
        }

        /// <summary>
        /// With checking off the result is 1; with it on, the result is the configured depth, for
        /// example 10 with defaults or 3 if PasswordHistoryCheckDepth is 3.
        /// </summary>
        public int GetMaxPasswordsPerUser() {
            if (!ShouldPasswordHistoryBeChecked) {
                // allow just the current password
                return DefaultPasswordHistoryDepth;
            }

            return this.PasswordHistoryCheckDepth;
        }

        protected override IEnumerable<Exception> GetValidationErrors() {
            return Array.Empty<Exception>();
        }

        protected override void PopulateToXml(XElement xElement) {
            base.PopulateToXml(xElement);
            xElement.Add(new XAttribute("IsAdminLockApplicable", this.IsAdminLockApplicable));
            xElement.Add(new XAttribute("AdminLockThreshold", this.AdminLockThreshold));
            xElement.Add(new XAttribute("IsGenericUserLockApplicable", this.IsGenericUserLockApplicable));
            xElement.Add(new XAttribute("GenericUserLockThreshold", this.GenericUserLockThreshold));
            xElement.Add(new XAttribute("ShouldPasswordHistoryBeChecked", this.ShouldPasswordHistoryBeChecked));
            xElement.Add(new XAttribute("PasswordHistoryCheckDepth", this.PasswordHistoryCheckDepth));
        }

        /// <summary>
        /// Peels off any values from <paramref name="xElement"/> and repopulates this instance.
        /// </summary>
        protected override void PopulateFromXml(XElement xElement) {
            base.PopulateFromXml(xElement);
            // Attribute names here come from nameof, while PopulateToXml writes the same text as
            // literals; renaming a property without updating both sides breaks the round trip.
            IsAdminLockApplicable = xElement.GetXAttributeBoolValue(nameof(IsAdminLockApplicable), defaultValue: true);
            AdminLockThreshold = xElement.GetXAttributeIntValue(nameof(AdminLockThreshold), defaultValue: DefaultAdminLockThreshold);
            IsGenericUserLockApplicable = xElement.GetXAttributeBoolValue(nameof(IsGenericUserLockApplicable), defaultValue: true);
            GenericUserLockThreshold = xElement.GetXAttributeIntValue(nameof(GenericUserLockThreshold), defaultValue: DefaultGenericUserLockThreshold);
            ShouldPasswordHistoryBeChecked = xElement.GetXAttributeBoolValue(nameof(ShouldPasswordHistoryBeChecked), defaultValue: true);
            PasswordHistoryCheckDepth = xElement.GetXAttributeIntValue(nameof(PasswordHistoryCheckDepth), defaultValue: DefaultPasswordHistoryCheckDepth);
        }

        private static IntIdPSettings FromXml(XElement xElement) {
            if (xElement == null) { throw new ArgumentNullException(nameof(xElement)); }
            var newInstance = new IntIdPSettings();
            newInstance.PopulateFromXml(xElement);
            return newInstance;
        }
        public static IntIdPSettings FromXml(XDocument xDocument) {
            if (xDocument == null) { throw new ArgumentNullException(nameof(xDocument)); }
            // A document with no root passes null on, and the private overload then throws
            // ArgumentNullException.
            return FromXml(xDocument.Root!);
        }
    }
}
