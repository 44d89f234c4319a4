using System;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// DB Scope over configuration storage, responsible for global Morph configuration
/// </summary>
public interface IConfigurationsDbScope
    : IDbScope, IDisposable
{
    /// <summary>
    /// Exposes repository for dynamic licensing
    /// </summary>
    IDynamicLicenseAssignmentsRepository DynamicLicenseAssignmentsRepository { get; }

    /// <summary>
    /// Repository to store filesystem versions
    /// </summary>
    IConfigurationsStorageVersionsRepository StorageVersionsRepository { get; }
    /// <summary>
    /// Webhook endpoint bindngs repository
    /// </summary>
    IWebhookEndpointBindingsRepository WebhookEndpointBindingsRepository { get; }
    /// <summary>
    /// Webspaces repository
    /// </summary>
    IWebSpacesRepository WebSpacesRepository { get; }
    /// <summary>
    /// Exposes repository for persisting Local and "External" (shared-storage) WebTasks
    /// </summary>
    IWebTasksRepository WebTasksRepository { get; }

    /// <summary>
    /// Exposes repository for advanced space licensing
    /// </summary>
    IDynamicAdvancedSpaceLicenseAssignmentsRepository DynamicAdvancedSpaceLicenseAssignmentsRepository { get; }
}
