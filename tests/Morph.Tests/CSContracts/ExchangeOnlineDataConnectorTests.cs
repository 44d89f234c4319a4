using System;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.CSContracts;

// The Exchange Online connector's saved sign-in: what Save writes, Read gives back; a connector saved before
// authorization version 2 keeps its token but needs reauthorization, and Reset moves it to the shared app.
public class ExchangeOnlineDataConnectorTests
{
    [Fact]
    public void A_saved_sign_in_is_read_back_as_a_current_authorization()
    {
        var connector = (ExchangeOnlineDataConnector)DataConnectorBase.Create(typeof(ExchangeOnlineDataConnector), Guid.NewGuid());
        connector.MsalString = "{\"token\":\"t1\"}";
        connector.UserPrincipalName = "ann@example.org";
        var xml = connector.Save("mail");

        Assert.DoesNotContain("t1", xml.ToString());
        var read = new ExchangeOnlineDataConnector();
        read.Read(xml);
        Assert.Equal(("{\"token\":\"t1\"}", "ann@example.org"), (read.MsalString, read.UserPrincipalName));
        Assert.True(read.HasCurrentAuthorization);
    }

    [Fact]
    public void A_version_1_sign_in_needs_reauthorization_until_reset()
    {
        var saved = new ExchangeOnlineDataConnector { MsalString = "m" }.Save("mail");
        saved.Attribute("AuthorizationVersion").Remove();
        saved.Attribute("msal_app")?.Remove();
        var read = new ExchangeOnlineDataConnector();
        read.Read(saved);

        Assert.True(read.RequiresReauthorization);
        Assert.Equal(ExchangeOnlineDataConnector.LegacyDefaultClientId, read.ClientId);
        read.Reset();
        Assert.Equal((ExchangeOnlineDataConnector.SharedClientId, false, false), (read.ClientId, read.RequiresReauthorization, read.WasAuthorized));
    }
}
