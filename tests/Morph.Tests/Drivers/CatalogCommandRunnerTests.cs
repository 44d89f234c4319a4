using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Xunit;

namespace Morph.Tests.Drivers;

public class CatalogCommandRunnerTests
{
    /// <summary>Answers Delete item and records what it was asked; the catalog calls the test does not make are not needed.</summary>
    private sealed class Catalog : ICatalogServiceShim
    {
        public List<string> Calls { get; } = new();

        public Task<RetrievalResult> DeleteItem(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, bool failIfNotExists, CancellationToken token)
        {
            Calls.Add($"{spaceName?.Value ?? "<run space>"}|{targetAssetPath}|{failIfNotExists}");
            return Task.FromResult(RetrievalResult.NewDataset(Array.Empty<Field>(), new[] { "deleted" }));
        }

        public Task<RetrievalResult> RetrieveUrlItem(FSharpOption<string> s, string p, KeyValuePair<string, string>[] a, FSharpFunc<string, Unit> n, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> RetrieveFileItem(FSharpOption<string> s, string p, FSharpOption<string> o, KeyValuePair<string, string>[] a, FSharpFunc<string, Unit> n, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> RetrieveDatasetItem(FSharpOption<string> s, string p, FSharpOption<string> o, KeyValuePair<string, string>[] a, FSharpOption<Dataset> d, FSharpOption<InitiatorContextDescriptor> i, FSharpFunc<string, Unit> n, CancellationToken t) => throw new NotSupportedException();
        public Task<ResolveAssetResult> ResolveAsset(FSharpOption<string> s, AssetResolveQuery q, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> ListItems(FSharpOption<string> s, MaterializedAssetDesignator d, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> ListDirectories(FSharpOption<string> s, MaterializedAssetDesignator d, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> AddOrUpdateFields(FSharpOption<string> s, MaterializedAssetDesignator d, string n, FSharpOption<string> c1, FSharpOption<string> c2, bool x, Dataset f, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> UpdateDescriptions(FSharpOption<string> s, MaterializedAssetDesignator d, FSharpOption<string> a, FSharpOption<string> b, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> ListFields(FSharpOption<string> s, MaterializedAssetDesignator d, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> DeleteFields(FSharpOption<string> s, MaterializedAssetDesignator d, FSharpOption<string[]> f, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> MoveItem(FSharpOption<string> s, MaterializedAssetDesignator a, MaterializedAssetDesignator b, OverwriteBehavior o, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> RenameItem(FSharpOption<string> s, MaterializedAssetDesignator a, string n, OverwriteBehavior o, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> CreateDirectory(FSharpOption<string> s, MaterializedAssetDesignator a, string n, bool f, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> DeleteDirectory(FSharpOption<string> s, MaterializedAssetDesignator a, bool f, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> MoveDirectory(FSharpOption<string> s, MaterializedAssetDesignator a, MaterializedAssetDesignator b, bool f, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> RenameDirectory(FSharpOption<string> s, MaterializedAssetDesignator a, string n, bool f, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> SetMetricValue(FSharpOption<string> s, MaterializedAssetDesignator a, Cell v, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> GetMetricValue(FSharpOption<string> s, MaterializedAssetDesignator a, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> IncrementMetric(FSharpOption<string> s, MaterializedAssetDesignator a, Cell v, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> SetStateValue(FSharpOption<string> s, MaterializedAssetDesignator a, Cell v, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> GetStateValue(FSharpOption<string> s, MaterializedAssetDesignator a, CancellationToken t) => throw new NotSupportedException();
    }

    /// <summary>
    /// A Delete item step of a server run goes to the run's catalog service, in the run's own space, with the
    /// item path and the fail-if-missing flag it was given, and ends with the service's warnings.
    /// </summary>
    [Fact]
    public async Task A_delete_item_command_is_sent_to_the_catalog_service_of_the_server_run()
    {
        var catalog = new Catalog();
        var env = new ServerRunEnv(catalog, null, null, null, "sales", new ServerRunEnvPermissions(false), Guid.NewGuid(), FSharpOption<string>.None,
            new InvocatorDetails("ann", "u-1", InitiatorContextDescriptor.FromComputationId("c-1")));
        var config = new RunSessionConfig(null, null, EngineClient.NewServer(env), null, null, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var context = new EvaluationContext(new Model(new Project().StartModule), config, CancellationToken.None, null, "test");
        var action = new CatalogCommandAction { CommandType = CatalogCommandActionType.DeleteItem };
        action.CommandDeleteItem.ItemPath.Path = "reports/q1";
        action.CommandDeleteItem.FailIfNotExists = true;

        var result = await CatalogCommandRunner.RunCatalogCommandAsync(context, action);

        Assert.Equal(new[] { $"sales|{MaterializedAssetDesignator.NewPath("reports/q1")}|True" }, catalog.Calls);
        Assert.Equal(new[] { "deleted" }, result.Warnings);
    }
}
