/*
 * Runs a callable model once for each column of an input dataset and gathers what the runs return,
 * as an iterate-column action. Run and runPure build an IterateColumnsConfig with createConfig.
 * iterateColumns then loads the called model, assigns its call parameters once through
 * assignParameters and AssignCallParameter, and maps every input field through IterateField. Each
 * field that is not excluded is handed to IterateFieldBody. runIteration, iterationResultOfRun and
 * toResultFieldPly supply the steps that run the model, classify the outcome as an IterationResult
 * and turn it into an optional ResultField, with warnings collected in one list shared by all
 * fields. AggregateResultFields pads or replaces those fields, and ToActionResult turns them into
 * the action's output. Failures travel as F# Result values of IterateColumnError or
 * ParameterAssignError until failWithError throws them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;
using Morph.FSContracts;
using Table = Morph.CSContracts.Table;

namespace Morph.Engine
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class IterateColumn
  {
    /// <summary>
    /// Computes the structural hash of a ParameterAssignError by case. It seeds num with the tag
    /// and mixes in each payload as constant + (payloadHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)).
    /// For CannotAssignCalculatedParameter (tag 1) the shift part is (1 &lt;&lt; 6) + (1 &gt;&gt;
    /// 2) = 64 + 0 = 64, so the result is the constant plus the name's hash plus 64. A null name
    /// contributes 0. String payloads use string.GetHashCode and ignore comp; only the Error
    /// payload of tag 4 goes through comp.
    /// </summary>
    internal static int parameterAssignErrorHashCode(IEqualityComparer comp, ParameterAssignError error)
    {
      int num;
      string text;
      switch (error.Tag)
      {
        case 1:
          text = ((ParameterAssignError.CannotAssignCalculatedParameter)error)._parameterName;
          num = 1;
          num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
          return num;
        case 2:
          text = ((ParameterAssignError.CannotAssignFieldParameter)error)._parameterName;
          num = 2;
          num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
          return num;
        case 3:
          text = ((ParameterAssignError.ParameterIsNotEvaluated)error)._parameterName;
          num = 3;
          num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
          return num;
        case 4:
          num = 4;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.Errors.Error>(comp, ((ParameterAssignError.ErrorWhenAssigningParameter)error)._error) + ((num << 6) + (num >> 2)));
          return num;
        default:
          // Tag 0 has two payloads and starts from num = 0, so the first step adds only the
          // location hash and the constant. The parameter name is then mixed in on top of that
          // running value, so swapping the two strings changes the hash.
          ParameterAssignError.CannotFindParameterInProject notFound = (ParameterAssignError.CannotFindParameterInProject)error;
          num = 0;
          text = notFound._locationDescription;
          num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
          text = notFound._parameterName;
          num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
          return num;
      }
    }

    /// <summary>
    /// Structural equality for ParameterAssignError, used by its comparer-based Equals. obj must be
    /// a ParameterAssignError with the same tag, and the payloads are then compared case by case.
    /// Strings use ordinal string.Equals, under which two nulls are equal. The Error payload of tag
    /// 4 is compared through comp. Any obj that is not a ParameterAssignError, null included, gives
    /// false.
    /// </summary>
    internal static bool parameterAssignErrorEquals(ParameterAssignError error, object obj, IEqualityComparer comp)
    {
      ParameterAssignError other = obj as ParameterAssignError;
      if (other != null)
      {
        if (error._tag == other._tag)
        {
          switch (error.Tag)
          {
            case 1:
              return string.Equals(((ParameterAssignError.CannotAssignCalculatedParameter)error)._parameterName, ((ParameterAssignError.CannotAssignCalculatedParameter)other)._parameterName);
            case 2:
              return string.Equals(((ParameterAssignError.CannotAssignFieldParameter)error)._parameterName, ((ParameterAssignError.CannotAssignFieldParameter)other)._parameterName);
            case 3:
              return string.Equals(((ParameterAssignError.ParameterIsNotEvaluated)error)._parameterName, ((ParameterAssignError.ParameterIsNotEvaluated)other)._parameterName);
            case 4:
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.Errors.Error>(comp, ((ParameterAssignError.ErrorWhenAssigningParameter)error)._error, ((ParameterAssignError.ErrorWhenAssigningParameter)other)._error);
            default:
              ParameterAssignError.CannotFindParameterInProject cpip1 = (ParameterAssignError.CannotFindParameterInProject)error;
              ParameterAssignError.CannotFindParameterInProject cpip2 = (ParameterAssignError.CannotFindParameterInProject)other;
              // Both the parameter name and the location description must match. The name is
              // compared first, and a mismatch returns false without looking at the location.
              if (string.Equals(cpip1._parameterName, cpip2._parameterName))
              {
                return string.Equals(cpip1._locationDescription, cpip2._locationDescription);
              }
              return false;
          }
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// Turns an IterateColumnError into a thrown exception and never returns normally; the generic
    /// T only lets callers use it where a value of any type is expected. Cancellation becomes
    /// OperationCanceledException, and ErrorDuringIteration becomes a CallException that carries
    /// the run's errors and parameters. A ParameterAssignError wrapping an Error rethrows that
    /// Error's message as a plain Exception. Every other case fails through the F# print-then-fail
    /// formatter, with a message that starts with the case name.
    /// </summary>
    internal static T failWithError<T>(IterateColumnError error)
    {
      string message;
      switch (error.Tag)
      {
        case 0:
          throw new OperationCanceledException();
        case 1:
          IterateColumnError.ErrorDuringIteration errorDuringIteration = (IterateColumnError.ErrorDuringIteration)error;
          // The items are read by position: item1 is the location, item2 the errors, item3 the
          // field, item4 the parameters with values and item5 the other parameters. CallException
          // receives them in the order message, errors, location, item4, item5.
          Morph.CSContracts.Parameters.ParameterBase[] parametersWithValues = errorDuringIteration.item4;
          Morph.CSContracts.Locations.ModuleLocation callSource = errorDuringIteration.item1;
          Morph.FSContracts.Field field = errorDuringIteration.item3;
          Morph.CSContracts.Errors.Error[] errors = errorDuringIteration.item2;
          Morph.CSContracts.Parameters.ParameterBase[] otherParameters = errorDuringIteration.item5;
          // Builds a curried two-string formatter. With a call source described as "Main" and a
          // field named "Age", the message reads "ErrorDuringIteration: Main, Age".
          FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, string>>("ErrorDuringIteration: %s, %s"));
          message = FSharpFunc<string, string>.InvokeFast<string>(new FormatErrorMessage(format), callSource.Description, field.Name);
          // The exception keeps the location, every error and both parameter arrays stored in the
          // case, not only the formatted text.
          throw new Morph.CSContracts.CallException(message, errors, callSource, parametersWithValues, otherParameters);
        case 2:
          message = ((IterateColumnError.NoResultTableDefined)error)._locationDescription;
          return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, T>, T>(new PrintfFormat<FSharpFunc<string, T>, Microsoft.FSharp.Core.Unit, string, T, string>("NoResultTableDefined: %s")).Invoke(message);
        case 3:
          // EmptyColumnName has no payload, so the format has no placeholders and the failure is
          // raised as soon as the formatter is applied here.
          return PrintfModule.PrintFormatToStringThenFail<T, T>(new PrintfFormat<T, Microsoft.FSharp.Core.Unit, string, T, Microsoft.FSharp.Core.Unit>("EmptyColumnName"));
        default:
          ParameterAssignError assignError = ((IterateColumnError.ParameterAssignError)error).item;
          switch (assignError.Tag)
          {
            case 1:
              message = ((ParameterAssignError.CannotAssignCalculatedParameter)assignError)._parameterName;
              return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, T>, T>(new PrintfFormat<FSharpFunc<string, T>, Microsoft.FSharp.Core.Unit, string, T, string>("CannotAssignCalculatedParameter: %s")).Invoke(message);
            case 2:
              message = ((ParameterAssignError.CannotAssignFieldParameter)assignError)._parameterName;
              return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, T>, T>(new PrintfFormat<FSharpFunc<string, T>, Microsoft.FSharp.Core.Unit, string, T, string>("CannotAssignFieldParameter: %s")).Invoke(message);
            case 3:
              message = ((ParameterAssignError.ParameterIsNotEvaluated)assignError)._parameterName;
              return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, T>, T>(new PrintfFormat<FSharpFunc<string, T>, Microsoft.FSharp.Core.Unit, string, T, string>("ParameterIsNotEvaluated: %s")).Invoke(message);
            case 4:
              Morph.CSContracts.Errors.Error assignmentError = ((ParameterAssignError.ErrorWhenAssigningParameter)assignError)._error;
              message = assignmentError.Message;
              // Only the wrapped Error's Message becomes the exception text; the Error object
              // itself is not attached to the exception.
              throw new Exception(message);
            default:
              ParameterAssignError.CannotFindParameterInProject notFound = (ParameterAssignError.CannotFindParameterInProject)assignError;
              message = notFound._locationDescription;
              string parameterName = notFound._parameterName;
              FSharpFunc<string, FSharpFunc<string, T>> failFormat = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, FSharpFunc<string, T>>, T>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, T>>, Microsoft.FSharp.Core.Unit, string, T, Tuple<string, string>>("CannotFindParameterInProject: %s, %s"));
              // Mind the argument order: the parameter name fills the first %s, and the location
              // description, held here in message, fills the second.
              return FSharpFunc<string, string>.InvokeFast<T>(new FailFormatTwoArgs<T>(failFormat), parameterName, message);
          }
      }
    }

    /// <summary>
    /// Turns one call-parameter value into the target parameter paired with a Cell, chosen by
    /// valueType. parameterOption must hold the called model's parameter. When it is None, or when
    /// valueType is none of the four handled kinds, the method ends in systemfail. List values are
    /// refused as CannotAssignFieldParameter, Text is parsed, Parameter copies another parameter's
    /// evaluated result, and Expression is evaluated against the current project's parameters and
    /// the metadataset. name is used only in the exception message of the Expression case.
    /// </summary>
    internal static FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError> parseParameterValue(Morph.CSContracts.Parameters.ParameterCollection currentProjectParameters, Morph.CSContracts.MetaDataset metadataset, string name, Morph.CSContracts.TypifiedText value, FSharpOption<Morph.CSContracts.Parameters.ParameterBase> parameterOption, Morph.CSContracts.TypifiedTextType valueType)
    {
      if (parameterOption != null)
      {
        Morph.CSContracts.Parameters.ParameterBase parameter;
        Cell result;
        switch (valueType)
        {
          case Morph.CSContracts.TypifiedTextType.List:
            parameter = parameterOption.Value;
            return FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewError(ParameterAssignError.NewCannotAssignFieldParameter(parameter.Name));
          case Morph.CSContracts.TypifiedTextType.Text:
            parameter = parameterOption.Value;
            // Text is parsed with the invariant culture and the '.' character passed to
            // Cell.ParseNew, so the resulting cell does not depend on the machine's locale.
            result = Cell.ParseNew(value.Value, CultureInfo.InvariantCulture, '.');
            return FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewOk(new Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>(parameter, result));
          case Morph.CSContracts.TypifiedTextType.Parameter:
            parameter = parameterOption.Value;
            // value.Value here is the name of a parameter in the current project, not in the
            // called model. That parameter's current Result is copied, so it must already have
            // been evaluated.
            Morph.CSContracts.Parameters.ParameterBase sourceParameter = currentProjectParameters.FindByName(value.Value);
            FSharpOption<Cell> sourceResult = sourceParameter.Result;
            // A None result means the source parameter has no value yet. The error carries the
            // source parameter's name, not the target's.
            if (sourceResult == null)
            {
              return FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewError(ParameterAssignError.NewParameterIsNotEvaluated(sourceParameter.Name));
            }
            result = sourceResult.Value;
            return FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewOk(new Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>(parameter, result));
          case Morph.CSContracts.TypifiedTextType.Expression:
            parameter = parameterOption.Value;
            // The expression is evaluated against the current project's parameters and the
            // metadataset. The false flag is passed to GetValueAsCell unchanged.
            result = value.GetValueAsCell(currentProjectParameters, metadataset, false);
            // A returned cell whose Tag is 0 is not accepted. Instead of returning a Result error,
            // this branch throws an exception whose message holds the target name and the
            // expression text, for example "parseParameterValue: rate, a*b".
            if (result.Tag == 0)
            {
              FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, string>>("parseParameterValue: %s, %s"));
              string message = FSharpFunc<string, string>.InvokeFast<string>(new FormatTwoArgs(format), name, value.Value);
              throw new Exception(message);
            }
            return FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewOk(new Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>(parameter, result));
        }
      }
      // Reached when parameterOption is None, and also when valueType matched no case above,
      // because every handled case returns.
      return Morph.FSContracts.Helper.systemfail<FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>>("parseParameterValue: unexpected value type");
    }

    /// <summary>
    /// Assigns every call parameter to the called model through AssignCallParameter, which binds
    /// each parsed value into calledModel as a side effect. oksOrFirstErrorSeq turns the
    /// per-parameter results into one Result: an array of bound parameters, or the first
    /// ParameterAssignError met.
    /// </summary>
    internal static FSharpResult<Morph.CSContracts.Parameters.ParameterBase[], ParameterAssignError> assignParameters(Model calledModel, Morph.CSContracts.Parameters.ParameterCollection currentProjectParameters, Morph.CSContracts.Actions.CallParameterCollection callParameters, Morph.CSContracts.MetaDataset metadataset)
    {
      FSharpFunc<Morph.CSContracts.Actions.CallParameter, FSharpResult<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError>> assign = new AssignCallParameter(calledModel, currentProjectParameters, metadataset);
      return Morph.FSContracts.Result.oksOrFirstErrorSeq<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError>(SeqModule.Map<Morph.CSContracts.Actions.CallParameter, FSharpResult<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError>>(assign, callParameters));
    }

    /// <summary>
    /// Classifies the outcome of one run of the called model for one input field. The checks are
    /// ordered: cancellation wins over errors, and errors win over any table, so a cancelled run
    /// that also has errors still reports IterationCancelled. Without cancellation or errors, a
    /// returned table is searched for a field named columnName. A match yields IteratedField, no
    /// match yields NoColumnFieldInResult, and no table yields NoResultReturned. Warnings are
    /// passed on only along the Ok path, and the result is wrapped directly in a Ply.
    /// </summary>
    internal static Ply<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> iterationResultOfRun(string columnName, Model calledModel, Morph.CSContracts.Parameters.ParameterBase[] parametersWithValues, Morph.FSContracts.Field field, bool cancelled, Morph.CSContracts.Errors.Error[] errors, Morph.CSContracts.Errors.Warning[] warnings, FSharpOption<Table> table)
    {
      FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError> result;
      if (cancelled)
      {
        // IterationCancelled is the shared singleton, so nothing about the run is kept.
        result = FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>.NewError(IterateColumnError.IterationCancelled);
      }
      else if (errors.Length > 0)
      {
        // Any non-empty error array fails this field. GetRemainingParameters computes a second
        // parameter array from the called model and the bound values, and the error stores it next
        // to parametersWithValues.
        Morph.CSContracts.Parameters.ParameterBase[] otherParameters = calledModel.GetRemainingParameters(parametersWithValues);
        result = FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>.NewError(IterateColumnError.NewErrorDuringIteration(calledModel.Location, errors, field, parametersWithValues, otherParameters));
      }
      else
      {
        IterationResult iterationResult;
        if (table != null)
        {
          Table output = table.Value;
          // The match uses exact ordinal names on the output dataset's fields, and the first match
          // wins. ToIteratedField builds the result from the input field being iterated together
          // with the found column, so the column taken from the result table is tied to the input
          // field.
          iterationResult = OptionModule.DefaultWith<IterationResult>(NoColumnFieldInResultFn.Instance, OptionModule.Map<Morph.FSContracts.Field, IterationResult>(new ToIteratedField(field), ArrayModule.TryFind<Morph.FSContracts.Field>(new HasColumnName(columnName), output.Output.Dataset.Fields)));
        }
        else
        {
          // No table at all gives NoResultReturned. ToResultField treats this as an error only in
          // append mode.
          iterationResult = IterationResult.NoResultReturned;
        }
        result = FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>.NewOk(new Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>(iterationResult, warnings));
      }
      return new Ply<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>(result);
    }

    /// <summary>
    /// Packs the run function, the column name, the called model, the context, the bound parameter
    /// values and the field into a RunIterationBody, and starts it through runAsTask. The returned
    /// task yields the same Result type that iterationResultOfRun produces.
    /// </summary>
    internal static Task<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> runIteration(FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> run, string columnName, Model calledModel, EvaluationContext context, Morph.CSContracts.Parameters.ParameterBase[] parametersWithValues, Morph.FSContracts.Field field)
    {
      return TplPrimitives.runAsTask<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>(new RunIterationBody(run, columnName, calledModel, context, parametersWithValues, field));
    }

    /// <summary>
    /// Applies ToResultField to a successful iteration result and leaves an error untouched,
    /// wrapping the outcome in a Ply. warnings is the list shared by all fields of one
    /// iterateColumns call, so every success adds its run's warnings to it.
    /// </summary>
    internal static Ply<FSharpResult<FSharpOption<ResultField>, IterateColumnError>> toResultFieldPly(List<Morph.CSContracts.Errors.Warning> warnings, Model calledModel, bool isAppend, FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError> iterationResult)
    {
      return new Ply<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>(ResultModule.Bind<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, FSharpOption<ResultField>, IterateColumnError>(new ToResultField(warnings, calledModel, isAppend), iterationResult));
    }

    /// <summary>
    /// Pads resultField with Nothing cells until its length reaches longestField's. For lengths 5
    /// and 3, missingRows is 2: a constant column of two Nothing cells is appended through
    /// ColumnCombinator.addColumns, and a new ResultField of the same type wraps a Field built from
    /// the original field and the combined column. When missingRows is 0 or negative, the same
    /// instance is returned, so a longer field is never cut.
    /// </summary>
    internal static ResultField addColumnsToResultField(IterateColumnsConfig config, ResultField longestField, ResultField resultField)
    {
      int missingRows = longestField._field.Length - resultField._field.Length;
      if (missingRows > 0)
      {
        // The combine receives the cancellation token of config._context, the context the whole
        // action runs with.
        ColumnBase column = Morph.DataServices.ColumnCombinator.addColumns(config._context.CancellationToken, resultField._field.Column, new ConstantColumn(missingRows, Cell.Nothing));
        return new ResultField(resultField._type, new Morph.FSContracts.Field(resultField._field, column));
      }
      return resultField;
    }

    /// <summary>
    /// Prepares the called model and then iterates every input field. Before any run it raises the
    /// context's step count, loads the callable model from the current model and calls
    /// KeepOnlyTables on it. In AppendColumns mode it also selects the result table. warnings and
    /// excludedFieldsSet are created once here and captured by every per-field closure, so all
    /// fields report into the same list.
    /// </summary>
    internal static Task<FSharpResult<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> iterateColumns(IterateColumnsConfig config)
    {
      EvaluationContext context;
      Model calledModel;
      Morph.FSContracts.Field[] fields;
      ResultAggregationMode aggregationMode;
      List<Morph.CSContracts.Errors.Warning> warnings = new List<Morph.CSContracts.Errors.Warning>();
      // Built once from config._excludedFields, so that IterateField can test membership by Field
      // equality without scanning the array for each field.
      HashSet<Morph.FSContracts.Field> excludedFieldsSet = new HashSet<Morph.FSContracts.Field>(config._excludedFields);
      fields = config._metaDataset.Dataset.Fields;
      // The planned step count is the number of fields minus the number of excluded fields. With 6
      // fields and 2 excluded, 4 is added. It comes from the two array lengths, not from the set
      // built above.
      int iterationCount = ArrayModule.Length<Morph.FSContracts.Field>(fields) - ArrayModule.Length<Morph.FSContracts.Field>(config._excludedFields);
      context = config._context;
      // StepCount is a ref cell read through contents. The new total is the current model's count
      // plus the iterations about to run.
      context.SetStepCount(context.CurrentModel.StepCount.contents + iterationCount);
      // Loaded from the current model and the action's callable unit definition. This one model
      // instance is captured by every field's closure.
      calledModel = CallActionHelpers.LoadCallableModel(config._context.CurrentModel, config._callableUnitDefinition);
      // Called on the freshly loaded model, before a result table is selected and before any
      // parameter is bound to it.
      calledModel.KeepOnlyTables();
      aggregationMode = config._resultAggregationMode;
      bool isAppend;
      // Only two modes are handled. Ignore gives isAppend false. Any other mode is cast to
      // AppendColumns, which throws InvalidCastException for a different subclass.
      if (aggregationMode is ResultAggregationMode._Ignore)
      {
        isAppend = false;
      }
      else
      {
        ResultAggregationMode.AppendColumns appendColumns = (ResultAggregationMode.AppendColumns)aggregationMode;
        // The table name option is applied to calledModel once, before parameters are bound and
        // before any field runs.
        CallActionHelpers.SelectTable(calledModel, appendColumns._resultTableName);
        isAppend = true;
      }
      context = config._context;
      // If parameter assignment fails, no column is iterated and the assignment error becomes the
      // whole result. Parameters are assigned from the current model's Parameters.
      return Morph.FSContracts.Helper.taskResult.Bind<Morph.CSContracts.Parameters.ParameterBase[], IterateColumnError, Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>>(ResultModule.MapError<ParameterAssignError, IterateColumnError, Morph.CSContracts.Parameters.ParameterBase[]>(ToParameterAssignError.Instance, assignParameters(calledModel, context.CurrentModel.Parameters, config._iterationParameters, config._metaDataset)), new IterateFields(config, warnings, excludedFieldsSet, fields, calledModel, isAppend));
    }

    /// <summary>
    /// Validates an IterateColumnAction and gathers what iterateColumns needs into an
    /// IterateColumnsConfig. A null or empty ColumnName is the only check that returns an error
    /// result, EmptyColumnName. An unknown IterationMode instead ends in systemfail. The first
    /// input dataset supplies the fields to iterate and, when ExcludeColumns is set, the fields to
    /// exclude.
    /// </summary>
    internal static FSharpResult<IterateColumnsConfig, IterateColumnError> createConfig(FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> runFn, EvaluationContext context, Morph.CSContracts.Actions.IterateColumnAction action)
    {
      // IsNullOrEmpty rejects null and the empty string; a name made only of spaces passes this
      // check.
      if (string.IsNullOrEmpty(action.ColumnName))
      {
        return FSharpResult<IterateColumnsConfig, IterateColumnError>.NewError(IterateColumnError.EmptyColumnName);
      }
      Morph.CSContracts.ModelMetaDataset metaDataset = action.FirstInput;
      Morph.CSContracts.Actions.CallableUnitDefinition callableUnitDefinition = action.CallableUnitDefinition;
      Morph.CSContracts.Actions.CallParameterCollection iterationParameters = action.CallParameters;
      ResultAggregationMode resultAggregationMode;
      switch (action.IterationMode)
      {
        case Morph.CSContracts.IterationMode.Iterate:
          resultAggregationMode = ResultAggregationMode.Ignore;
          break;
        case Morph.CSContracts.IterationMode.IterateAndAppendResults:
          FSharpOption<string> resultTableName;
          // UseDefaultResultTable maps to None. Otherwise ResultTableName is wrapped in Some
          // without being checked.
          if (action.UseDefaultResultTable)
          {
            resultTableName = null;
          }
          else
          {
            resultTableName = FSharpOption<string>.Some(action.ResultTableName);
          }
          resultAggregationMode = ResultAggregationMode.NewAppendColumns(resultTableName);
          break;
        default:
          // An IterationMode other than the two handled ones fails through systemfail rather than
          // returning an IterateColumnError.
          resultAggregationMode = Morph.FSContracts.Helper.systemfail<ResultAggregationMode>("createConfig: unexpected iteration mode");
          break;
      }
      Morph.FSContracts.Field[] excludedFields;
      if (action.ExcludeColumns)
      {
        // Excluded names are resolved against the first input's fields with TrySelectFields. The
        // resulting Field objects are later matched by HashSet membership, so exclusion is decided
        // by Field equality, not by name.
        excludedFields = Morph.DataServices.DatasetModule.TrySelectFields(action.ExcludeColumnNames, action.FirstInput.Dataset.Fields);
      }
      else
      {
        // Without ExcludeColumns an empty array is used, so every field is iterated and the step
        // count grows by the full field count.
        excludedFields = new Morph.FSContracts.Field[0];
      }
      return FSharpResult<IterateColumnsConfig, IterateColumnError>.NewOk(new IterateColumnsConfig(metaDataset, context, callableUnitDefinition, iterationParameters, runFn, resultAggregationMode, excludedFields, action.ColumnName));
    }

    /// <summary>
    /// Turns a ResultField into the Field to publish. Only fields of type New are recreated through
    /// action.NewField, with the same name and column, a null third argument and no position or
    /// format. Involved and NotInvolved fields are returned unchanged.
    /// </summary>
    internal static Morph.FSContracts.Field addColumnToResultField(Morph.CSContracts.Actions.IterateColumnAction action, ResultField resultField)
    {
      ResultFieldType type = resultField._type;
      ResultFieldType newType = ResultFieldType.New;
      int? position = null;
      ColumnFormat? format = null;
      // Compared through F#'s generic equality comparer. For ResultFieldType this comes down to
      // the tag, so any New instance matches.
      if (type.Equals(newType, LanguagePrimitives.GenericEqualityComparer))
      {
        return action.NewField(resultField._field.Name, resultField._field.Column, null, position, format);
      }
      return resultField._field;
    }

    /// <summary>
    /// Builds the config and, only if that succeeds, iterates the columns and converts the result
    /// into an ActionResult. Failures that the steps report as IterateColumnError stay in the
    /// returned Result; exceptions thrown inside those steps, such as parseParameterValue's, are
    /// not caught here.
    /// </summary>
    public static Task<FSharpResult<Types.ActionResult, IterateColumnError>> runPure(FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> runFn, EvaluationContext context, Morph.CSContracts.Actions.IterateColumnAction action)
    {
      return Morph.FSContracts.Helper.taskResult.Bind<IterateColumnsConfig, IterateColumnError, Types.ActionResult>(createConfig(runFn, context, action), new IterateConfig(action));
    }

    /// <summary>
    /// Starts RunBody through runAsTask with the same three arguments runPure takes. Unlike
    /// runPure, it returns a bare ActionResult task. RunAwaitContinuation holds an awaiter for the
    /// Result type that runPure produces.
    /// </summary>
    public static Task<Types.ActionResult> Run(FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> runFn, EvaluationContext context, Morph.CSContracts.Actions.IterateColumnAction action)
    {
      return TplPrimitives.runAsTask<Types.ActionResult>(new RunBody(runFn, context, action));
    }

    /// <summary>
    /// F# union of the ways an iterate-column action can fail, with five cases by tag: 0
    /// IterationCancelled, 1 ErrorDuringIteration, 2 NoResultTableDefined, 3 EmptyColumnName and 4
    /// ParameterAssignError. The two cases without data are shared singletons; the cases with data
    /// are nested subclasses. Equality and hashing compare the tag first and then the payload.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class IterateColumnError : IEquatable<IterateColumnError>, IStructuralEquatable
    {
      /// <summary>
      /// _tag is fixed at construction. It drives every Is* property, the switches in equality and
      /// hashing, and which downcast is valid.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly IterateColumnError _unique_IterationCancelled = new IterateColumnError(0);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly IterateColumnError _unique_EmptyColumnName = new IterateColumnError(3);

      /// <summary>
      /// The constructor is internal, so outside code gets instances only from the static
      /// properties and the New* factories.
      /// </summary>
      [DebuggerNonUserCode]
      internal IterateColumnError(int tag)
      {
        _tag = tag;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static IterateColumnError IterationCancelled
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return _unique_IterationCancelled;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsIterationCancelled
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }

      /// <summary>
      /// Payload order: item1 is the called model's location, item2 the errors, item3 the iterated
      /// field, item4 the parameters with values and item5 the remaining parameters, as
      /// iterationResultOfRun fills them.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static IterateColumnError NewErrorDuringIteration(Morph.CSContracts.Locations.ModuleLocation item1, Morph.CSContracts.Errors.Error[] item2, Morph.FSContracts.Field item3, Morph.CSContracts.Parameters.ParameterBase[] item4, Morph.CSContracts.Parameters.ParameterBase[] item5)
      {
        return new ErrorDuringIteration(item1, item2, item3, item4, item5);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsErrorDuringIteration
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static IterateColumnError NewNoResultTableDefined(string _locationDescription)
      {
        return new NoResultTableDefined(_locationDescription);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsNoResultTableDefined
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static IterateColumnError EmptyColumnName
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        get
        {
          return _unique_EmptyColumnName;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsEmptyColumnName
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 3;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      public static IterateColumnError NewParameterAssignError(IterateColumn.ParameterAssignError item)
      {
        return new ParameterAssignError(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsParameterAssignError
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 4;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }

      /// <summary>
      /// %+A prints the case name with its fields. The same text backs both the debugger display
      /// and ToString.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterateColumnError, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterateColumnError, string>, Microsoft.FSharp.Core.Unit, string, string, IterateColumnError>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Hashes per case. Tags 1, 2 and 4 seed num with the tag and mix each payload in with the
      /// shift-and-add step; ErrorDuringIteration mixes from item5 back to item1. Tags 0 and 3
      /// simply return the tag.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          switch (Tag)
          {
            case 1:
              ErrorDuringIteration er = (ErrorDuringIteration)this;
              num = 1;
              num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.Parameters.ParameterBase[]>(comp, er.item5) + ((num << 6) + (num >> 2)));
              num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.Parameters.ParameterBase[]>(comp, er.item4) + ((num << 6) + (num >> 2)));
              num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.Field>(comp, er.item3) + ((num << 6) + (num >> 2)));
              num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.Errors.Error[]>(comp, er.item2) + ((num << 6) + (num >> 2)));
              num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.Locations.ModuleLocation>(comp, er.item1) + ((num << 6) + (num >> 2)));
              return num;
            case 2:
              NoResultTableDefined ntrd = (NoResultTableDefined)this;
              num = 2;
              string locationDescription = ntrd._locationDescription;
              num = -1640531527 + ((locationDescription != null ? locationDescription.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
              return num;
            case 4:
              ParameterAssignError pae = (ParameterAssignError)this;
              num = 4;
              // Uses the nested ParameterAssignError's comparer-based hash, which ends in
              // parameterAssignErrorHashCode.
              num = -1640531527 + (pae.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
              return num;
            default:
              return _tag;
          }
        }
        return 0;
      }

      /// <summary>
      /// Routes through F#'s generic equality comparer, so this override and the comparer-based
      /// overload give the same hash.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Comparer-based structural equality. The tags must match, and then payloads are compared
      /// with comp. For ErrorDuringIteration all five items must match, checked in order and
      /// stopping at the first difference. Tags 0 and 3 are equal whenever the tags match.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          IterateColumnError o = obj as IterateColumnError;
          if (o != null)
          {
            if (_tag == o._tag)
            {
              switch (Tag)
              {
                case 1:
                  ErrorDuringIteration er1 = (ErrorDuringIteration)this;
                  ErrorDuringIteration er2 = (ErrorDuringIteration)o;
                  return
                    LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.Locations.ModuleLocation>(comp, er1.item1, er2.item1) &&
                    LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.Errors.Error[]>(comp, er1.item2, er2.item2) &&
                    LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.Field>(comp, er1.item3, er2.item3) &&
                    LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.Parameters.ParameterBase[]>(comp, er1.item4, er2.item4) &&
                    LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.Parameters.ParameterBase[]>(comp, er1.item5, er2.item5);
                case 2:
                  NoResultTableDefined ntrd1 = (NoResultTableDefined)this;
                  NoResultTableDefined ntrd2 = (NoResultTableDefined)o;
                  return string.Equals(ntrd1._locationDescription, ntrd2._locationDescription);
                case 4:
                  ParameterAssignError pae1 = (ParameterAssignError)this;
                  ParameterAssignError pae2 = (ParameterAssignError)o;
                  return pae1.item.Equals(pae2.item, comp);
                default:
                  return true;
              }
            }
            return false;
          }
          return false;
        }
        // A null receiver is equal only to a null obj.
        return !(obj != null);
      }

      /// <summary>
      /// Typed equality with the same case structure. Payloads are compared with F#'s generic
      /// equality without a supplied comparer, and ParameterAssignError payloads go through their
      /// own typed Equals.
      /// </summary>
      public bool Equals(IterateColumnError obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_tag == obj._tag)
            {
              switch (Tag)
              {
                case 1:
                  ErrorDuringIteration er1 = (ErrorDuringIteration)this;
                  ErrorDuringIteration er2 = (ErrorDuringIteration)obj;
                  return
                    LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Locations.ModuleLocation>(er1.item1, er2.item1) &&
                    LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Errors.Error[]>(er1.item2, er2.item2) &&
                    LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.Field>(er1.item3, er2.item3) &&
                    LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Parameters.ParameterBase[]>(er1.item4, er2.item4) &&
                    LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Parameters.ParameterBase[]>(er1.item5, er2.item5);
                case 2:
                  NoResultTableDefined ntrd1 = (NoResultTableDefined)this;
                  NoResultTableDefined ntrd2 = (NoResultTableDefined)obj;
                  return string.Equals(ntrd1._locationDescription, ntrd2._locationDescription);
                case 4:
                  ParameterAssignError pae1 = (ParameterAssignError)this;
                  ParameterAssignError pae2 = (ParameterAssignError)obj;
                  return pae1.item.Equals(pae2.item);
                default:
                  return true;
              }
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      /// <summary>
      /// A null obj, or one of another type, gives false; otherwise this defers to the typed
      /// Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        IterateColumnError o = obj as IterateColumnError;
        if (o != null)
        {
          return Equals(o);
        }
        return false;
      }

      /// <summary>
      /// Debugger proxy: it holds the case instance it is built from and is named by
      /// DebuggerTypeProxy on ErrorDuringIteration.
      /// </summary>
      [SpecialName]
      internal sealed class ErrorDuringIterationProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ErrorDuringIteration item;

        [DebuggerNonUserCode]
        public ErrorDuringIterationProxy(ErrorDuringIteration obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class NoResultTableDefinedProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal NoResultTableDefined item;

        [DebuggerNonUserCode]
        public NoResultTableDefinedProxy(NoResultTableDefined obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class ParameterAssignErrorProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ParameterAssignError item;

        [DebuggerNonUserCode]
        public ParameterAssignErrorProxy(ParameterAssignError obj)
        {
          this.item = obj;
        }
      }

      /// <summary>
      /// Case 1, built only through NewErrorDuringIteration. Its five readonly fields are exposed
      /// as Item1 to Item5 and unpacked by failWithError to build a CallException.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(ErrorDuringIterationProxy))]
      public class ErrorDuringIteration : IterateColumnError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.CSContracts.Locations.ModuleLocation item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.CSContracts.Errors.Error[] item2;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.FSContracts.Field item3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.CSContracts.Parameters.ParameterBase[] item4;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.CSContracts.Parameters.ParameterBase[] item5;

        [DebuggerNonUserCode]
        internal ErrorDuringIteration(Morph.CSContracts.Locations.ModuleLocation item1, Morph.CSContracts.Errors.Error[] item2, Morph.FSContracts.Field item3, Morph.CSContracts.Parameters.ParameterBase[] item4, Morph.CSContracts.Parameters.ParameterBase[] item5) : base(1)
        {
          this.item1 = item1;
          this.item2 = item2;
          this.item3 = item3;
          this.item4 = item4;
          this.item5 = item5;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public Morph.CSContracts.Locations.ModuleLocation Item1
        {
          [DebuggerNonUserCode]
          get
          {
            return item1;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
        public Morph.CSContracts.Errors.Error[] Item2
        {
          [DebuggerNonUserCode]
          get
          {
            return item2;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
        public Morph.FSContracts.Field Item3
        {
          [DebuggerNonUserCode]
          get
          {
            return item3;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 3)]
        public Morph.CSContracts.Parameters.ParameterBase[] Item4
        {
          [DebuggerNonUserCode]
          get
          {
            return item4;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 4)]
        [DebuggerNonUserCode]
        public Morph.CSContracts.Parameters.ParameterBase[] Item5
        {
          [DebuggerNonUserCode]
          get
          {
            return item5;
          }
        }
      }

      /// <summary>
      /// Case 2 holds the called model's location description. ToResultField creates it when an
      /// append-mode run returned no table.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(NoResultTableDefinedProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class NoResultTableDefined : IterateColumnError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _locationDescription;

        [DebuggerNonUserCode]
        internal NoResultTableDefined(string _locationDescription) : base(2)
        {
          this._locationDescription = _locationDescription;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        public string locationDescription
        {
          [DebuggerNonUserCode]
          get
          {
            return _locationDescription;
          }
        }
      }

      /// <summary>
      /// Case 4 wraps an IterateColumn.ParameterAssignError. Inside IterateColumnError the name
      /// ParameterAssignError means this nested class, so the wrapped type has to be written with
      /// its outer name.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(ParameterAssignErrorProxy))]
      public class ParameterAssignError : IterateColumnError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly IterateColumn.ParameterAssignError item;

        [DebuggerNonUserCode]
        internal ParameterAssignError(IterateColumn.ParameterAssignError item) : base(4)
        {
          this.item = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        [DebuggerNonUserCode]
        public IterateColumn.ParameterAssignError Item
        {
          [DebuggerNonUserCode]
          get
          {
            return item;
          }
        }
      }
    }

    /// <summary>
    /// Record of everything one iterate-column run needs. createConfig builds it, and
    /// iterateColumns and the per-field closures read it. Its fields are internal and assigned in
    /// the constructor; the properties only read them.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class IterateColumnsConfig
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Morph.CSContracts.MetaDataset _metaDataset;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal EvaluationContext _context;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Morph.CSContracts.Actions.CallableUnitDefinition _callableUnitDefinition;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Morph.CSContracts.Actions.CallParameterCollection _iterationParameters;
      /// <summary>
      /// Takes a Model and yields a task of (cancelled flag, errors, warnings, optional result
      /// table), the same four values iterationResultOfRun takes apart.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> _runModelFunction;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ResultAggregationMode _resultAggregationMode;
      /// <summary>
      /// Empty when the action does not exclude columns. iterateColumns turns it into a HashSet for
      /// lookups and uses its length for the step count.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Morph.FSContracts.Field[] _excludedFields;
      /// <summary>
      /// The name looked up among the fields of each run's result table. createConfig ensures it is
      /// neither null nor empty.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string _columnName;

      public IterateColumnsConfig(Morph.CSContracts.MetaDataset metaDataset, EvaluationContext context, Morph.CSContracts.Actions.CallableUnitDefinition callableUnitDefinition, Morph.CSContracts.Actions.CallParameterCollection iterationParameters, FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> runModelFunction, ResultAggregationMode resultAggregationMode, Morph.FSContracts.Field[] excludedFields, string columnName)
      {
        this._metaDataset = metaDataset;
        this._context = context;
        this._callableUnitDefinition = callableUnitDefinition;
        this._iterationParameters = iterationParameters;
        this._runModelFunction = runModelFunction;
        this._resultAggregationMode = resultAggregationMode;
        this._excludedFields = excludedFields;
        this._columnName = columnName;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Morph.CSContracts.MetaDataset MetaDataset
      {
        get
        {
          return _metaDataset;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public EvaluationContext Context
      {
        get
        {
          return _context;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public Morph.CSContracts.Actions.CallableUnitDefinition CallableUnitDefinition
      {
        get
        {
          return _callableUnitDefinition;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public Morph.CSContracts.Actions.CallParameterCollection IterationParameters
      {
        get
        {
          return _iterationParameters;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> RunModelFunction
      {
        get
        {
          return _runModelFunction;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public ResultAggregationMode ResultAggregationMode
      {
        get
        {
          return _resultAggregationMode;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public Morph.FSContracts.Field[] ExcludedFields
      {
        get
        {
          return _excludedFields;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public string ColumnName
      {
        get
        {
          return _columnName;
        }
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterateColumnsConfig, string>, Microsoft.FSharp.Core.Unit, string, string, IterateColumnsConfig>("%+A")).Invoke(this);
      }
    }

    /// <summary>
    /// Union of the three outcomes of a successful run: NoResultReturned (tag 0, no table),
    /// NoColumnFieldInResult (tag 1, a table without the column) and IteratedField (tag 2, the
    /// found column). Tag is worked out from the runtime subclass rather than stored, and the two
    /// cases without data are shared singletons.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class IterationResult : IEquatable<IterationResult>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly IterationResult _unique_NoResultReturned = new _NoResultReturned();
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly IterationResult _unique_NoColumnFieldInResult = new _NoColumnFieldInResult();

      [DebuggerNonUserCode]
      internal IterationResult()
      {
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public static IterationResult NoResultReturned
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return _unique_NoResultReturned;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsNoResultReturned
      {
        [DebuggerNonUserCode]
        get
        {
          return this is _NoResultReturned;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public static IterationResult NoColumnFieldInResult
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return _unique_NoColumnFieldInResult;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsNoColumnFieldInResult
      {
        [DebuggerNonUserCode]
        get
        {
          return this is _NoColumnFieldInResult;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static IterationResult NewIteratedField(Morph.FSContracts.Field item)
      {
        return new IteratedField(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsIteratedField
      {
        [DebuggerNonUserCode]
        get
        {
          return this is IteratedField;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          if (this is IteratedField)
          {
            return 2;
          }
          else if (this is _NoColumnFieldInResult)
          {
            return 1;
          }
          else
          {
            return 0;
          }
        }
      }

      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterationResult, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterationResult, string>, Microsoft.FSharp.Core.Unit, string, string, IterationResult>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Only IteratedField hashes a payload, seeding 2 and mixing in the field's hash. The other
      /// cases hash to their tag, 0 or 1.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          if (this is IteratedField)
          {
            IteratedField iteratedField = (IteratedField)this;
            num = 2;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.Field>(comp, iteratedField.item) + ((num << 6) + (num >> 2)));
            return num;
          }
          return Tag;
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Tags are compared first, and only two IteratedField values go on to compare their fields.
      /// This overload uses comp; the typed overload below uses generic equality.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          IterationResult o = obj as IterationResult;
          if (o != null)
          {
            if (Tag == o.Tag)
            {
              if (this is IteratedField)
              {
                IteratedField obj1 = (IteratedField)this;
                IteratedField obj2 = (IteratedField)o;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.Field>(comp, obj1.item, obj2.item);
              }
              return true;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      public bool Equals(IterationResult obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (Tag == obj.Tag)
            {
              if (this is IteratedField)
              {
                IteratedField obj1 = (IteratedField)this;
                IteratedField obj2 = (IteratedField)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.Field>(obj1.item, obj2.item);
              }
              return true;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      public sealed override bool Equals(object obj)
      {
        IterationResult o = obj as IterationResult;
        if (o != null)
        {
          return Equals(o);
        }
        return false;
      }

      [SpecialName]
      internal sealed class IteratedFieldProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IteratedField item;

        [DebuggerNonUserCode]
        public IteratedFieldProxy(IteratedField obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class NoColumnFieldInResultProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _NoColumnFieldInResult item;

        [DebuggerNonUserCode]
        public NoColumnFieldInResultProxy(_NoColumnFieldInResult obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class NoResultReturnedProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _NoResultReturned item;

        [DebuggerNonUserCode]
        public NoResultReturnedProxy(_NoResultReturned obj)
        {
          this.item = obj;
        }
      }

      /// <summary>
      /// IteratedField is the only public case subclass. The cases without data are internal sealed
      /// classes reached only through the static properties.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(IteratedFieldProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class IteratedField : IterationResult
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.FSContracts.Field item;

        [DebuggerNonUserCode]
        internal IteratedField(Morph.FSContracts.Field item) : base()
        {
          this.item = item;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        public Morph.FSContracts.Field Item
        {
          [DebuggerNonUserCode]
          get
          {
            return item;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(NoColumnFieldInResultProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal sealed class _NoColumnFieldInResult : IterationResult
      {
        [DebuggerNonUserCode]
        internal _NoColumnFieldInResult() : base()
        {
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(NoResultReturnedProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal sealed class _NoResultReturned : IterationResult
      {
        [DebuggerNonUserCode]
        internal _NoResultReturned() : base()
        {
        }
      }
    }

    /// <summary>
    /// Union of the reasons a call parameter could not be assigned to the called model, tags 0 to
    /// 4: CannotFindParameterInProject, CannotAssignCalculatedParameter,
    /// CannotAssignFieldParameter, ParameterIsNotEvaluated and ErrorWhenAssigningParameter. Every
    /// case carries data, so each error is a new instance. Comparer-based equality and hashing
    /// delegate to the module functions parameterAssignErrorEquals and
    /// parameterAssignErrorHashCode.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ParameterAssignError : IEquatable<ParameterAssignError>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      [DebuggerNonUserCode]
      internal ParameterAssignError(int _tag)
      {
        this._tag = _tag;
      }

      /// <summary>
      /// Tag 0. AssignCallParameter fills it with the requested name and the called model's
      /// location description.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static ParameterAssignError NewCannotFindParameterInProject(string _parameterName, string _locationDescription)
      {
        return new CannotFindParameterInProject(_parameterName, _locationDescription);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsCannotFindParameterInProject
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }

      /// <summary>
      /// Tag 1, produced when the called model's parameter of that name is calculated.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static ParameterAssignError NewCannotAssignCalculatedParameter(string _parameterName)
      {
        return new CannotAssignCalculatedParameter(_parameterName);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsCannotAssignCalculatedParameter
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }

      /// <summary>
      /// Tag 2, produced by parseParameterValue for values of type List.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static ParameterAssignError NewCannotAssignFieldParameter(string _parameterName)
      {
        return new CannotAssignFieldParameter(_parameterName);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsCannotAssignFieldParameter
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }

      /// <summary>
      /// Tag 3 names the current-project parameter whose Result was still empty when it was read.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      public static ParameterAssignError NewParameterIsNotEvaluated(string _parameterName)
      {
        return new ParameterIsNotEvaluated(_parameterName);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsParameterIsNotEvaluated
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 3;
        }
      }

      /// <summary>
      /// Tag 4 wraps the Error returned by calledModel.BindParameter.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
      public static ParameterAssignError NewErrorWhenAssigningParameter(Morph.CSContracts.Errors.Error _error)
      {
        return new ErrorWhenAssigningParameter(_error);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsErrorWhenAssigningParameter
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 4;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }

      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterateColumn.ParameterAssignError, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<IterateColumn.ParameterAssignError, string>, Microsoft.FSharp.Core.Unit, string, string, IterateColumn.ParameterAssignError>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Delegates to parameterAssignErrorHashCode, so the hash follows the same per-case rules as
      /// parameterAssignErrorEquals.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          return IterateColumn.parameterAssignErrorHashCode(comp, this);
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          return IterateColumn.parameterAssignErrorEquals(this, obj, comp);
        }
        return !(obj != null);
      }

      /// <summary>
      /// Typed equality mirrors parameterAssignErrorEquals, but compares the Error payload with
      /// generic equality instead of a supplied comparer.
      /// </summary>
      public bool Equals(ParameterAssignError obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_tag == obj._tag)
            {
              switch (Tag)
              {
                case 1:
                  CannotAssignCalculatedParameter cac1 = (CannotAssignCalculatedParameter)this;
                  CannotAssignCalculatedParameter cac2 = (CannotAssignCalculatedParameter)obj;
                  return string.Equals(cac1._parameterName, cac2._parameterName);
                case 2:
                  CannotAssignFieldParameter caf1 = (CannotAssignFieldParameter)this;
                  CannotAssignFieldParameter caf2 = (CannotAssignFieldParameter)obj;
                  return string.Equals(caf1._parameterName, caf2._parameterName);
                case 3:
                  ParameterIsNotEvaluated pine1 = (ParameterIsNotEvaluated)this;
                  ParameterIsNotEvaluated pine2 = (ParameterIsNotEvaluated)obj;
                  return string.Equals(pine1._parameterName, pine2._parameterName);
                case 4:
                  ErrorWhenAssigningParameter ewap1 = (ErrorWhenAssigningParameter)this;
                  ErrorWhenAssigningParameter ewap2 = (ErrorWhenAssigningParameter)obj;
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Errors.Error>(ewap1._error, ewap2._error);
                default:
                  CannotFindParameterInProject cpip1 = (CannotFindParameterInProject)this;
                  CannotFindParameterInProject cpip2 = (CannotFindParameterInProject)obj;
                  if (string.Equals(cpip1._parameterName, cpip2._parameterName))
                  {
                    return string.Equals(cpip1._locationDescription, cpip2._locationDescription);
                  }
                  return false;
              }
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      public sealed override bool Equals(object obj)
      {
        ParameterAssignError o = obj as ParameterAssignError;
        if (o != null)
        {
          return Equals(o);
        }
        return false;
      }

      [SpecialName]
      internal sealed class CannotAssignCalculatedParameterProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CannotAssignCalculatedParameter item;

        [DebuggerNonUserCode]
        public CannotAssignCalculatedParameterProxy(CannotAssignCalculatedParameter obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class CannotAssignFieldParameterProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CannotAssignFieldParameter item;

        [DebuggerNonUserCode]
        public CannotAssignFieldParameterProxy(CannotAssignFieldParameter obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class CannotFindParameterInProjectProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CannotFindParameterInProject item;

        [DebuggerNonUserCode]
        public CannotFindParameterInProjectProxy(CannotFindParameterInProject obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class ParameterIsNotEvaluatedProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ParameterIsNotEvaluated item;

        [DebuggerNonUserCode]
        public ParameterIsNotEvaluatedProxy(ParameterIsNotEvaluated obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class ErrorWhenAssigningParameterProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ErrorWhenAssigningParameter item;

        [DebuggerNonUserCode]
        public ErrorWhenAssigningParameterProxy(ErrorWhenAssigningParameter obj)
        {
          this.item = obj;
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(CannotAssignCalculatedParameterProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class CannotAssignCalculatedParameter : ParameterAssignError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _parameterName;

        [DebuggerNonUserCode]
        internal CannotAssignCalculatedParameter(string _parameterName) : base(1)
        {
          this._parameterName = _parameterName;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public string parameterName
        {
          [DebuggerNonUserCode]
          get
          {
            return _parameterName;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(CannotAssignFieldParameterProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class CannotAssignFieldParameter : ParameterAssignError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _parameterName;

        [DebuggerNonUserCode]
        internal CannotAssignFieldParameter(string _parameterName) : base(2)
        {
          this._parameterName = _parameterName;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public string parameterName
        {
          [DebuggerNonUserCode]
          get
          {
            return _parameterName;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(CannotFindParameterInProjectProxy))]
      public class CannotFindParameterInProject : ParameterAssignError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _parameterName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _locationDescription;

        [DebuggerNonUserCode]
        internal CannotFindParameterInProject(string _parameterName, string _locationDescription) : base(0)
        {
          this._parameterName = _parameterName;
          this._locationDescription = _locationDescription;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public string parameterName
        {
          [DebuggerNonUserCode]
          get
          {
            return _parameterName;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        public string locationDescription
        {
          [DebuggerNonUserCode]
          get
          {
            return _locationDescription;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(ErrorWhenAssigningParameterProxy))]
      public class ErrorWhenAssigningParameter : ParameterAssignError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.CSContracts.Errors.Error _error;

        [DebuggerNonUserCode]
        internal ErrorWhenAssigningParameter(Morph.CSContracts.Errors.Error _error) : base(4)
        {
          this._error = _error;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        public Morph.CSContracts.Errors.Error error
        {
          [DebuggerNonUserCode]
          get
          {
            return _error;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(ParameterIsNotEvaluatedProxy))]
      public class ParameterIsNotEvaluated : ParameterAssignError
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _parameterName;

        [DebuggerNonUserCode]
        internal ParameterIsNotEvaluated(string _parameterName) : base(3)
        {
          this._parameterName = _parameterName;
        }

        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        [DebuggerNonUserCode]
        public string parameterName
        {
          [DebuggerNonUserCode]
          get
          {
            return _parameterName;
          }
        }
      }
    }

    /// <summary>
    /// Union that says whether run results are collected. Ignore (tag 0, a shared singleton) does
    /// not collect them. AppendColumns (tag 1) collects the column from each run, and None as its
    /// table name stands for the default result table. Besides equality, it supports ordering.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class ResultAggregationMode : IEquatable<ResultAggregationMode>, IStructuralEquatable, IComparable<ResultAggregationMode>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly ResultAggregationMode _unique_Ignore = new _Ignore();

      [DebuggerNonUserCode]
      internal ResultAggregationMode()
      {
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public static ResultAggregationMode Ignore
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return _unique_Ignore;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsIgnore
      {
        [DebuggerNonUserCode]
        get
        {
          return this is _Ignore;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static ResultAggregationMode NewAppendColumns(FSharpOption<string> _resultTableName)
      {
        return new AppendColumns(_resultTableName);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsAppendColumns
      {
        [DebuggerNonUserCode]
        get
        {
          return this is AppendColumns;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          if (this is AppendColumns)
          {
            return 1;
          }
          else
          {
            return 0;
          }
        }
      }

      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ResultAggregationMode, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ResultAggregationMode, string>, Microsoft.FSharp.Core.Unit, string, string, ResultAggregationMode>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Ordering: a null receiver sorts before any instance, and Ignore sorts before AppendColumns
      /// by tag difference (0 - 1 = -1). Two AppendColumns compare their table name options with
      /// F#'s generic comparer, under which None sorts before Some.
      /// </summary>
      public int CompareTo(ResultAggregationMode obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Tags are recomputed from the runtime type: AppendColumns is 1, and anything else is
            // 0.
            int tag1 = this is AppendColumns ? 1 : 0;
            int tag2 = obj is AppendColumns ? 1 : 0;
            if (tag1 == tag2)
            {
              if (this is AppendColumns)
              {
                AppendColumns ac1 = (AppendColumns)this;
                AppendColumns ac2 = (AppendColumns)obj;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, ac1._resultTableName, ac2._resultTableName);
              }
              return 0;
            }
            return tag1 - tag2;
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Casting obj throws InvalidCastException for a non-null object of another type. A null obj
      /// is compared as a null mode.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((ResultAggregationMode)obj);
      }

      public int CompareTo(object obj, IComparer comp)
      {
        ResultAggregationMode objTyped = (ResultAggregationMode)obj;
        if (this != null)
        {
          if (objTyped != null)
          {
            int tag1 = this is AppendColumns ? 1 : 0;
            int tag2 = objTyped is AppendColumns ? 1 : 0;
            if (tag1 == tag2)
            {
              if (this is AppendColumns)
              {
                AppendColumns ac1 = (AppendColumns)this;
                AppendColumns ac2 = (AppendColumns)objTyped;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, ac1._resultTableName, ac2._resultTableName);
              }
              return 0;
            }
            return tag1 - tag2;
          }
          return 1;
        }
        if (objTyped != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Ignore hashes to 0. AppendColumns seeds 1, giving a shift part of (1 &lt;&lt; 6) + (1
      /// &gt;&gt; 2) = 64, and then mixes in its option's hash.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          if (this is AppendColumns)
          {
            AppendColumns appendColumns = (AppendColumns)this;
            num = 1;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, appendColumns._resultTableName) + ((num << 6) + (num >> 2)));
            return num;
          }
          return 0;
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ResultAggregationMode o = obj as ResultAggregationMode;
          if (o != null)
          {
            int tag1 = this is AppendColumns ? 1 : 0;
            int tag2 = o is AppendColumns ? 1 : 0;
            if (tag1 == tag2)
            {
              if (this is AppendColumns)
              {
                AppendColumns ac1 = (AppendColumns)this;
                AppendColumns ac2 = (AppendColumns)o;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, ac1._resultTableName, ac2._resultTableName);
              }
              return true;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      public bool Equals(ResultAggregationMode obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int tag1 = this is AppendColumns ? 1 : 0;
            int tag2 = obj is AppendColumns ? 1 : 0;
            if (tag1 == tag2)
            {
              if (this is AppendColumns)
              {
                AppendColumns ac1 = (AppendColumns)this;
                AppendColumns ac2 = (AppendColumns)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(ac1._resultTableName, ac2._resultTableName);
              }
              return true;
            }
            return false;
          }
          return false;
        }
        return !(obj != null);
      }

      public sealed override bool Equals(object obj)
      {
        ResultAggregationMode o = obj as ResultAggregationMode;
        if (o != null)
        {
          return Equals(o);
        }
        return false;
      }

      [SpecialName]
      internal sealed class AppendColumnsProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal AppendColumns item;

        [DebuggerNonUserCode]
        public AppendColumnsProxy(AppendColumns obj)
        {
          this.item = obj;
        }
      }

      [SpecialName]
      internal sealed class IgnoreProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _Ignore item;

        [DebuggerNonUserCode]
        public IgnoreProxy(_Ignore obj)
        {
          this.item = obj;
        }
      }

      /// <summary>
      /// Stores the table name option as given. iterateColumns passes it on to
      /// CallActionHelpers.SelectTable.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(AppendColumnsProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class AppendColumns : ResultAggregationMode
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<string> _resultTableName;

        [DebuggerNonUserCode]
        internal AppendColumns(FSharpOption<string> resultTableName) : base()
        {
          _resultTableName = resultTableName;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public FSharpOption<string> resultTableName
        {
          [DebuggerNonUserCode]
          get
          {
            return _resultTableName;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(IgnoreProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal sealed class _Ignore : ResultAggregationMode
      {
        [DebuggerNonUserCode]
        internal _Ignore() : base()
        {
        }
      }
    }

    /// <summary>
    /// Pairs one output Field with a ResultFieldType that records how it arose: New for a column
    /// taken from a run, NotInvolved for an input field passed through. AggregateResultFields
    /// builds the final array of these, and addColumnToResultField uses the type to decide whether
    /// a field is recreated through the action.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ResultField : IEquatable<ResultField>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ResultFieldType _type;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Morph.FSContracts.Field _field;

      public ResultField(ResultFieldType type, Morph.FSContracts.Field field)
      {
        this._type = type;
        this._field = field;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public ResultFieldType Type
      {
        get
        {
          return _type;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public Morph.FSContracts.Field Field
      {
        get
        {
          return _field;
        }
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ResultField, string>, Microsoft.FSharp.Core.Unit, string, string, ResultField>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Hashes _field first and then mixes in the type's hash. Starting from num = 0, the first
      /// step adds only the field hash and the constant.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num =
            -1640531527
            + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.Field>(comp, this._field) + ((num << 6) + (num >> 2)))
          ;
          num =
            -1640531527
            + (this._type.GetHashCode(comp) + ((num << 6) + (num >> 2)))
          ;
          return num;
        }
        else
        {
          return 0;
        }
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// The type is compared before the field, so two results of different types are unequal
      /// without their fields being compared.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ResultField o;
          ResultFieldType a1;
          o = obj as ResultField;
          if (o != null)
          {
            a1 = this._type;
            if (a1.Equals(o._type, comp))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.Field>(comp, this._field, o._field);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      public bool Equals(ResultField obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_type.Equals(obj._type))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.Field>(this._field, obj._field);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      public sealed override bool Equals(object obj)
      {
        ResultField o;
        o = obj as ResultField;
        if (o != null)
        {
          return Equals(o);
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Three cases without data, each a single shared instance: New (0), Involved (1) and
    /// NotInvolved (2). The class is sealed and its constructor internal, so equality, hashing and
    /// ordering depend only on _tag. For example, NotInvolved.CompareTo(New) is 2 - 0 = 2.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public sealed class ResultFieldType : IEquatable<ResultFieldType>, IStructuralEquatable, IComparable<ResultFieldType>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly ResultFieldType _unique_New = new ResultFieldType(0);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly ResultFieldType _unique_Involved = new ResultFieldType(1);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly ResultFieldType _unique_NotInvolved = new ResultFieldType(2);

      [DebuggerNonUserCode]
      internal ResultFieldType(int _tag)
      {
        this._tag = _tag;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static ResultFieldType New
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return _unique_New;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsNew
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public static ResultFieldType Involved
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return _unique_Involved;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsInvolved
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public static ResultFieldType NotInvolved
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        get
        {
          return _unique_NotInvolved;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsNotInvolved
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }

      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ResultFieldType, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ResultFieldType, string>, Microsoft.FSharp.Core.Unit, string, string, ResultFieldType>("%+A")).Invoke(this);
      }

      public int CompareTo(ResultFieldType obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int tag1;
            int tag2;
            tag1 = this._tag;
            tag2 = obj._tag;
            if (tag1 == tag2)
            {
              return 0;
            }
            else
            {
              return tag1 - tag2;
            }
          }
          else
          {
            return 1;
          }
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }

      public int CompareTo(object obj)
      {
        return CompareTo((ResultFieldType)obj);
      }

      public int CompareTo(object obj, IComparer comp)
      {
        ResultFieldType objTyped;
        objTyped = (ResultFieldType)obj;
        if (this != null)
        {
          if (objTyped != null)
          {
            int tag1;
            int tag2;
            tag1 = this._tag;
            tag2 = objTyped._tag;
            if (tag1 == tag2)
            {
              return 0;
            }
            else
            {
              return tag1 - tag2;
            }
          }
          else
          {
            return 1;
          }
        }
        else
        {
          if (objTyped != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }

      /// <summary>
      /// The hash is the tag itself, 0 to 2.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          return this._tag;
        }
        else
        {
          return 0;
        }
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ResultFieldType o;
          int tag1;
          int tag2;
          o = obj as ResultFieldType;
          if (o != null)
          {
            tag1 = this._tag;
            tag2 = o._tag;
            return tag1 == tag2;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      public bool Equals(ResultFieldType obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int tag1;
            int tag2;
            tag1 = this._tag;
            tag2 = obj._tag;
            return tag1 == tag2;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      public sealed override bool Equals(object obj)
      {
        ResultFieldType o;
        o = obj as ResultFieldType;
        if (o != null)
        {
          return Equals(o);
        }
        else
        {
          return false;
        }
      }
    }

    [Serializable]
    internal sealed partial class RunBody : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<Types.ActionResult>>
    {
      /// <summary>
      /// State captured by Run: the run function, context and action it was called with, held for
      /// the body that runAsTask executes.
      /// </summary>
      public FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> runFn;
      public EvaluationContext context;
      public Morph.CSContracts.Actions.IterateColumnAction action;
      [DebuggerNonUserCode]
      internal RunBody(FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> c, EvaluationContext d, Morph.CSContracts.Actions.IterateColumnAction e)
      {
        runFn = c;
        context = d;
        action = e;
      }
    }

    [Serializable]
    internal sealed partial class RunAwaitContinuation : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<Types.ActionResult>>
    {
      /// <summary>
      /// Awaiter of a Result holding either an ActionResult or an IterateColumnError, the same type
      /// that runPure returns.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<FSharpResult<Types.ActionResult, IterateColumnError>> awt;
      [DebuggerNonUserCode]
      internal RunAwaitContinuation(TaskAwaiter<FSharpResult<Types.ActionResult, IterateColumnError>> c)
      {
        awt = c;
      }
    }

    /// <summary>
    /// Function object that assignParameters maps over the call parameters. It captures the called
    /// model, the current project's parameters and the metadataset, so each call needs only the
    /// CallParameter.
    /// </summary>
    [Serializable]
    internal sealed class AssignCallParameter : FSharpFunc<Morph.CSContracts.Actions.CallParameter, FSharpResult<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError>>
    {
      public Model calledModel;
      public Morph.CSContracts.Parameters.ParameterCollection currentProjectParameters;
      public Morph.CSContracts.MetaDataset metadataset;
      [DebuggerNonUserCode]
      internal AssignCallParameter(Model b, Morph.CSContracts.Parameters.ParameterCollection c, Morph.CSContracts.MetaDataset d)
      {
        calledModel = b;
        currentProjectParameters = c;
        metadataset = d;
      }
      /// <summary>
      /// Looks the target up by exact name among calledModel.Parameters, taking the first match. It
      /// then either picks an error or parses the value, and finally binds the parsed cell into
      /// calledModel. The checks run in a fixed order: not found, then calculated, then
      /// parseParameterValue.
      /// </summary>
      public override FSharpResult<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError> Invoke(Morph.CSContracts.Actions.CallParameter a)
      {
        string name;
        Morph.CSContracts.TypifiedText value;
        FSharpOption<Morph.CSContracts.Parameters.ParameterBase> parameterBaseOption;
        Morph.CSContracts.Parameters.ParameterCollection pars_1;
        name = a.ParameterName;
        value = a.Value;
        pars_1 = calledModel.Parameters;
        parameterBaseOption = SeqModule.TryFind<Morph.CSContracts.Parameters.ParameterBase>(new HasParameterName(name), pars_1);
        NewParameterResultOrError bindParameter = new NewParameterResultOrError(calledModel);
        Morph.CSContracts.TypifiedTextType valueType = value.Type;
        FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError> parameterResult;
        if (parameterBaseOption != null)
        {
          // IsCalculated is checked before the value type, so a calculated target is refused even
          // for valid Text.
          if (parameterBaseOption.Value.IsCalculated)
          {
            Morph.CSContracts.Parameters.ParameterBase parameter = parameterBaseOption.Value;
            parameterResult = FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewError(ParameterAssignError.NewCannotAssignCalculatedParameter(parameter.Name));
          }
          else
          {
            // Only a found, non-calculated parameter reaches this point, so the option passed on
            // is always Some here.
            parameterResult = IterateColumn.parseParameterValue(currentProjectParameters, metadataset, name, value, parameterBaseOption, valueType);
          }
        }
        else
        {
          // When the parameter is not found, the error carries the requested name and the called
          // model's location description; failWithError prints them in that order.
          parameterResult = FSharpResult<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, ParameterAssignError>.NewError(ParameterAssignError.NewCannotFindParameterInProject(name, calledModel.Location.Description));
        }
        // Bind runs NewParameterResultOrError only for an Ok value, so a failed lookup or parse
        // never reaches BindParameter.
        return ResultModule.Bind<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError>(bindParameter, parameterResult);
      }
    }

    /// <summary>
    /// Curried adapter over a two-string formatter. Invoke applies the first string and wraps the
    /// partial result in FormatTwoArgsApplied, which applies the second. parseParameterValue feeds
    /// it both strings with InvokeFast.
    /// </summary>
    [Serializable]
    internal sealed class FormatTwoArgs : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;
      [DebuggerNonUserCode]
      internal FormatTwoArgs(FSharpFunc<string, FSharpFunc<string, string>> b)
      {
        clo1 = b;
      }
      public override FSharpFunc<string, string> Invoke(string b)
      {
        FSharpFunc<string, string> c = clo1.Invoke(b);
        return new FormatTwoArgsApplied(c);
      }
    }

    /// <summary>
    /// Applies the second string to the formatter that already holds the first, and returns the
    /// finished message.
    /// </summary>
    [Serializable]
    internal sealed class FormatTwoArgsApplied : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;
      [DebuggerNonUserCode]
      internal FormatTwoArgsApplied(FSharpFunc<string, string> c)
      {
        clo2 = c;
      }
      public override string Invoke(string c)
      {
        return clo2.Invoke(c);
      }
    }

    /// <summary>
    /// Second stage of AssignCallParameter: binds the parsed Cell to the parameter's name on the
    /// called model. On success, the ParameterBase returned by BindParameter becomes the result. An
    /// Error is wrapped as ErrorWhenAssigningParameter.
    /// </summary>
    [Serializable]
    internal sealed class NewParameterResultOrError : FSharpFunc<Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell>, FSharpResult<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError>>
    {
      public Model calledModel;
      [DebuggerNonUserCode]
      internal NewParameterResultOrError(Model b)
      {
        calledModel = b;
      }
      public override FSharpResult<Morph.CSContracts.Parameters.ParameterBase, ParameterAssignError> Invoke(Tuple<Morph.CSContracts.Parameters.ParameterBase, Cell> a)
      {
        Morph.CSContracts.Parameters.ParameterBase parameter;
        Cell result;
        parameter = a.Item1;
        result = a.Item2;
        return ResultModule.MapError<Morph.CSContracts.Errors.Error, ParameterAssignError, Morph.CSContracts.Parameters.ParameterBase>(ToErrorWhenAssigningParameter.Instance, calledModel.BindParameter(parameter.Name, result));
      }
    }

    /// <summary>
    /// Shared stateless instance that maps an Error to the ErrorWhenAssigningParameter case.
    /// </summary>
    [Serializable]
    internal sealed class ToErrorWhenAssigningParameter : FSharpFunc<Morph.CSContracts.Errors.Error, ParameterAssignError>
    {
      [DebuggerNonUserCode]
      internal ToErrorWhenAssigningParameter()
      {
      }
      internal static readonly ToErrorWhenAssigningParameter Instance = new ToErrorWhenAssigningParameter();
      public override ParameterAssignError Invoke(Morph.CSContracts.Errors.Error a)
      {
        return ParameterAssignError.NewErrorWhenAssigningParameter(a);
      }
    }

    /// <summary>
    /// The same curried adapter as FormatTwoArgs, but over the failing formatter used for
    /// CannotFindParameterInProject, so applying the second string throws instead of returning.
    /// </summary>
    [Serializable]
    internal sealed class FailFormatTwoArgs<T> : FSharpFunc<string, FSharpFunc<string, T>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, T>> clo1;
      [DebuggerNonUserCode]
      internal FailFormatTwoArgs(FSharpFunc<string, FSharpFunc<string, T>> b)
      {
        clo1 = b;
      }
      public override FSharpFunc<string, T> Invoke(string b)
      {
        FSharpFunc<string, T> c = clo1.Invoke(b);
        return new FailFormatTwoArgsApplied<T>(c);
      }
    }

    [Serializable]
    internal sealed class FailFormatTwoArgsApplied<T> : FSharpFunc<string, T>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, T> clo2;
      [DebuggerNonUserCode]
      internal FailFormatTwoArgsApplied(FSharpFunc<string, T> c)
      {
        clo2 = c;
      }
      public override T Invoke(string c)
      {
        return clo2.Invoke(c);
      }
    }

    [Serializable]
    internal sealed partial class RunIterationBody : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>>
    {
      /// <summary>
      /// Inputs captured by runIteration: the run function, the column name to look for, the called
      /// model, the evaluation context, the bound parameters and the field being iterated.
      /// </summary>
      public FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> run;
      public string columnName;
      public Model calledModel;
      public EvaluationContext context;
      public Morph.CSContracts.Parameters.ParameterBase[] parametersWithValues;
      public Morph.FSContracts.Field field;
      [DebuggerNonUserCode]
      internal RunIterationBody(FSharpFunc<Model, Task<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>> b, string c, Model d, EvaluationContext e, Morph.CSContracts.Parameters.ParameterBase[] f, Morph.FSContracts.Field g)
      {
        run = b;
        columnName = c;
        calledModel = d;
        context = e;
        parametersWithValues = f;
        field = g;
      }
    }

    /// <summary>
    /// Stateless visitor over actions. A SandboxAction is left alone, and every other action has
    /// InvalidateOutput called on it. The unit result is represented by null.
    /// </summary>
    [Serializable]
    internal sealed class InvalidateNonSandboxOutput : FSharpFunc<Morph.CSContracts.Actions.ActionBase, Microsoft.FSharp.Core.Unit>
    {
      [DebuggerNonUserCode]
      internal InvalidateNonSandboxOutput()
      {
      }
      internal static readonly InvalidateNonSandboxOutput Instance = new InvalidateNonSandboxOutput();
      public override Microsoft.FSharp.Core.Unit Invoke(Morph.CSContracts.Actions.ActionBase a)
      {
        var b = a as Morph.CSContracts.Actions.SandboxAction;
        if (b != null)
        {
          return null;
        }
        else
        {
          a.InvalidateOutput();
          return null;
        }
      }
    }

    [Serializable]
    internal sealed partial class RunIterationAwaitContinuation : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>>
    {
      /// <summary>
      /// Holds the awaiter of the run's (cancelled, errors, warnings, table) tuple, together with
      /// the column name, called model, bound parameters and field. Together these are the
      /// arguments of iterationResultOfRun.
      /// </summary>
      public string columnName;
      public Model calledModel;
      public Morph.CSContracts.Parameters.ParameterBase[] parametersWithValues;
      public Morph.FSContracts.Field field;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>> awt;
      [DebuggerNonUserCode]
      internal RunIterationAwaitContinuation(string b, Model c, Morph.CSContracts.Parameters.ParameterBase[] d, Morph.FSContracts.Field e, TaskAwaiter<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>> f)
      {
        columnName = b;
        calledModel = c;
        parametersWithValues = d;
        field = e;
        awt = f;
      }
    }

    /// <summary>
    /// Lifts a ParameterAssignError into case 4 of IterateColumnError, so that parameter failures
    /// share the action's error type.
    /// </summary>
    [Serializable]
    internal sealed class ToParameterAssignError : FSharpFunc<ParameterAssignError, IterateColumnError>
    {
      [DebuggerNonUserCode]
      internal ToParameterAssignError()
      {
      }
      internal static readonly ToParameterAssignError Instance = new ToParameterAssignError();
      public override IterateColumnError Invoke(ParameterAssignError a)
      {
        return IterateColumnError.NewParameterAssignError(a);
      }
    }

    /// <summary>
    /// Continuation of iterateColumns, run with the bound parameter array once assignment has
    /// succeeded. It maps every input field, excluded ones included, to a task through
    /// IterateField. TaskResult.oksOrFirstErrorSeq combines those results into an array of optional
    /// ResultFields or the first error, and on success the array goes to AggregateResultFields.
    /// </summary>
    [Serializable]
    internal sealed class IterateFields : FSharpFunc<Morph.CSContracts.Parameters.ParameterBase[], Task<FSharpResult<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>>
    {
      public IterateColumnsConfig config;
      public List<Morph.CSContracts.Errors.Warning> warnings;
      public HashSet<Morph.FSContracts.Field> excludedFieldsSet;
      public Morph.FSContracts.Field[] fields;
      public Model calledModel;
      public bool isAppend;
      [DebuggerNonUserCode]
      internal IterateFields(IterateColumnsConfig b, List<Morph.CSContracts.Errors.Warning> c, HashSet<Morph.FSContracts.Field> d, Morph.FSContracts.Field[] e, Model f, bool g)
      {
        config = b;
        warnings = c;
        excludedFieldsSet = d;
        fields = e;
        calledModel = f;
        isAppend = g;
      }
      public override Task<FSharpResult<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> Invoke(Morph.CSContracts.Parameters.ParameterBase[] a)
      {
        return Morph.FSContracts.Helper.taskResult.Bind<FSharpOption<ResultField>[], IterateColumnError, Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>>(Morph.FSContracts.TaskResult.oksOrFirstErrorSeq<FSharpOption<ResultField>, IterateColumnError>(SeqModule.Map<Morph.FSContracts.Field, Task<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>>(new IterateField(config, warnings, excludedFieldsSet, calledModel, isAppend, a), fields)), new AggregateResultFields(config, warnings, fields, isAppend));
      }
    }

    /// <summary>
    /// Per-field step. An excluded field skips the run and comes back at once as a NotInvolved
    /// ResultField wrapped in Some. Any other field is started as an IterateFieldBody through
    /// runAsTask. _arg1 is the bound parameter array from IterateFields.
    /// </summary>
    [Serializable]
    internal sealed class IterateField : FSharpFunc<Morph.FSContracts.Field, Task<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>>
    {
      public IterateColumnsConfig config;
      public List<Morph.CSContracts.Errors.Warning> warnings;
      public HashSet<Morph.FSContracts.Field> excludedFieldsSet;
      public Model calledModel;
      public bool isAppend;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.CSContracts.Parameters.ParameterBase[] _arg1;
      [DebuggerNonUserCode]
      internal IterateField(IterateColumnsConfig b, List<Morph.CSContracts.Errors.Warning> c, HashSet<Morph.FSContracts.Field> d, Model e, bool f, Morph.CSContracts.Parameters.ParameterBase[] g)
      {
        config = b;
        warnings = c;
        excludedFieldsSet = d;
        calledModel = e;
        isAppend = f;
        _arg1 = g;
      }
      public override Task<FSharpResult<FSharpOption<ResultField>, IterateColumnError>> Invoke(Morph.FSContracts.Field a)
      {
        // Uses the HashSet built in iterateColumns, so exclusion is decided by Field equality.
        if (excludedFieldsSet.Contains(a))
        {
          ResultField resultField;
          // The excluded field itself is returned unchanged. In append mode it therefore still
          // appears in the output and is padded like the run results.
          resultField = new ResultField(ResultFieldType.NotInvolved, a);
          return Task.FromResult(FSharpResult<FSharpOption<ResultField>, IterateColumnError>.NewOk(FSharpOption<ResultField>.Some(resultField)));
        }
        else
        {
          return TplPrimitives.runAsTask<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>(new IterateFieldBody(config, warnings, calledModel, isAppend, _arg1, a));
        }
      }
    }

    [Serializable]
    internal sealed partial class IterateFieldBody : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>>
    {
      /// <summary>
      /// Captured for one field's body: the config, the shared warnings list, the called model, the
      /// append flag and _arg1, the bound parameters, all taken from IterateField.
      /// </summary>
      public IterateColumnsConfig config;
      public List<Morph.CSContracts.Errors.Warning> warnings;
      public Model calledModel;
      public bool isAppend;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.CSContracts.Parameters.ParameterBase[] _arg1;
      public Morph.FSContracts.Field f;
      [DebuggerNonUserCode]
      internal IterateFieldBody(IterateColumnsConfig b, List<Morph.CSContracts.Errors.Warning> c, Model d, bool e, Morph.CSContracts.Parameters.ParameterBase[] f, Morph.FSContracts.Field g)
      {
        config = b;
        warnings = c;
        calledModel = d;
        isAppend = e;
        _arg1 = f;
        this.f = g;
      }
    }

    [Serializable]
    internal sealed partial class IterateFieldAwaitContinuation : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>>
    {
      /// <summary>
      /// Keeps the shared warnings list, the called model and the append flag, the same values
      /// ToResultField needs, together with an awaiter of the Result type that runIteration
      /// returns.
      /// </summary>
      public List<Morph.CSContracts.Errors.Warning> warnings;
      public Model calledModel;
      public bool isAppend;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> awt;
      [DebuggerNonUserCode]
      internal IterateFieldAwaitContinuation(List<Morph.CSContracts.Errors.Warning> c, Model d, bool e, TaskAwaiter<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> f)
      {
        warnings = c;
        calledModel = d;
        isAppend = e;
        awt = f;
      }
    }

    /// <summary>
    /// Converts a successful iteration result into an optional ResultField. Warnings are appended
    /// to the shared list before the case is examined, so they are kept even when the field yields
    /// nothing or an error. NoColumnFieldInResult gives Ok None. NoResultReturned gives Ok None in
    /// Ignore mode but a NoResultTableDefined error in append mode. IteratedField gives Some with
    /// type New.
    /// </summary>
    [Serializable]
    internal sealed class ToResultField : FSharpFunc<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, FSharpResult<FSharpOption<ResultField>, IterateColumnError>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public List<Morph.CSContracts.Errors.Warning> warnings;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Model calledModel;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool isAppend;
      [DebuggerNonUserCode]
      internal ToResultField(List<Morph.CSContracts.Errors.Warning> e, Model f, bool g)
      {
        warnings = e;
        calledModel = f;
        isAppend = g;
      }
      public override FSharpResult<FSharpOption<ResultField>, IterateColumnError> Invoke(Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]> a)
      {
        IterationResult ir;
        Morph.CSContracts.Errors.Warning[] warnings_1;
        ResultField resultField;
        Morph.FSContracts.Field iteratedField;
        ir = a.Item1;
        warnings_1 = a.Item2;
        warnings.AddRange(warnings_1);
        if (ir is IterationResult._NoColumnFieldInResult)
        {
          return FSharpResult<FSharpOption<ResultField>, IterateColumnError>.NewOk(null);
        }
        else
        {
          if (ir is IterationResult._NoResultReturned)
          {
            // Appending expects a table from every run, so in append mode a missing table becomes
            // an error that carries the called model's location.
            if (isAppend)
            {
              return FSharpResult<FSharpOption<ResultField>, IterateColumnError>.NewError(IterateColumnError.NewNoResultTableDefined(calledModel.Location.Description));
            }
            else
            {
              return FSharpResult<FSharpOption<ResultField>, IterateColumnError>.NewOk(null);
            }
          }
          else
          {
            // Any other case is IteratedField. Its field becomes a New ResultField, which
            // addColumnToResultField later recreates through the action.
            iteratedField = ((IterationResult.IteratedField)ir).item;
            resultField = new ResultField(ResultFieldType.New, iteratedField);
            return FSharpResult<FSharpOption<ResultField>, IterateColumnError>.NewOk(FSharpOption<ResultField>.Some(resultField));
          }
        }
      }
    }

    /// <summary>
    /// Final step over the per-field options. In append mode the None values are dropped, and every
    /// remaining field, excluded NotInvolved ones included, is padded to the length of the longest.
    /// In Ignore mode the options are not used, and each input field is returned as NotInvolved.
    /// Either way, the shared warnings list is copied into the result here.
    /// </summary>
    [Serializable]
    internal sealed class AggregateResultFields : FSharpFunc<FSharpOption<ResultField>[], Task<FSharpResult<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>>
    {
      public IterateColumnsConfig config;
      public List<Morph.CSContracts.Errors.Warning> warnings;
      public Morph.FSContracts.Field[] fields;
      public bool isAppend;
      [DebuggerNonUserCode]
      internal AggregateResultFields(IterateColumnsConfig b, List<Morph.CSContracts.Errors.Warning> c, Morph.FSContracts.Field[] d, bool e)
      {
        config = b;
        warnings = c;
        fields = d;
        isAppend = e;
      }
      public override Task<FSharpResult<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> Invoke(FSharpOption<ResultField>[] a)
      {
        ResultField[] fieldsChoosen;
        ResultField[] fieldsChoosen_1;
        int length;
        ResultField r;
        int i;
        int i_1;
        int i_2;
        ResultField r_1;
        ResultField longestFields;
        ResultField[] fieldsEnlargedPickIteration_1;
        ResultField[] fieldsEnlargedPickIteration;
        ResultField[] fieldsNotChoosen;
        Morph.CSContracts.Errors.Warning[] warning_1;
        Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]> t;
        if (isAppend)
        {
          // Choose with the identity option keeps the Some values in input order.
          fieldsChoosen = ArrayModule.Choose<FSharpOption<ResultField>, ResultField>(IdentityOption.Instance, a);
          if (ArrayModule.IsEmpty(fieldsChoosen))
          {
            // When no field produced a column and none was excluded, the result is an empty array
            // rather than a failure in the longest-field search below.
            fieldsChoosen_1 = new ResultField[] { };
          }
          else
          {
            if (fieldsChoosen == null)
            {
              throw new System.ArgumentNullException("array");
            }
            else
            {
              if (fieldsChoosen.Length == 0)
              {
                throw new System.ArgumentException(Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array");
              }
              else
              {
                r = fieldsChoosen[0];
                length = r._field.Length;
                // The search keeps the first field of greatest length, because only a strictly
                // greater length replaces it. For lengths 3, 5, 5 it picks the field at index 1.
                for (i = 1; i < fieldsChoosen.Length; i++)
                {
                  r_1 = fieldsChoosen[i];
                  if (r_1._field.Length > length)
                  {
                    length = r_1._field.Length;
                    r = r_1;
                  }
                }
                longestFields = r;
                if (fieldsChoosen == null)
                {
                  throw new System.ArgumentNullException("array");
                }
                else
                {
                  fieldsEnlargedPickIteration = new ResultField[fieldsChoosen.Length];
                  for (i_1 = 0; i_1 < fieldsEnlargedPickIteration.Length; i_1++)
                  {
                    // Every field, the longest included, passes through addColumnsToResultField.
                    // With lengths 3, 5, 5 the first gains 2 Nothing cells, and the other two are
                    // returned as they are.
                    fieldsEnlargedPickIteration[i_1] = addColumnsToResultField(config, longestFields, fieldsChoosen[i_1]);
                  }
                  fieldsChoosen_1 = fieldsEnlargedPickIteration;
                }
              }
            }
          }
        }
        else
        {
          if (fields == null)
          {
            throw new System.ArgumentNullException("array");
          }
          else
          {
            // Ignore mode: the output is every input field as NotInvolved, in input order,
            // whatever the runs produced.
            fieldsEnlargedPickIteration_1 = new ResultField[fields.Length];
            for (i_2 = 0; i_2 < fieldsEnlargedPickIteration_1.Length; i_2++)
            {
              fieldsEnlargedPickIteration_1[i_2] = new ResultField(ResultFieldType.NotInvolved, fields[i_2]);
            }
            fieldsChoosen_1 = fieldsEnlargedPickIteration_1;
          }
        }
        fieldsNotChoosen = fieldsChoosen_1;
        // The warnings are copied only once the combined per-field result is available, so the
        // array holds what every successful run added.
        warning_1 = warnings.ToArray();
        t = new Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>(fieldsNotChoosen, warning_1);
        return Task.FromResult(FSharpResult<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError>.NewOk(t));
      }
    }

    /// <summary>
    /// Curried adapter that failWithError uses to apply the location description and then the field
    /// name to the ErrorDuringIteration formatter.
    /// </summary>
    [Serializable]
    internal sealed class FormatErrorMessage : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;
      [DebuggerNonUserCode]
      internal FormatErrorMessage(FSharpFunc<string, FSharpFunc<string, string>> b)
      {
        clo1 = b;
      }
      public override FSharpFunc<string, string> Invoke(string b)
      {
        FSharpFunc<string, string> c = clo1.Invoke(b);
        return new FormatErrorMessageApplied(c);
      }
    }

    /// <summary>
    /// Applies the field name to the formatter that already holds the location description, and
    /// returns the message.
    /// </summary>
    [Serializable]
    internal sealed class FormatErrorMessageApplied : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;
      [DebuggerNonUserCode]
      internal FormatErrorMessageApplied(FSharpFunc<string, string> c)
      {
        clo2 = c;
      }
      public override string Invoke(string c)
      {
        return clo2.Invoke(c);
      }
    }

    /// <summary>
    /// Ordinal, case-sensitive name match used to find the result column in a run's output table;
    /// "Sales" does not match "sales".
    /// </summary>
    [Serializable]
    internal sealed class HasColumnName : FSharpFunc<Morph.FSContracts.Field, bool>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public string columnName;
      [DebuggerNonUserCode]
      internal HasColumnName(string b)
      {
        columnName = b;
      }
      public override bool Invoke(Morph.FSContracts.Field a)
      {
        return string.Equals(a.Name, columnName);
      }
    }

    /// <summary>
    /// Builds IteratedField from the captured input field and the column of the matched output
    /// field.
    /// </summary>
    [Serializable]
    internal sealed class ToIteratedField : FSharpFunc<Morph.FSContracts.Field, IterationResult>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.FSContracts.Field field;
      [DebuggerNonUserCode]
      internal ToIteratedField(Morph.FSContracts.Field c)
      {
        field = c;
      }
      public override IterationResult Invoke(Morph.FSContracts.Field a)
      {
        return IterationResult.NewIteratedField(new Morph.FSContracts.Field(field, a.Column));
      }
    }

    /// <summary>
    /// Fallback for DefaultWith when no output field matches. It always returns the shared
    /// NoColumnFieldInResult instance.
    /// </summary>
    [Serializable]
    internal sealed class NoColumnFieldInResultFn : FSharpFunc<Microsoft.FSharp.Core.Unit, IterationResult>
    {
      [DebuggerNonUserCode]
      internal NoColumnFieldInResultFn()
      {
      }
      internal static readonly NoColumnFieldInResultFn Instance = new NoColumnFieldInResultFn();
      public override IterationResult Invoke(Microsoft.FSharp.Core.Unit a)
      {
        return IterationResult.NoColumnFieldInResult;
      }
    }

    /// <summary>
    /// Ordinal, case-sensitive match on a parameter's name, used by AssignCallParameter to find the
    /// target among the called model's parameters.
    /// </summary>
    [Serializable]
    internal sealed class HasParameterName : FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>
    {
      public string parName;
      [DebuggerNonUserCode]
      internal HasParameterName(string b)
      {
        parName = b;
      }
      public override bool Invoke(Morph.CSContracts.Parameters.ParameterBase a)
      {
        return string.Equals(a.Name, parName);
      }
    }

    /// <summary>
    /// Returns its option unchanged, so ArrayModule.Choose keeps exactly the Some values.
    /// </summary>
    [Serializable]
    internal sealed class IdentityOption : FSharpFunc<FSharpOption<ResultField>, FSharpOption<ResultField>>
    {
      [DebuggerNonUserCode]
      internal IdentityOption()
      {
      }
      internal static readonly IdentityOption Instance = new IdentityOption();
      public override FSharpOption<ResultField> Invoke(FSharpOption<ResultField> a)
      {
        return a;
      }
    }

    /// <summary>
    /// Continuation of runPure after createConfig succeeds. It runs iterateColumns with the config
    /// and converts the result with ToActionResult; an error from iterateColumns passes through
    /// unchanged.
    /// </summary>
    [Serializable]
    internal sealed class IterateConfig : FSharpFunc<IterateColumnsConfig, Task<FSharpResult<Types.ActionResult, IterateColumnError>>>
    {
      public Morph.CSContracts.Actions.IterateColumnAction action;
      [DebuggerNonUserCode]
      internal IterateConfig(Morph.CSContracts.Actions.IterateColumnAction action)
      {
        this.action = action;
      }
      public override Task<FSharpResult<Types.ActionResult, IterateColumnError>> Invoke(IterateColumnsConfig config)
      {
        return Morph.FSContracts.Helper.taskResult.Bind<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, IterateColumnError, Types.ActionResult>(iterateColumns(config), new ToActionResult(action));
      }
    }

    /// <summary>
    /// Builds the ActionResult from the aggregated ResultFields. Each one goes through
    /// addColumnToResultField, so New fields are recreated through the action and the rest are
    /// kept. The warnings are passed along, the string array is empty and the last argument is
    /// null.
    /// </summary>
    [Serializable]
    internal sealed class ToActionResult : FSharpFunc<Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]>, Task<FSharpResult<Types.ActionResult, IterateColumnError>>>
    {
      public Morph.CSContracts.Actions.IterateColumnAction action;
      [DebuggerNonUserCode]
      internal ToActionResult(Morph.CSContracts.Actions.IterateColumnAction action)
      {
        this.action = action;
      }
      public override Task<FSharpResult<Types.ActionResult, IterateColumnError>> Invoke(Tuple<ResultField[], Morph.CSContracts.Errors.Warning[]> t)
      {
        Morph.CSContracts.Errors.Warning[] warnings;
        ResultField[] reResREsultFields;
        Morph.FSContracts.Field[] resultFields_1;
        Morph.FSContracts.Field[] resultFields;
        Types.ActionResult actionResult;
        warnings = t.Item2;
        reResREsultFields = t.Item1;
        // A null field array throws ArgumentNullException with the parameter name array before any
        // field is mapped.
        if (reResREsultFields != null)
        {
        }
        else
        {
          throw new System.ArgumentNullException("array");
        }
        resultFields_1 = new Morph.FSContracts.Field[reResREsultFields.Length];
        for (int i = 0; i < resultFields_1.Length; i++)
        {
          resultFields_1[i] = addColumnToResultField(action, reResREsultFields[i]);
        }
        resultFields = resultFields_1;
        actionResult = new Types.ActionResult(resultFields, new string[] { }, warnings, null);
        return Task.FromResult(FSharpResult<Types.ActionResult, IterateColumnError>.NewOk(actionResult));
      }
    }
  }
}
