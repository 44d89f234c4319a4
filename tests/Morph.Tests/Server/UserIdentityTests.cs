using System;
using System.Security.Principal;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Xunit;

namespace Morph.Tests.Server;

// The session identities as the web host reads them (the request user): name and provider kind.
public class UserIdentityTests
{
    [Fact]
    public void Anonymous_identity_is_a_request_identity_named_by_its_user_name()
    {
        IIdentity identity = new AnonymousUserIdentity(UserName.FromString("Guest"), "Guest user", UserId.FromString("anon-1"), Array.Empty<UserGroupId>());

        Assert.Equal("Guest", identity.Name);
        Assert.Equal(IdPType.Anonymous.ToString(), identity.AuthenticationType);
        Assert.True(identity.IsAuthenticated);
    }
}
