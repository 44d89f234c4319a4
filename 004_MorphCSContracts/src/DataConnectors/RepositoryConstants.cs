namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// XML names and documentation texts of the Chat GPT connector as it is kept in a connector repository.
    /// The key is stored as OpenAiCompatibleDataConnector stores it: encrypted in the apiKey attribute, under
    /// the attribute's own name as key.
    /// </summary>
    public static class RepositoryConstants
    {
        public const string SecurePasswordAttribute = XmlAttrStrings.ApiKey;
        public const string ApiKeyAttribute = XmlAttrStrings.ApiKey;
        public const string ModelNameAttribute = XmlAttrStrings.ModelName;

        public const string WebServiceUrl = "Web service URL";
        public const string ApiUrl = "https://api.openai.com/v1/chat/completions";
        public const string ModelName = "Model Name";
    }
}
