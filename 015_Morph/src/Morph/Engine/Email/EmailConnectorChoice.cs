using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;

namespace Morph.Engine.Email
{
    /// <summary>
    /// The e-mail connector as the folder names service takes it: a Gmail, an IMAP e-mail or an Exchange connector.
    /// </summary>
    public static class EmailConnectorChoice
    {
        /// <summary>
        /// The connector as its own kind of the three (a Gmail connector is an e-mail connector too, and is taken
        /// as Gmail); a connector of another kind is refused.
        /// </summary>
        public static FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> ToDefaultChoice(this DataConnectorBase connector) => connector switch
        {
            GmailDataConnector gmail => FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.NewChoice1Of3(gmail),
            EmailDataConnector email => FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.NewChoice2Of3(email),
            ExchangeDataConnector exchange => FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.NewChoice3Of3(exchange),
            _ => throw new NotSupportedException($"The connector '{connector?.Name}' is no e-mail connector."),
        };
    }
}
