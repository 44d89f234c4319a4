/*
 * Builds reflection tables at type initialization: method arrays from five function types, plus
 * dictionaries that look methods up by name. Each MethodInfo[] field finds a type by its full name
 * in FunctionsMethodInfo.currentAssembly and lists that type's methods. Each dictionary is built
 * from FunctionsMethodInfo's own method sequence and name mapping, not from the array declared
 * beside it. Static initializers run in textual order before the class is first used. An exception
 * in any of them surfaces as TypeInitializationException and leaves the whole class unusable.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Library.Compilation.Functions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

internal static class FunctionMethodTables
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Assembly FormulaAssembly = Assembly.GetAssembly(typeof (FormulaContext));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly MethodInfo[] StandardFunctionMethods = FunctionsMethodInfo.currentAssembly.GetType("Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsPostFix").GetMethods();

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IDictionary<string, MethodInfo> StandardFunctionsByName = ExtraTopLevelOperators.CreateDictionary<string, MethodInfo>(SeqModule.Map<MethodInfo, Tuple<string, MethodInfo>>(FunctionsMethodInfo.PostFixNameMapping.Instance, FunctionsMethodInfo.PostFixMethods));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly MethodInfo[] ExtendedFunctionMethods = FunctionsMethodInfo.currentAssembly.GetType("Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsAggregates").GetMethods();

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IDictionary<string, MethodInfo> ExtendedFunctionsByName = ExtraTopLevelOperators.CreateDictionary<string, MethodInfo>(SeqModule.Map<MethodInfo, Tuple<string, MethodInfo>>(FunctionsMethodInfo.AggregatesNameMapping.Instance, FunctionsMethodInfo.AggregatesMethods));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly MethodInfo[] AdvancedFunctionMethods = FunctionsMethodInfo.currentAssembly.GetType("Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDate").GetMethods();

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IDictionary<string, MethodInfo> AdvancedFunctionsByName = ExtraTopLevelOperators.CreateDictionary<string, MethodInfo>(SeqModule.Map<MethodInfo, Tuple<string, MethodInfo>>(FunctionsMethodInfo.DateNameMapping.Instance, FunctionsMethodInfo.DateMethods));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly MethodInfo[] BasicFunctionMethods = FunctionsMethodInfo.currentAssembly.GetType("Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsTable").GetMethods();

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IDictionary<string, MethodInfo> BasicFunctionsByName = ExtraTopLevelOperators.CreateDictionary<string, MethodInfo>(SeqModule.Map<MethodInfo, Tuple<string, MethodInfo>>(FunctionsMethodInfo.TableNameMapping.Instance, FunctionsMethodInfo.TableMethods));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly MethodInfo[] CoreFunctionMethods = FunctionsMethodInfo.currentAssembly.GetType("Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsBinaryOp").GetMethods();

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IDictionary<string, MethodInfo> CoreFunctionsByName = ExtraTopLevelOperators.CreateDictionary<string, MethodInfo>(SeqModule.Map<MethodInfo, Tuple<string, MethodInfo>>(FunctionsMethodInfo.BinaryOpNameMapping.Instance, FunctionsMethodInfo.BinaryOpMethods));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int TableCounter;
}
