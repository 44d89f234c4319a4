// The folders service of the Gmail e-mail service factory (GmailEmailServiceFactory,
// Morph/Engine/Email/ImapSync.GmailFactory.cs): Gmail's folders are its labels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;

#nullable disable

/// <summary>
/// Looks labels up by name through the Gmail driver. The factory keeps the instance it resolved
/// the action's label with and hands it out as its folders service.
/// </summary>
[Serializable]
internal sealed class GmailLabelQuery : FolderProviderBase<GmLabel>
{
    internal GmailDriver Driver;

    internal GmailLabelQuery(GmailDriver driver)
    {
        Driver = driver;
    }

    /// <summary>
    /// The labels of the mailbox by name (GmailLabelQueries.BuildLabelMap: a later label of the same
    /// name replaces an earlier one).
    /// </summary>
    internal async Task<FSharpMap<string, GmLabel>> LoadLabelMap(CancellationToken ct)
    {
        IEnumerable<GmLabel> labels = await Driver.ListLabels(ct).ConfigureAwait(false);
        return GmailLabelQueries.BuildLabelMap(labels).Result;
    }

    public override async Task<IList<GmLabel>> GetAllFolders(CancellationToken ct)
    {
        IEnumerable<GmLabel> labels = await Driver.ListLabels(ct).ConfigureAwait(false);
        return labels.ToList();
    }

    public override async Task<IList<string>> GetAllFolderNames(CancellationToken ct)
    {
        IEnumerable<GmLabel> labels = await Driver.ListLabels(ct).ConfigureAwait(false);
        return labels.Select(label => label.Name).ToList();
    }

    public override Task<GmLabel> GetInboxFolder(CancellationToken ct)
    {
        return Task.FromResult(GmLabel.Inbox);
    }

    public override async Task<FSharpOption<GmLabel>> FindFolderByName(CancellationToken ct, string name)
    {
        FSharpMap<string, GmLabel> labels = await LoadLabelMap(ct).ConfigureAwait(false);
        return labels.TryFind(name);
    }
}
