// SharePointAuthenticator.TestConnectionAsync, moved here unchanged out of SharePointAuthenticator.cs (whose
// authenticator builder SharePointListDriver uses): it runs SharePointCommandDriver, which is out.
namespace Morph.DataDrivers.SharePoint
{
    using Morph.CSContracts.DataConnectors;
    using Morph.DataDrivers.FileTransfer.SessionPool;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class SharePointAuthenticator
    {
        public static async Task TestConnectionAsync(SharePointDataConnector connector, IFileSessionPool fileSessionPool, CancellationToken token)
        {
            // The driver is disposed after the test, whether it succeeds or throws.
            using var driver = new SharePointCommandDriver(connector, fileSessionPool);

            await driver.TestConnectionAsync(token);
        }
    }
}
