using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;

namespace Morph.Engine.Email
{
    public static class EmailConnectorChoiceExtensions
    {
        /// <summary>
        /// The e-mail connector as the choice the e-mail services take (Gmail, a mail server such as Outlook.com, or
        /// Exchange); another connector type throws.
        /// </summary>
        public static FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> ToDefaultChoice(this DataConnectorBase connector) =>
            connector is EmailDataConnector email and not GmailDataConnector
                ? FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.NewChoice2Of3(email)
                : DataConnectorHelpers.CreateChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>(connector);
    }
}
