/*
 * Loads the shared data connector collection on each Initialize call. The source is either a
 * server repository, reached through the configured server link, or a local repository file, as
 * DesktopConfiguration selects. Failures do not escape: the cause is kept in Exception,
 * DateTimeLoaded is cleared and an empty collection is stored, so callers check Exception rather
 * than catching.
 */
using System;
using System.Linq;

using System.Threading;
using System.Windows.Threading;
using System.ServiceModel;

using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.DataDrivers.RepositoryProviders;

namespace Morph.Launcher
{
    internal static class DataConnectorRepositoryManager
    {
        public static DataConnectorCollection DataConnectors { get; private set; } = new DataConnectorCollection();
        public static Exception? Exception { get; set; }
        public static DateTime? DateTimeLoaded { get; set; }

        public static void Initialize()
        {
            Exception = null;
            DataConnectors = GetDataConnectorCollectionDirect();
        }

        private static DataConnectorCollection GetDataConnectorCollectionDirect()
        {
            RepositoryProviderBase? rp = null;
            try
            {
                if (Global.DesktopConfiguration.UseServerRepository)
                {
                    var connector = ServerLinkManager.CreateConnector();
                    if (connector == null)
                        throw new Exception("Server Link is not configured.");
                    rp = RepositoryProviderFactory.Create(connector);
                }
                else
                    rp = RepositoryProviderFactory.Create(Global.DesktopConfiguration.DataConnectorRepositoryFileName);

                // The time is stamped before the fetch. The catch resets it to null if the fetch
                // throws, so a non-null value means the last load succeeded.
                DateTimeLoaded = DateTime.Now;
                return rp.GetDataConnectorCollectionDirect(CancellationToken.None);
            }
            catch (Exception ex)
            {
                // Only the first inner exception of an AggregateException is kept as the wrapped
                // cause.
                if (ex is AggregateException)
                    ex = ((AggregateException)ex).InnerExceptions[0];
                Exception = new Exception("Cannot retrieve shared connectors from repository.", ex);
                DateTimeLoaded = null;
                return new DataConnectorCollection();
            }
        }
    }
}
