/*
 * Builds the MSAL scope strings for the SharePoint connector. Each switched-on permission flag
 * supplies a permission name, which CalculatePerSiteScopes combines with SiteUrl into one scope
 * string.
 */
using System.Collections.Generic;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.Converters;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Microsoft SharePoint")]
    [DataConnectorClass("Microsoft SharePoint",
                        "Microsoft SharePoint connector",
                        "Microsoft",
                        RedistributionIsAllowed = true)]
    public partial class SharePointDataConnector : DataConnectorBase, IMsalDataConnector, IRequiresPartition, IHasDefaultPartition
    {
        /// <summary>
        /// An iterator, so the flags and SiteUrl are read only when the sequence is enumerated.
        /// Scopes come out in the fixed order AllSites read, write, full control, then MyFiles
        /// read, write. Several can be returned together, and the sequence is empty when no flag is
        /// set.
        /// </summary>
        IEnumerable<string> IMsalDataConnector.AllPossibleScopes(IMsalDataConnector.ScopeContext ctx)
        {
            if (ScopeAllSitesRead)
            {
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "AllSites.Read");
            }

            if (ScopeAllSitesWrite)
            {
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "AllSites.Write");
            }

            if (ScopeAllSitesFull)
            {
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "AllSites.FullControl");
            }

            if (ScopeMyFilesRead)
            {
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "MyFiles.Read");
            }

            if (ScopeMyFilesWrite)
            {
                yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "MyFiles.Write");
            }


        }
    }
}
