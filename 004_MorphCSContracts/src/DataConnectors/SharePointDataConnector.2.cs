/*
 * Builds the SharePoint connector's MSAL scope list by turning each enabled scope flag into a
 * permission scope tied to the connector's site URL.
 */
using System.Collections.Generic;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.DataConnectors;

[DataConnectorClass("Microsoft SharePoint", "Microsoft SharePoint connector", "Microsoft", true)]
[Capabilities.System(new[] { Capabilities.KnownSystem.SharePoint })]
[DisplayName("Microsoft SharePoint")]
public partial class SharePointDataConnector : DataConnectorBase, IMsalDataConnector, IRequiresPartition,
    IHasDefaultPartition, IHasAuthVersion
{
    // Flags and SiteUrl are read at enumeration time, so each enumeration reflects the current
    // settings; with no flag set, nothing is yielded.
    public IEnumerable<string> Scopes
    {
        get
        {
            if (ScopeAllSitesRead)
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Sites.Read.All");

            if (ScopeAllSitesWrite)
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Sites.ReadWrite.All");

            if (ScopeAllSitesFull)
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Sites.Manage.All");

            // The MyFiles flags compute the same per-site scopes as the AllSites read and write
            // flags, so setting both of a matching pair yields that scope twice.
            if (ScopeMyFilesRead)
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Sites.Read.All");

            if (ScopeMyFilesWrite)
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Sites.ReadWrite.All");
        }
    }
}
