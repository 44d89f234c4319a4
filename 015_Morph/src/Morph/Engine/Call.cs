/*
 * Runs a call statement. It builds a sub-model from a module of the current project or from a
 * separate project file, trims the sub-model to its tables, copies the call's parameter values
 * into it, and picks its result table when the call works by table name. It then passes the
 * sub-model, the action and the recorded parameters to runSubModel together with the run delegate.
 * perform builds the action's output fields from a cancel flag, errors, warnings and an optional
 * result table. Both Run and perform chain their steps as Ply continuations, and Run starts the
 * chain as a Task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Types = Morph.Engine.Types;

namespace Morph.Engine
{
  internal static partial class Call
  {
    /// <summary>
    /// A null option is F#'s None, so passing null asks for the default. An already set ResultTable
    /// is kept; otherwise the model must hold exactly one table. Example: tables [A] gives A, while
    /// [] or [A, B] throws with the sub-model's location description.
    /// </summary>
    internal static void setResultTable(Model self, FSharpOption<string> resultTableName)
    {
      var it = self;
      FSharpOption<Table> option;
      Table[] tables;
      if (resultTableName == null)
      {
        option = self.ResultTable;
        if (option == null)
        {
          tables = self.Tables;
          switch (tables.Length)
          {
            case 0:
              throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The sub-model ('%s') does not contain any output result tables")).Invoke(self.Location.Description));

            case 1:
              option = FSharpOption<Table>.Some(tables[0]);
              break;

            default:
              throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The sub-model ('%s') contains multiple output result tables. To get the output its result table should be specified as an argument to the 'call cov' statement. ")).Invoke(self.Location.Description));
          }
        }
      }
      else
      {
        string name = resultTableName.Value;
        tables = self.Tables;
        // Matching uses ordinal string equality, so names that differ only by case do not match.
        // If names repeat, the first table in array order wins.
        option = SeqModule.TryFind<Table>(FSharpFunc<Table, bool>.FromConverter(table => string.Equals(table.Name, name)), tables);
        if (option == null)
        {
          FSharpFunc<string, FSharpFunc<string, string>> pattern_compile_param = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("Call cov failure, the result table with name '%s' was not found in the sub-model '%s' "));
          string arg2 = self.Location.Description;
          string text = FSharpFunc<string, string>.InvokeFast<string>(pattern_compile_param, name, arg2);
          throw new Exception(text);
        }
      }

      // Reached only when option holds a table, so ResultTable is never set to None here.
      it.ResultTable = option;
    }

    /// <summary>
    /// The Module case resolves the module name against the caller's parameters and wraps a clone
    /// of the found module rather than the module itself. The Project case resolves the file path
    /// relative to the caller's project file, loads it into a new Project and wraps its start
    /// module.
    /// </summary>
    internal static Model getSubModel(Model self, CallableUnitDefinition definition)
    {
      string textValue;
      switch (definition.Type)
      {
        case CallableUnitType.Module:
          textValue = definition.ModuleName.GetTextValue(self.Parameters, null);
          var module = self.Project.Modules.FindModule(textValue);
          return new Model(module.Clone());

        case CallableUnitType.Project:
          var project = new Project();
          textValue = ContractsUtil.GetFullPath(definition.ProjectFileName.GetPathValue(self.Parameters, null), self.Project.FilePath);
          project.ReadFile(textValue, false);
          return new Model(project.StartModule);

        default:
          // Any other unit type is handed to Helper.systemfail with an empty message.
          return Helper.systemfail<Model>("");
      }
    }

    /// <summary>
    /// cancel is checked before any other work. The remaining steps run as a continuation after
    /// TplPrimitives.zero. The result carries the chosen fields, an empty string array, the
    /// warnings and null.
    /// </summary>
    internal static Ply<Types.ActionResult> perform(CallAction action, Model subModel, FSharpRef<FSharpList<ParameterBase>> assignedParameters, bool cancel, Error[] _arg21, Warning[] _arg22, FSharpOption<Table> _arg23)
    {
        if (cancel)
        {
          throw new OperationCanceledException();
        }
        return TplPrimitives.combine<Types.ActionResult>(TplPrimitives.zero, FSharpFunc<Unit, Ply<Types.ActionResult>>.FromConverter(_arg1 =>
        {
          //Get the corresponding output metadata
          Field[] array;
          // In column-name mode, errors do not fail the call. Each error becomes one row, with its
          // message in the first column and its location description in the second. For example,
          // two errors give two entries in each of the two columns.
          if (action.Mode == CallMode.ByColumnName)
          {
            ProtoColumn[] columns = new ProtoColumn[] { new ProtoColumn(""), new ProtoColumn("") };
            Array.ForEach(_arg21, error => Call.addError(columns, error));
            array = Array.ConvertAll(columns, column => column.ToField());
          }
          else
          {
            // In the other modes, any error aborts the call. The exception reports the sub-model's
            // location, the parameters assigned by the call, and the sub-model's parameters
            // resolved from them.
            if (_arg21.Length > 0)
            {
              string arg_32_0 = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Call failed on callable unit: '%s'")).Invoke(subModel.Location.Description);
              ParameterBase[] parameters = subModel.GetParameters(assignedParameters.contents);
              throw new CallException(arg_32_0, _arg21, subModel.Location, assignedParameters.contents, parameters);
            }
            if (action.Mode == CallMode.ByTableName)
            {
              // In table-name mode a missing (null) result table is an error even when there were
              // no errors.
              if (_arg23 == null)
              {
                throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The result table was not found in the dataset created by callable unit %s")).Invoke(subModel.Project.FileName));
              }
              Table table = _arg23.Value;
              array = action.NewFields(table.Output.Dataset.Fields);
            }
            else
            {
              // Otherwise the output keeps the first input's fields unchanged.
              array = action.FirstInput.Dataset.Fields;
            }
          }

          return new Ply<Types.ActionResult>(new Types.ActionResult(array, new string[0], _arg22, null));
        }));
    }

    /// <summary>
    /// Requires self to hold at least two columns. Index 0 gets the message and index 1 the
    /// location description, so both columns grow in step.
    /// </summary>
    internal static void addError(ProtoColumn[] self, Error error)
    {
        string item = error.Message;
        self[0].Add(item);
        item = error.Location.Description;
        self[1].Add(item);
    }

    /// <summary>
    /// Call action run method to execute when the engine is instructed to begin executing the statement.
    /// </summary>
    internal static Task<Types.ActionResult> Run(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, EvaluationContext context, CallAction action)
    {
      Converter<Unit, Ply<Types.ActionResult>> func = _arg2 =>
      {
        // The caller's model is kept because Name and Expression parameter values are resolved
        // against the caller's parameters, not the sub-model's.
        Model old = context.Model;
        //Compute the name and definition of the thing to call
        CallableUnitDefinition callableUnitDefinition = action.CallableUnitDefinition;
        Model newMap = Call.getSubModel(old, callableUnitDefinition);
        // Keep only the tables
        newMap.KeepOnlyTables();

        // Set the call paramters in the subModel, and record them to output on the call action
        FSharpRef<FSharpList<ParameterBase>> fsharpRef = new FSharpRef<FSharpList<ParameterBase>>(FSharpList<ParameterBase>.Empty);
        CallParameterCollection callParameters = action.CallParameters;
        // Parameters are applied in collection order. Each successful one is prepended to
        // fsharpRef, so the recorded list is reversed: A, B, C gives [C; B; A].
        SeqModule.Iterate<CallParameter>(FSharpFunc<CallParameter, Unit>.FromConverter(pair =>
        {
          FSharpResult<ParameterBase, Error> result;
          switch (pair.Value.Type)
          {
            case CallParameterValueType.Literal:
              result = newMap.SetParameter(pair.ParameterName, pair.Value.Value);
              break;

            case CallParameterValueType.Name:
              //Strongly typed parameter
              var parameter = SeqModule.TryFind<ParameterBase>(FSharpFunc<ParameterBase, bool>.FromConverter(p => string.Equals(p.Name, pair.Value.Value)), old.Parameters);
              // A Name value refers to a caller parameter by exact name. That parameter must exist
              // and carry a Result cell, which is passed to the sub-model as is.
              if (parameter == null)
                {
                   throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("There is no CALL parameter found with name '%s'")).Invoke(pair.Value.Value));
                }
                var value = parameter.Value;
                if (value.Result == null)
                {
                    throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The parameter named '%s' should be a strongly typed parameter")).Invoke(value.Name));
                }
                var cell = value.Result.Value;
                result = newMap.SetParameter(pair.ParameterName, cell);
                break;

            // Should pass in the executing dataset
            case CallParameterValueType.Expression:
                // An Expression value is evaluated against the caller's parameters and the
                // action's first input dataset.
                Cell value_ = pair.Value.GetValueAsCell(old.Parameters, action.FirstInput, false);
                result = newMap.SetParameter(pair.ParameterName, value_);
                break;

            default:
                throw new Exception("INPSSPE: Invalid programming state, this scenario should have been caught as a condition earlier");
          }
          // A failed SetParameter stops the whole call by throwing with the error's message, and
          // the remaining parameters are not applied.
          if (result.IsError)
          {
            throw new Exception(result.ErrorValue.Message);
          }
          fsharpRef.contents = FSharpList<ParameterBase>.Cons(result.ResultValue, fsharpRef.contents);
          return null;
        }), callParameters);

        // Set the result table name to use depending on call mode
        Ply<Unit> item;
        // Result-table selection runs after KeepOnlyTables and after the parameters are set, so it
        // sees only the kept tables. Both branches yield TplPrimitives.zero and differ only in
        // their effect on newMap.
        if (action.Mode == CallMode.ByTableName)
        {
          if (action.UseDefaultResultTable)
          {
            // Null means no name: setResultTable keeps an existing ResultTable or falls back to
            // the only table.
            Call.setResultTable(newMap, null);
            item = TplPrimitives.zero;
          }
          else
          {
            Call.setResultTable(newMap, FSharpOption<string>.Some(action.ResultTableName));
            item = TplPrimitives.zero;
          }
        }
        else
        {
          item = TplPrimitives.zero;
        }
        // runSubModel receives the same fsharpRef, so it sees every parameter assigned above.
        return TplPrimitives.combine<Types.ActionResult>(item, FSharpFunc<Unit, Ply<Types.ActionResult>>.FromConverter(_arg4 => Call.runSubModel(run, action, newMap, fsharpRef)));
      };
      // The delegate becomes a Ply computation, which runAsTask runs and returns as a Task.
      return TplPrimitives.runAsTask<Types.ActionResult>(FSharpFunc<Unit, Ply<Types.ActionResult>>.FromConverter(func));
    }
  }
}
