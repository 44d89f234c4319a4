/*
 * Contract for listing drives asynchronously as DriveInfoItem entries; its single method takes
 * only a cancellation token, under the parameter name arg.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.DriveMapping;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IAgentFileSystemBase
    {
        Task<DriveInfoItem[]> GetDrivesAsync(CancellationToken arg);
    }
}
