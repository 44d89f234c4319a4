using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Xunit;

namespace Morph.Tests.Server;

public class IdPProvidersManagerTests
{
    public class Pipe : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => null;
    }

    private sealed class Credentials : IIdPCredentialsManager
    {
        public readonly Dictionary<IdPId, IIdPCredentials> Stored = new();
        public IIdPCredentials[] GetAllCredentials() => Stored.Values.ToArray();
        public IIdPCredentials GetCredentials(IdPId id) => Stored[id];
        public void UpsertCredentials(IIdPCredentials credentials) => Stored[credentials.IdPId] = credentials;
        public void RemoveCredentials(IdPId idPId) => Stored.Remove(idPId);
    }

    // The internal provider keeps its built-in name on update; it can be neither added twice nor removed.
    [Fact]
    public void InternalProviderKeepsItsNameOnUpdateAndStays()
    {
        var store = new Credentials();
        store.UpsertCredentials(new IntIdPSettings());
        var manager = new IdPIntegrationProvidersManager(
            new IdPProvidersFactory(new ServiceCollection().BuildServiceProvider()), store,
            Array.Empty<IIdPIntegration>(), DispatchProxy.Create<IEventBusPipe<IdPIntegrationProvidersManager>, Pipe>());
        manager.Initialize();
        var initiator = new InitiatorContext(null, null, null, null, null, null, null);

        var updated = manager.UpdateProvider(initiator, new IntIdPSettings { PasswordHistoryCheckDepth = 3 });

        Assert.Equal(WellKnownIdPName.IntIdP, updated.IdPIdDefinition.DisplayName);
        Assert.Equal(3, manager.GetFor<IntIdP>(WellKnownIdPId.IntIdPId).Credentials.PasswordHistoryCheckDepth);
        Assert.Throws<IdPIdConflictException>(() => manager.AddProvider(new IntIdPSettings()));
        Assert.Throws<IdPCannotBeDeletedException>(() => manager.RemoveProvider(initiator, WellKnownIdPId.IntIdPId));
    }
}
