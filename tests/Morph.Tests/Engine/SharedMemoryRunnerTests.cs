using System;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The shared memory runner as the dispatch calls it, on the local shared memory of a desktop run (the mutable
// states kept in a connector repository file the test writes).
public class SharedMemoryRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-sharedmemory").FullName;

    public void Dispose()
    {
        System.Data.SQLite.SQLiteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private static Field[] Run(SharedMemoryAction action, ISharedMemoryShim memory)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }) };
        var config = new RunSessionConfig(new DataConnectorCollection(), null, EngineClient.NewDesktop(new RunEnv(memory)), null, null, null);
        var context = new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test");
        return SharedMemoryColumns.RunSharedMemoryActionAsync(context, action).GetAwaiter().GetResult().Fields;
    }

    private static SharedMemoryAction Remember(string value, SharedMemoryRememberKeyExistsOption option)
    {
        var action = new SharedMemoryAction();
        action.CommandRemember.Key = new TypifiedText("counter", TypifiedTextType.Text);
        action.CommandRemember.Value = new TypifiedText(value, TypifiedTextType.Text);
        action.CommandRemember.KeyExistsOption = option;
        return action;
    }

    [Fact]
    public void Remember_updates_the_value_of_a_key_refuses_it_when_told_to_fail_and_keeps_it_when_told_to_do_nothing()
    {
        var repository = new DataConnectorRepository();
        repository.Create(Path.Combine(_folder, "repo.sqlite"), "read-pw", "write-pw");
        var memory = new LocalSharedMemoryService(LocalMutableStateProvider.ForSqliteRepository(repository, repository.CreateMutableStateEncryption()));
        var recall = new SharedMemoryAction { CommandType = SharedMemoryCommandType.Recall };
        recall.CommandRecall.Key = new TypifiedText("counter", TypifiedTextType.Text);
        recall.CommandRecall.AppendColumn = true;

        Run(Remember("one", SharedMemoryRememberKeyExistsOption.UpdateValue), memory);
        Run(Remember("two", SharedMemoryRememberKeyExistsOption.UpdateValue), memory);

        Assert.Equal(Cell.NewText("two"), Run(recall, memory)[1][0]);
        Assert.Throws<KeyAlreadyExistsException>(() => Run(Remember("three", SharedMemoryRememberKeyExistsOption.Fail), memory));
        Run(Remember("four", SharedMemoryRememberKeyExistsOption.DoNothing), memory);
        Assert.Equal(Cell.NewText("two"), Run(recall, memory)[1][0]);
    }

    [Fact]
    public void Increment_creates_a_missing_key_and_adds_to_it_on_the_next_run()
    {
        var repository = new DataConnectorRepository();
        repository.Create(Path.Combine(_folder, "repo.sqlite"), "read-pw", "write-pw");
        var memory = new LocalSharedMemoryService(LocalMutableStateProvider.ForSqliteRepository(repository, repository.CreateMutableStateEncryption()));
        var increment = new SharedMemoryAction { CommandType = SharedMemoryCommandType.Increment };
        increment.CommandIncrement.Key = new TypifiedText("visits", TypifiedTextType.Text);
        increment.CommandIncrement.Value = new TypifiedText("5", TypifiedTextType.Text);
        increment.CommandIncrement.KeyNotExistsOption = SharedMemoryIncrementKeyNotExistsOption.Create;
        var recall = new SharedMemoryAction { CommandType = SharedMemoryCommandType.Recall };
        recall.CommandRecall.Key = new TypifiedText("visits", TypifiedTextType.Text);
        recall.CommandRecall.AppendColumn = true;

        Run(increment, memory);
        Run(increment, memory);

        Assert.Equal(Cell.NewNumber(10m), Run(recall, memory)[1][0]);
    }
}
