using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.FSLogic.Services;
using Morph.Server.BusinessLogic.Services.IdentityManagement;
using Morph.CSContracts;
using Xunit;

namespace Morph.Tests.Server;

// The identities store on a SQLite file: accounts, logins, groups linked from an identity provider,
// roles and their assignments are written, signed and read back through a fresh data context; a row
// changed outside the repositories reads as illegal.
public class IdentitiesDbTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("morph-identities-").FullName;
    private readonly string dbFile;
    private readonly Keys keys = new Keys();

    // The server keeps its signature keys in the Windows-protected credential vault; here the
    // identities key alone, made for the test.
    private sealed class Keys : IDbSignatureKeyConfiguration
    {
        private readonly byte[] identities = RandomNumberGenerator.GetBytes(32);
        public byte[] GetUserIdentitiesSignatureKey() => this.identities;
        public byte[] GetGatewayLocalEntitiesSignatureKey() => throw new NotSupportedException();
        public byte[] GetInternalIdPHashCryptKey() => throw new NotSupportedException();
        public byte[] GetSpaceConfigSignatureKey() => throw new NotSupportedException();
        public Task InitAsync() => Task.CompletedTask;
        public Task SetSpacesConfiguration(SpacesConfiguration spacesConfiguration) => throw new NotSupportedException();
        public Task<SpacesConfiguration> GetSpacesConfiguration() => throw new NotSupportedException();
    }

    public IdentitiesDbTests()
    {
        this.dbFile = Path.Combine(this.folder, "identities.sqlite");
        IdentitiesDbSchema.Create(this.dbFile);
    }

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        Directory.Delete(this.folder, true);
    }

    private UserGroupsRepository Repository(out ISqlDataContext context)
    {
        context = (ISqlDataContext)new IdentitiesDataContextResolver(this.dbFile).GetDataContext();
        return new UserGroupsRepository(new SyncReadWriteLock(), this.keys, context);
    }

    private UserGroupId AddGroup()
    {
        var admin = UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew());
        var request = new AddExtUserGroupDbRequest(UserGroupId.GenerateNew(), "Sales Team", IdPId.FromString("idp_azure"),
            StrictIdPObjectId.FromString("3f2a-sales"), FSharpOption<string>.Some("sales@example.org"), admin,
            new UserGroupContent(FSharpOption<string>.Some("EMEA")), "sales team");
        this.Repository(out var context).AddExtUserGroup(request);
        context.SubmitPendingChanges();
        return request.UserGroupId;
    }

    [Fact]
    public void A_linked_group_is_stored_signed_and_read_back()
    {
        var id = this.AddGroup();

        var repository = this.Repository(out _);
        var group = repository.GetById(id).Value;
        Assert.Equal("Sales Team", group.DisplayName);
        Assert.Equal("EMEA", group.Notes.Value);
        Assert.True(group.State.IsVerified);
        Assert.Equal("admin", group.LinkedBy.Value.Item1.AsString());
        Assert.Equal(id, repository.GetByObjectId(IdPId.FromString("idp_azure"), StrictIdPObjectId.FromString("3f2a-sales")).Value.UserGroupId);
        Assert.Equal(1, repository.GetMetrics().TotalCount);
    }

    // The server keeps no membership table: at sign-in the provider names the user (by object id)
    // and the groups the user is in (by group object id); the server finds the account through the
    // user's login at that provider and the groups through their links.
    [Fact]
    public void A_user_with_a_login_and_a_linked_group_are_found_at_sign_in_and_hold_the_group_role()
    {
        var context = (ISqlDataContext)new IdentitiesDataContextResolver(this.dbFile).GetDataContext();
        var users = new UserAccountsRepository(new SyncReadWriteLock(), this.keys, context);
        var logins = new UserLoginsRepository(new SyncReadWriteLock(), this.keys, context);
        var userId = UserId.GenerateNew();
        var content = new UserAccountContent(UserName.FromString("Alice"), FSharpOption<string>.Some("Alice Smith"),
            FSharpOption<string>.Some("alice@example.org"), null, UserAccountState.Active);
        var admin = UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew());
        users.CreateUser(new CreateUserAccountDbRequest(userId, content, "alice smith", UserPermissionConfiguration.Empty()));
        logins.AddUserLogin(new AddUserLoginDbRequest(IdPId.FromString("idp_azure"), userId, UserLoginId.GenerateNew(),
            FSharpOption<StrictIdPObjectId>.Some(StrictIdPObjectId.FromString("9c1e-alice")), null, null, "alice@example.org", admin));
        context.SubmitPendingChanges();
        var groupId = this.AddGroup();

        // Sign-in: the provider reports user 9c1e-alice, member of groups 3f2a-sales and 77b0-other.
        var freshContext = new IdentitiesDataContextResolver(this.dbFile).GetDataContext();
        var login = Assert.Single(new UserLoginsRepository(new SyncReadWriteLock(), this.keys, freshContext).QueryUserLogins(
            new QueryUserLoginsDbRequest(IdPId.FromString("idp_azure"), FSharpOption<StrictIdPObjectId>.Some(StrictIdPObjectId.FromString("9c1e-alice")), null)));
        Assert.True(login.State.IsVerified);
        var user = new UserAccountsRepository(new SyncReadWriteLock(), this.keys, freshContext).GetById(login.UserId).Value;
        Assert.Equal("Alice Smith", user.FullName.Value);
        Assert.True(user.State.IsVerified);
        var groups = this.Repository(out _).GetByObjectIds(IdPId.FromString("idp_azure"),
            new[] { StrictIdPObjectId.FromString("3f2a-sales"), StrictIdPObjectId.FromString("77b0-other") });
        Assert.Equal(groupId, Assert.Single(groups).UserGroupId);

        // A role assigned to the group in a space reaches the user through the groups found at sign-in.
        var space = RoleScope.ForSpace("Sales");
        var role = new RolesRepository(new SyncReadWriteLock(), this.keys, context, new SpaceRolePermissionsConfigurationReader()).AddRole(new AddRoleDbCommand(
            RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space, new RoleContent("Analysts", null, SpaceRolePermissionsConfiguration.None())));
        new RoleAssignmentsRepository(new SyncReadWriteLock(), this.keys, context).Set(
            new SetRoleAssignmentsDbCommand(RoleIdentity.NewGroup(groupId), space, new[] { role.RoleId }, DateTime.UtcNow));
        context.SubmitPendingChanges();
        var assigned = new RoleAssignmentsRepository(new SyncReadWriteLock(), this.keys, new IdentitiesDataContextResolver(this.dbFile).GetDataContext())
            .GetUserRolesAndGroupRolesGrouped(FSharpOption<UserId>.Some(user.UserId), groups.Select(x => x.UserGroupId));
        var item = Assert.Single(assigned.Items);
        Assert.Equal(space, item.Scope);
        Assert.Equal(role.RoleId, Assert.Single(item.RoleAssignments).RoleId);
        Assert.True(item.RoleAssignments[0].State.IsVerified);
    }

    [Fact]
    public void A_second_account_with_the_same_user_name_is_refused()
    {
        var context = (ISqlDataContext)new IdentitiesDataContextResolver(this.dbFile).GetDataContext();
        var users = new UserAccountsRepository(new SyncReadWriteLock(), this.keys, context);
        var content = new UserAccountContent(UserName.FromString("Alice"), null, null, null, UserAccountState.Active);
        users.CreateUser(new CreateUserAccountDbRequest(UserId.GenerateNew(), content, "alice", UserPermissionConfiguration.Empty()));
        context.SubmitPendingChanges();

        var again = new UserAccountContent(UserName.FromString("ALICE"), null, null, null, UserAccountState.Active);
        users.CreateUser(new CreateUserAccountDbRequest(UserId.GenerateNew(), again, "alice", UserPermissionConfiguration.Empty()));
        Assert.ThrowsAny<SQLiteException>(() => context.SubmitPendingChanges());
    }

    [Fact]
    public void A_group_renamed_outside_the_repository_reads_as_illegal()
    {
        var id = this.AddGroup();
        using (var connection = new SQLiteConnection("Data Source=" + this.dbFile))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE UserGroups SET DisplayName = 'Admins'";
            command.ExecuteNonQuery();
        }

        Assert.True(this.Repository(out _).GetById(id).Value.State.IsIllegal);
    }

    [Fact]
    public void An_account_given_permissions_outside_the_repository_reads_as_illegal_and_is_not_updated()
    {
        var context = (ISqlDataContext)new IdentitiesDataContextResolver(this.dbFile).GetDataContext();
        var userId = UserId.GenerateNew();
        var content = new UserAccountContent(UserName.FromString("bob"), null, null, null, UserAccountState.Active);
        new UserAccountsRepository(new SyncReadWriteLock(), this.keys, context)
            .CreateUser(new CreateUserAccountDbRequest(userId, content, "bob", UserPermissionConfiguration.Empty()));
        context.SubmitPendingChanges();
        using (var connection = new SQLiteConnection("Data Source=" + this.dbFile))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE UserAccounts SET PermissionsXml = '<Permissions><Permission>AdminViaWeb</Permission></Permissions>'";
            command.ExecuteNonQuery();
        }

        var users = new UserAccountsRepository(new SyncReadWriteLock(), this.keys, new IdentitiesDataContextResolver(this.dbFile).GetDataContext());
        var user = users.GetById(userId).Value;
        Assert.True(user.State.IsIllegal);
        Assert.True(user.UserPermissionConfiguration.ServerAdminViaWeb);
        Assert.ThrowsAny<Exception>(() => users.UpdateUser(new UpdateUserAccountDbRequest(userId, content, "bob")));
    }

    [Fact]
    public void A_role_keeps_its_space_permissions_when_read_back()
    {
        var context = (ISqlDataContext)new IdentitiesDataContextResolver(this.dbFile).GetDataContext();
        var reader = new SpaceRolePermissionsConfigurationReader();
        var space = RoleScope.ForSpace("Sales");
        var permissions = new[] { SpaceRolePermission.CatalogReadAssets, SpaceRolePermission.FilesDownload, SpaceRolePermission.SftpServerList };
        var role = new RolesRepository(new SyncReadWriteLock(), this.keys, context, reader).AddRole(new AddRoleDbCommand(
            RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space,
            new RoleContent("Readers", null, new SpaceRolePermissionsConfiguration(permissions))));
        context.SubmitPendingChanges();

        var stored = new RolesRepository(new SyncReadWriteLock(), this.keys, new IdentitiesDataContextResolver(this.dbFile).GetDataContext(), reader)
            .GetById(space, role.RoleId).Value;
        Assert.Equal(permissions, stored.PermissionsConfiguration.Permissions);
        Assert.True(stored.State.IsSignatureValid());
    }

    // The groups dashboard pages through the native SQL of the groups query service: ordered by name without regard
    // to case, a page of two tells whether more follow, and a search term keeps the groups whose look-up holds it.
    [Fact]
    public async Task The_groups_dashboard_pages_by_name_and_finds_by_search_term()
    {
        var db = new IdentityManagementDbContext(this.dbFile, this.keys, new FSCryptoUtil(), new SpaceRolePermissionsConfigurationReader());
        var admin = UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew());
        foreach (var name in new[] { "Beta", "alpha", "Gamma", "delta" })
        {
            using var scope = db.CreateScope();
            scope.UserGroupsRepository.AddExtUserGroup(new AddExtUserGroupDbRequest(UserGroupId.GenerateNew(), name, IdPId.FromString("idp_azure"),
                StrictIdPObjectId.FromString("obj-" + name), null, admin, new UserGroupContent(null), name.ToLowerInvariant()));
            scope.Commit();
        }
        var service = new UserGroupsQueryService(db, this.keys);
        async Task<string> Page(string search, SortOrder order, int skip) =>
            await service.QueryUsersGroupsAsync(search == null ? null : FSharpOption<string>.Some(search),
                new OrderedSkipTakePaging<UserGroupsDashboardOrderBy>(UserGroupsDashboardOrderBy.GroupName, order, skip, 2), CancellationToken.None)
                is var page ? string.Join(",", page.items.Select(x => x.DisplayName)) + (page.hasMore ? " +" : "") : null;

        Assert.Equal("alpha,Beta +", await Page(null, SortOrder.Ascending, 0));
        Assert.Equal("delta,Gamma", await Page(null, SortOrder.Ascending, 2));
        Assert.Equal("Gamma,delta +", await Page(null, SortOrder.Descending, 0));
        Assert.Equal("Gamma", await Page("gam", SortOrder.Ascending, 0));
    }
}
