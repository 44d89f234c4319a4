/*
 * Registers the user sign-in, identity and permission-evaluation services in the dependency
 * injection container, all as singletons except the sign-in context builder. Two concrete classes,
 * IntIdPSettingsProvider and BruteForceSpaceProtectorManager, are registered once and then exposed
 * under several interfaces through factories, so each of those interfaces resolves to one shared
 * object. Seven sign-in handlers share the IUserSignInHandler interface and accumulate rather than
 * replace each other. The method only adds registrations, and nothing is resolved until the
 * container is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.UserPermissions;
using Morph.Server.FSLogic.UserSignIn;
using Morph.Server.FSLogic.UserSignIn.LegacySpacePasswordAuth;

namespace Morph.Server.BusinessLogic.Services.Auth;

public static class UsersAuthenticationIoCConfiguration
{
    /// <summary>
    /// Returns the same collection so calls can be chained; since plain AddSingleton always
    /// appends, calling it twice would add every registration again and double the handler lists.
    /// </summary>
    public static IServiceCollection AddUsersAuthenticationIoCConfiguration(this IServiceCollection services)
    {
        services.AddSingleton<IRequestOneTimeTokenService, RequestOneTimeTokenService>();
        services.AddSingleton<IAuthService, AuthService>();
        services.AddSingleton<Morph.Server.FSLogic.IdentityManagement.Interfaces.IIdPSignInRegistrationService, Morph.Server.FSLogic.IdentityManagement.Executors.IdPSignInRegistrationService>();
        // Registered by concrete type so the three factory registrations below can fetch this
        // exact singleton; without it GetRequiredService would throw at resolution.
        services.AddSingleton<IntIdPSettingsProvider>();
        services.AddSingleton<Morph.Server.FSLogic.IdentityManagement.Interfaces.IIntIdPEnabledStateProvider>(sp
            => sp.GetRequiredService<IntIdPSettingsProvider>());
        services.AddSingleton<Morph.Server.FSLogic.IdentityManagement.Interfaces.ILockThresholdsProvider>(sp
            => sp.GetRequiredService<IntIdPSettingsProvider>());
        services.AddSingleton<Morph.Server.FSLogic.IdentityManagement.Interfaces.IPasswordHistoryCheckParamsProvider>(sp
            => sp.GetRequiredService<IntIdPSettingsProvider>());
        
        // Transient, so each resolution builds a fresh builder, unlike the singletons around it.
        services.AddTransient<ISignInContextBuilder, Morph.Server.FSLogic.Services.SignInContextBuilder>();
        services.AddSingleton<IRequestInitiatorTypeEvaluator, RequestInitiatorTypeEvaluator>();
        services.AddSingleton<IClientDetailsEvaluator, ClientDetailsEvaluator>();
        services.AddSingleton<IUserSignInService, Morph.Server.FSLogic.UserSignIn.UserSignInService>();
        // Handlers are added, not replaced: resolving IEnumerable<IUserSignInHandler> yields all
        // seven in this order, while resolving a single IUserSignInHandler yields only the last
        // one registered.
        services.AddSingleton<IUserSignInHandler, IntIdPPwdAuthenticationProvider>();
        services.AddSingleton<IUserSignInHandler, LegacySpacePwdAuthenticationProvider>();
        services.AddSingleton<IUserSignInHandler, RescueAdminSignInAuthenticationProvider>();
        services.AddSingleton<IUserSignInHandler, WindowPrincipalAuthenticationProvider>();
        services.AddSingleton<IUserSignInHandler, EntraAuthenticationProvider>();
        services.AddSingleton<IUserSignInHandler, Morph.Server.BusinessLogic.Authentication.OpenIdAuthenticationProvider>();
        services.AddSingleton<IUserSignInHandler, SftpServerAuthenticationProvider>();
        services.AddSingleton<IAutoUserAccountCreator, AutoUserAccountCreator>();
        services.AddSingleton<IAutoUserLoginUpgradeToStrictLink, AutoUserLoginUpgradeToStrictLink>();
        services.AddSingleton<IBruteForceProtector, BruteForceProtector>();
        // Same pattern as IntIdPSettingsProvider: the provider and cleanuper interfaces below both
        // resolve to this one manager object.
        services.AddSingleton<BruteForceSpaceProtectorManager>();
        services.AddSingleton<IBruteForceSpaceProtectorProvider>(sp =>
            sp.GetRequiredService<BruteForceSpaceProtectorManager>());
        services.AddSingleton<IBruteForceSpaceProtectorCleanuper>(sp =>
            sp.GetRequiredService<BruteForceSpaceProtectorManager>());
        
        services.AddSingleton<Morph.Server.FSLogic.Interfaces.ISigninProvidersDiscoveryService, Morph.Server.FSLogic.UserSignIn.SigninProvidersDiscoveryService>();
        services.AddSingleton<IEffectiveUserPermissionsComposerFactory, DefaultEffectiveUserPermissionsComposerFactory>();
        services.AddSingleton<IEffectivePermissionsEvaluatorFactory, DefaultEffectivePermissionsEvaluatorFactory>();
        services.AddSingleton<IEffectivePermissionsReEvaluationService, EffectivePermissionsReEvaluationService>();
        services.AddSingleton<IInitiatorContextFactory, InitiatorContextFactory>();
        services.AddSingleton<IUserIdentityFactory, UserIdentityFactory>();
        services.AddSingleton<IEvaluatedUserIdentitiesService, EvaluatedUserIdentitiesService>();
        services.AddSingleton<IUserSessionsRecallService, UserSessionsRecallService>();

        // Its place at the end has no effect, because registration order matters only among
        // entries for the same interface, such as the sign-in handlers.
        services.AddSingleton<ISpaceRolePermissionsConfigurationReader, SpaceRolePermissionsConfigurationReader>();
        return services;

    }
}
