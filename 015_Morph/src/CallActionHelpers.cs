/*
 * Runs a call from one model into another callable unit and turns its outcome into an action
 * result. LoadCallableModel builds the target model from a cloned module of the caller's project
 * or from the start module of a separately read project file. BindParameters fills that model's
 * parameters from constants, caller parameters or expressions. ExecuteCall fixes the expected
 * result table and input dataset on the target model before invoking the supplied call function.
 * The cancelled flag, errors, warnings and table that the call produces feed RunCall or
 * RunCallWithTable, which throw on cancellation or errors and otherwise return the output fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;

internal static partial class CallActionHelpers
{
  /// <summary>
  /// Sets model.ExpectedResult. With a name, the matching table is required. Without one, an
  /// existing ExpectedResult is kept, and otherwise the model must hold exactly one table. For
  /// example, no name and tables [A] selects A, while tables [A, B] or no tables throw.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static void SelectTable(Model model, FSharpOption<string> tableName)
  {
    FSharpOption<Table> selected;
    if (tableName != null)
    {
      string name = tableName.Value;
      Table[] tables = model.Tables;
      // TryFind returns the first table whose name matches exactly, so with duplicate names the
      // earlier one wins; a null result is F#'s None, meaning no table matched.
      FSharpOption<Table> found = SeqModule.TryFind<Table>(new TableNameMatcher(name), tables);
      if (found == null)
      {
        // The format takes two strings in curried form: CurriedStringFunc wraps the formatter, and
        // InvokeFast supplies the table name and then the model's location description.
        string em = FSharpFunc<string, string>.InvokeFast<string>(new CurriedStringFunc(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("The WALDO that is being called does not contain a table by the name of \"%s\".%s"))), name, model.Location.Description);
        throw new Exception(em);
      }
      selected = found;
    }
    else
    {
      // An expected result that is already set takes priority over the model's table list, so it
      // is never overwritten by the single-table default.
      FSharpOption<Table> current = model.ExpectedResult;
      if (current == null)
      {
        Table[] tables2 = model.Tables;
        switch (tables2.Length)
        {
          case 0:
          {
            string em2 = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("No table is currently associated with the call action located at \"%s\". Please specify a table name to call.")).Invoke(model.Location.Description);
            throw new Exception(em2);
          }
          case 1:
            selected = FSharpOption<Table>.Some(tables2[0]);
            break;
          default:
          {
            string em3 = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The WALDO that is being called (\"%s\") contains multiple tables, and none was specified via \".With()\" syntax")).Invoke(model.Location.Description);
            throw new Exception(em3);
          }
        }
      }
      else
      {
        selected = current;
      }
    }
    model.ExpectedResult = selected;
  }

  /// <summary>
  /// The unit's name or path is resolved against the caller's parameters, so parameter values can
  /// choose which unit is loaded.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static Model LoadCallableModel(Model model, CallableUnitDefinition definition)
  {
    string path;
    switch (definition.Type)
    {
      case CallableUnitType.Module:
      {
        // The module name is looked up in the caller's own project, and the new Model is built
        // over Clone() of that module rather than the module itself.
        path = definition.ModuleName.GetTextValue(model.Parameters, null, false);
        Module module = model.Project.Modules.FindModule(path);
        return new Model(module.Clone());
      }
      case CallableUnitType.Project:
      {
        Project project = new Project();
        // A project file path is resolved relative to the caller's project file path before the
        // project is read into a fresh Project instance; the resulting model starts at that
        // project's start module.
        path = ContractsUtil.GetFullPath(definition.ProjectFileName.GetPathValue(model.Parameters, null), model.Project.FilePath);
        project.ReadFile(path, false);
        return new Model(project.StartModule);
      }
      default:
        return Helper.systemfail<Model>("Type of CallableUnitDefinition \"{0}\" is neither Module or Project");
    }
  }

  /// <summary>
  /// Each call parameter is bound in order, and CallParameterBinder prepends every result onto the
  /// shared ref, so the returned list is reversed: parameters p1, p2, p3 come back as [p3; p2; p1].
  /// The first parameter that fails to bind throws and ends the iteration.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static FSharpList<ParameterBase> BindParameters(CallContext call, Model targetModel)
  {
    // Caller-side values are read from the model of the call's own evaluation context, while
    // binding targets the model being called.
    Model sourceModel = call.Context.Model;
    FSharpRef<FSharpList<ParameterBase>> fSharpRef = new FSharpRef<FSharpList<ParameterBase>>(FSharpList<ParameterBase>.Empty);
    CallParameterCollection parameters = call.Parameters;
    SeqModule.Iterate<CallParameter>(new CallParameterBinder(call, targetModel, sourceModel, fSharpRef), parameters);
    return fSharpRef.contents;
  }

  /// <summary>
  /// Both steps here must happen before the call function runs, because it receives the model with
  /// ExpectedResult and InputDataset already set. Modes other than ReturnResultTable leave
  /// ExpectedResult as it was.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> ExecuteCall(Model model, CallContext call)
  {
    // Only a call that returns a result table needs one chosen; SelectTable throws here if no
    // suitable table can be found.
    if (call.Mode == CallMode.ReturnResultTable)
    {
      FSharpOption<string> tableName = call.TableName;
      if (tableName != null)
      {
        string name = tableName.Value;
        SelectTable(model, FSharpOption<string>.Some(name));
      }
      else
      {
        SelectTable(model, null);
      }
    }
    Dataset dataset = call.Meta.Dataset;
    // The call's metadata dataset becomes the called model's input.
    model.InputDataset = FSharpOption<Dataset>.Some(dataset);
    return call.ExecuteCall.Invoke(model);
  }

  /// <summary>
  /// The flag, errors, warnings and table are the parts of the tuple produced by the call function.
  /// Cancellation throws before any result is built; otherwise CallWithTableResultBuilder runs as
  /// the step following an empty first step.
  /// </summary>
  internal static Ply<ActionResult> RunCallWithTable(EvaluationContext context, CallWithAnotherTableAction action, Model model, FSharpList<ParameterBase> parameters, bool cancelled, Error[] errors, Warning[] warnings, FSharpOption<Table> table)
  {
    if (cancelled)
    {
      OperationCanceledException exception = new OperationCanceledException();
      throw exception;
    }
    return TplPrimitives.combine<ActionResult>(TplPrimitives.zero, new CallWithTableResultBuilder(context, action, model, parameters, errors, warnings, table));
  }

  /// <summary>
  /// Ply's runAsTask runs the CallWithTableTask step and exposes its ActionResult as a Task.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1, 1})]
  internal static Task<ActionResult> RunCallWithTableAsTask(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> executeCall, EvaluationContext context, CallWithAnotherTableAction action)
  {
    return TplPrimitives.runAsTask<ActionResult>(new CallWithTableTask(executeCall, context, action));
  }

  /// <summary>
  /// Same cancellation rule as RunCallWithTable, but the result is built by
  /// CallActionResultBuilder, which also supports the CaptureErrors mode.
  /// </summary>
  internal static Ply<ActionResult> RunCall(CallAction action, Model model, FSharpList<ParameterBase> parameters, bool cancelled, Error[] errors, Warning[] warnings, FSharpOption<Table> table)
  {
    if (cancelled)
    {
      OperationCanceledException exception = new OperationCanceledException();
      throw exception;
    }
    return TplPrimitives.combine<ActionResult>(TplPrimitives.zero, new CallActionResultBuilder(action, model, parameters, errors, warnings, table));
  }

  /// <summary>
  /// Task entry point for a plain CallAction, carrying the call function, context and action in a
  /// CallActionContinuation.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1, 1})]
  internal static Task<ActionResult> RunCallAsTask(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> executeCall, EvaluationContext context, CallAction action)
  {
    return TplPrimitives.runAsTask<ActionResult>(new CallActionContinuation(executeCall, context, action));
  }

  [Serializable]
  internal sealed partial class CallWithTableContinuation : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public EvaluationContext Context;
    public CallWithAnotherTableAction Action;
    public Model Model;
    public FSharpList<ParameterBase> Parameters;
    /// <summary>
    /// Awaiter over a task whose result has the same shape as the call function's tuple: cancelled
    /// flag, errors, warnings and optional table.
    /// </summary>
    public TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Awaiter;

    internal CallWithTableContinuation(EvaluationContext context, CallWithAnotherTableAction action, Model model, FSharpList<ParameterBase> parameters, TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> awaiter)
    {
      this.Context = context;
      this.Action = action;
      this.Model = model;
      this.Parameters = parameters;
      this.Awaiter = awaiter;
    }
  }

  /// <summary>
  /// Predicate for SelectTable; string.Equals is ordinal and case-sensitive, so "Sales" does not
  /// match "sales".
  /// </summary>
  [Serializable]
  internal sealed class TableNameMatcher : FSharpFunc<Table, bool>
  {
    public string TableName;

    internal TableNameMatcher(string tableName)
    {
      this.TableName = tableName;
    }

    public override bool Invoke(Table table)
    {
      return string.Equals(table.Name, this.TableName);
    }
  }

  [Serializable]
  internal sealed partial class CallActionContinuation : FSharpFunc<Unit, Ply<ActionResult>>
  {
    /// <summary>
    /// The call function whose task yields the cancelled flag, errors, warnings and optional table.
    /// </summary>
    public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> ExecuteCall;
    public EvaluationContext Context;
    public CallAction Action;

    internal CallActionContinuation(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> executeCall, EvaluationContext context, CallAction action)
    {
      this.ExecuteCall = executeCall;
      this.Context = context;
      this.Action = action;
    }
  }

  /// <summary>
  /// Finds the caller's parameter that a Parameter-typed call value refers to: the value's text is
  /// taken as that parameter's name.
  /// </summary>
  [Serializable]
  internal sealed class ParameterNameMatcher : FSharpFunc<ParameterBase, bool>
  {
    public CallParameter Parameter;

    internal ParameterNameMatcher(CallParameter parameter)
    {
      this.Parameter = parameter;
    }

    public override bool Invoke(ParameterBase parameterBase)
    {
      return string.Equals(parameterBase.Name, this.Parameter.Value.Value);
    }
  }

  /// <summary>
  /// Bundles everything one call needs, so the binding and execution helpers share a single source
  /// for action, metadata, context, definition, parameters, call function, mode and table name.
  /// </summary>
  [Serializable]
  internal sealed class CallContext
  {
    internal ActionBase Action;
    internal MetaDataset Meta;
    internal EvaluationContext Context;
    internal CallableUnitDefinition Definition;
    internal CallParameterCollection Parameters;
    internal FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> ExecuteCall;
    internal CallMode Mode;
    internal FSharpOption<string> TableName;

    internal CallContext(ActionBase action, MetaDataset meta, EvaluationContext context, CallableUnitDefinition definition, CallParameterCollection parameters, FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> executeCall, CallMode mode, FSharpOption<string> tableName)
    {
      this.Action = action;
      this.Meta = meta;
      this.Context = context;
      this.Definition = definition;
      this.Parameters = parameters;
      this.ExecuteCall = executeCall;
      this.Mode = mode;
      this.TableName = tableName;
    }

    public override string ToString()
    {
      // "%+A" prints the object's structure with F#'s structured formatting.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CallContext, string>>(new PrintfFormat<FSharpFunc<CallContext, string>, Unit, string, string, CallContext>("%+A")).Invoke(this);
    }
  }

  /// <summary>
  /// Builds the ActionResult for a plain CallAction from the call's errors, warnings and table.
  /// </summary>
  [Serializable]
  internal sealed class CallActionResultBuilder : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public CallAction Action;
    public Model Model;
    public FSharpList<ParameterBase> Parameters;
    public Error[] Errors;
    public Warning[] Warnings;
    public FSharpOption<Table> Table;

    internal CallActionResultBuilder(CallAction action, Model model, FSharpList<ParameterBase> parameters, Error[] errors, Warning[] warnings, FSharpOption<Table> table)
    {
      this.Action = action;
      this.Model = model;
      this.Parameters = parameters;
      this.Errors = errors;
      this.Warnings = warnings;
      this.Table = table;
    }

    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Field[] fields;
      // In CaptureErrors mode errors do not throw; they become two columns with one row per error.
      if (this.Action.Mode == CallMode.CaptureErrors)
      {
        ProtoColumn[] columns = new ProtoColumn[] { new ProtoColumn(StringLookup.LookupString(-1667709469)), new ProtoColumn(StringLookup.LookupString(-1667709669)) };
        if (this.Errors == null)
        {
          // Only this capture path checks Errors for null before reading it.
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        for (int i = 0; i < this.Errors.Length; i++)
        {
          Error error = this.Errors[i];
          columns[0].Add(error.Message);
          Location location = error.Location;
          // A row gets a location only when both the Location and its Description are present. For
          // example, errors m1 at "X" and m2 with no location give rows (m1, "X") and (m2,
          // nothing).
          if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Location>(location, null) && !string.Equals(error.Location.Description, null))
          {
            columns[1].Add(error.Location.Description);
          }
          else
          {
            // AddNothing keeps the second column the same length as the first, so both columns end
            // with exactly one entry per error.
            columns[1].AddNothing();
          }
        }
        Field[] errorFields = new Field[columns.Length];
        for (int i = 0; i < errorFields.Length; i++)
        {
          errorFields[i] = columns[i].ToField();
        }
        fields = errorFields;
      }
      else
      {
        // Outside capture mode, any error aborts the action with a CallException that carries the
        // errors, the called model's location, the bound parameters and the parameters returned by
        // ApplyParameters.
        if (this.Errors.Length > 0)
        {
          string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667709529))).Invoke(this.Model.Location.Description);
          ParameterBase[] modelParameters = this.Model.ApplyParameters(this.Parameters);
          Morph.CSContracts.CallException exception = new Morph.CSContracts.CallException(message, this.Errors, this.Model.Location, this.Parameters, modelParameters);
          throw exception;
        }
        if (this.Action.Mode == CallMode.ReturnResultTable)
        {
          // A result table is required in this mode; the message is formatted with the called
          // project's file name.
          if (this.Table == null)
          {
            string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667709476))).Invoke(this.Model.Project.FileName);
            throw new Exception(message);
          }
          Table table = this.Table.Value;
          // NewFields builds the action's output fields from the fields of the selected table's
          // output dataset.
          fields = this.Action.NewFields(table.Output.Dataset.Fields);
        }
        else
        {
          // Modes other than CaptureErrors and ReturnResultTable output the fields of the action's
          // first input, so a successful call leaves the data unchanged.
          fields = this.Action.FirstInput.Dataset.Fields;
        }
      }
      return new Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), this.Warnings, null));
    }
  }

  [Serializable]
  internal sealed partial class CallActionAwaitState : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public CallAction Action;
    public Model Model;
    public FSharpList<ParameterBase> Parameters;
    /// <summary>
    /// Awaiter over a task with the call function's result tuple, held together with the action,
    /// called model and bound parameters.
    /// </summary>
    public TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Awaiter;

    internal CallActionAwaitState(CallAction action, Model model, FSharpList<ParameterBase> parameters, TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> awaiter)
    {
      this.Action = action;
      this.Model = model;
      this.Parameters = parameters;
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed class CurriedStringFunc : FSharpFunc<string, FSharpFunc<string, string>>
  {
    public FSharpFunc<string, FSharpFunc<string, string>> Inner;

    internal CurriedStringFunc(FSharpFunc<string, FSharpFunc<string, string>> inner)
    {
      this.Inner = inner;
    }

    public override FSharpFunc<string, string> Invoke(string value)
    {
      FSharpFunc<string, string> next = this.Inner.Invoke(value);
      return new StringFuncWrapper(next);
    }
  }

  [Serializable]
  internal sealed partial class CallWithTableTask : FSharpFunc<Unit, Ply<ActionResult>>
  {
    /// <summary>
    /// The call function, evaluation context and action needed to run a CallWithAnotherTableAction
    /// as a task.
    /// </summary>
    public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> ExecuteCall;
    public EvaluationContext Context;
    public CallWithAnotherTableAction Action;

    internal CallWithTableTask(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> executeCall, EvaluationContext context, CallWithAnotherTableAction action)
    {
      this.ExecuteCall = executeCall;
      this.Context = context;
      this.Action = action;
    }
  }

  /// <summary>
  /// Forwards each call unchanged to the wrapped one-argument function.
  /// </summary>
  [Serializable]
  internal sealed class StringFuncWrapper : FSharpFunc<string, string>
  {
    public FSharpFunc<string, string> Inner;

    internal StringFuncWrapper(FSharpFunc<string, string> inner)
    {
      this.Inner = inner;
    }

    public override string Invoke(string value)
    {
      return this.Inner.Invoke(value);
    }
  }

  /// <summary>
  /// Binds one call parameter into the target model per Invoke and accumulates the results in a
  /// shared ref. That ref is the one BindParameters returns, so the order of Invoke calls decides
  /// the list order.
  /// </summary>
  [Serializable]
  internal sealed class CallParameterBinder : FSharpFunc<CallParameter, Unit>
  {
    public CallContext Call;
    public Model TargetModel;
    public Model SourceModel;
    public FSharpRef<FSharpList<ParameterBase>> BoundParameters;

    internal CallParameterBinder(CallContext call, Model targetModel, Model sourceModel, FSharpRef<FSharpList<ParameterBase>> boundParameters)
    {
      this.Call = call;
      this.TargetModel = targetModel;
      this.SourceModel = sourceModel;
      this.BoundParameters = boundParameters;
    }

    /// <summary>
    /// The value's type decides the source: a constant binds its raw text, a parameter reference
    /// uses a caller parameter's computed result, and an expression is evaluated against the
    /// caller. Any failure throws.
    /// </summary>
    public override Unit Invoke(CallParameter parameter)
    {
      string message;
      Cell cell;
      FSharpResult<ParameterBase, Error> result;
      switch (parameter.Value.Type)
      {
        case CallParameterValueType.Constant:
          result = this.TargetModel.BindParameter(parameter.ParameterName, parameter.Value.Value);
          break;
        case CallParameterValueType.Parameter:
        {
          ParameterCollection sourceParameters = this.SourceModel.Parameters;
          // A referenced caller parameter must exist, and its Result must already be computed;
          // otherwise this throws with the referenced name or that parameter's name.
          FSharpOption<ParameterBase> found = SeqModule.TryFind<ParameterBase>(new ParameterNameMatcher(parameter), sourceParameters);
          if (found == null)
          {
            message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667709921))).Invoke(parameter.Value.Value);
            throw new Exception(message);
          }
          ParameterBase source = found.Value;
          FSharpOption<Cell> value = source.Result;
          if (value == null)
          {
            message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667709866))).Invoke(source.Name);
            throw new Exception(message);
          }
          cell = value.Value;
          result = this.TargetModel.BindParameter(parameter.ParameterName, cell);
          break;
        }
        case CallParameterValueType.Expression:
          // Expressions are evaluated against the caller's parameters and the first input of the
          // action that makes the call.
          cell = parameter.Value.GetValueAsCell(this.SourceModel.Parameters, this.Call.Action.FirstInput, false);
          result = this.TargetModel.BindParameter(parameter.ParameterName, cell);
          break;
        default:
          throw new Exception(StringLookup.LookupString(-1667709552));
      }
      // A binding rejected by the target model is raised as an exception carrying the Error's
      // message, so no partial binding is added to the list.
      if (result.IsError)
      {
        Error error = result.ErrorValue;
        message = error.Message;
        throw new Exception(message);
      }
      ParameterBase bound = result.ResultValue;
      // Prepending puts the newest binding at the head of the list.
      this.BoundParameters.contents = FSharpList<ParameterBase>.Cons(bound, this.BoundParameters.contents);
      // F# unit is represented as null in .NET, so null is the result for a successful binding.
      return null;
    }
  }

  /// <summary>
  /// Builds the ActionResult for a CallWithAnotherTableAction. Unlike CallActionResultBuilder it
  /// has no capture mode, so any error throws.
  /// </summary>
  [Serializable]
  internal sealed class CallWithTableResultBuilder : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public EvaluationContext Context;
    public CallWithAnotherTableAction Action;
    public Model Model;
    public FSharpList<ParameterBase> Parameters;
    public Error[] Errors;
    public Warning[] Warnings;
    public FSharpOption<Table> Table;

    internal CallWithTableResultBuilder(EvaluationContext context, CallWithAnotherTableAction action, Model model, FSharpList<ParameterBase> parameters, Error[] errors, Warning[] warnings, FSharpOption<Table> table)
    {
      this.Context = context;
      this.Action = action;
      this.Model = model;
      this.Parameters = parameters;
      this.Errors = errors;
      this.Warnings = warnings;
      this.Table = table;
    }

    public override Ply<ActionResult> Invoke(Unit unit)
    {
      Field[] fields;
      string message;
      // Any error raises a CallException with the errors, the called model's location, the bound
      // parameters and the parameters returned by ApplyParameters.
      if (this.Errors.Length > 0)
      {
        message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667709529))).Invoke(this.Model.Location.Description);
        ParameterBase[] modelParameters = this.Model.ApplyParameters(this.Parameters);
        Morph.CSContracts.CallException exception = new Morph.CSContracts.CallException(message, this.Errors, this.Model.Location, this.Parameters, modelParameters);
        throw exception;
      }
      // A result table is always required here, regardless of mode.
      if (this.Table == null)
      {
        message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667709476))).Invoke(this.Model.Project.FileName);
        throw new Exception(message);
      }
      Table table = this.Table.Value;
      fields = this.Action.NewFields(table.Output.Dataset.Fields);
      // When appending, the input's fields come first and the result's fields follow. The run's
      // cancellation token is observed while the two datasets are combined.
      if (this.Action.AppendResultDatasetToInput)
      {
        FSharpList<Field[]> parts = FSharpList<Field[]>.Cons(this.Action.FirstInput.Dataset.Fields, FSharpList<Field[]>.Cons(fields, FSharpList<Field[]>.Empty));
        Field[] appended = DatasetModule.appendMany(this.Context.CancellationToken, parts);
        return new Ply<ActionResult>(new ActionResult(appended, Array.Empty<string>(), this.Warnings, null));
      }
      return new Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), this.Warnings, null));
    }
  }
}
