using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Xunit;

namespace Morph.Tests.Server;

// The OData endpoint change requests the web console sends compare field by field (the endpoint, its settings,
// then the version condition the stored endpoint must match).
public class ODataEndpointRequestTests
{
    static UpdateODataEndpointRequest Update(ODataEndpointId id, string path, DocumentVersionMatchCondition version) =>
        new(id, "Orders", path, "/data/orders.csv", Array.Empty<ODataColumn>(), CustomApiEndpointToggle.Enabled, version);

    [Fact]
    public void Update_requests_are_equal_only_with_the_same_fields_and_version_condition()
    {
        var id = ODataEndpointId.GenerateNew();
        var v1 = DocumentVersionMatchCondition.NewIfMatch(DocumentVersion.NewDocumentVersion("v1"));
        var a = Update(id, "orders", v1);
        var b = Update(id, "orders", DocumentVersionMatchCondition.NewIfMatch(DocumentVersion.NewDocumentVersion("v1")));

        Assert.Equal(a, b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.NotEqual(a, Update(id, "orders", DocumentVersionMatchCondition.NotSpecified));
        Assert.True(Update(id, "a", v1).CompareTo(Update(id, "b", v1)) < 0);
    }
}
