using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The data catalog platform: its start and stop, and how many spaces the licence lets use it.
    /// </summary>
    public interface ICatalogPlatformService
    {
        Task InitAsync();

        Task StartAsync();

        Task StopAsync();

        bool IsRunning { get; }

        int MaxCatalogServerSpaces { get; }

        int UnlimitedSpacesConstant { get; }
    }
}

