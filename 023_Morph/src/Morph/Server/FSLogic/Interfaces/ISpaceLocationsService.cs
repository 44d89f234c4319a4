using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// The locations of one space, on the drives of the computing agent that runs it.
    /// </summary>
    public interface ISpaceLocationsService
    {
        /// <summary>
        /// Every location the space has or could be given, for the locations screen.
        /// </summary>
        Task<List<ManageableLocationItem>> GetSpaceLocationItemsAsync(CancellationToken ct = default);

        /// <summary>
        /// The locations the space uses that can be reached now.
        /// </summary>
        Task<List<LocationPointer>> GetSpaceActiveLocationsAsync(CancellationToken ct = default);
    }

    /// <summary>
    /// The locations of the computer (its drives and mapped drives), with no space.
    /// </summary>
    public interface IComputerLocationsService
    {
        Task<List<LocationPointer>> GetComputerActiveLocationsAsync(CancellationToken ct = default);
    }
}
