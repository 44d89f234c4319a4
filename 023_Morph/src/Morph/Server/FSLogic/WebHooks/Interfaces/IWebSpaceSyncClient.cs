/*
 * Declares the gateway calls that create, read and update a web space, upload or remove its logo,
 * and preview its public URL. Every member returns an F# Result with GatewayWebSyncError on the
 * error side. All but the preview return a GatewayWebSpace on success, and the preview yields the
 * URL as a string.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebSpaceSyncClient
    {
        Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> CreateWebSpaceAsync(CreateGatewayWebSpace syncCommand, CancellationToken cancellationToken);
        Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> GetWebSpaceAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken);
        Task<FSharpResult<string, GatewayWebSyncError>> PreviewPublicUrlAsync(PreviewWebSpacePublicUrl syncCommand, CancellationToken cancellationToken);
        Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> UpdateAsync(UpdateGatewayWebSpace syncCommand, CancellationToken cancellationToken);
        Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> UploadLogoAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, Stream stream, CancellationToken cancellationToken);
        Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> RemoveLogoAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken);
    }
}
