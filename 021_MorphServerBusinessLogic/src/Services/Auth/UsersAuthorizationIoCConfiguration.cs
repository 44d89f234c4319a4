/*
 * Registers the authorization handlers and the core authorization services in the dependency
 * injection container, every one as a singleton. All handlers share the IAuthorizationHandler
 * interface, so each call adds another entry instead of replacing one; they cover tasks, spaces,
 * files, web pages, catalogs, issues, boards, querybooks, datasets, journals, SFTP, web spaces and
 * web tasks. The three core services sit between two groups of handlers, which is harmless because
 * nothing is resolved until the container is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Authorization;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

namespace Morph.Server.BusinessLogic.Services.Auth;

public static class UsersAuthorizationIoCConfiguration
{
    /// <summary>
    /// Returns the same collection for chaining; because AddSingleton always appends rather than
    /// trying to add, a second call would duplicate every handler entry.
    /// </summary>
    public static IServiceCollection AddUsersAuthorizationIoCConfiguration(this IServiceCollection services)
    {
        // This order is the order an IEnumerable<IAuthorizationHandler> resolution returns them
        // in, while a single IAuthorizationHandler resolution returns only the last registered,
        // OrphanWebTaskManagementAuthorizationHandler.
        services.AddSingleton<IAuthorizationHandler, SpecificTaskExecutionAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, SpaceSpecificTaskAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, SpaceTasksAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, SpaceTaskGroupsAuthorizationHandler>();
        // Feature handlers and their matching item handlers are separate registrations, so both of
        // each pair appear in the handler list.
        services.AddSingleton<IAuthorizationHandler, WebPagesAuthorizationFeatureHandler>();
        services.AddSingleton<IAuthorizationHandler, WebPagesAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, SpaceFilesAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, RemoteFilesAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, FilePickerInSpaceAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, FilePickerNoSpaceAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CustomApiServerAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CustomApiServerAuthorizationFeatureHandler>();
        services.AddSingleton<IAuthorizationHandler, SpaceAuthorizationHandler>();
        // As singletons, each handler is built once and shared across all requests, so any
        // dependency it takes is held for the container's lifetime.
        services.AddSingleton<IAuthorizationHandler, AdminPolicyServerAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, ElevateUserToWebAdminHandler>();
        services.AddSingleton<IAuthorizationHandler, UsersDirectoryAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, UserGroupsDirectoryAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CatalogItemAuthorizationFeatureHandler>();
        services.AddSingleton<IAuthorizationHandler, CatalogItemAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CatalogAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CatalogAuthorizationFeatureHandler>();
        services.AddSingleton<IAuthorizationHandler, IssuesAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, AdminIssuesAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, IssuesFeatureAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, BoardsAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, BoardsFeatureAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, QuerybookAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, QuerybooksFeatureAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, DatasetsAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, DatasetsFeatureAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, ComputationItemAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, JournalUserEntityViewAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, JournalAdminEntityViewAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, SftpServerAuthorizationHandler>();

        // Each of these three interfaces has one registration, so single resolution gets exactly
        // these implementations unless a later call adds another.
        services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        services.AddSingleton<IAuthorizationHandlerContextFactory, DefaultAuthorizationHandlerContextFactory>();
        services.AddSingleton<IAuthorizationHandlerProvider, DefaultAuthorizationHandlerProvider>();

        //Entities
        services.AddSingleton<IAuthorizationHandler, SpaceSharedConnectorsAuthorizationHandler>();
        // The handlers after the core services still join the same IAuthorizationHandler list,
        // appended after SftpServerAuthorizationHandler.
        services.AddSingleton<IAuthorizationHandler, SpaceWebConnectorsFeatureAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, SpaceWebConnectorsPermissionsAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebAutomationViewEnvironmentAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebSpacePreviewPublicUrlAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CreateWebSpaceAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebSpaceAclAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebSpaceManagementAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebSpaceAclItemAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebSpacePermittedDomainAuthorizationHandler>();
        // Orphan and non-orphan web task handlers are separate entries, so each is enumerated on
        // its own.
        services.AddSingleton<IAuthorizationHandler, ListAllWebTasksAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, ListAllOrphanWebTasksAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, CreateWebTaskAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, WebTaskManagementAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, OrphanWebTaskManagementAuthorizationHandler>();
        return services;
    }
}
