using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.CustomApiServer;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// DB Scope over custom api (some other features probably) server.
/// </summary>
public interface ICustomApiServerDbScope
    : IDisposable
{
    /// <summary>
    /// Exposes service for retrieving environment reference
    /// </summary>
    IEnvironmentsDataService EnvironmentsDataService { get; }
    /// <summary>
    /// Exposes repository for storage 
    /// </summary>
    IStorageVersionsRepository StorageVersionsRepository { get; }
    /// <summary>
    /// Exposes network metrics service.
    /// </summary>
    IEndpointMetricsDataService EndpointMetricsDataService { get; }

    /// <summary>
    /// Confirms all changes made within the scope
    /// </summary>
    void Commit();

    /// <summary>
    /// Asynchronously confirms all changes made within the scope
    /// </summary>
    Task CommitAsync();


    /// <summary>
    /// Cancels all changes made within the scope
    /// </summary>
    void Rollback();
}
