using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Xunit;

namespace Morph.Tests.Server;

// A server module acts as the system: the factory builds its context from the evaluated system user
// (taken from the container) and names the module after its type.
public class InitiatorContextFactoryTests
{
    private sealed class Identities(UserId known, EvaluatedUserIdentity identity) : IEvaluatedUserIdentitiesService
    {
        public Task InitAsync() => Task.CompletedTask;
        public Task RebuildSystemUsersAsync() => Task.CompletedTask;
        public FSharpOption<EvaluatedUserIdentity> TryGet(UserId userId) =>
            userId.Equals(known) ? FSharpOption<EvaluatedUserIdentity>.Some(identity) : null;
    }

    private static InitiatorContextFactory Factory(UserId known, EvaluatedUserIdentity identity) =>
        new(new ServiceCollection().AddSingleton<IEvaluatedUserIdentitiesService>(new Identities(known, identity)).BuildServiceProvider(), null, null);

    [Fact]
    public void A_system_module_gets_the_system_user_context_named_after_its_type()
    {
        var system = new EvaluatedUserIdentity { claimsPrincipal = new ClaimsPrincipal() };
        var factory = Factory(UserId.FromString("usr_848caeaf106d4ab1b86694c85303690f"), system);

        var context = factory.ForSystemModule<Dictionary<string, int>>();

        var module = Assert.IsType<InitiatorSystemSubtype.SystemModule>(Assert.IsType<InitiatorType.System>(context.Initiator).e.Subtype);
        Assert.Equal("Dictionary`2", module.name);
        Assert.Same(InitiatorAuthentication.System, context.InitiatorAuthentication);
        Assert.Same(system.claimsPrincipal, context.ClaimsPrincipal);
        Assert.Null(context.UserSessionId);
    }

    [Fact]
    public void Without_the_system_user_no_system_context_is_made()
    {
        var factory = Factory(UserId.FromString("usr_cc778c90c65b4d5bbc83b84901751199"), new EvaluatedUserIdentity());

        var error = Assert.Throws<Exception>(() => factory.ForSystemModule<InitiatorContextFactoryTests>());
        Assert.Equal("system user has not been created", error.Message);
    }
}
