/*
 * Loads a space by name asynchronously, as an F# option of IServerSpace.
 */
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Models
{
    public interface ISpaceConfigurationReader
    {
        Task<FSharpOption<IServerSpace>> ReadAsync(string spaceName);
    }
}
