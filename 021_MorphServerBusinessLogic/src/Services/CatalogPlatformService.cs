/*
 * Caches two licence numbers read from the server features service and tracks a running flag for
 * the host. InitAsync reads both numbers once through BuildData, while StartAsync and StopAsync
 * only flip the flag and never re-read them. If a read fails, the exception is logged and any
 * value not yet read keeps its previous one, which is zero before the first successful call.
 */
using Morph.Server.FSLogic.Interfaces;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{

    public class CatalogPlatformService : ICatalogPlatformService
    {
        private readonly IServerFeaturesService _serverFeaturesService;
        private readonly IEventBusPipe<CatalogPlatformService> _eventBusPipe;

        private bool _isRunning = false;
        
        private int _maxCatalogServerSpaces = 0;
        private int _featureUnlimitedConstant = 0;

        public CatalogPlatformService(IServerFeaturesService serverFeaturesService,
            IEventBusPipe<CatalogPlatformService> eventBusPipe)
        {
            _serverFeaturesService = serverFeaturesService;
            _eventBusPipe = eventBusPipe;
        }

        public Task InitAsync()
        {
            BuildData();
            return Task.CompletedTask;
        }

        protected void BuildData()
        {
            try
            {
                // The count is stored before FeatureUnlimitedConstant is read, so if that second
                // read throws, the new count is kept and the old constant stays.
                var count = _serverFeaturesService.LicensedCatalogSpacesCount;
                _maxCatalogServerSpaces = count;
                _featureUnlimitedConstant = _serverFeaturesService.FeatureUnlimitedConstant;
            }
            catch (System.Exception e)
            {
                // The exception is swallowed so that InitAsync still completes.
                _eventBusPipe.LogException(e, "Catalog license features BuildData failed");
            }
        }

        public Task StartAsync()
        {
            _isRunning = true;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            _isRunning = false;
            return Task.CompletedTask;
        }

        public bool IsRunning => _isRunning;

        /// <summary>
        /// Returns whatever BuildData last stored, which is zero if InitAsync never ran or the
        /// first read failed.
        /// </summary>
        public int MaxCatalogServerSpaces => _maxCatalogServerSpaces;
        public int UnlimitedSpacesConstant => _featureUnlimitedConstant;

    }
}
