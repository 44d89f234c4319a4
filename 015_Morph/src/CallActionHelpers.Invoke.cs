// The Invoke bodies of the CallActionHelpers closures that run a call: the called model is loaded
// (LoadCallableModel), the call's parameters are bound to it (BindParameters), it is run through
// the session's function (ExecuteCall), and its outcome is turned into the action's result
// (RunCall / RunCallWithTable).
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;

internal static partial class CallActionHelpers
{
  /// <summary>
  /// The result table named on the action, or None to use the called model's default one.
  /// </summary>
  static FSharpOption<string> ResultTable(bool useDefault, string name)
  {
    return useDefault ? null : FSharpOption<string>.Some(name);
  }

  /// <summary>
  /// A call action: the called model reads the action's input and returns in the action's mode.
  /// </summary>
  internal sealed partial class CallActionContinuation
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Model model = LoadCallableModel(this.Context.Model, this.Action.CallableUnitDefinition);
      CallContext call = new CallContext(this.Action, this.Action.FirstInput, this.Context, this.Action.CallableUnitDefinition, this.Action.CallParameters, this.ExecuteCall, this.Action.Mode, ResultTable(this.Action.UseDefaultResultTable, this.Action.ResultTableName));
      FSharpList<ParameterBase> parameters = BindParameters(call, model);
      TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> awaiter = ExecuteCall(model, call).GetAwaiter();
      return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>, Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(ref awaiter, new CallActionAwaitState(this.Action, model, parameters, awaiter));
    }
  }

  internal sealed partial class CallActionAwaitState
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Tuple<bool, Error[], Warning[], FSharpOption<Table>> outcome = this.Awaiter.GetResult();
      return RunCall(this.Action, this.Model, this.Parameters, outcome.Item1, outcome.Item2, outcome.Item3, outcome.Item4);
    }
  }

  /// <summary>
  /// A call with another table: the called model reads the other table's output and always
  /// returns a table (CallWithTableResultBuilder needs one).
  /// </summary>
  internal sealed partial class CallWithTableTask
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Model model = LoadCallableModel(this.Context.Model, this.Action.CallableUnitDefinition);
      CallContext call = new CallContext(this.Action, this.Action.OtherTable.Output, this.Context, this.Action.CallableUnitDefinition, this.Action.CallParameters, this.ExecuteCall, CallMode.ReturnResultTable, ResultTable(this.Action.UseDefaultResultTable, this.Action.ResultTableName));
      FSharpList<ParameterBase> parameters = BindParameters(call, model);
      TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> awaiter = ExecuteCall(model, call).GetAwaiter();
      return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>, Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(ref awaiter, new CallWithTableContinuation(this.Context, this.Action, model, parameters, awaiter));
    }
  }

  internal sealed partial class CallWithTableContinuation
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Tuple<bool, Error[], Warning[], FSharpOption<Table>> outcome = this.Awaiter.GetResult();
      return RunCallWithTable(this.Context, this.Action, this.Model, this.Parameters, outcome.Item1, outcome.Item2, outcome.Item3, outcome.Item4);
    }
  }
}
