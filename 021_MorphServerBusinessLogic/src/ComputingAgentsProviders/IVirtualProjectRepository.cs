using Morph.CSContracts;
using System;
using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// Keeps uploaded projects in memory under a new id until they are taken once.
    /// </summary>
    public interface IVirtualProjectRepository
    {
        Guid Upload(Stream projectStream);

        /// <summary>
        /// Hands out the project and forgets it, so each upload is taken at most once.
        /// </summary>
        bool TryGetAndForget(Guid projectId, out Project project);
    }
}
