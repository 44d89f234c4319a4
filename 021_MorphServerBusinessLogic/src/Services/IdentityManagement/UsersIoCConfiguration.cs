/*
 * Registers the identity-management services in the dependency-injection container, all as
 * singletons: the database context, command handlers, query services, the users and user-groups
 * directory services and the signature-key configuration. UsersDirectoryService gets its database
 * context and signature-key configuration from these registrations. A second block adds eight
 * event-bus handlers under the single IEventBusHandler interface.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.AggregatedQuery;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public static class UsersIoCConfiguration
    {
        /// <summary>
        /// With every service a singleton, one instance of each lives for the container's lifetime,
        /// so any state kept in their fields is shared across requests.
        /// </summary>
        public static IServiceCollection AddUsersIoCConfiguration(this IServiceCollection services)
        {
            services.AddSingleton<IIdentityManagementDbContext, IdentityManagementDbContext>();
            services.AddSingleton<IUserAccountCommandsHandler, UserAccountCommandsHandler>();
            services.AddSingleton<IUserLoginsCommandsHandler, UserLoginsCommandsHandler>();
            services.AddSingleton<IUserIntIdentityCommandsHandler, UserIntIdentityCommandsHandler>();
            services.AddSingleton<IUserAccountBatchOperationsCommandsHandler, UserAccountBatchOperationsCommandsHandler>();
            services.AddSingleton<IUserPermissionsCommandsHandler, UserPermissionsCommandsHandler>();
            services.AddSingleton<ICreateUserAccountWithLoginCommandHandler, CreateUserAccountWithLoginCommandHandler>();
            services.AddSingleton<IRolesCommandsHandler, RolesCommandsHandler>();
            services.AddSingleton<IRoleAssignmentCommandsHandler, RoleAssignmentCommandsHandler>();
            services.AddSingleton<IUserGroupCommandsHandler, UserGroupCommandsHandler>();
            services.AddSingleton<FSLogic.Interfaces.IExtLoginAndGroupsQueryService, ExtLoginAndGroupsQueryService>();
            services.AddSingleton<IUsersQueryService, UsersQueryService>();
            services.AddSingleton<IRolesQueryService, Morph.Server.FSLogic.IdentityManagement.RolesQueryService>();
            services.AddSingleton<IUserGroupsQueryService, UserGroupsQueryService>();
            services.AddSingleton<IAggregatedAssignedRolesQueryService, RoleAssignmentsQueryService>();
            services.AddSingleton<IServiceUsersCollection, ServiceUsersCollection>();
            services.AddSingleton<IDbSignatureKeyConfiguration, DbSignatureKeyConfiguration>();
            // Registration order does not matter for its dependencies, because the container
            // resolves them only when the instance is first requested.
            services.AddSingleton<IUsersDirectoryService, UsersDirectoryService>();
            services.AddSingleton<IUserGroupsDirectoryService, UserGroupsDirectoryService>();

            //Event handlers
            services.AddSingleton<IEventBusHandler, BusinessLogic.EventBusHandlers.AwaitableHandlers.UserManagementAwaitableHandler>();
            // Resolving IEnumerable<IEventBusHandler> yields all eight handlers in registration
            // order, while resolving a single IEventBusHandler returns only the last one
            // registered.
            services.AddSingleton<IEventBusHandler, BusinessLogic.EventBusHandlers.AwaitableHandlers.UserGroupManagementAwaitableHandler>();
            services.AddSingleton<IEventBusHandler, BusinessLogic.EventBusHandlers.AwaitableHandlers.RoleManagementAwaitableHandler>();
            services.AddSingleton<IEventBusHandler, BusinessLogic.EventBusHandlers.AwaitableHandlers.RoleAssignmentAwaitableHandler>();
            services.AddSingleton<IEventBusHandler, UsersSessionsСlosersHub>();
            services.AddSingleton<IEventBusHandler, UserAclAutoAssigner>();
            services.AddSingleton<IEventBusHandler, UsersPermissionsWatcherHub>();
            services.AddSingleton<IEventBusHandler, UserIdentitiesNotificationHandler>();

            // Returning the collection lets this extension be chained with other registrations at
            // startup.
            return services;
        }
    }
}
