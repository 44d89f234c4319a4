using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The shared memory action run through the engine's dispatch on a desktop run, against a memory that records what
// the runner asks of it.
public class SharedMemoryRunnerTests
{
    private sealed class RecordingMemory : ISharedMemoryShim
    {
        public readonly List<OverwriteBehavior> Remembered = new();

        public Task<Cell> Remember(FSharpOption<string> spaceName, string key, Cell value, OverwriteBehavior overwriteBehavior, CancellationToken token)
        {
            Remembered.Add(overwriteBehavior);
            return Task.FromResult(value);
        }

        public Task<Cell> Remember(FSharpOption<string> spaceName, ShareMemoryRememberRequest request, CancellationToken token) => throw new NotSupportedException();
        public Task<Cell> Recall(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token) => throw new NotSupportedException();
        public Task<long> Forget(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token) => throw new NotSupportedException();
        public Task<List<SharedMemoryListRecord>> List(FSharpOption<string> spaceName, string keyPrefix, CancellationToken token, int offset = 0, int maxCount = 0) => throw new NotSupportedException();
        public Task<Cell> Increment(FSharpOption<string> spaceName, string key, Cell value, MissingKeyBehavior missingKeyBehavior, CancellationToken token) => throw new NotSupportedException();
        public Task<List<SharedMemoryListRecord>> RecallList(FSharpOption<string> spaceName, string[] keys, SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, CancellationToken token) => throw new NotSupportedException();
    }

    [Fact]
    public void Remember_asks_the_memory_to_keep_an_existing_key_when_its_option_says_do_nothing()
    {
        var memory = new RecordingMemory();
        var action = new SharedMemoryAction { CommandType = SharedMemoryCommandType.Remember };
        action.CommandRemember.Key.Value = "k";
        action.CommandRemember.Value.Value = "v";
        action.CommandRemember.KeyExistsOption = SharedMemoryRememberKeyExistsOption.DoNothing;
        var placed = ConnectorRunnerTests.Place(action, null, null);
        var context = new EvaluationContext(placed.Model,
            new RunSessionConfig(new DataConnectorCollection(), null, EngineClient.NewDesktop(new RunEnv(memory)), null, null, null),
            CancellationToken.None, null, "test");

        DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal(new[] { OverwriteBehavior.IgnoreIfExists }, memory.Remembered);
    }
}
