using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DbAccess.CustomApiServerDb;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.DataServiceRequests;
using Morph.Server.FSLogic.Models.Exceptions;
using Xunit;

namespace Morph.Tests.Server;

// The store of a space's API server on a SQLite file: its environment settings are stored and read back, a change
// made against a stale row version is refused, and the endpoint metrics are kept as one snapshot.
public class CustomApiServerStoreTests : IDisposable
{
    private readonly string spaceFolder = Directory.CreateTempSubdirectory("morph-api-").FullName;

    public void Dispose() => Directory.Delete(spaceFolder, true);

    [Fact]
    public void Environment_settings_are_stored_and_a_stale_change_is_refused()
    {
        var context = new CustomApiServerDbContext(spaceFolder, new SyncReadWriteLockFactory());
        context.Init();
        using (var scope = context.CreateScope())
        {
            Assert.Null(scope.EnvironmentsDataService.Get());
            scope.EnvironmentsDataService.Update(new UpdateEnvironmentDataRequest(XDocument.Parse("<Env><Port>1</Port></Env>"), DocumentVersionMatchCondition.NotSpecified));
            scope.EndpointMetricsDataService.SaveSnapshot(new EndpointMetricsXmlSnapshot(new Dictionary<string, XDocument> { ["ep-1"] = XDocument.Parse("<M>3</M>") }));
            scope.Commit();
        }
        using (var scope = context.CreateScope())
        {
            var stored = scope.EnvironmentsDataService.Get().Value;
            Assert.Equal("1", stored.ConfigurationXml.Root!.Element("Port")!.Value);
            Assert.Equal("3", scope.EndpointMetricsDataService.GetSnapshot().Metrics["ep-1"].Root!.Value);

            var changed = scope.EnvironmentsDataService.Update(new UpdateEnvironmentDataRequest(XDocument.Parse("<Env><Port>2</Port></Env>"),
                DocumentVersionMatchCondition.NewIfMatch(stored.RowVersion)));
            Assert.Throws<ApiPreconditionFailedException>(() => scope.EnvironmentsDataService.Update(
                new UpdateEnvironmentDataRequest(XDocument.Parse("<Env/>"), DocumentVersionMatchCondition.NewIfMatch(stored.RowVersion))));
            Assert.NotEqual(stored.RowVersion, changed.RowVersion);
        }
        using (var scope = context.CreateScope())
        {
            // The scope above was disposed without Commit: its change is gone.
            Assert.Equal("1", scope.EnvironmentsDataService.Get().Value.ConfigurationXml.Root!.Element("Port")!.Value);
        }
    }
}
