/*
 * Runs a called model once for each row of an action's input, binding the call parameters to row
 * values and collecting what every run returns. RunIterateAction and RunIterateTableAction load
 * the called model, turn the action's settings into an IterateOptions record through the
 * translation methods, and pass it to RunIteration. RunIteration raises the step count, selects
 * the result table in append mode, and hands the shared warnings list to RunIterationBody. Call
 * parameters become ParameterConfiguration records that pair a parameter of the called model with
 * a constant cell or an input field. ProcessRunResult turns each run's outcome into result fields
 * or, under the Fail option, a CallException. The nested types are unions and records with
 * equality, hashing and ordering by case tag.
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

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.Engine.Types;
using Morph.FSContracts;

using Ply;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Iterate
    {
        #region translation

        /// <summary>
        /// Maps an iteration mode to a ResultAggregationMode. Iterate discards run results.
        /// IterateAndAppendResults appends rows to a result table, named only when the default
        /// table is not used. For example, isDefaultResultTable false with name "Out" gives
        /// AppendRows(Some "Out"). With isDefaultResultTable true the explicit name is ignored and
        /// the result is AppendRows(None).
        /// </summary>
        internal static ResultAggregationMode TranslateAggregationMode(bool isDefaultResultTable, string explicitResultTableName, IterationMode iterationModeEnum)
        {
            switch (iterationModeEnum)
            {
                case IterationMode.Iterate:
                    return Iterate.ResultAggregationMode.Ignore;
                case IterationMode.IterateAndAppendResults:
                    // A null FSharpOption is None, so assigning null below leaves the table name
                    // unset for the default table.
                    FSharpOption<string> resultTableName;
                    if (isDefaultResultTable)
                    {
                        resultTableName = null;
                    }
                    else
                    {
                        resultTableName = FSharpOption<string>.Some(explicitResultTableName);
                    }
                    // RunIteration later passes this optional name to
                    // CallActionHelpers.SelectTable before any row runs.
                    return Iterate.ResultAggregationMode.NewAppendRows(resultTableName);
                default:
                    // Any other enum value goes to Helper.systemfail with a fixed message. The
                    // generic argument gives the switch a typed value on every path.
                    return Helper.systemfail<Iterate.ResultAggregationMode>(FSharpString.Create(-1604481973));
            }
        }

        /// <summary>
        /// Only Halt (Fail) and Continue are accepted; any other enum value fails.
        /// </summary>
        internal static FailureOption TranslateFailureOption(IterationFailureOption failureOption)
        {
            // Fail makes ProcessRunResult throw a CallException on the first row whose run reports
            // errors. Continue lets later rows run and keeps the errors in the results.
            switch (failureOption)
            {
                case IterationFailureOption.Halt:
                    return Iterate.FailureOption.Fail;
                case IterationFailureOption.Continue:
                    return Iterate.FailureOption.Continue;
                default:
                    return Helper.systemfail<Iterate.FailureOption>(FSharpString.Create(-1604481944));
            }
        }

        #endregion

        #region parameter configuration

        /// <summary>
        /// Builds the configuration for one call parameter. The value's type decides how it is
        /// read: List and Column name a field of the input dataset, Text is parsed into a literal
        /// cell, and Parameter names a project parameter whose computed result is copied. oppar is
        /// the called model's parameter found by name. When it is None, or the type is none of
        /// these four, control goes to Helper.systemfail.
        /// </summary>
        internal static ParameterConfiguration CreateParameterConfiguration(Dataset inputDataset, ParameterCollection currentProjectParameters, string parameterName, TypifiedText parameterValue, FSharpOption<ParameterBase> oppar, TypifiedTextType valueType, Unit unit)
        {
            // A null FSharpOption is None, so an unmatched parameter skips the switch and reaches
            // the systemfail call at the end.
            if (oppar != null)
            {
                switch (valueType)
                {
                    // A column of the input: the desktop's call parameters box gives it as Column.
                    case TypifiedTextType.List:
                    case TypifiedTextType.Column:
                        {
                            ParameterBase currentAssignedParameter = oppar.Value;
                            // FindField returns None (null) when no field of the input has this
                            // name. That case falls through to the failure below.
                            FSharpOption<Field> parameterFieldIfAny = inputDataset.FindField(parameterValue.Value);
                            if (parameterFieldIfAny != null)
                            {
                                Field parameterField = parameterFieldIfAny.Value;
                                ColumnBase pColumn = parameterField.Column;
                                // A field backed by a ConstantColumn holds one value for every
                                // row, so it is stored as a ConstantValue with that cell. It keeps
                                // the FieldParameter tag so that createParameterValue later looks
                                // the field up again and reuses its meta column.
                                ConstantColumn parameterLiteralColumn = pColumn as ConstantColumn;
                                if (parameterLiteralColumn != null)
                                {
                                    return new ParameterConfiguration(currentAssignedParameter, AssignedIterationValue.NewConstantValue(parameterLiteralColumn.Constant, parameterField.Name), ParameterAssignType.FieldParameter);
                                }
                                // A field with varying rows is kept whole. The row value is read
                                // later by indexing the field with the row index, in
                                // validateCallParametersIfAny and createParameterValue.
                                return new ParameterConfiguration(currentAssignedParameter, AssignedIterationValue.NewFieldValue(parameterField, parameterField.Name), ParameterAssignType.FieldParameter);
                            }
                            // No input field matches. The two-argument format receives the value
                            // text and then the parameter name, and PrintFormatToStringThenFail
                            // raises an exception with the formatted message.
                            FSharpFunc<string, FSharpFunc<string, ParameterConfiguration>> fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, FSharpFunc<string, ParameterConfiguration>>, ParameterConfiguration>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, ParameterConfiguration>>, Unit, string, ParameterConfiguration, Tuple<string, string>>(FSharpString.Create(-1604481848)));
                            return FSharpFunc<string, string>.InvokeFast<ParameterConfiguration>(fail, parameterValue.Value, parameterName);
                        }
                    case TypifiedTextType.Text:
                        {
                            ParameterBase currentAssignedParameter = oppar.Value;
                            // The text is parsed with the invariant culture and an explicit '.'
                            // character, so the same literal reads the same way whatever the
                            // machine's culture is.
                            Cell paramCell = Cell.ParseNew(parameterValue.Value, CultureInfo.InvariantCulture, '.');
                            // A literal is named after the called model's parameter. The Column
                            // case uses the input field's name instead. This name becomes the name
                            // of the parameter's field in the results.
                            return new ParameterConfiguration(currentAssignedParameter, AssignedIterationValue.NewConstantValue(paramCell, currentAssignedParameter.Name), ParameterAssignType.LiteralParameter);
                        }
                    case TypifiedTextType.Parameter:
                        {
                            ParameterBase currentAssignedParameter = oppar.Value;
                            // The value text is the name of a parameter of the current project.
                            // Its already computed Result is copied once and stays constant for
                            // every row.
                            ParameterBase projectParameter = currentProjectParameters.FindByName(parameterValue.Value);
                            FSharpOption<Cell> projectParameterResult = projectParameter.Result;
                            // A project parameter without a result fails with a message that names
                            // that parameter, rather than passing an empty value to the called
                            // model.
                            if (projectParameterResult == null)
                            {
                                return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, ParameterConfiguration>, ParameterConfiguration>(new PrintfFormat<FSharpFunc<string, ParameterConfiguration>, Unit, string, ParameterConfiguration, string>(FSharpString.Create(-1604481920))).Invoke(projectParameter.Name);
                            }
                            Cell cell = projectParameterResult.Value;
                            // The constant is named after the project parameter, not after the
                            // called model's parameter it is assigned to.
                            return new ParameterConfiguration(currentAssignedParameter, AssignedIterationValue.NewConstantValue(cell, projectParameter.Name), ParameterAssignType.ConstParameter);
                        }
                }
            }
            // Reached when oppar is None or when the value type is none of List, Column, Text or
            // Parameter.
            return Helper.systemfail<ParameterConfiguration>(FSharpString.Create(-1604482031));
        }

        /// <summary>
        /// Turns each incoming call parameter, in order, into a ParameterConfiguration against the
        /// called model's parameters. The array keeps the incoming order, and ProcessRunResult
        /// reuses that order as the call order it reports. A calculated target parameter throws an
        /// Exception. A name the called model lacks fails with the parameter name and the called
        /// model's location description.
        /// </summary>
        internal static ParameterConfiguration[] CreateParameterConfigurations(Model calledModel, Dataset inputDataset, ParameterCollection currentProjectParameters, CallParameterCollection incomingCallParameters)
        {
            FSharpFunc<CallParameter, ParameterConfiguration> fn = FSharpFunc<CallParameter, ParameterConfiguration>.FromConverter(callParameter =>
            {
                string parameterName = callParameter.ParameterName;
                TypifiedText parameterValue = callParameter.Value;
                IEnumerable<ParameterBase> calledParameters = calledModel.Parameters;
                // TryFind returns the first parameter whose name matches. string.Equals compares
                // ordinally and is case-sensitive, so "Rate" does not match "rate".
                FSharpOption<ParameterBase> parameterToAssignTo = SeqModule.TryFind<ParameterBase>(FSharpFunc<ParameterBase, bool>.FromConverter(p => string.Equals(p.Name, parameterName)), calledParameters);
                TypifiedTextType valueType = parameterValue.Type;

                if (parameterToAssignTo != null)
                {
                    // Calculated parameters cannot take an incoming value. The formatted message
                    // names the parameter, and a plain Exception is thrown.
                    if (parameterToAssignTo.Value.IsCalculated)
                    {
                        ParameterBase par = parameterToAssignTo.Value;
                        string eString = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(FSharpString.Create(-1604484141))).Invoke(par.Name);
                        throw new Exception(eString);
                    }
                    return CreateParameterConfiguration(inputDataset, currentProjectParameters, parameterName, parameterValue, parameterToAssignTo, valueType, null);
                }

                // No parameter of the called model has this name. The message takes the parameter
                // name first and the called model's location description second.
                FSharpFunc<string, FSharpFunc<string, ParameterConfiguration>> fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, FSharpFunc<string, ParameterConfiguration>>, ParameterConfiguration>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, ParameterConfiguration>>, Unit, string, ParameterConfiguration, Tuple<string, string>>(FSharpString.Create(-1604484192)));
                return FSharpFunc<string, string>.InvokeFast<ParameterConfiguration>(fail, parameterName, calledModel.Location.Description);
            });

            // Seq.map is lazy. ToArray forces every mapping now, so a bad parameter raises during
            // this call rather than whenever the sequence is first read.
            return SeqModule.ToArray<ParameterConfiguration>(SeqModule.Map<CallParameter, ParameterConfiguration>(fn, incomingCallParameters));
        }

        #endregion

        #region code gen support

        /// <summary>
        /// Turns a row's errors into one cell. An empty array gives Cell.Nothing. Otherwise only
        /// the first error's message is kept: for errors e1 and e2 the cell is an error with e1's
        /// message.
        /// </summary>
        internal static Cell ConcatenateErrors(Error[] arguments)
        {
            if (arguments.Length == 0)
            {
                return Cell.Nothing;
            }
            return Cell.NewError(arguments[0].Message);
        }

        /// <summary>
        /// Binds the value each configuration has for row rowIndex to the called model's parameter
        /// of the same name. It returns the errors of the bindings that fail, in configuration
        /// order. A constant gives the same cell on every row, and a field gives its cell at
        /// rowIndex. A successful binding adds nothing, and its Ok value is not used here.
        /// </summary>
        internal static Error[] validateCallParametersIfAny(Model calledModel, ParameterConfiguration[] parametersWithValues, int rowIndex)
        {
            FSharpFunc<ParameterConfiguration, FSharpOption<Error>> mapping = FSharpFunc<ParameterConfiguration, FSharpOption<Error>>.FromConverter(parameterConfiguration =>
            {
                AssignedIterationValue assignedValue = parameterConfiguration.assignmentValue;
                Cell value;
                // The union has only the ConstantValue and FieldValue cases, so anything that is
                // not a constant is cast to FieldValue.
                if (assignedValue is AssignedIterationValue.ConstantValue)
                {
                    value = ((AssignedIterationValue.ConstantValue)assignedValue).item1;
                }
                else
                {
                    AssignedIterationValue.FieldValue fieldValue = (AssignedIterationValue.FieldValue)assignedValue;
                    // The field is indexed by row, so rowIndex must lie within the field's length.
                    value = fieldValue.item1[rowIndex];
                }
                FSharpResult<ParameterBase, Error> validation = calledModel.BindParameter(parameterConfiguration.parameter.Name, value);
                if (validation.IsError)
                {
                    Error error = validation.ErrorValue;
                    // When a value is rejected, both ResultOverride and Result of the called
                    // model's parameter are set to that value. The parameter object is the one
                    // held by the configuration, so the change is visible through the called
                    // model.
                    parameterConfiguration.parameter.ResultOverride = FSharpOption<Cell>.Some(value);
                    parameterConfiguration.parameter.Result = FSharpOption<Cell>.Some(value);
                    return FSharpOption<Error>.Some(error);
                }
                // null is None, which Choose drops. When every binding succeeds, the result is an
                // empty array.
                return null;
            });

            return ArrayModule.Choose<ParameterConfiguration, Error>(mapping, parametersWithValues);
        }

        /// <summary>
        /// Turns one row's run outcome into that row's result fields, errors and warnings. The
        /// order of checks matters. Cancellation is tested first, so a cancelled row throws
        /// OperationCanceledException even when it also has errors. Under the Fail option any error
        /// throws a CallException. Otherwise the aggregation mode, the errors and the result table
        /// decide which fields come back.
        /// </summary>
        internal static Ply<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> ProcessRunResult(ActionBase tranBase, IterateOptions options, Model calledModel, ParameterConfiguration[] parametersWithValues, int rowIndex, bool cancelled, Error[] errors, Warning[] warnings, FSharpOption<Table> resultTable)
        {
            // hasErrors reads errors.Length, so errors must be non-null. An empty array means the
            // run succeeded.
            bool hasErrors = errors.Length > 0;
            if (cancelled)
            {
                throw new OperationCanceledException();
            }
            if (hasErrors)
            {
                if (options.failureOption.Equals(Iterate.FailureOption.Fail, LanguagePrimitives.GenericEqualityComparer))
                {
                    FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>(FSharpString.Create(-1604481878)));
                    // The row number in the message is one-based: the row at index 0 is reported
                    // as row 1.
                    string arg = FSharpFunc<string, int>.InvokeFast<string>(format, calledModel.Location.Description, rowIndex + 1);
                    // This check guards the element-by-element copy below. The same check appears
                    // before each loop over parametersWithValues in this method.
                    if (parametersWithValues == null)
                    {
                        throw new ArgumentNullException(FSharpString.Create(-1604468466));
                    }
                    // Copies the called model's parameters in configuration order, which is the
                    // incoming call order.
                    ParameterBase[] array = new ParameterBase[parametersWithValues.Length];
                    for (int num = 0; num < array.Length; num++)
                    {
                        array[num] = parametersWithValues[num].parameter;
                    }
                    ParameterBase[] parametersCallSortOrder = array;
                    // The parameters are passed to ApplyParameters as an F# list. The array it
                    // returns goes to the exception as a second ordering, next to the call order.
                    ParameterBase[] parametersSortOrder = calledModel.ApplyParameters(ListModule.OfArray(parametersCallSortOrder));
                    // The exception carries the formatted message, all of the row's errors, the
                    // called model's location and both parameter orders.
                    throw new Morph.CSContracts.CallException(arg, errors, calledModel.Location, parametersCallSortOrder, parametersSortOrder);
                }
            }

            // Everything above runs when the method is called, so the throws happen before any Ply
            // is built. The continuation below only decides the result fields.
            return TplPrimitives.combine<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>(TplPrimitives.zero, FSharpFunc<Unit, Ply<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>>.FromConverter(unit =>
            {
                FSharpOption<Field[]> resultFields;
                // In Ignore mode no fields are returned, and the result table is not read. Errors
                // and warnings are still passed on.
                if (options.aggregationMode is Iterate.ResultAggregationMode._Ignore)
                {
                    resultFields = null;
                }
                else if (hasErrors)
                {
                    if (parametersWithValues == null)
                    {
                        throw new ArgumentNullException(FSharpString.Create(-1604468466));
                    }
                    Field[] parameterValues = new Field[parametersWithValues.Length];
                    for (int i = 0; i < parameterValues.Length; i++)
                    {
                        parameterValues[i] = Iterate.createParameterValue(tranBase, rowIndex, parametersWithValues[i], 1);
                    }
                    resultFields = FSharpOption<Field[]>.Some(parameterValues);
                }
                else if (resultTable != null)
                {
                    Table table = resultTable.Value;
                    Dataset dataset = table.Output.Dataset;
                    if (parametersWithValues == null)
                    {
                        throw new ArgumentNullException(FSharpString.Create(-1604468466));
                    }
                    Field[] parameterValues = new Field[parametersWithValues.Length];
                    for (int i = 0; i < parameterValues.Length; i++)
                    {
                        parameterValues[i] = Iterate.createParameterValue(tranBase, rowIndex, parametersWithValues[i], dataset.Length);
                    }
                    // Parameter fields come first, followed by new fields copied from the result
                    // table's dataset.
                    resultFields = FSharpOption<Field[]>.Some(ArrayModule.Append<Field>(parameterValues, tranBase.NewFields(dataset.Fields)));
                }
                else
                {
                    // Append mode, no errors and no result table: PrintFormatToStringThenFail
                    // raises an exception whose message names the called model's location.
                    resultFields = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, FSharpOption<Field[]>>, FSharpOption<Field[]>>(new PrintfFormat<FSharpFunc<string, FSharpOption<Field[]>>, Unit, string, FSharpOption<Field[]>, string>(FSharpString.Create(-1604484454))).Invoke(calledModel.Location.Description);
                }
                // Errors and warnings are returned unchanged, so callers such as AppendResultField
                // and CollectErrors still see them.
                return new Ply<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>(new Tuple<FSharpOption<Field[]>, Error[], Warning[]>(resultFields, errors, warnings));
            }));
        }

        /// <summary>
        /// Builds one result field holding the parameter's value for row rowIndex, repeated index
        /// times. Here index is a row count, not a position. For a FieldValue over field Price with
        /// rowIndex 2 and index 3, the column holds Price[2] three times and keeps Price's meta
        /// column.
        /// </summary>
        internal static Field createParameterValue(ActionBase tranBase, int rowIndex, ParameterConfiguration par, int index)
        {
            AssignedIterationValue assignedValue = par.assignmentValue;

            if (assignedValue is AssignedIterationValue.ConstantValue)
            {
                AssignedIterationValue.ConstantValue constantValue = (AssignedIterationValue.ConstantValue)assignedValue;
                string name = constantValue.item2;
                Cell constant = constantValue.item1;
                ParameterAssignType assignType = par.assignmentType;
                ParameterAssignType fieldPar = ParameterAssignType.FieldParameter;
                // A FieldParameter constant came from a constant input column. It is looked up in
                // the first input by name so that the result field keeps that input field's meta
                // column.
                if (assignType.Equals(fieldPar, LanguagePrimitives.GenericEqualityComparer))
                {
                    Field[] fields = tranBase.FirstInput.Dataset.Fields;
                    Field inputField = Morph.DataServices.DatasetModule.TrySelectField(name, fields);
                    return tranBase.InvolvedField(name, new ConstantColumn(index, constant), inputField.MetaColumn);
                }

                // Literal and project-parameter constants become new fields with no meta column
                // and no explicit size or format.
                return tranBase.NewField(name, new ConstantColumn(index, constant), null, default(Nullable<int>), default(Nullable<ColumnFormat>));
            }

            {
                AssignedIterationValue.FieldValue fieldValue = (AssignedIterationValue.FieldValue)assignedValue;
                string name = fieldValue.item2;
                Field field = fieldValue.item1;

                // Only the cell at rowIndex is used, repeated to the requested length. It keeps
                // the source field's name and meta column.
                return tranBase.InvolvedField(name, new ConstantColumn(index, field[rowIndex]), field.MetaColumn);
            }
        }

        /// <summary>
        /// Starts RunSubModelOnceBody as a Task with all arguments passed through. The run function
        /// returns a cancelled flag, errors, warnings and an optional table, the same shape as
        /// ProcessRunResult's last four arguments.
        /// </summary>
        internal static Task<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> RunSubModelOnce(ActionBase tranBase, IterateOptions options, FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, Model calledModel, EvaluationContext context, ParameterConfiguration[] parametersWithValues, int rowIndex)
        {
            return TplPrimitives.runAsTask<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>(new RunSubModelOnceBody(tranBase, options, run, calledModel, context, parametersWithValues, rowIndex));
        }

        /// <summary>
        /// Builds the field that stands for a parameter without any row values. A FieldParameter
        /// constant or a FieldValue becomes an involved input field. Any other constant becomes a
        /// new field named after the value, with an empty ConstantColumn.
        /// </summary>
        internal static Field createParameterField(ActionBase tranBase, ParameterConfiguration par)
        {
            AssignedIterationValue assignedValue = par.assignmentValue;
            if (assignedValue is AssignedIterationValue.ConstantValue)
            {
                AssignedIterationValue.ConstantValue constantValue = (AssignedIterationValue.ConstantValue)assignedValue;
                string name = constantValue.item2;
                if (par.assignmentType.Equals(ParameterAssignType.FieldParameter, LanguagePrimitives.GenericEqualityComparer))
                {
                    // The constant's name is a field name in this case, so it is looked up in the
                    // first input's fields.
                    return tranBase.InvolvedField(Morph.DataServices.DatasetModule.TrySelectField(name, tranBase.FirstInput.Dataset.Fields));
                }
                return tranBase.NewField(name, ConstantColumn.empty, null, default(Nullable<int>), default(Nullable<ColumnFormat>));
            }
            AssignedIterationValue.FieldValue fieldValue = (AssignedIterationValue.FieldValue)assignedValue;
            return tranBase.InvolvedField(fieldValue.item1);
        }

        /// <summary>
        /// Builds the same field as createParameterField for each case: input fields for
        /// field-backed values, and empty new fields named after literal or project-parameter
        /// constants.
        /// </summary>
        internal static Field createResultParameterField(ActionBase tranBase, ParameterConfiguration par)
        {
            AssignedIterationValue assignedValue = par.assignmentValue;
            if (assignedValue is AssignedIterationValue.ConstantValue)
            {
                AssignedIterationValue.ConstantValue constantValue = (AssignedIterationValue.ConstantValue)assignedValue;
                string name = constantValue.item2;
                if (par.assignmentType.Equals(ParameterAssignType.FieldParameter, LanguagePrimitives.GenericEqualityComparer))
                {
                    return tranBase.InvolvedField(Morph.DataServices.DatasetModule.TrySelectField(name, tranBase.FirstInput.Dataset.Fields));
                }
                return tranBase.NewField(name, ConstantColumn.empty, null, default(Nullable<int>), default(Nullable<ColumnFormat>));
            }
            AssignedIterationValue.FieldValue fieldValue = (AssignedIterationValue.FieldValue)assignedValue;
            return tranBase.InvolvedField(fieldValue.item1);
        }

        /// <summary>
        /// Adds a row's warnings to the shared list, then appends a result column to the row's
        /// fields. The column is named by a fixed string. Without errors, the column spans every
        /// row of the row fields and holds Cell.Nothing. With errors, it has one cell carrying the
        /// first error's message. When rowFields is None, control goes to Helper.systemfail.
        /// </summary>
        internal static Ply<Field[]> AppendResultField(ActionBase tranBase, List<Warning> warnings, FSharpOption<Field[]> rowFields, Error[] errors, Warning[] rowWarnings)
        {
            // Warnings are added before rowFields is checked, so they are kept even on the path
            // that goes to systemfail.
            warnings.AddRange(rowWarnings);
            int rowCount;
            if (rowFields != null)
            {
                // rowCount is the length reported for the row fields. For a run whose table had 3
                // rows it is 3, giving a result column of three Nothing cells.
                rowCount = Morph.DataServices.DatasetModule.length(rowFields.Value);
            }
            else
            {
                rowCount = 0;
            }

            Field[] result;
            if (rowFields == null)
            {
                result = Helper.systemfail<Field[]>(FSharpString.Create(-1604481699));
            }
            else
            {
                bool noErrors;
                // A null errors array counts as having errors, so it takes the error branch.
                if (errors != null)
                {
                    noErrors = errors.Length == 0;
                }
                else
                {
                    noErrors = false;
                }

                Field resultField;
                if (noErrors)
                {
                    resultField = tranBase.NewField(FSharpString.Create(-1604484279), new ConstantColumn(rowCount, Cell.Nothing), null, default(Nullable<int>), default(Nullable<ColumnFormat>));
                }
                else
                {
                    // The single cell matches the length-1 parameter fields that ProcessRunResult
                    // builds for a row with errors.
                    ConstantColumn column = new ConstantColumn(1, Iterate.ConcatenateErrors(errors));
                    resultField = tranBase.NewField(FSharpString.Create(-1604484279), column, null, default(Nullable<int>), default(Nullable<ColumnFormat>));
                }
                // The result column goes last, after the parameter fields and any model output
                // fields.
                result = ArrayModule.Append<Field>(rowFields.Value, new Field[] { resultField });
            }
            return new Ply<Field[]>(result);
        }

        /// <summary>
        /// Runs RunRowIntoColumn once for each index the enumerator yields. The condition advances
        /// the shared enumerator and the body reads Current, so the body always sees the index the
        /// condition just moved to. whileLoop re-checks the condition only after the body's Ply
        /// completes, so the rows run one after another.
        /// </summary>
        internal static Ply<Unit> Loop(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, ActionBase tranBase, IterateOptions options, List<Warning> warnings, Model subModel, EvaluationContext context, ParameterConfiguration[] parametersWithValues, ColumnBuilder columnBuilder, IEnumerator<int> enumerator)
        {
            return TplPrimitives.whileLoop(
                FSharpFunc<Unit, bool>.FromConverter(unit => enumerator.MoveNext()),
                FSharpFunc<Unit, Ply<Unit>>.FromConverter(unit => Iterate.RunRowIntoColumn(run, tranBase, options, warnings, subModel, context, parametersWithValues, columnBuilder, enumerator.Current)));
        }

        /// <summary>
        /// Same loop as the overload above, without a ColumnBuilder. Each index yielded by the
        /// enumerator is passed to RunRow.
        /// </summary>
        internal static Ply<Unit> Loop(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, ActionBase tranBase, IterateOptions options, List<Warning> warnings, Model subModel, EvaluationContext context, ParameterConfiguration[] parametersWithValues, IEnumerator<int> enumerator)
        {
            return TplPrimitives.whileLoop(
                FSharpFunc<Unit, bool>.FromConverter(unit => enumerator.MoveNext()),
                FSharpFunc<Unit, Ply<Unit>>.FromConverter(unit => Iterate.RunRow(run, tranBase, options, warnings, subModel, context, parametersWithValues, enumerator.Current)));
        }

        /// <summary>
        /// Accepts a row only when it produced fields and no errors. On that path it adds the row's
        /// warnings and returns its fields. No fields without errors, and any errors (a null array
        /// included), go to Helper.systemfail with two different messages. Warnings are added only
        /// on success, unlike AppendResultField, which adds them first.
        /// </summary>
        internal static Ply<Field[]> Finish(List<Warning> warnings, FSharpOption<Field[]> rowFields, Error[] errors, Warning[] rowWarnings)
        {
            bool noErrors;
            if (errors != null)
            {
                noErrors = errors.Length == 0;
            }
            else
            {
                noErrors = false;
            }

            Field[] parameterFields;
            if (rowFields != null && noErrors)
            {
                warnings.AddRange(rowWarnings);
                parameterFields = rowFields.Value;
            }
            else if (rowFields == null && noErrors)
            {
                parameterFields = Helper.systemfail<Field[]>(FSharpString.Create(-1604481699));
            }
            else
            {
                parameterFields = Helper.systemfail<Field[]>(FSharpString.Create(-1604481667));
            }
            return new Ply<Field[]>(parameterFields);
        }

        /// <summary>
        /// ToArray copies the warnings, so warnings added to the list afterwards do not appear in
        /// the result. The result has an empty string array and a null last argument.
        /// </summary>
        internal static Ply<ActionResult> CreateActionResult(List<Warning> warnings, Field[] fields)
        {
            Warning[] array = warnings.ToArray();
            return new Ply<ActionResult>(new ActionResult(fields, new string[0], array, null));
        }

        /// <summary>
        /// Adds one cell per row to the column builder: Cell.Nothing for a clean row, else the
        /// first error's message. After n rows the column therefore has exactly n cells.
        /// </summary>
        internal static Ply<Unit> CollectErrors(List<Warning> warnings, ColumnBuilder columnBuilder, FSharpOption<Field[]> rowFields, Error[] errors, Warning[] rowWarnings)
        {
            warnings.AddRange(rowWarnings);
            columnBuilder.Add(Iterate.ConcatenateErrors(errors));
            return TplPrimitives.zero;
        }

        /// <summary>
        /// Keeps only the row's warnings. The errors are not recorded anywhere on this path.
        /// </summary>
        internal static Ply<Unit> CollectWarnings(List<Warning> warnings, FSharpOption<Field[]> rowFields, Error[] errors, Warning[] rowWarnings)
        {
            warnings.AddRange(rowWarnings);
            return TplPrimitives.zero;
        }

        #endregion

        #region run iterate

        /// <summary>
        /// Sets up and runs the iteration for an action. The action's properties give the input
        /// dataset, its fields and the row count. The step count is raised by the row count, and in
        /// append mode the result table is selected on the called model. The warnings list created
        /// here is shared by every row, and RunIterationBody receives it with the rest of the
        /// state.
        /// </summary>
        internal static Task<ActionResult> RunIteration(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, ActionBase tranBase, IterateOptions options)
        {
            return TplPrimitives.runAsTask<ActionResult>(FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(unit =>
            {
                // Item3 is the row count used for the step count. For a current count of 10 and 4
                // input rows, the new count is 14.
                Tuple<Dataset, Field[], int> properties = tranBase.Properties;
                int length = properties.Item3;
                Dataset input = properties.Item1;
                Field[] fields = properties.Item2;

                List<Warning> warnings = new List<Warning>();
                // The mode is read once into a flag here. The mode object itself is tested again
                // just below to get at the table name.
                bool appendMode = options.ResultAggregationMode.IsAppendRows;

                // The step count is the current model's step count raised by the input length, set
                // before any row runs.
                options.context.SetStepCount(options.context.CurrentModel.StepCount.Value + length);

                var subModel = options.calledModel;
                var context = options.context;
                Ply<Unit> markResultTables;
                if (options.ResultAggregationMode.IsAppendRows)
                {
                    var appendRows = (Iterate.ResultAggregationMode.AppendRows)options.ResultAggregationMode;
                    FSharpOption<string> resultTableName = appendRows._resultTableName;
                    // The table is selected once, before any row runs. A None name leaves the
                    // choice to SelectTable, which is what a default result table maps to.
                    CallActionHelpers.SelectTable(subModel, resultTableName);
                    markResultTables = TplPrimitives.zero;
                }
                else
                {
                    markResultTables = TplPrimitives.zero;
                }

                // The Ply from the branch above is always zero, so combine goes straight on to the
                // row body.
                return TplPrimitives.combine<ActionResult>(markResultTables, new RunIterationBody(run, tranBase, options, length, input, fields, warnings, appendMode, subModel, context));
            }));
        }

        /// <summary>
        /// Loads the model the action calls, relative to the current model, and keeps only its
        /// tables. The iteration options are built from the action's result table settings, its
        /// call parameters and its failure option.
        /// </summary>
        internal static Task<ActionResult> RunIterateAction(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, EvaluationContext context, IterateAction iterateAction)
        {
            Model currentModel = context.CurrentModel;
            CallableUnitDefinition cup = iterateAction.CallableUnitDefinition;
            Model invokedModel = CallActionHelpers.LoadCallableModel(currentModel, cup);
            // KeepOnlyTables runs on the newly loaded model before the options are built, so every
            // row runs against the trimmed model.
            invokedModel.KeepOnlyTables();

            Iterate.IterateOptions options = new Iterate.IterateOptions(context, invokedModel, TranslateAggregationMode(iterateAction.UseDefaultResultTable, iterateAction.ResultTableName, iterateAction.IterationMode), iterateAction.CallParameters, TranslateFailureOption(iterateAction.FailureOption));
            return RunIteration(run, iterateAction, options);
        }

        /// <summary>
        /// Works like RunIterateAction, with two differences: the called model's input dataset is
        /// set to the action's second input, and the failure option is always Fail. As a result,
        /// any row with errors stops the iteration with a CallException.
        /// </summary>
        internal static Task<ActionResult> RunIterateTableAction(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, EvaluationContext context, IterateTableAction iterateTableAction)
        {
            Model currentModel = context.CurrentModel;
            CallableUnitDefinition cup = iterateTableAction.CallableUnitDefinition;
            Model invokedModel = CallActionHelpers.LoadCallableModel(currentModel, cup);
            invokedModel.KeepOnlyTables();

            var inputDataset = ((iterateTableAction).SecondInput).Dataset;
            // The dataset is wrapped in Some, so the called model sees an input for every row's
            // run.
            invokedModel.InputDataset = FSharpOption<Dataset>.Some(inputDataset);

            Iterate.IterateOptions options = new Iterate.IterateOptions(context, invokedModel, TranslateAggregationMode(iterateTableAction.UseDefaultResultTable, iterateTableAction.ResultTableName, iterateTableAction.IterationMode), iterateTableAction.CallParameters, Iterate.FailureOption.Fail);
            return RunIteration(run, iterateTableAction, options);
        }

        #endregion

        #region assigned iteration value

        /// <summary>
        /// Union of the two ways a parameter gets its value. ConstantValue holds one cell for all
        /// rows, and FieldValue holds an input field read row by row. Both carry a name that later
        /// becomes the parameter's field name in the results. Tag is 0 for ConstantValue and 1 for
        /// FieldValue.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class AssignedIterationValue : IEquatable<Iterate.AssignedIterationValue>, IStructuralEquatable
        {
            [Serializable, SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class ConstantValue : AssignedIterationValue
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Cell item1;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string item2;

                [DebuggerNonUserCode]
                internal ConstantValue(Cell item1, string item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                internal Cell Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item1;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                internal string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }
            }

            [Serializable, SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class FieldValue : AssignedIterationValue
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Field item1;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string item2;

                [DebuggerNonUserCode]
                internal FieldValue(Field item1, string item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                internal Field Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item1;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                internal string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }
            }

            [DebuggerNonUserCode]
            internal AssignedIterationValue()
            {
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            internal static Iterate.AssignedIterationValue NewConstantValue(Cell item1, string item2)
            {
                return new Iterate.AssignedIterationValue.ConstantValue(item1, item2);
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsConstantValue
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Iterate.AssignedIterationValue.ConstantValue;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static Iterate.AssignedIterationValue NewFieldValue(Field item1, string item2)
            {
                return new Iterate.AssignedIterationValue.FieldValue(item1, item2);
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsFieldValue
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Iterate.AssignedIterationValue.FieldValue;
                }
            }

            /// <summary>
            /// Any value that is not a FieldValue reports tag 0, which is ConstantValue.
            /// </summary>
            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int result;
                    if (this is Iterate.AssignedIterationValue.FieldValue)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            }

            /// <summary>
            /// The debugger display and ToString each format the value through their own format
            /// string.
            /// </summary>
            [DebuggerNonUserCode, SpecialName]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.AssignedIterationValue, string>>(new PrintfFormat<FSharpFunc<Iterate.AssignedIterationValue, string>, Unit, string, string, string>(FSharpString.Create(-1604461813))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.AssignedIterationValue, string>>(new PrintfFormat<FSharpFunc<Iterate.AssignedIterationValue, string>, Unit, string, string, Iterate.AssignedIterationValue>(FSharpString.Create(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Seeds the hash with the case tag (0 or 1), then mixes in the name and then the value
            /// using the shift-and-add step shared by every hash in this file. A null name
            /// contributes 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is Iterate.AssignedIterationValue.ConstantValue)
                    {
                        Iterate.AssignedIterationValue.ConstantValue constantValue = (Iterate.AssignedIterationValue.ConstantValue)this;
                        num = 0;
                        string text = constantValue.item2;
                        int textHash;
                        if (text != null)
                        {
                            textHash = text.GetHashCode();
                        }
                        else
                        {
                            textHash = 0;
                        }
                        num = -1640531527 + (textHash + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (constantValue.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }

                    Iterate.AssignedIterationValue.FieldValue fieldValue = (Iterate.AssignedIterationValue.FieldValue)this;
                    num = 1;
                    string text2 = fieldValue.item2;
                    int text2Hash;
                    if (text2 != null)
                    {
                        text2Hash = text2.GetHashCode();
                    }
                    else
                    {
                        text2Hash = 0;
                    }
                    num = -1640531527 + (text2Hash + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, fieldValue.item1) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two values are equal only if their tags match, their cells or fields are equal under
            /// the given comparer, and their names are ordinally equal. A non-union object gives
            /// false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Iterate.AssignedIterationValue assignedIterationValue = obj as Iterate.AssignedIterationValue;
                    if (assignedIterationValue != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = assignedIterationValue.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is Iterate.AssignedIterationValue.ConstantValue)
                            {
                                Iterate.AssignedIterationValue.ConstantValue constantValue = (Iterate.AssignedIterationValue.ConstantValue)this;
                                Iterate.AssignedIterationValue.ConstantValue constantValue2 = (Iterate.AssignedIterationValue.ConstantValue)assignedIterationValue;
                                Cell cell = constantValue.item1;
                                Cell cell2 = constantValue2.item1;
                                if (cell.Equals(cell2, comp))
                                {
                                    return string.Equals(constantValue.item2, constantValue2.item2);
                                }
                                return false;
                            }
                            Iterate.AssignedIterationValue.FieldValue fieldValue = (Iterate.AssignedIterationValue.FieldValue)this;
                            Iterate.AssignedIterationValue.FieldValue fieldValue2 = (Iterate.AssignedIterationValue.FieldValue)assignedIterationValue;
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, fieldValue.item1, fieldValue2.item1))
                            {
                                return string.Equals(fieldValue.item2, fieldValue2.item2);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Same checks as the comparer form, but the cells use Cell.Equals and the fields use
            /// F#'s ER equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(Iterate.AssignedIterationValue obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = obj.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is Iterate.AssignedIterationValue.ConstantValue)
                            {
                                Iterate.AssignedIterationValue.ConstantValue constantValue = (Iterate.AssignedIterationValue.ConstantValue)this;
                                Iterate.AssignedIterationValue.ConstantValue constantValue2 = (Iterate.AssignedIterationValue.ConstantValue)obj;
                                if (constantValue.item1.Equals(constantValue2.item1))
                                {
                                    return string.Equals(constantValue.item2, constantValue2.item2);
                                }
                                return false;
                            }
                            Iterate.AssignedIterationValue.FieldValue fieldValue = (Iterate.AssignedIterationValue.FieldValue)this;
                            Iterate.AssignedIterationValue.FieldValue fieldValue2 = (Iterate.AssignedIterationValue.FieldValue)obj;
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field>(fieldValue.item1, fieldValue2.item1))
                            {
                                return string.Equals(fieldValue.item2, fieldValue2.item2);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Anything that is not an AssignedIterationValue, including null, is unequal.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                Iterate.AssignedIterationValue assignedIterationValue = obj as Iterate.AssignedIterationValue;
                return assignedIterationValue != null && this.Equals(assignedIterationValue);
            }
        }

        #endregion

        #region failure option

        /// <summary>
        /// Two-case union that decides what happens when a row's run reports errors. Continue (tag
        /// 0) keeps going and Fail (tag 1) throws. Both cases are shared single instances, and
        /// equality, hashing and ordering all use the tag alone.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal sealed class FailureOption : IEquatable<Iterate.FailureOption>, IStructuralEquatable, IComparable<Iterate.FailureOption>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;
            /// <summary>
            /// The Continue and Fail properties return these instances, so code using the
            /// properties never allocates new ones.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Iterate.FailureOption _unique_Continue = new Iterate.FailureOption(0);
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Iterate.FailureOption _unique_Fail = new Iterate.FailureOption(1);

            [DebuggerNonUserCode]
            internal FailureOption(int tag)
            {
                this._tag = tag;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal static Iterate.FailureOption Continue
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return Iterate.FailureOption._unique_Continue;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsContinue
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 0;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal static Iterate.FailureOption Fail
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return Iterate.FailureOption._unique_Fail;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsFail
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 1;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.FailureOption, string>>(new PrintfFormat<FSharpFunc<Iterate.FailureOption, string>, Unit, string, string, string>(FSharpString.Create(-1604461813))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.FailureOption, string>>(new PrintfFormat<FSharpFunc<Iterate.FailureOption, string>, Unit, string, string, Iterate.FailureOption>(FSharpString.Create(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Orders by tag difference, so Continue.CompareTo(Fail) is 0 - 1 = -1. A null argument
            /// sorts before any value and gives 1.
            /// </summary>
            public int CompareTo(Iterate.FailureOption obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = this._tag;
                        int tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                else
                {
                    if (obj != null)
                    {
                        return -1;
                    }
                    return 0;
                }
            }

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for an object of another type. A null
                // argument passes through as null.
                return this.CompareTo((Iterate.FailureOption)obj);
            }

            /// <summary>
            /// The comparer argument is not needed, since the tags alone decide the order.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Iterate.FailureOption failureOption = (Iterate.FailureOption)obj;
                if (this != null)
                {
                    if ((Iterate.FailureOption)obj != null)
                    {
                        int tag = this._tag;
                        int tag2 = failureOption._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                else
                {
                    if ((Iterate.FailureOption)obj != null)
                    {
                        return -1;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// The hash is the tag itself: 0 for Continue and 1 for Fail.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return this._tag;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equality needs only matching tags, so two separately built instances with the same
            /// tag are equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Iterate.FailureOption failureOption = obj as Iterate.FailureOption;
                    if (failureOption != null)
                    {
                        int tag = this._tag;
                        int tag2 = failureOption._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(Iterate.FailureOption obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = this._tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                Iterate.FailureOption failureOption = obj as Iterate.FailureOption;
                return failureOption != null && this.Equals(failureOption);
            }
        }

        #endregion

        #region iterate options

        /// <summary>
        /// Record holding the settings of one iteration: the evaluation context, the called model,
        /// the aggregation mode, the incoming call parameters and the failure option. The
        /// constructor sets each field once. The read-only properties expose the same fields, and
        /// RunIteration and ProcessRunResult use both.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class IterateOptions : IEquatable<Iterate.IterateOptions>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal EvaluationContext context;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Model calledModel;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Iterate.ResultAggregationMode aggregationMode;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal CallParameterCollection incomingCallParameters;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Iterate.FailureOption failureOption;

            internal IterateOptions(EvaluationContext context, Model calledModel, Iterate.ResultAggregationMode aggregationMode, CallParameterCollection incomingCallParameters, Iterate.FailureOption failureOption)
            {
                this.context = context;
                this.calledModel = calledModel;
                this.aggregationMode = aggregationMode;
                this.incomingCallParameters = incomingCallParameters;
                this.failureOption = failureOption;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal EvaluationContext Context
            {
                get
                {
                    return context;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal Model CalledModel
            {
                get
                {
                    return calledModel;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal Iterate.ResultAggregationMode ResultAggregationMode
            {
                get
                {
                    return aggregationMode;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal CallParameterCollection IncomingCallParameters
            {
                get
                {
                    return incomingCallParameters;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            internal Iterate.FailureOption FailureOption
            {
                get
                {
                    return failureOption;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.IterateOptions, string>>(new PrintfFormat<FSharpFunc<Iterate.IterateOptions, string>, Unit, string, string, Iterate.IterateOptions>(FSharpString.Create(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Mixes the fields in reverse declaration order, starting from the failure option,
            /// with the same shift-and-add step used elsewhere in this file.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (failureOption.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CallParameterCollection>(comp, incomingCallParameters) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (aggregationMode.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Model>(comp, calledModel) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<EvaluationContext>(comp, context) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the fields in declaration order and returns false at the first field that
            /// differs. The context, called model and parameter collection are compared through the
            /// given comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Iterate.IterateOptions iterateOptions = obj as Iterate.IterateOptions;
                    if (iterateOptions != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<EvaluationContext>(comp, this.context, iterateOptions.context))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Model>(comp, this.calledModel, iterateOptions.calledModel))
                            {
                                if (this.aggregationMode.Equals(iterateOptions.aggregationMode, comp))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CallParameterCollection>(comp, this.incomingCallParameters, iterateOptions.incomingCallParameters))
                                    {
                                        return this.failureOption.Equals(iterateOptions.failureOption, comp);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(Iterate.IterateOptions obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // The context is compared with its own Equals, the model and call
                        // parameters with F#'s ER equality, and the two unions with their typed
                        // Equals.
                        return this.context.Equals(obj.context) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Model>(this.calledModel, obj.calledModel) && (this.aggregationMode.Equals(obj.aggregationMode) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CallParameterCollection>(this.incomingCallParameters, obj.incomingCallParameters) && this.failureOption.Equals(obj.failureOption))));
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                Iterate.IterateOptions iterateOptions = obj as Iterate.IterateOptions;
                return iterateOptions != null && this.Equals(iterateOptions);
            }
        }

        #endregion

        #region parameter assign type

        /// <summary>
        /// Three-case union recording where a parameter value came from. ConstParameter (tag 0) is
        /// a project parameter's result, FieldParameter (tag 1) is an input column, and
        /// LiteralParameter (tag 2) is parsed text. Each case is a shared single instance. Only
        /// FieldParameter changes how result fields are built.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class ParameterAssignType : IEquatable<Iterate.ParameterAssignType>, IStructuralEquatable, IComparable<Iterate.ParameterAssignType>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Iterate.ParameterAssignType _unique_ConstParameter = new Iterate.ParameterAssignType(0);
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Iterate.ParameterAssignType _unique_FieldParameter = new Iterate.ParameterAssignType(1);
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Iterate.ParameterAssignType _unique_LiteralParameter = new Iterate.ParameterAssignType(2);

            [DebuggerNonUserCode]
            internal ParameterAssignType(int _tag)
            {
                this._tag = _tag;
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static Iterate.ParameterAssignType ConstParameter
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return Iterate.ParameterAssignType._unique_ConstParameter;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsConstParameter
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 0;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal static Iterate.ParameterAssignType FieldParameter
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return Iterate.ParameterAssignType._unique_FieldParameter;
                }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsFieldParameter
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 1;
                }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static Iterate.ParameterAssignType LiteralParameter
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                get
                {
                    return Iterate.ParameterAssignType._unique_LiteralParameter;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsLiteralParameter
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 2;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }

            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.ParameterAssignType, string>>(new PrintfFormat<FSharpFunc<Iterate.ParameterAssignType, string>, Unit, string, string, string>(FSharpString.Create(-1604461813))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.ParameterAssignType, string>>(new PrintfFormat<FSharpFunc<Iterate.ParameterAssignType, string>, Unit, string, string, Iterate.ParameterAssignType>(FSharpString.Create(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Orders by tag difference: LiteralParameter compared with ConstParameter gives 2 - 0
            /// = 2. A null argument gives 1.
            /// </summary>
            public int CompareTo(Iterate.ParameterAssignType obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag = this._tag;
                        int tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                else
                {
                    if (obj != null)
                    {
                        return -1;
                    }
                    return 0;
                }
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((Iterate.ParameterAssignType)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // Casting a non-ParameterAssignType object throws InvalidCastException before any
                // comparison is made.
                Iterate.ParameterAssignType parameterAssignType = (Iterate.ParameterAssignType)obj;
                if (this != null)
                {
                    if ((Iterate.ParameterAssignType)obj != null)
                    {
                        int tag = this._tag;
                        int tag2 = parameterAssignType._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                else
                {
                    if ((Iterate.ParameterAssignType)obj != null)
                    {
                        return -1;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// The hash is the tag itself, 0, 1 or 2.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return this._tag;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Iterate.ParameterAssignType parameterAssignType = obj as Iterate.ParameterAssignType;
                    if (parameterAssignType != null)
                    {
                        int num = this._tag;
                        int tag = parameterAssignType._tag;
                        return num == tag;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(Iterate.ParameterAssignType obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this._tag;
                        int tag = obj._tag;
                        return num == tag;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                Iterate.ParameterAssignType parameterAssignType = obj as Iterate.ParameterAssignType;
                return parameterAssignType != null && this.Equals(parameterAssignType);
            }
        }

        #endregion

        #region parameter configuration type

        /// <summary>
        /// Record pairing a called model parameter with its assigned value and its source. The
        /// parameter object belongs to the called model, and validateCallParametersIfAny writes the
        /// Result and ResultOverride of a rejected value onto it. The array of these records keeps
        /// the incoming call order.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class ParameterConfiguration : IEquatable<Iterate.ParameterConfiguration>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ParameterBase parameter;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Iterate.AssignedIterationValue assignmentValue;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Iterate.ParameterAssignType assignmentType;

            internal ParameterConfiguration(ParameterBase parameter, Iterate.AssignedIterationValue assignmentValue, Iterate.ParameterAssignType assignmentType)
            {
                this.parameter = parameter;
                this.assignmentValue = assignmentValue;
                this.assignmentType = assignmentType;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal ParameterBase Parameter
            {
                get
                {
                    return this.parameter;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal Iterate.AssignedIterationValue AssignmentValue
            {
                get
                {
                    return this.assignmentValue;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal Iterate.ParameterAssignType AssignmentType
            {
                get
                {
                    return this.assignmentType;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.ParameterConfiguration, string>>(new PrintfFormat<FSharpFunc<Iterate.ParameterConfiguration, string>, Unit, string, string, Iterate.ParameterConfiguration>(FSharpString.Create(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Mixes the assignment type, then the value, then the parameter, in reverse
            /// declaration order.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (this.assignmentType.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.assignmentValue.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ParameterBase>(comp, this.parameter) + ((num << 6) + (num >> 2)));

                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the parameter first, then the value, then the type, returning false at the
            /// first mismatch.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Iterate.ParameterConfiguration parameterConfiguration = obj as Iterate.ParameterConfiguration;
                    if (parameterConfiguration != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ParameterBase>(comp, this.parameter, parameterConfiguration.parameter))
                        {
                            if (this.assignmentValue.Equals(parameterConfiguration.assignmentValue, comp))
                            {
                                return this.assignmentType.Equals(parameterConfiguration.assignmentType, comp);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(Iterate.ParameterConfiguration obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // The parameter uses F#'s ER equality, and the value and type use their
                        // own typed Equals.
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ParameterBase>(this.parameter, obj.parameter))
                        {
                            if (this.assignmentValue.Equals(obj.assignmentValue))
                            {
                                return this.assignmentType.Equals(obj.assignmentType);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                Iterate.ParameterConfiguration parameterConfiguration = obj as Iterate.ParameterConfiguration;
                return parameterConfiguration != null && this.Equals(parameterConfiguration);
            }
        }

        #endregion

        #region result aggregation mode

        /// <summary>
        /// Union deciding what happens to each run's result table. Ignore (tag 0) keeps none of it.
        /// AppendRows (tag 1) appends the rows to an optionally named result table. Ordering and
        /// equality compare tags first and then, for AppendRows, the table names.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class ResultAggregationMode : IEquatable<Iterate.ResultAggregationMode>, IStructuralEquatable, IComparable<Iterate.ResultAggregationMode>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Ignore is one shared instance. The type tests in IsIgnore and in ProcessRunResult
            /// would match any _Ignore instance anyway.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Iterate.ResultAggregationMode _unique_Ignore = new Iterate.ResultAggregationMode._Ignore();

            [DebuggerNonUserCode]
            internal ResultAggregationMode()
            {
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal static Iterate.ResultAggregationMode Ignore
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return Iterate.ResultAggregationMode._unique_Ignore;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsIgnore
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Iterate.ResultAggregationMode._Ignore;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static Iterate.ResultAggregationMode NewAppendRows(FSharpOption<string> resultTableName)
            {
                return new Iterate.ResultAggregationMode.AppendRows(resultTableName);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsAppendRows
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Iterate.ResultAggregationMode.AppendRows;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int result;
                    if (this is Iterate.ResultAggregationMode.AppendRows)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.ResultAggregationMode, string>>(new PrintfFormat<FSharpFunc<Iterate.ResultAggregationMode, string>, Unit, string, string, string>(FSharpString.Create(-1604461813))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Iterate.ResultAggregationMode, string>>(new PrintfFormat<FSharpFunc<Iterate.ResultAggregationMode, string>, Unit, string, string, Iterate.ResultAggregationMode>(FSharpString.Create(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Tags are compared first. Two AppendRows values are then ordered by table name using
            /// GenericComparer, even though no comparer is passed in. Under F# option ordering,
            /// None sorts before any Some name.
            /// </summary>
            public int CompareTo(Iterate.ResultAggregationMode obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = obj.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is Iterate.ResultAggregationMode.AppendRows)
                            {
                                Iterate.ResultAggregationMode.AppendRows appendRows = (Iterate.ResultAggregationMode.AppendRows)this;
                                Iterate.ResultAggregationMode.AppendRows appendRows2 = (Iterate.ResultAggregationMode.AppendRows)obj;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, appendRows._resultTableName, appendRows2._resultTableName);
                            }
                            return 0;
                        }
                        return thisTag - thatTag;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((Iterate.ResultAggregationMode)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, except that table names use the comparer
            /// passed in. A non-ResultAggregationMode argument throws InvalidCastException at the
            /// cast.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Iterate.ResultAggregationMode resultAggregationMode = (Iterate.ResultAggregationMode)obj;
                if (this != null)
                {
                    if ((Iterate.ResultAggregationMode)obj != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = resultAggregationMode.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is Iterate.ResultAggregationMode.AppendRows)
                            {
                                Iterate.ResultAggregationMode.AppendRows appendRows = (Iterate.ResultAggregationMode.AppendRows)this;
                                Iterate.ResultAggregationMode.AppendRows appendRows2 = (Iterate.ResultAggregationMode.AppendRows)resultAggregationMode;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, appendRows._resultTableName, appendRows2._resultTableName);
                            }
                            return 0;
                        }
                        return thisTag - thatTag;
                    }
                    return 1;
                }
                if ((Iterate.ResultAggregationMode)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Ignore hashes to its tag, 0. AppendRows is seeded with 1 and mixed with the hash of
            /// its optional table name.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is Iterate.ResultAggregationMode.AppendRows)
                    {
                        Iterate.ResultAggregationMode.AppendRows appendRows = (Iterate.ResultAggregationMode.AppendRows)this;
                        num = 1;
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, appendRows._resultTableName) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    return this.Tag;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal when the tags match and, for AppendRows, the table names are equal under the
            /// comparer. Two Ignore values are always equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Iterate.ResultAggregationMode resultAggregationMode = obj as Iterate.ResultAggregationMode;
                    if (resultAggregationMode != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = resultAggregationMode.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is Iterate.ResultAggregationMode.AppendRows)
                            {
                                Iterate.ResultAggregationMode.AppendRows appendRows = (Iterate.ResultAggregationMode.AppendRows)this;
                                Iterate.ResultAggregationMode.AppendRows appendRows2 = (Iterate.ResultAggregationMode.AppendRows)resultAggregationMode;
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, appendRows._resultTableName, appendRows2._resultTableName);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(Iterate.ResultAggregationMode obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = obj.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is Iterate.ResultAggregationMode.AppendRows)
                            {
                                Iterate.ResultAggregationMode.AppendRows appendRows = (Iterate.ResultAggregationMode.AppendRows)this;
                                Iterate.ResultAggregationMode.AppendRows appendRows2 = (Iterate.ResultAggregationMode.AppendRows)obj;
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(appendRows._resultTableName, appendRows2._resultTableName);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                Iterate.ResultAggregationMode resultAggregationMode = obj as Iterate.ResultAggregationMode;
                return resultAggregationMode != null && this.Equals(resultAggregationMode);
            }

            /// <summary>
            /// The table name is None when the action uses the default result table. RunIteration
            /// passes it unchanged to CallActionHelpers.SelectTable.
            /// </summary>
            [Serializable, SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class AppendRows : ResultAggregationMode
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpOption<string> _resultTableName;

                [DebuggerNonUserCode]
                internal AppendRows(FSharpOption<string> resultTableName)
                {
                    this._resultTableName = resultTableName;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                internal FSharpOption<string> ResultTableName
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _resultTableName;
                    }
                }
            }

            /// <summary>
            /// The Ignore case carries no data. Its one shared instance is returned by
            /// ResultAggregationMode.Ignore.
            /// </summary>
            [Serializable, SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class _Ignore : ResultAggregationMode
            {
                [DebuggerNonUserCode]
                internal _Ignore()
                {
                }
            }
        }

        #endregion
    }
}
