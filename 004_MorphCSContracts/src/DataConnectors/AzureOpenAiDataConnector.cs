/*
 * Configures an OpenAI-compatible connector with its own stored base URL, layered on
 * OpenAiDataConnectorBase. Read and Save use the same dw.alr attribute keys, so a saved element
 * reads back into the same API key, base URL and model name. The key goes through the
 * encrypted-string helpers with a shared second argument. Clone copies the same three settings.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Azure OpenAI")]
    [DataConnectorClass("OpenAI", "Azure Open AI connector", "", true)]
    [Capabilities.System(Capabilities.KnownSystem.OpenAiCompatible)]
    [UiOwner(CodeOwners.Eugene_Slobodianiuk)]
    [LogicOwner(CodeOwners.Eugene_Slobodianiuk)]
    public class AzureOpenAiDataConnector : OpenAiDataConnectorBase
    {
        /// <summary>
        /// Backing store for the BaseUrl override; it starts empty, so Save leaves out the
        /// attribute until a URL is set.
        /// </summary>
        private string FBaseUrl = string.Empty;

        public AzureOpenAiDataConnector() : base() { }

        public override string BaseUrl
        {
            get => FBaseUrl;
            set => FBaseUrl = value;
        }

        public override void Read(XElement data)
        {
            base.Read(data);
            // Runs after base.Read, so these values replace whatever the base assigned; decryption
            // passes the same second argument Save uses.
            ApiKey = XmlUtil.ReadEncryptedString(data, dw.alr(14713462), dw.alr(14719460));
            BaseUrl = XmlUtil.GetXAttributeValue(data, dw.alr(14681952), true, false);
            ModelName = XmlUtil.GetXAttributeValue(data, dw.alr(14719439), true, false);
        }

        public override XElement Save(string name)
        {
            var x = base.Save(name);
            XmlUtil.AddEncryptedStringAttribute(x, dw.alr(14713462), ApiKey, dw.alr(14719460));
            XmlUtil.AddStringAttributeIfNotEmpty(x, dw.alr(14681952), BaseUrl, false);
            XmlUtil.AddStringAttributeIfNotEmpty(x, dw.alr(14719439), ModelName, false);
            return x;
        }

        public override DataConnectorBase Clone()
        {
            // Clone<AzureOpenAiDataConnector> builds the copy, and these three settings are then
            // copied explicitly.
            var dst = Clone<AzureOpenAiDataConnector>();
            dst.ApiKey = ApiKey;
            dst.ModelName = ModelName;
            dst.BaseUrl = BaseUrl;
            return dst;
        }

        protected override void GenerateDocumentationOverride(Documentation.Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);
            // The key row shows a fixed dw.alr string rather than ApiKey itself.
            table.AddRow(new string[] { dw.alr(14713487), dw.alr(14769767) });
            table.AddRow(new string[] { dw.alr(14719455), ModelName });
            table.AddRow(new string[] { dw.alr(14681873), BaseUrl });
        }
    }
}
