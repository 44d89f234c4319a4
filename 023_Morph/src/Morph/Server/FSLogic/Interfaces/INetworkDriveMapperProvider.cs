/*
 * Declares how network drives are mapped to UNC resources, unmapped, and listed as they stand now.
 * Map and unmap return an F# result that holds Unit on success or a string message on error.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DriveMapping;
using NetworkDriveAuthentication = Morph.Server.FSLogic.Models.ServerSettings.NetworkDriveAuthentication;

namespace Morph.Server.FSLogic.Interfaces;

public interface INetworkDriveMapperProvider
{
    /// <summary>
    /// authentication is the server-settings type aliased in the usings, so pass that type here.
    /// </summary>
    Task<FSharpResult<Unit, string>> MapDriveAsync(string drive, string resourceUnc, NetworkDriveAuthentication authentication, CancellationToken cancellationToken);

    Task<FSharpResult<Unit, string>> UnmapDriveAsync(string drive, CancellationToken cancellationToken);

    /// <summary>
    /// The network drives the system has mapped now: drive letter and UNC.
    /// </summary>
    Task<List<SystemMappedNetworkDrive>> QueryMappedDisksAsync(CancellationToken cancellationToken);
}
