namespace Morph.CSContracts.DataConnectors
{
    public partial class ExchangeOnlineDataConnector
    {
        // Placeholders: the client ids of the shared and the old default app registration.
        public const string SharedClientId = "YOUR_EXCHANGE_ONLINE_CLIENT_ID";
        public const string LegacyDefaultClientId = "YOUR_EXCHANGE_ONLINE_LEGACY_CLIENT_ID";

        private const string GraphScopeMicrosoftGraph = AzureAdConstants.Scopes.ExchangeOnline.UserRead;
        private const string GraphScopeEmail = AzureAdConstants.Scopes.ExchangeOnline.OfflineAccess;
        private const string GraphScopeMailReadWrite = AzureAdConstants.Scopes.ExchangeOnline.MailReadWrite;
        private const string GraphScopeMailSend = AzureAdConstants.Scopes.ExchangeOnline.MailSend;
        private const string GraphScopeMailReadWriteShared = AzureAdConstants.Scopes.ExchangeOnline.MailReadWriteShared;
        private const string GraphScopeMailSendShared = AzureAdConstants.Scopes.ExchangeOnline.MailSendShared;
    }
}
