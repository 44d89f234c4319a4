using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace Morph.DataDrivers.SharePoint
{
    public partial class ClientContextWithCancellation
    {
        /// <summary>Loads the site collection of this context with one query.</summary>
        public async Task<Site> GetSiteAsync()
        {
            Load(Site, s => s.Url, s => s.MaxItemsPerThrottledOperation);
            await ExecuteQueryAsync();
            return Site;
        }

        /// <summary>Loads the web of this context with one query.</summary>
        public async Task<Web> GetWebAsync()
        {
            Load(Web, w => w.Title, w => w.Url, w => w.ServerRelativeUrl);
            await ExecuteQueryAsync();
            return Web;
        }
    }
}
