using Morph.Server.FSLogic.Models.WebHookGateway;
using Xunit;

namespace Morph.Tests.Server;

// The gateway key pair requests find a stored pair by its public key hash, case ignored.
public class GatewayKeyPairRequestTests
{
    [Fact]
    public void Key_pair_requests_match_the_public_key_hash_ignoring_case()
    {
        var stored = new GatewayKeyPairContainer("AB12CD", null);

        Assert.True(new ChangePrimaryKeyPairRequest("ab12cd").Matches(stored));
        Assert.True(new RemoveKeyPairRequest("Ab12Cd").Matches(stored));
        Assert.False(new RemoveKeyPairRequest("ff00").Matches(stored));
        Assert.Equal("ab12cd", new ChangePrimaryKeyPairRequest("ab12cd").KeyPairId);
    }
}
