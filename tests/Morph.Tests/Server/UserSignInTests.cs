using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.BusinessLogic.Services.IdentityManagement;
using Morph.Server.FSLogic.Events;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.UserPermissions;
using Morph.Server.FSLogic.UserSignIn;
using Xunit;

namespace Morph.Tests.Server;

// A user of the internal identity provider signs in with the password it was given (proved against a
// one-time request token, never sent itself) and gets a session; a wrong password is refused and
// counted, and the lock threshold locks the account.
public class UserSignInTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("morph-signin-").FullName;
    private readonly Keys keys = new();
    private readonly FSCryptoUtil crypto = new();
    private readonly IdentityManagementDbContext db;
    private readonly RequestOneTimeTokenService tokens = new();
    private readonly UserSessionService sessions;
    private readonly UserSignInService signIn;

    // The server keeps these keys in its credential vault; here keys made for the test.
    private sealed class Keys : IDbSignatureKeyConfiguration
    {
        private readonly byte[] identities = RandomNumberGenerator.GetBytes(32);
        private readonly byte[] hashCrypt = RandomNumberGenerator.GetBytes(32);
        public byte[] GetUserIdentitiesSignatureKey() => this.identities;
        public byte[] GetGatewayLocalEntitiesSignatureKey() => throw new NotSupportedException();
        public byte[] GetInternalIdPHashCryptKey() => this.hashCrypt;
        public byte[] GetSpaceConfigSignatureKey() => throw new NotSupportedException();
        public Task InitAsync() => Task.CompletedTask;
        public Task SetSpacesConfiguration(SpacesConfiguration spacesConfiguration) => throw new NotSupportedException();
        public Task<SpacesConfiguration> GetSpacesConfiguration() => throw new NotSupportedException();
    }

    // The internal identity provider settings (enabled, lock after two wrong passwords).
    private sealed class Settings : ILockThresholdsProvider, IIntIdPEnabledStateProvider, IPasswordHistoryCheckParamsProvider
    {
        public int GetMaxPasswordsPerUser() => 3;
        public bool ShouldPasswordHistoryBeChecked() => true;
        public bool IsEnabled() => true;
        public int GenericUserLockThreshold() => 2;
        public bool IsGenericUserLockApplicable() => true;
        public int AdminLockThreshold() => 2;
        public bool IsAdminLockApplicable() => true;
    }

    public UserSignInTests()
    {
        db = new IdentityManagementDbContext(Path.Combine(folder, "identities.db"), keys, crypto, new SpaceRolePermissionsConfigurationReader());
        db.Init();
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var initiators = new InitiatorContextFactory(new ServiceCollection().BuildServiceProvider(), null, null);
        sessions = new UserSessionService(new EventBusPipe<UserSessionService>(bus), initiators, null);
        var registration = new IdPSignInRegistrationService(new Settings(), new EventBusPipe<IdPSignInRegistrationService>(bus), db);
        var provider = new IntIdPPwdAuthenticationProvider(db, crypto, keys, tokens, new Settings(), registration);
        signIn = new UserSignInService(new IUserSignInHandler[] { provider }, sessions, new DefaultEffectivePermissionsEvaluatorFactory(db), db, new EventBusPipe<UserSignInService>(bus));
    }

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }

    private static string HexSha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    // As setting a user's password stores it: the lower-case hash of the password, encrypted.
    private UserId CreateUser(string name, string password, UserPermissionConfiguration? permissions = null)
    {
        var userId = UserId.GenerateNew();
        using var scope = db.CreateScope();
        scope.UsersRepository.CreateUser(new CreateUserAccountDbRequest(userId,
            new UserAccountContent(UserName.FromString(name), null, null, null, UserAccountState.Active), name, permissions ?? UserPermissionConfiguration.Empty()));
        scope.UserIntIdentitiesRepository.SetUserIntIdentity(new SetUserIntIdentityDbRequest(userId,
            crypto.EncryptAes256StringSalted(HexSha256(password).ToLowerInvariant(), keys.GetInternalIdPHashCryptKey()),
            UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew()), DateTime.UtcNow));
        scope.Commit();
        return userId;
    }

    // As a client proves the password: the hash of (its password hash, the request token, its seed).
    private Task<UserSignInResult> SignIn(string name, string password, SignInScopes? scope = null)
    {
        var token = tokens.Generate(FSharpOption<string>.None).Value;
        var proof = HexSha256(HexSha256(password).ToLowerInvariant() + token + "seed-1");
        var context = new SignInContextBuilder(new RequestInitiatorTypeEvaluator(), new ClientDetailsEvaluator())
            .FromExternalSource(IPAddress.Loopback, scope ?? PredefinedSignInScope.GenericFeaturesAndAdmin);
        return signIn.SignInAsync(new IntIdPasswordSignInRequest(name, proof, token, "seed-1", false), context, CancellationToken.None);
    }

    private IntIdentityEntity Identity(UserId userId)
    {
        using var scope = db.CreateScope();
        return scope.UserIntIdentitiesRepository.GetUserIntIdentity(userId).Value;
    }

    [Fact]
    public async Task A_user_signs_in_by_its_password_and_a_wrong_password_is_refused()
    {
        var userId = CreateUser("Alice", "s3cret-pw");

        var signedIn = Assert.IsType<UserSignInResult.Success>(await SignIn("alice", "s3cret-pw"));
        var refused = Assert.IsType<UserSignInResult.Failed>(await SignIn("alice", "wrong-pw"));

        Assert.True(sessions.TryFindSessionByToken(signedIn.Item.Token, out var session));
        Assert.Equal(userId, session.UserIdentity.UserId);
        Assert.Equal("Wrong user name or password", refused.Item.UserVisibleReason);
        Assert.Equal(1, Identity(userId).BadLogonCount);
        Assert.IsType<UserSignInResult.Failed>(await SignIn("nobody", "s3cret-pw"));
    }

    [Fact]
    public async Task The_lock_threshold_locks_the_account_and_a_spent_token_is_refused()
    {
        var userId = CreateUser("Bob", "pw-bob");
        await SignIn("bob", "bad-1");
        await SignIn("bob", "bad-2");

        var locked = Assert.IsType<UserSignInResult.Failed>(await SignIn("bob", "pw-bob"));

        Assert.Equal("The user account is locked", locked.Item.UserVisibleReason);
        Assert.NotNull(Identity(userId).AccountLockoutTime);
        var token = tokens.Generate(FSharpOption<string>.None).Value;
        Assert.True(tokens.CheckAndRepay(token, FSharpOption<string>.None));
        Assert.False(tokens.CheckAndRepay(token, FSharpOption<string>.None));
    }

    // The session carries the user's permissions per space (those of the roles assigned to it there) within the
    // sign-in scope: an SFTP sign-in keeps the SFTP ones. The web administration the account is allowed reaches
    // a sign-in for the server administration only.
    [Fact]
    public async Task The_session_carries_the_roles_of_the_user_per_space_within_the_sign_in_scope()
    {
        var userId = CreateUser("Carol", "pw-carol", new UserPermissionConfiguration(new[] { ServerWideUserPermission.ServerAdminViaWeb }));
        using (var scope = db.CreateScope())
        {
            var sales = RoleScope.ForSpace("Sales");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, sales,
                new RoleContent("Readers", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.CatalogReadAssets, SpaceRolePermission.SftpServerList }))));
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(userId), sales, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }

        var web = Session(await SignIn("carol", "pw-carol"));
        var sftp = Session(await SignIn("carol", "pw-carol", PredefinedSignInScope.SftpFeature));

        var webSales = Assert.Single(Assert.IsType<EffectivePermissions.Success>(web.Permissions).Item2);
        Assert.Equal("sales", webSales.SpaceNameNormalized);
        Assert.Contains(SpaceRolePermission.CatalogReadAssets, webSales.EffectivePermissions);
        Assert.True(web.Permissions.EphemeralPermissions.IsServerWebAdmin);
        var sftpSales = Assert.Single(Assert.IsType<EffectivePermissions.Success>(sftp.Permissions).Item2);
        Assert.Equal(new[] { SpaceRolePermission.SftpServerList }, sftpSales.EffectivePermissions);
        Assert.False(sftp.Permissions.EphemeralPermissions.IsServerWebAdmin);
    }

    private UserSessionBase Session(UserSignInResult result)
    {
        Assert.True(sessions.TryFindSessionByToken(Assert.IsType<UserSignInResult.Success>(result).Item.Token, out var session));
        return session;
    }

    sealed class Catcher : IEventBusHandler
    {
        public Type[] KnownMessageTypes { get; } = { typeof(UserSessionClosedEvent) };
        public System.Collections.Concurrent.BlockingCollection<EventBase> Received { get; } = new();
        public void Post(EventBase message) => Received.Add(message);
    }

    // The collector passes a session that has timed out with the reason Expired: it is closed and its close announced.
    [Fact]
    public async Task A_timed_out_session_the_collector_passes_is_closed_and_announced()
    {
        CreateUser("Dave", "pw-dave");
        var live = Session(await SignIn("dave", "pw-dave"));
        var catcher = new Catcher();
        var bus = new EventBusService(new IEventBusHandler[] { catcher }, DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var initiators = new InitiatorContextFactory(new ServiceCollection().BuildServiceProvider(), null, null);
        var collector = new UserSessionService(new EventBusPipe<UserSessionService>(bus), initiators, null);
        var expired = new UserPersistableSession(live.Id, live.IssuedOn, DateTime.UtcNow.AddMinutes(-1), TimeSpan.FromHours(1), live.SigninIp,
            live.SessionTokenHash, live.UserIdentity, live.UserProtoContext, live.Permissions, null, live.SignInScope);
        collector.RestoreSession(expired);

        collector.CloseBySessionTokenHash(expired.SessionTokenHash, new InitiatorContext(null, null, null, null, null, null, null), UserSessionCloseReason.Expired);

        Assert.Equal(SessionState.Closed, expired.SessionState);
        Assert.True(catcher.Received.TryTake(out var closed, TimeSpan.FromSeconds(5)));
        Assert.Same(UserSessionCloseReason.Expired, Assert.IsType<UserSessionClosedEvent>(closed).Reason);
    }

    // Lowering the lock threshold of the internal identity provider caps the wrong password counts of the users it
    // applies to (the settings change event reaching its handler), so the next wrong password locks them.
    [Fact]
    public async Task A_lowered_lock_threshold_caps_the_wrong_password_counts()
    {
        var userId = CreateUser("Erin", "pw-erin");
        using (var scope = db.CreateScope())
        {
            scope.UserIntIdentitiesRepository.UpdateSigninCounters(new UpdateSigninCountersDbRequest(userId, null, 5, null, null));
            scope.Commit();
        }

        var log = DispatchProxy.Create<IServerLogger, Nothing>();
        var mailboxBus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var handler = new IdPCredentialsChangedEventHandler(db, new MailboxServiceGeneric<EventBase>(new EventBusPipe<MailboxServiceBase<EventBase>>(mailboxBus)), log, mailboxBus);
        var admin = new InitiatorContext(null, null, null,
            new RealUserIdentity(UserName.FromString("admin"), UserId.GenerateNew(), null, IdPType.IntIdPPwd, WellKnownIdPId.IntIdPId, null, null), null, null, null);
        new EventBusService(new IEventBusHandler[] { handler }, log, new EventIdSequenceGenerator()).EnqueueEvent(new IdPCredentialsChangedEvent(admin,
            WellKnownIdPId.IntIdPId, new IntIdPSettings { GenericUserLockThreshold = 10 }, new IntIdPSettings { GenericUserLockThreshold = 3 }));
        for (var i = 0; i < 50 && Identity(userId).BadLogonCount != 2; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal(2, Identity(userId).BadLogonCount);
    }

    // A new user as the identity management makes one (the account commands create it, the internal identity
    // commands set the password hash its client sends) signs in with that password; a name reserved for a service
    // user and a name with a restricted character are refused.
    [Fact]
    public async Task A_user_the_identity_management_creates_signs_in_with_the_password_set_for_it()
    {
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var query = new UsersQueryService(db, new ServiceUsersCollection());
        var accounts = new UserAccountCommandsHandler(new ServiceUsersCollection(), query, db, null, new EventBusPipe<UserAccountCommandsHandler>(bus));
        var passwords = new UserIntIdentityCommandsHandler(query, crypto, keys, new EventBusPipe<UserIntIdentityCommandsHandler>(bus), db, new Settings());
        var admin = new InitiatorContext(null, null, null,
            new RealUserIdentity(UserName.FromString("admin"), UserId.GenerateNew(), null, IdPType.IntIdPPwd, WellKnownIdPId.IntIdPId, null, null), null, null, null);
        Task<UserAccountEntity> Create(string name) => accounts.CreateUserAsync(admin,
            new CreateUserAccount(new UserAccountContent(UserName.FromString(name), null, null, null, UserAccountState.Active), null), CancellationToken.None);

        var frank = await Create("Frank");
        await passwords.SetUserIntIdentityAsync(admin, new SetUserIntIdentityRequest(frank.UserId, HexSha256("pw-frank")), CancellationToken.None);

        Assert.IsType<UserSignInResult.Success>(await SignIn("frank", "pw-frank"));
        await Assert.ThrowsAsync<WrongUserNameValue>(() => Create("System"));
        await Assert.ThrowsAsync<WrongUserNameValue>(() => Create("fr;ank"));
    }

    // The password history (three deep here): a password set again while it is in the user's history is refused, and
    // taken again once newer passwords have pushed it out.
    [Fact]
    public async Task A_password_in_the_users_history_is_refused_until_newer_ones_push_it_out()
    {
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var passwords = new UserIntIdentityCommandsHandler(new UsersQueryService(db, new ServiceUsersCollection()), crypto, keys,
            new EventBusPipe<UserIntIdentityCommandsHandler>(bus), db, new Settings());
        var admin = new InitiatorContext(null, null, null,
            new RealUserIdentity(UserName.FromString("admin"), UserId.GenerateNew(), null, IdPType.IntIdPPwd, WellKnownIdPId.IntIdPId, null, null), null, null, null);
        var userId = CreateUser("Gina", "pw-0");
        Task Set(string password) => passwords.SetUserIntIdentityAsync(admin, new SetUserIntIdentityRequest(userId, HexSha256(password)), CancellationToken.None);

        await Set("pw-1");
        await Set("pw-2");
        await Set("pw-3");
        await Assert.ThrowsAsync<PasswordAlreadyUsedException>(() => Set("pw-1"));
        await Set("pw-4");
        await Set("pw-1");

        Assert.IsType<UserSignInResult.Success>(await SignIn("gina", "pw-1"));
    }
}
