/*
 * Holds the settings for connecting to a hub server: its address, a space, an authentication type
 * and the credentials that type needs. Read and Save branch on AuthenticationType, so Legacy keeps
 * a username and user password while every other type keeps a single password, each secret stored
 * salted. EffectiveServerUri combines ServerUrl with HttpSecurityState, which changes only through
 * SetHttpSecurityState and, once forced to HTTPS, cannot drop back to plain HTTP. IsEquivalentTo
 * gives a field-based comparison for telling whether two connectors point at the same place with
 * the same password.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;
using Oops = Morph.CSContracts.Constants.Oops;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("TordaNix Hub")]
    [SystemAttribute(KnownSystem.TordaNixServer)]
    [DataConnectorClass(ClassName, "TordaNix Hub connector", "", isEditable: true)]
    public class MorphServerDataConnector : DataConnectorBase
    {
        public const string ClassName = "TordaNix Hub";

        private string serverUrl = string.Empty;
        /// <summary>
        /// Read passes the current value as its fallback, so an element without a space attribute
        /// keeps this initial value.
        /// </summary>
        private string space = Oops._14717487b7d14a69ed4ffd51df7d8f79;
        private string password = string.Empty;
        private MorphServerAuthenticationType authenticationType;
        private string username = string.Empty;
        private string userPassword = string.Empty;

        public MorphServerDataConnector()
        {
        }

        public string ServerUrl { get => serverUrl; set => serverUrl = value; }

        public string Space { get => space; set => space = value; }

        public string Password { get => password; set => password = value; }

        public MorphServerAuthenticationType AuthenticationType { get => authenticationType; set => authenticationType = value; }

        public string Username { get => username; set => username = value; }

        public string UserPassword { get => userPassword; set => userPassword = value; }

        /// <summary>
        /// Built anew from ServerUrl on every get; under ForcedHttps the scheme is replaced through
        /// UriBuilder, which leaves host and path as they are, so changing HttpSecurityState
        /// changes the result without touching ServerUrl.
        /// </summary>
        public Uri EffectiveServerUri
        {
            get
            {
                var result = NetworkUtil.CreateUriFromHost(ServerUrl);
                if (HttpSecurityState == MorphServerHttpSecurityState.ForcedHttps)
                {
                    var builder = new UriBuilder(result);
                    builder.Scheme = Oops._14896007f0f508422b4b31b06151df5b;
                    result = builder.Uri;
                }

                return result;
            }
        }

        public MorphServerHttpSecurityState HttpSecurityState { get; private set; }

        private void SetHttpSecurityStateInternal(MorphServerHttpSecurityState state)
        {
            HttpSecurityState = state;
        }

        /// <summary>
        /// Held only in memory: Read and Save don't touch it, while Clone copies it and
        /// IsEquivalentTo compares it.
        /// </summary>
        public string AllowedIncorrectCertificateFingerprint { get; set; }

        public override void Read(XElement data)
        {
            base.Read(data);
            ServerUrl = XmlUtil.GetXAttributeValue(data, Oops._1489601990c946b89c08274075f18f54);
            // A missing attribute means Legacy, so an element written without an authentication
            // type reads as a username-and-password connector.
            AuthenticationType = XmlUtil.GetXAttributeEnumValue(data, Oops._14714818cdd180f98a85476c0e89757f, MorphServerAuthenticationType.Legacy);
            Space = XmlUtil.GetXAttributeValue(data, Oops._1489609924c210432b96828e292379ab, Space);
            // Only the credentials for the stored type are read; the other set keeps whatever this
            // instance already held.
            if (AuthenticationType == MorphServerAuthenticationType.Legacy)
            {
                Username = XmlUtil.GetXAttributeValue(data, Oops._1489529752aa74b565307f74e44225c2, Username);
                UserPassword = XmlUtil.GetXAttributeSaltValue(data, Oops._14895312ab5e88ae37134e9ba49b4aca, Oops._14896111160606c9bc48e7efb46630ab);
            }
            else
                Password = XmlUtil.GetXAttributeSaltValue(data, Oops._14749280ad23df984c54ec337a5b1cff, Oops._14896090ed4d740a07116c6d56cc43cd);
        }

        public override XElement Save(string name)
        {
            var element = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._1489601990c946b89c08274075f18f54, ServerUrl);
            // Always written, even for Legacy, unlike the string attributes, which are skipped
            // when empty.
            element.Add(XmlUtil.CreateAttribute(Oops._14714818cdd180f98a85476c0e89757f, AuthenticationType));
            XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._1489609924c210432b96828e292379ab, Space);
            if (AuthenticationType == MorphServerAuthenticationType.Legacy)
            {
                XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._1489529752aa74b565307f74e44225c2, Username);
                XmlUtil.AddStringAttributeSaltIfNotEmpty(element, Oops._14895312ab5e88ae37134e9ba49b4aca, UserPassword, Oops._14896111160606c9bc48e7efb46630ab);
            }
            else
                XmlUtil.AddStringAttributeSaltIfNotEmpty(element, Oops._14749280ad23df984c54ec337a5b1cff, Password, Oops._14896090ed4d740a07116c6d56cc43cd);
            return element;
        }

        public override DataConnectorBase Clone()
        {
            var connector = Clone<MorphServerDataConnector>();
            connector.ServerUrl = ServerUrl;
            connector.AuthenticationType = AuthenticationType;
            connector.Username = Username;
            connector.UserPassword = UserPassword;
            connector.Space = Space;
            connector.Password = Password;
            connector.AllowedIncorrectCertificateFingerprint = AllowedIncorrectCertificateFingerprint;
            return connector;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);
            table.AddRow(Oops._1471348759a471d26fb9535aa4b6b3, Oops._1476976701f49397d24b337a291cb75);
            table.AddRow(Oops._1489613392053c06a47b24b3385861cf, ServerUrl);
            table.AddRow(Oops._1489609924c210432b96828e292379ab, Space);
        }

        public void SetHttpSecurityState(MorphServerHttpSecurityState newHttpSecurityState)
        {
            // Only a move from ForcedHttps to PlainHttp throws; every other pair of states is
            // applied as given.
            if (HttpSecurityState == MorphServerHttpSecurityState.ForcedHttps && newHttpSecurityState == MorphServerHttpSecurityState.PlainHttp)
                throw new Exception(Oops._1489614726bbc503fb4e8a4d46c09c44);

            SetHttpSecurityStateInternal(newHttpSecurityState);
        }

        /// <summary>
        /// The same reference returns true at once. Otherwise only four values are compared: Space
        /// ignoring case, so "Sales" matches "SALES", and Password, ServerUrl and
        /// AllowedIncorrectCertificateFingerprint exactly. Username, UserPassword and
        /// AuthenticationType play no part. A null other makes every right side null, so the result
        /// is true only if all four values here are null too.
        /// </summary>
        public bool IsEquivalentTo(MorphServerDataConnector other)
        {
            if (this == other)
                return true;

            return string.Equals(Space, other?.Space, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Password, other?.Password, StringComparison.Ordinal)
                   && string.Equals(ServerUrl, other?.ServerUrl, StringComparison.Ordinal)
                   && string.Equals(AllowedIncorrectCertificateFingerprint, other?.AllowedIncorrectCertificateFingerprint, StringComparison.Ordinal);
        }
    }
}
