/*
 * Configures a connector to the OpenAI chat completions endpoint, adding an API key and a model
 * name to the shared OpenAI base. Read and Save carry both values through XML attributes, with the
 * key passed through the secure-attribute helpers. Clone sets both on the copy made by the base,
 * and documentation output adds a URL and model table.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
 
    [DisplayName("Chat GPT")]
    [DataConnectorClass("OpenAI", "Chat GPT connector", "", true)]
    public class ChatGptDataConnector : OpenAiDataConnectorBase
    {

        public static class KnownModels
        {
            public const string Gpt35Turbo = "gpt-3.5-turbo";
            public const string Gpt4 = "gpt-4";
        }
   

        public ChatGptDataConnector()
        {
            // New instances start on gpt-3.5-turbo until Read or a caller sets another model.
            ModelName = KnownModels.Gpt35Turbo;
        }

       string _BaseUrl = "https://api.openai.com/v1/chat/completions";
        public override string BaseUrl
        {
            get { return _BaseUrl; }
            set { _BaseUrl = value; }
        }


        public override void Read(XElement data)
        {
            // Base settings are read first, then the connector-specific attributes.
            base.Read(data);

            ApiKey = data.SecureXAttribute(RepositoryConstants.SecurePasswordAttribute, RepositoryConstants.ApiKeyAttribute);

            // Replaces the constructor default with the stored attribute value.
            ModelName = data.GetXAttributeValue(RepositoryConstants.ModelNameAttribute);
        }

        public override XElement Save(string name)
        {
            XElement root = base.Save(name);

            root.SecureXAttribute(RepositoryConstants.SecurePasswordAttribute, ApiKey, RepositoryConstants.ApiKeyAttribute);
           root.AddStringAttributeIfNotEmpty(RepositoryConstants.ModelNameAttribute, ModelName);


            return root;
        }


        public override DataConnectorBase Clone()
        {
            var dc = base.Clone<ChatGptDataConnector>();

            // The key and model are set explicitly on the copy returned by the base Clone.
            dc.ApiKey = ApiKey;
            dc.ModelName = ModelName;


            return dc;
        }


        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            // Two columns per row: label, then value.
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            table.AddRow(RepositoryConstants.WebServiceUrl, RepositoryConstants.ApiUrl);

            table.AddRow(RepositoryConstants.ModelName, ModelName);

        }

    }
}
