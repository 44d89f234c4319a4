/*
 * Builds Microsoft Graph scopes for SharePoint from the connector's scope flags, each enabled flag
 * yielding one scope computed from SiteUrl and a matching suffix constant.
 */
using System.Collections.Generic;

using Morph.CSContracts;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Microsoft SharePoint connector
	/// </summary>
	[DisplayName("Microsoft SharePoint")]
	[DataConnectorClass("Microsoft SharePoint", "Microsoft SharePoint connector", "Microsoft", supportsMergeInsertDelete: true)]
	public partial class SharePointDataConnector : DataConnectorBase, IMsalDataConnector, IRequiresPartition, IHasDefaultPartition
	{
		/// <summary>
		/// The MS Graph scopes (permissions) to request
		/// </summary>
		public IEnumerable<string> Scopes
		{
			// The order is fixed: all-sites read, write and full control, then my-files read and
			// write. Flags and SiteUrl are read at enumeration time, so changing SiteUrl after
			// fetching Scopes still affects the next enumeration; with no flag set the result is
			// empty.
			get
			{
				if (this.ScopeAllSitesRead)
				{
					yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(this.SiteUrl, AzureAdConstants.AllSitesReadScopeSuffix);
				}
				if (this.ScopeAllSitesWrite)
				{
					yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(this.SiteUrl, AzureAdConstants.AllSitesWriteScopeSuffix);
				}
				if (this.ScopeAllSitesFull)
				{
					yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(this.SiteUrl, AzureAdConstants.AllSitesFullControlScopeSuffix);
				}
				if (this.ScopeMyFilesRead)
				{
					yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(this.SiteUrl, AzureAdConstants.MyFilesReadScopeSuffix);
				}
				if (this.ScopeMyFilesWrite)
				{
					yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(this.SiteUrl, AzureAdConstants.MyFilesWriteScopeSuffix);
				}
			}
		}
	}
}
