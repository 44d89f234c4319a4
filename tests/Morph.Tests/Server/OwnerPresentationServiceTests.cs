using System;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.IdentityManagement;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The owner of a task, as the lists show it: the account of a stored owner reference, or Missing when no account
// has its id any more; no owner stays no owner.
public class OwnerPresentationServiceTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("morph-owners-").FullName;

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

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Owners_resolve_to_their_accounts_or_to_missing()
    {
        var db = new IdentityManagementDbContext(Path.Combine(folder, "identities.db"), new Keys(), new FSCryptoUtil(), new SpaceRolePermissionsConfigurationReader());
        db.Init();
        var ann = UserId.GenerateNew();
        using (var scope = db.CreateScope())
        {
            scope.UsersRepository.CreateUser(new CreateUserAccountDbRequest(ann,
                new UserAccountContent(UserName.FromString("Ann"), null, null, null, UserAccountState.Active), "Ann", UserPermissionConfiguration.Empty()));
            scope.Commit();
        }
        IOwnerPresentationService owners = new OwnerPresentationService(new UsersQueryService(db, new ServiceUsersCollection()));
        var annRef = FSharpOption<OwnerRef>.Some(OwnerRef.Create(ann, UserName.FromString("Ann"), null));
        var goneRef = FSharpOption<OwnerRef>.Some(OwnerRef.Create(UserId.GenerateNew(), UserName.FromString("Bob"), null));

        var lookup = owners.Resolve(new[] { annRef, goneRef, null });

        Assert.Equal(OwnerUserState.Active, lookup.View(annRef).Value.State);
        Assert.Equal(OwnerUserState.Missing, owners.ResolveOne(goneRef).Value.State);
        Assert.Null(owners.ResolveAssignment(null).View);
    }
}
