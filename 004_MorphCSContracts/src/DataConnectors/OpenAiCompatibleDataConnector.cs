/*
 * Holds the settings for a connector that talks to an OpenAI-style API: API key, model name and
 * base URL. Read and Save first let the base class handle its share of the XML element, then
 * handle these three values, with the key stored encrypted. Clone copies the same three values
 * onto a copy made by the base class. The generated documentation lists the model and base URL but
 * never the key.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

[DisplayName("OpenAI Compatible")]
[DataConnectorClass(OpenAiDataConnectorBase.ClassName, "OpenAI Compatible connector")]
public class OpenAiCompatibleDataConnector : OpenAiDataConnectorBase
{
    /// <summary>
    /// Used until Read or a setter replaces it.
    /// </summary>
    private string baseUrl = "https://api.openai.com/";

    public OpenAiCompatibleDataConnector()
    {
        // A new instance starts with this model; Read replaces it with the stored attribute.
        ModelName = "gpt-5.4";
    }

    public override string BaseUrl
    {
        get => baseUrl;
        set => baseUrl = value;
    }

    public override void Read(XElement data)
    {
        base.Read(data);

        // The key is kept encrypted in the XML and decrypted here; Save writes it back the same
        // way.
        ApiKey = XmlUtil.GetXAttributeEncryptedStringValue(data, XmlAttrStrings.ApiKey, false);

        ModelName = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.ModelName, true);
        BaseUrl = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.BaseUrl, true);
    }

    public override XElement Save(string name)
    {
        var element = base.Save(name);

        XmlUtil.AddStringEncryptedAttribute(element, XmlAttrStrings.ApiKey, ApiKey, false);
        // An empty model name or base URL adds no attribute to the element.
        element.AddStringAttributeIfNotEmpty(XmlAttrStrings.ModelName, ModelName);
        element.AddStringAttributeIfNotEmpty(XmlAttrStrings.BaseUrl, BaseUrl);
        return element;
    }

    public override DataConnectorBase Clone()
    {
        var clone = Clone<OpenAiCompatibleDataConnector>();
        clone.ApiKey = ApiKey;
        clone.BaseUrl = BaseUrl;
        clone.ModelName = ModelName;
        return clone;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);
        table.AddRow(TableHeader);
        // The API key is left out of the table on purpose, so documentation output carries no
        // credential.
        table.AddRow("Model Name", ModelName);
        table.AddRow("Base URL", BaseUrl);
    }
}
