/*
 * Resolves a data connector into a folder-names service and uses it to list folder names.
 * CreateFolderNamesService picks the implementation from the connector's runtime type. Gmail with
 * enterprise OAuth lookup uses the Gmail API driver, and generic email connectors open an IMAP
 * connection first. Exchange connectors reuse the EWS service from a folder repository, while
 * Amazon SES and unknown types throw. GetFoldersList awaits that choice, then queries the service.
 */
using MailKit.Net.Imap;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.Engine.Email.Interfaces;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataServices.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Morph.CSContracts.Functions;

namespace Morph.Engine.Email
{
    public static class Folders
    {

        internal static async Task<IFolderNamesService> CreateFolderNamesService(CancellationToken cancellationToken, ISslManager sslManager, DataConnectorBase connector)
        {

            switch (connector)
            {

                // SES connectors are rejected, and the message starts with the connector type's
                // display name.
                case AmazonSesDataConnector sesDataConnector:

                    string exceptionText = Morph.CSContracts.Util.ContractsUtil.GetDisplayName(typeof(AmazonSesDataConnector)) + Constants.SgDoesNotUseByDefaultMessage;

                    throw new Exception(exceptionText);

                // Gmail connectors with any other authentication type skip this case and are
                // matched by a later case or by default.
                case GmailDataConnector gmailDataConnector when gmailDataConnector.AuthenticationType == GmailAuthenticationType.EnterpriseOAuthLookup:

                    GmailDriver gmailDriver = new(gmailDataConnector);
                    return new GmailFolderNamesService(gmailDriver);

                case EmailDataConnector emailDataConnector:

                    // The connection is awaited before the service is built, so the service
                    // receives a client that is already set up.
                    ImapClient client = await EmailDataConnector.EstablishConnection(cancellationToken, sslManager, emailDataConnector);
                    return new ImapFolderNamesService(client);

                case ExchangeDataConnector exchangeDataConnetor:

#pragma warning disable CS0618
                    // Only the repository's Service is kept; the repository object itself is not
                    // held.
                    Microsoft.Exchange.WebServices.Data.ExchangeService service = ExchangeFolderRepository.Create(exchangeDataConnetor, cancellationToken).Service;
                    ExchangeFolderNamesService exchangeFolderNamesService = ExchangeFolderNamesService.CreateUsingLookingForWellKnownFolders(service, exchangeDataConnetor);
                    return exchangeFolderNamesService;

                default:

                    throw new Exception(ExceptionMessages.SgUnsupportedDataConnectorType);
            }

        }

        public static async Task<IList<string>> GetFoldersList(CancellationToken cancellationToken, ISslManager sslManager, DataConnectorBase connector)
        {

            // For IMAP connectors, connecting happens inside this call, so the token covers both
            // connecting and listing.
            IFolderNamesService folderNamesService = await CreateFolderNamesService(cancellationToken, sslManager, connector);
            return await folderNamesService.GetAllFolderNames(cancellationToken);

        }

    }
}
