using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Library;
using Morph.DataServices.Expressions.Library.Compilation.Functions;
using Morph.FSContracts;
using NiladicEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, bool>;
using UnaryEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, Morph.DataServices.Expressions.Library.PropagateErrorMode, Morph.FSContracts.Cell[]>;
using BinaryExpressionEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>, Morph.DataServices.Expressions.Library.PropagateErrorMode, bool, Morph.FSContracts.Cell[]>;
using BinaryMethodEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, Morph.DataServices.Expressions.Library.PropagateErrorMode, bool, Morph.FSContracts.Cell[]>;
using TernaryExpressionEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>>, Morph.DataServices.Expressions.Library.PropagateErrorMode, Morph.FSContracts.Cell[]>;
using TernaryMethodEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, Morph.DataServices.Expressions.Library.PropagateErrorMode, Morph.FSContracts.Cell[]>;
using QuaternaryMethodEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, Morph.DataServices.Expressions.Library.PropagateErrorMode, Morph.FSContracts.Cell[]>;
using QuinaryMethodEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, Morph.DataServices.Expressions.Library.PropagateErrorMode, Morph.FSContracts.Cell[]>;
using SenaryMethodEntry = System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>, Morph.FSContracts.Cell>, System.Reflection.MethodInfo, Morph.DataServices.Expressions.Library.PropagateErrorMode, Morph.FSContracts.Cell[]>;
using MetadataEntry = System.Tuple<string, Morph.DataServices.Expressions.Library.FunctionMetadata>;
using FunctionInfoEntry = System.Tuple<string, Morph.DataServices.Expressions.Library.FunctionInfo>;
using SpecialEntry = System.Tuple<string, Morph.DataServices.Expressions.Library.SpecialFunction>;

/// <summary>
/// The storage of the function tables that the static constructor in FunctionTable.FunctionLibrary.cs
/// fills, and FunctionTable's accessors read.
/// </summary>
internal static partial class FunctionLibrary
{
    internal static readonly NiladicEntry[] NiladicMethodBindings;
    internal static readonly NiladicEntry[] NiladicFactoryBindings;
    internal static readonly MetadataEntry[] ExtraScalarMetadata;
    internal static readonly MetadataEntry[] ScalarFunctionMetadata;
    internal static readonly UnaryEntry[] UnaryMethodBindings;
    internal static readonly UnaryEntry[] UnaryPropagatingBindings;
    internal static readonly MetadataEntry[] TrailingScalarMetadata;
    internal static readonly MetadataEntry[] AuxiliaryScalarMetadata;
    internal static readonly BinaryExpressionEntry[] BinaryExpressionBindings;
    internal static readonly BinaryExpressionEntry[] BinaryExpressionOverloads;
    internal static readonly MetadataEntry[] ReserveScalarMetadata;
    internal static readonly MetadataEntry[] ClosingScalarMetadata;
    internal static readonly BinaryMethodEntry[] BinaryMethodBindings;
    internal static readonly BinaryMethodEntry[] BinaryMethodOverloads;
    internal static readonly MetadataEntry[] BinaryScalarMetadata;
    internal static readonly MetadataEntry[] OverflowScalarMetadata;
    internal static readonly TernaryExpressionEntry[] TernaryExpressionBindings;
    internal static readonly TernaryExpressionEntry[] TernaryExpressionOverloads;
    internal static readonly MetadataEntry[] TernaryScalarMetadata;
    internal static readonly MetadataEntry[] ExtendedScalarMetadata;
    internal static readonly TernaryMethodEntry[] TernaryMethodBindings;
    internal static readonly TernaryMethodEntry[] TernaryMethodOverloads;
    internal static readonly MetadataEntry[] SpareScalarMetadata;
    internal static readonly MetadataEntry[] TernaryScalarMetadataAlt;
    internal static readonly QuaternaryMethodEntry[] QuaternaryMethodBindings;
    internal static readonly QuaternaryMethodEntry[] QuaternaryMethodOverloads;
    internal static readonly MetadataEntry[] LateScalarMetadata;
    internal static readonly MetadataEntry[] SpareScalarMetadataTwo;
    internal static readonly QuinaryMethodEntry[] QuinaryMethodBindings;
    internal static readonly QuinaryMethodEntry[] QuinaryMethodOverloads;
    internal static readonly MetadataEntry[] FinalScalarMetadata;
    internal static readonly MetadataEntry[] LateScalarMetadataTwo;
    internal static readonly SenaryMethodEntry[] SenaryMethodBindings;
    internal static readonly SenaryMethodEntry[] SenaryMethodOverloads;
    internal static readonly MetadataEntry[] TerminalScalarMetadata;
    internal static readonly MetadataEntry[] FinalScalarMetadataTwo;
    internal static readonly SpecialEntry[] SpecialFunctionTable;
    internal static readonly Dictionary<string, FunctionInfo> FunctionInfoByName;
    internal static readonly MetadataEntry[][] MetadataGroups;
    internal static readonly MetadataEntry[] MetadataEntries;
    internal static readonly FunctionInfoEntry[] PrimaryFunctionInfoEntries;
    internal static readonly FunctionInfoEntry[] SecondaryFunctionInfoEntries;
    internal static readonly FunctionInfoEntry[][] FunctionInfoGroups;
    internal static readonly FunctionInfoEntry[] FunctionInfoEntries;
    internal static readonly FunctionInfoEntry[] TertiaryFunctionInfoEntries;
    internal static readonly string[] NameListPrimary;
    internal static readonly string[] NameListSecondary;
    internal static readonly FSharpSet<string> ReservedFunctionNames;
}
