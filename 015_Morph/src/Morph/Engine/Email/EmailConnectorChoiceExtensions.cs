using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;

namespace Morph.Engine.Email
{
    public static class EmailConnectorChoiceExtensions
    {
        /// <summary>
        /// The e-mail connector as the choice the e-mail services take (Gmail, a mail server, or Exchange); another
        /// connector type throws.
        /// </summary>
        public static FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> ToDefaultChoice(this DataConnectorBase connector) =>
            DataConnectorHelpers.CreateChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>(connector);
    }
}
