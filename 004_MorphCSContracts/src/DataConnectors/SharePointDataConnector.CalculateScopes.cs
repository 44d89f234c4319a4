using System.Collections.Generic;
using System.Net.Http;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Util;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Class for connecting to Sharepoint
	/// </summary>
	public partial class SharePointDataConnector : DataConnectorBase, IMsalDataConnector
	{
		/// <summary>
		/// Returns enumerable of application scopes that need to be requested for the connector
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> CalculateScopes()
		{
			// Each scope is built for SiteUrl, so the SiteUrl value shapes every requested scope;
			// with no flag set, nothing is yielded.
			if(ScopeAllSitesRead)
				yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Read");
			if(ScopeAllSitesWrite)
				yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "Write");
			if(ScopeAllSitesFull)
				yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "FullControl");

			// MyFiles scopes are chosen independently of the all-sites ones, so both groups can be
			// requested at once.
			if(ScopeMyFilesRead)
				yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "MyFiles.Read");
			if(ScopeMyFilesWrite)
				yield return AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, "MyFiles.Write");
		}
	}
}
