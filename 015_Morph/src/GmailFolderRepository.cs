/*
 * Turns a Gmail driver into the package's component factories, with Gmail labels acting as folders
 * and GmailMessageIdentity identifying messages. The folders service is an existing instance; the
 * finder, message service and fetcher are built new over the shared Driver.
 */
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.DataServices;
using Morph.DataServices.Interfaces;
using System;

[Serializable]
internal sealed partial class GmailFolderRepository : DataServiceBasedPackage<GmLabel, GmailMessageIdentity, string>
{
    IFoldersService<GmLabel> DataServiceBasedPackage<GmLabel, GmailMessageIdentity, string>.CreateFoldersService()
    {
        return FoldersService;
    }

    IMessagesFinder<GmLabel, GmailMessageIdentity> DataServiceBasedPackage<GmLabel, GmailMessageIdentity, string>.CreateMessagesFinder()
    {
        return new GmailMessagesFinder(Driver);
    }

    IMessagesService<GmLabel, string> DataServiceBasedPackage<GmLabel, GmailMessageIdentity, string>.CreateMessagesService()
    {
        return new GmailMessagesService(Driver, Label);
    }

    IMessagesFetcher<GmailMessageIdentity> DataServiceBasedPackage<GmLabel, GmailMessageIdentity, string>.CreateMessagesFetcher()
    {
        return new GmailMessagesFetcher(Driver);
    }

    void IDisposable.Dispose()
    {
        // Components created earlier hold this same Driver, so they should not be used after the
        // repository is disposed.
        Driver.Dispose();
    }
}
