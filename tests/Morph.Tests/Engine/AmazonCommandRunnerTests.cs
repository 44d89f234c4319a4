using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.Engine;

// The Amazon S3 command runner as the dispatch calls it. A run that gets past the bucket rules stops at the
// handler's session pool key (a connector id formatted with a hidden-string marker), so no request is tested.
public class AmazonCommandRunnerTests
{
    /// <summary>A command set to the connector's default bucket fails, before any request, when the connector names none.</summary>
    [Fact]
    public void Default_bucket_without_one_in_the_connector_is_refused()
    {
        var action = new AmazonCommandAction { CommandType = AmazonCommandType.ListFiles };
        var context = ConnectorRunnerTests.Place(action, action, new AmazonS3CompatibleDataConnector { AccessKeyId = "key", SecretAccessKey = "secret", ServiceUrl = "http://127.0.0.1:9/" });

        var error = Assert.Throws<AggregateException>(() => ActionCommandDispatcher.RunAmazonCommand(context, action));
        Assert.Contains("Default Bucket", Assert.IsType<InvalidOperationException>(error.InnerException).Message);
    }
}
