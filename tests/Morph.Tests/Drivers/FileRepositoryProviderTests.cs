using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.OAuth2;
using Morph.FSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RepositoryProviders;
using Xunit;

namespace Morph.Tests.Drivers;

// The local connector repository as the desktop drives it (DataConnectorRepositoryManager: CreateRepository, the
// write password checked and cached, AddConnector; the headless run's GetDataConnectorCollectionDirect).
public class FileRepositoryProviderTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "morph-filerepo-" + Guid.NewGuid().ToString("N"));

    public FileRepositoryProviderTests() => Directory.CreateDirectory(_folder);

    public void Dispose()
    {
        System.Data.SQLite.SQLiteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void A_connector_added_under_the_write_password_is_read_back_by_the_run_and_the_password_can_change()
    {
        var creator = new FileRepositoryProvider();
        creator.CreateRepository(_folder, "shared.repo", null, "write-pw");
        Assert.True(creator.IsWritePasswordRequired);
        Assert.False(creator.ValidateAndCachePassword("wrong", CancellationToken.None));
        Assert.True(creator.ValidateAndCachePassword("write-pw", CancellationToken.None));

        var connector = (TableauDataConnector)DataConnectorBase.Create(typeof(TableauDataConnector), Guid.NewGuid());
        connector.Name = "Sales db";
        creator.AddConnector(connector, CancellationToken.None);
        Assert.IsType<RepositoryProviderState.Success>(creator.State);

        creator.ChangeRepositoryPassword("write-pw", "new-pw", CancellationToken.None);
        Assert.False(creator.IsPasswordValidAsync("write-pw", CancellationToken.None).Result);

        var run = new FileRepositoryProvider(creator.RepositoryFilePath);
        var read = run.GetDataConnectorCollectionDirect(null, CancellationToken.None);
        Assert.Equal("Sales db", read.Single(c => c.Id == connector.Id).Name);
        Assert.True(run.IsPasswordValidAsync("new-pw", CancellationToken.None).Result);
    }

    // The connectors of a local repository keep their mutable states (an OAuth session token the connector saved:
    // OAuth2SessionTokenHelper) in the repository file, as the server repository's connectors keep them in the space:
    // the next load of the repository (another run) finds the token.
    [Fact]
    public async Task A_session_token_a_connector_saved_is_found_by_the_next_load_of_the_repository()
    {
        var creator = new FileRepositoryProvider();
        creator.CreateRepository(_folder, "states.repo", null, null);
        creator.ValidateAndCachePassword(null, CancellationToken.None);
        var connector = (TableauDataConnector)DataConnectorBase.Create(typeof(TableauDataConnector), Guid.NewGuid());
        connector.UseMutableState = true;
        creator.AddConnector(connector, CancellationToken.None);

        var first = new FileRepositoryProvider(creator.RepositoryFilePath).GetDataConnectorCollectionDirect(null, CancellationToken.None);
        await first.Single(c => c.Id == connector.Id).SaveOAuth2SessionStateAsync(new OAuth2SessionToken { AccessToken = "a1", RefreshToken = "r1" }, CancellationToken.None);
        var next = new FileRepositoryProvider(creator.RepositoryFilePath).GetDataConnectorCollectionDirect(null, CancellationToken.None);

        var state = await next.Single(c => c.Id == connector.Id).GetMutableStateAsync<OAuth2SessionState>(false, CancellationToken.None);
        Assert.Equal("a1", state?.SessionToken?.AccessToken);
    }

    // The shared memory of local runs, kept beside the connectors in the repository file (the desktop's
    // SetSharedMemory(new LocalSharedMemoryService(fileProvider.GetLocalMutableStateProvider()))).
    [Fact]
    public async Task A_value_remembered_in_the_local_shared_memory_is_recalled()
    {
        var provider = new FileRepositoryProvider();
        provider.CreateRepository(_folder, "memory.repo", null, null);
        var memory = new LocalSharedMemoryService(provider.GetLocalMutableStateProvider());

        await memory.Remember(FSharpOption<string>.None, "batch/last", Cell.NewNumber(42), Morph.CSContracts.MutableStateProvider.OverwriteBehavior.Overwrite, CancellationToken.None);

        Assert.Equal(Cell.NewNumber(42), await memory.Recall(FSharpOption<string>.None, "batch/last", true, CancellationToken.None));
    }

    // A desktop with no repository file hands its runs the state provider of an empty path (DataConnectorRepositoryManager
    // over RepositoryProviderFactory.Create("")): a connector offered it keeps its states detached and goes on working.
    [Fact]
    public async Task A_connector_offered_the_state_provider_of_no_repository_file_keeps_its_states()
    {
        var connector = DataConnectorBase.Create(typeof(TableauDataConnector), Guid.NewGuid());
        connector.UseMutableState = true;

        await connector.MergeMutableStateAsync(RepositoryProviderFactory.Create(string.Empty).GetMutableStateProvider(), CancellationToken.None);
        await connector.SetMutableStateAsync(new TableauServerMutableState(), CancellationToken.None);

        Assert.NotNull(await connector.GetMutableStateAsync<TableauServerMutableState>(false, CancellationToken.None));
    }
}
