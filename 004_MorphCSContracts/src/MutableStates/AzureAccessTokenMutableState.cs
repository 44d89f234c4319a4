/*
 * Holds an access token and the time it was issued as mutable state, moving LastUpdated forward to
 * the current UTC time whenever either value actually changes. The token can be copied from a
 * PowerBiDataConnector. Both values round-trip through XML: the issue time is written in
 * round-trip ("o") format and parsed back with RoundtripKind, so its DateTimeKind survives.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.MutableStates
{
    [MutableStateTypeId("az.access.tkn")]
    public class AzureAccessTokenMutableState : MutableState
    {
        private string accessToken;
        private DateTime issued;
        public AzureAccessTokenMutableState()
        {
        }

        public string AccessToken
        {
            get { return accessToken; }
            set
            {
                // Assigning the current value again returns here, so LastUpdated moves only on a
                // real change.
                if (Equals(accessToken, value)) return;

                LastUpdated = DateTime.UtcNow;
                accessToken = value;
            }
        }

        public DateTime Issued
        {
            get { return issued; }
            set
            {
                if (Equals(issued, value)) return;

                LastUpdated = DateTime.UtcNow;
                issued = value;
            }
        }

        public override void ReadFromConnector(DataConnectorBase dataConnector)
        {
            base.ReadFromConnector(dataConnector);

            var z = dataConnector as PowerBiDataConnector;
            // A connector of any other type leaves the token as it was.
            if (z == null) return;

            AccessToken = z.AccessToken;
        }

        protected override XElement SaveInternal(string name)
        {
            var x = new XElement(name);
            XmlUtil.AddStringElementIfNotEmpty(x, "accesstoken", AccessToken);
            // Issued is always formatted, so even a default Issued produces the text
            // "0001-01-01T00:00:00.0000000".
            XmlUtil.AddStringElementIfNotEmpty(x, "issued", Issued.ToString("o", CultureInfo.InvariantCulture));
            return x;
        }

        protected override void ReadInternal(XElement data)
        {
            if (data == null) return;
            AccessToken = XmlUtil.GetXElementValue(data, "accesstoken", string.Empty);
            // Missing or unparsable text falls back to DateTime.MinValue. Both assignments go
            // through the setters, so reading moves LastUpdated whenever a value differs from the
            // current one.
            Issued = DateTime.TryParse(XmlUtil.GetXElementValue(data, "issued", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime x) ? x : DateTime.MinValue;
        }

        protected override MutableState CloneInternal()
        {
            // The backing fields are set directly, bypassing the setters, so the clone keeps the
            // source's LastUpdated rather than getting a fresh one.
            return new AzureAccessTokenMutableState
            {
                accessToken = accessToken,
                LastUpdated = LastUpdated,
                issued = issued
            };
        }
    }
}
