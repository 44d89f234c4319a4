// The Invoke bodies of the shared memory action's closures declared in
// SharedMemoryColumns.cs: the action runs its one command against the shared
// memory of the run's client (the server space's memory on a server run, the global memory
// otherwise) and then returns the fields the command left (the input's fields unless a recall or
// list replaced or extended them).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

internal static partial class SharedMemoryColumns
{
  /// <summary>
  /// The shared memory of the run's client and the space it is kept in: a server run uses its
  /// space's memory, any other client its own with no space name (the global memory).
  /// </summary>
  internal static Tuple<ISharedMemoryShim, FSharpOption<string>> SharedMemoryOf(EngineClient client)
  {
    switch (client)
    {
      case EngineClient.Server server:
        return Tuple.Create(server.Item.SharedMemory, FSharpOption<string>.Some(server.Item.SpaceName));
      case EngineClient.Desktop desktop:
        return Tuple.Create(desktop.Item.SharedMemory, FSharpOption<string>.None);
      case EngineClient.Launcher launcher:
        return Tuple.Create(launcher.Item.SharedMemory, FSharpOption<string>.None);
      case EngineClient.CLW clw:
        return Tuple.Create(clw.Item.SharedMemory, FSharpOption<string>.None);
      default:
        return Helper.systemfail<Tuple<ISharedMemoryShim, FSharpOption<string>>>("Unknown engine client");
    }
  }

  internal sealed partial class SharedMemoryActionContinuation
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      System.Threading.CancellationToken token = Context.CancellationToken;
      Morph.CSContracts.Parameters.ParameterCollection parameters = Context.Model.Parameters;
      MetaDataset input = Action.FirstInput;
      Dataset inputDataset = input.Dataset;
      FSharpRef<Field[]> fields = new FSharpRef<Field[]>(inputDataset.Fields);
      List<string> warnings = new List<string>();
      Tuple<ISharedMemoryShim, FSharpOption<string>> memory = SharedMemoryOf(Context.RunSessionConfig.Client);
      ISharedMemoryShim shim = memory.Item1;
      FSharpOption<string> space = memory.Item2;
      Ply<Unit> step;
      switch (Action.Command)
      {
        case SharedMemoryCommandRemember remember:
        {
          string key = remember.Key.GetTextValue(parameters, input, false);
          Cell value = remember.Value.GetValueAsCell(parameters, input, false);
          OverwriteBehavior overwrite = remember.KeyExistsOption == SharedMemoryRememberKeyExistsOption.Fail ? OverwriteBehavior.ThrowIfExists : remember.KeyExistsOption == SharedMemoryRememberKeyExistsOption.DoNothing ? OverwriteBehavior.IgnoreIfExists : OverwriteBehavior.Overwrite;
          TaskAwaiter<Cell> awaiter = shim.Remember(space, key, value, overwrite, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Cell>, Cell>(ref awaiter, new CellAwaiterHolder(awaiter));
          break;
        }
        case SharedMemoryCommandRecall recall:
        {
          string key = recall.Key.GetTextValue(parameters, input, false);
          bool failIfMissing = recall.KeyNotFoundOption == SharedMemoryRecallKeyNotFoundOption.Fail;
          TaskAwaiter<Cell> awaiter = shim.Recall(space, key, failIfMissing, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Cell>, Cell>(ref awaiter, new RecallColumnContinuation(Action, inputDataset.Length, token, parameters, fields, recall, key, awaiter));
          break;
        }
        case SharedMemoryCommandRecallList recallList:
        {
          // One key per row of the named input column, so the recalled values line up with the rows.
          Field keyField = inputDataset.GetField(recallList.ColumnName);
          string[] keys = new string[keyField.Length];
          for (int i = 0; i < keys.Length; i++)
          {
            token.ThrowIfCancellationRequested();
            keys[i] = keyField.Column[i].Content;
          }
          TaskAwaiter<List<SharedMemoryListRecord>> awaiter = shim.RecallList(space, keys, recallList.KeyNotFoundOption, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<List<SharedMemoryListRecord>>, List<SharedMemoryListRecord>>(ref awaiter, new RecordListContinuation(token, fields, recallList.ColumnName, awaiter));
          break;
        }
        case SharedMemoryCommandIncrement increment:
        {
          string key = increment.Key.GetTextValue(parameters, input, false);
          Cell value = increment.Value.GetValueAsCell(parameters, input, false);
          MissingKeyBehavior missing = increment.KeyNotExistsOption == SharedMemoryIncrementKeyNotExistsOption.Fail ? MissingKeyBehavior.Throw : MissingKeyBehavior.UseDefault;
          TaskAwaiter<Cell> awaiter = shim.Increment(space, key, value, missing, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Cell>, Cell>(ref awaiter, new CellContinuation(awaiter));
          break;
        }
        case SharedMemoryCommandForget forget:
        {
          string key = forget.Key.GetTextValue(parameters, input, false);
          bool failIfMissing = forget.KeyNotFoundOption == SharedMemoryForgetKeyNotFoundOption.Fail;
          TaskAwaiter<long> awaiter = shim.Forget(space, key, failIfMissing, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<long>, long>(ref awaiter, new LongContinuation(awaiter));
          break;
        }
        case SharedMemoryCommandList list:
        {
          string prefix = list.KeyPrefix.GetTextValue(parameters, input, false);
          TaskAwaiter<List<SharedMemoryListRecord>> awaiter = shim.List(space, prefix, token).GetAwaiter();
          step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<List<SharedMemoryListRecord>>, List<SharedMemoryListRecord>>(ref awaiter, new ListColumnsContinuation(Action, fields, list, awaiter));
          break;
        }
        default:
          step = Helper.systemfail<Ply<Unit>>("Unknown shared memory command");
          break;
      }
      return TplPrimitives.combine<ActionResult>(step, new ActionResultBuilder(warnings, fields));
    }
  }

  internal sealed partial class ListColumnsContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      return BuildListColumns(Action, CommandList, Fields, ListAwaiter.GetResult());
    }
  }

  internal sealed partial class CellAwaiterHolder
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }

  internal sealed partial class RecordListContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      return AppendRecordValuesColumn(Token, Name, Fields, ListAwaiter.GetResult());
    }
  }

  internal sealed partial class RecallColumnContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      return BuildRecallColumn(Action, Index, Token, Parameters, Recall, Name, Fields, Awaiter.GetResult());
    }
  }

  internal sealed partial class CellContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }

  internal sealed partial class LongContinuation
  {
    public override Ply<Unit> Invoke(Unit unit)
    {
      Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }
}
