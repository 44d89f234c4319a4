using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Holds the server's spaces: loads them from the settings, finds them by name, and creates,
    /// changes and drops them.
    /// </summary>
    public interface ISpacesManager
    {
        Task LoadSpacesAsync(IServerSettings serverSettings);

        Task ReloadFromNewLocationAsync(IServerSettings serverSettings);

        ReadOnlyCollection<IServerSpace> Spaces { get; }

        IServerSpace GetDefaultSpace();

        /// <summary>The space of that name, or null.</summary>
        IServerSpace GetSpace(string spaceName);

        FSharpOption<IServerSpace> TryGetSpace(string spaceName);

        Task<IServerSpace> AddSpaceAsync(SpaceCreateRequest serviceRequest, InitiatorContext initiatorContext);

        Task<IServerSpace> UpdateSpaceAsync(SpaceSaveConfigurationRequest configurationRequest);

        Task<IServerSpace> UpdateSpaceAsync(SpaceUpdateRepositoryRequest generalRequest);

        Task<IServerSpace> UpdateSpaceAsync(SpaceSaveGeneralRequest generalRequest);

        Task<IServerSpace> UpdateSpaceAsync(SpaceSaveLocationsRequest request);

        Task<IServerSpace> UpdateSpaceAsync(SpaceSaveAccessConfigRequest accessConfigRequest);

        Task DropSpaceAsync(IServerSpace space);
    }
}
