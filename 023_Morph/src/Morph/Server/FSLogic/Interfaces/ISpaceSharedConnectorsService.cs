/*
 * Declares management of a space's shared data connectors and of the repository behind them.
 * Connectors can be listed, created, updated and deleted; read and write passwords can be changed
 * or checked; and a repository can be created, used or swapped for another file. Most connector
 * operations return an F# result whose error case is an exception. Repository metadata, repository
 * creation, use and file change, and the read-password check return plain values or void instead.
 * The service is also freezable.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.FSLogic.Models;
using SharedConnectorsGetListResponse = Morph.DataDrivers.ExtendedMorphSdk.Model.SharedConnectorsGetListResponse;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpaceSharedConnectorsService : IFreezableService
{
    FSharpResult<RepositoryCachingDetails, System.Exception> GetRepositoryCachingDetails(IServerSpace serverSpace);

    FSharpResult<SharedConnectorsGetListResponse, Exception> GetList(IServerSpace serverSpace);

    /// <summary>
    /// Creating, updating and deleting connectors, and both password changes, take the initiator
    /// context; the reads do not.
    /// </summary>
    FSharpResult<SharedConnector, Exception> CreateConnector(
        IServerSpace serverSpace,
        SharedConnectorCreateRequest request,
        InitiatorContext initiator);

    FSharpResult<SharedConnector, Exception> UpdateConnector(
        IServerSpace serverSpace,
        SharedConnectorUpdateRequest request,
        InitiatorContext initiator);

    FSharpResult<Unit, Exception> DeleteConnector(
        IServerSpace serverSpace,
        SharedConnectorDeleteRequest request,
        InitiatorContext initiator);

    FSharpResult<Unit, Exception> ChangeWritePassword(
        IServerSpace serverSpace,
        SharedConnectorChangeWritePasswordRequest request,
        InitiatorContext initiator);

    FSharpResult<Unit, Exception> ChangeReadPassword(
        IServerSpace serverSpace,
        SharedConnectorChangeReadPasswordRequest request,
        InitiatorContext initiator);

    /// <summary>
    /// The boolean sits inside the result, so a password that does not match (Ok false) stays
    /// distinct from a check that failed (Error).
    /// </summary>
    FSharpResult<bool, Exception> IsWritePasswordValid(IServerSpace serverSpace, SharedConnectorValidateWritePasswordRequest request);

    /// <summary>
    /// Creating and using a repository take no space argument, only the request and the initiator.
    /// </summary>
    void CreateConnectorsRepository(CreateSharedRepositoryRequest request, InitiatorContext initiator);

    void UseConnectorsRepository(UseSharedRepositoryRequest request, InitiatorContext initiator);

    RepositoryMetadata GetSpaceRepositoryMetadata(IServerSpace serverSpace);

    FSharpResult<CachedDataConnectorCollection, Exception> GetDataConnectorsCollection(IServerSpace serverSpace);

    /// <summary>
    /// Works from a repository path rather than a space, and the password passed in may be absent.
    /// </summary>
    bool IsReadPasswordValid(string repositoryPath, FSharpOption<string> passedPassword);

    void ChangeRepositoryFile(IServerSpace serverSpace, SharedConnectorChangeRepositoryRequest request, InitiatorContext initiator);
}
