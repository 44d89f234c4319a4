/*
 * Rewrites connector XML so its protected strings use the legacy v1 encryption. The XML is parsed
 * and a connector is created from its root element name, falling back to UnknownDataConnector when
 * that name is not recognised. The connector reads the XML and is then saved inside a legacy
 * encryption scope. Blank input, or a failure at any step, returns the original text unchanged.
 */
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.Server.WebConsole.Compatibility;

internal static class SharedConnectorsSp2WireCompat
{
    public static string RewriteXmlValueToLegacyEncryption(string xmlValue, Guid connectorId, string? connectorNameForUnknown)
    {
        if (string.IsNullOrWhiteSpace(xmlValue))
        {
            return xmlValue;
        }

        try
        {
            var document = XDocument.Parse(xmlValue);
            var rootName = document.Root?.Name.ToString();
            if (string.IsNullOrWhiteSpace(rootName))
            {
                return xmlValue;
            }

            DataConnectorBase connector = DataConnectorBase.CanCreate(rootName)
                ? DataConnectorBase.Create(rootName, connectorId)
                : new UnknownDataConnector(connectorNameForUnknown ?? rootName, xmlValue, connectorId);
            connector.DataConnectorMetadata = new DataConnectorMetadata(DateTime.MinValue);

            try
            {
                connector.Read(document.Root!);
            }
            catch
            {
                return xmlValue;
            }

            // The using declaration keeps the legacy scope open until the method returns, so it
            // covers both Save and the final serialization.
            using var legacyScope = StringProtector.UseLegacyV1EncryptionForCurrentFlow();
            // Save receives the connector's runtime class name as its element name.
            var savedRoot = connector.Save(connector.GetType().Name);
            return new XDocument(savedRoot).ToString();
        }
        catch
        {
            return xmlValue;
        }
    }
}
