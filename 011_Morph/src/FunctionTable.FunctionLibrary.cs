/*
 * Builds the registry of scalar expression functions. For each arity from zero to six there is an
 * array of tuples, and each tuple pairs a function name with an F# evaluator and either a
 * reflected method or an Expression builder, plus an error-propagation mode and default argument
 * cells. Each array is then turned into name/FunctionMetadata pairs whose FunctionSignature holds
 * a compiled form and an interpreted form of the same function. These metadata arrays and four
 * special-function names are flattened into FunctionInfoByName, a case-insensitive lookup, and a
 * separate set records the names backed by Expression builders. All of this runs in the static
 * constructor, so the rest of the code only reads the fields after they are filled.
 */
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

internal static partial class FunctionLibrary
{
    /// <summary>
    /// The runtime runs this constructor once, before the first access to any static member of
    /// FunctionLibrary. Its steps depend on their order. Each metadata loop reads the binding array
    /// assigned just above it, and the grouping step near the end reads every metadata array. If a
    /// table were moved below the grouping step, its field would still be null when MetadataGroups
    /// is built. Any exception thrown here, such as a duplicate name in the final lookup, surfaces
    /// as a TypeInitializationException and leaves the class unusable for the rest of the process.
    /// </summary>
    static FunctionLibrary()
    {
        // Zero-argument table. Each tuple holds the name, an evaluator that takes F# unit, the
        // reflected method used on the compiled path, and a boolean flag that is later copied into
        // FunctionMetadata. The flag is false only for the RandomFunction and NewGuidFunction
        // entries; every other entry here passes true. Unlike the other tables there is no error
        // mode and no default-cell array, and the loop below builds its signature map inline
        // instead of calling BuildSignatureMap.
        NiladicMethodBindings = new NiladicEntry[]
        {
            new NiladicEntry(FormatStringSource.GetString(-1288351472), FunctionTable.RandomFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351459)], false),
            new NiladicEntry(FormatStringSource.GetString(-1288351475), FunctionTable.PiFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351434)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351454), FunctionTable.EmptyTextFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351442)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351267), FunctionTable.NewLineFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351283)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351264), FunctionTable.TodayFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288351252)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351333), FunctionTable.NowFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288351355)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351310), FunctionTable.NothingFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288351298)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351315), FunctionTable.TrueFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288351656)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351674), FunctionTable.FalseFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288351630)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351647), FunctionTable.UserNameFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288351636)], true),
            new NiladicEntry(FormatStringSource.GetString(-1288351718), FunctionTable.NewGuidFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288351739)], false)
        };
        // NiladicFactoryBindings and NiladicMethodBindings refer to the same array object, so
        // replacing an element through either field changes what the metadata loop below reads.
        NiladicFactoryBindings = NiladicMethodBindings;
        // One metadata entry is produced per zero-argument binding, in the same order, so
        // ExtraScalarMetadata[i] always describes NiladicFactoryBindings[i].
        ExtraScalarMetadata = new MetadataEntry[NiladicFactoryBindings.Length];
        for (var index = 0; index < ExtraScalarMetadata.Length; index++)
        {
            // For this tuple shape, Item1 is the name, Item2 the unit-taking evaluator, Item3 the
            // MethodInfo and Item4 the flag.
            var entry = NiladicFactoryBindings[index];
            var name = entry.Item1;
            // The only signature declares zero arguments. NoArgMethodCallFunction wraps the
            // MethodInfo for the compiled path, and ThunkAdapterFunction wraps the unit-taking F#
            // function for the interpreted path. This keeps both forms of one function together in
            // a single FunctionSignature.
            var signatures = new FunctionSignature[] { new FunctionSignature(0, new FunctionTable.NoArgMethodCallFunction(entry.Item3), new FunctionTable.ThunkAdapterFunction(entry.Item2)) };
            // Each map key is read from the signature's own argumentCount, not from the loop
            // index. With the single signature above, this gives exactly one pair, keyed 0.
            var signatureMap = new Tuple<int, FunctionSignature>[signatures.Length];
            for (var i = 0; i < signatureMap.Length; i++)
            {
                // For example, signatures[0].argumentCount is 0, so signatureMap[0] becomes the
                // pair (0, signatures[0]).
                signatureMap[i] = new Tuple<int, FunctionSignature>(signatures[i].argumentCount, signatures[i]);
            }
            // MapModule.OfArray turns the pairs into an immutable F# map keyed by argument count.
            // Item4 is passed on as the metadata flag, so it is false for the RandomFunction entry
            // and true for the PiFunction entry.
            ExtraScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, MapModule.OfArray(signatureMap), entry.Item4));
        }
        // ScalarFunctionMetadata is the first group placed into MetadataGroups, so zero-argument
        // functions come first in MetadataEntries and are the first names added to
        // FunctionInfoByName.
        ScalarFunctionMetadata = ExtraScalarMetadata;

        // One-argument table. Besides the name, evaluator and MethodInfo, each tuple carries a
        // PropagateErrorMode and a default-cell array, and that array is empty in every entry
        // here. Most entries use PropagateAny. The entries built from IsEmptyFunction,
        // IsErrorFunction, IsNumFunction, IsTextFunction, IsBooleanFunction, ContentAsTextFunction
        // and AsNumberFunction use DontPropagate instead. Each MethodInfo is fetched by a second
        // name from one of the FunctionsMethodInfo category collections: text, number, date-time,
        // misc or web.
        UnaryMethodBindings = new UnaryEntry[]
        {
            new UnaryEntry(FormatStringSource.GetString(-1288351693), FunctionTable.LengthFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351683)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351702), FunctionTable.LowerCaseFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351530)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351547), FunctionTable.UpperCaseFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351503)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351520), FunctionTable.TrimFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351509)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351591), FunctionTable.TrimStartFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351607)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351556), FunctionTable.TrimEndFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351574)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350885), FunctionTable.CharFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350906)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350860), FunctionTable.CompactFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350878)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350957), FunctionTable.MirrorFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350976)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350928), FunctionTable.ParseFloatFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350943)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350763), FunctionTable.ProperCaseFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350782)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350734), FunctionTable.SanitizeFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350751)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350829), FunctionTable.StripFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350817)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350834), FunctionTable.CodeFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288350791)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350809), FunctionTable.IsEmailFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351147)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351162), FunctionTable.IsUrlFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288351118)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351135), FunctionTable.AbsFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351125)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351208), FunctionTable.SignFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351229)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351183), FunctionTable.FloorFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351171)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351188), FunctionTable.SqrtFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351017)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351035), FunctionTable.SquareFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350990)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351006), FunctionTable.CeilingFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351088)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351103), FunctionTable.LogFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351093)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351048), FunctionTable.ExpFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288351070)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288351057), FunctionTable.SinFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350375)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350394), FunctionTable.CosFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350352)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350339), FunctionTable.TanFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350361)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350444), FunctionTable.AsinFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350433)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350451), FunctionTable.AcosFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350408)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350426), FunctionTable.AtanFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350255)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350241), FunctionTable.IsEvenFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350260)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350212), FunctionTable.IsOddFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350232)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350313), FunctionTable.TruncateFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350330)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350280), FunctionTable.IsIntegerFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288350296)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350629), FunctionTable.YearFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350650)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350604), FunctionTable.MonthFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350624)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350609), FunctionTable.MonthNameFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350689)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350670), FunctionTable.MonthNameLocalFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350681)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350497), FunctionTable.DayFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350519)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350474), FunctionTable.WeekDayFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350492)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350571), FunctionTable.MonthStartFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350586)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350534), FunctionTable.MonthEndFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350551)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349861), FunctionTable.WeekStartFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349877)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349826), FunctionTable.WeekEndFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349844)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349923), FunctionTable.YearDayFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349941)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349892), FunctionTable.IsoWeekNumberFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349744)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349753), FunctionTable.WeekDayNameFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349703)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349714), FunctionTable.FromUnixTimeFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349823)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349769), FunctionTable.ToUnixTimeFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349784)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350116), FunctionTable.LocalTimeFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350132)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350081), FunctionTable.UtcTimeFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350099)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350178), FunctionTable.IsWeekendFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350194)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350175), FunctionTable.DetectFormatFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349996)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350006), FunctionTable.IsTextDateFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288349957)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349969), FunctionTable.YearQuarterFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350079)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288350026), FunctionTable.YearWeekFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288350043)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349353), FunctionTable.ErrorFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349373)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349326), FunctionTable.FileNameFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349343)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349421), FunctionTable.DirectoryFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349437)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349386), FunctionTable.IsPathRootedFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349399)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349217), FunctionTable.FileExtensionFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349197)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349206), FunctionTable.IsEmptyFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349288)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349303), FunctionTable.IsErrorFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349257)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349272), FunctionTable.IsNumFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349609)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349626), FunctionTable.IsTextFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349581)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349597), FunctionTable.IsBooleanFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349677)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349690), FunctionTable.IsNumericFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349642)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349655), FunctionTable.ContentAsTextFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349482)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349498), FunctionTable.AsNumberFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349451)], PropagateErrorMode.DontPropagate, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349465), FunctionTable.Hash128Function.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288349550)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349565), FunctionTable.IsJsonFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288349520)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new UnaryEntry(FormatStringSource.GetString(-1288349536), FunctionTable.IsXmlFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288349524)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>())
        };
        // This is the same array under a second field name; the loop below reads the entries
        // through UnaryPropagatingBindings.
        UnaryPropagatingBindings = UnaryMethodBindings;
        // The array is sized to the unary table, giving one metadata entry per one-argument
        // function at the same index.
        TrailingScalarMetadata = new MetadataEntry[UnaryPropagatingBindings.Length];
        for (var index = 0; index < TrailingScalarMetadata.Length; index++)
        {
            var entry = UnaryPropagatingBindings[index];
            var name = entry.Item1;
            // One mode value is handed to both the compiled binding and the interpreted wrapper,
            // so both paths get the same error-propagation setting. Editing Item4 of an entry
            // changes both forms at once.
            var mode = entry.Item4;
            // The argument count is 1. BindFunction combines the mode with the MethodInfo to
            // produce the compiled form, and PropagatingUnaryFunction wraps the F# evaluator with
            // the same mode to produce the interpreted form.
            var signature = new FunctionSignature(1, FunctionTable.BindFunction(mode, entry.Item3), new FunctionTable.PropagatingUnaryFunction(entry.Item2, mode));
            // BuildSignatureMap receives the entry's default cells together with the full-arity
            // signature; for one-argument entries those defaults are always empty. The flag passed
            // to FunctionMetadata is the literal true for every unary function, whereas the
            // zero-argument and two-argument tables read it from the tuple.
            TrailingScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item5, signature), true));
        }
        // AuxiliaryScalarMetadata is placed second in MetadataGroups, directly after the
        // zero-argument group.
        AuxiliaryScalarMetadata = TrailingScalarMetadata;

        // Two-argument functions whose compiled form is an F# function that takes two argument
        // Expressions and returns a LINQ Expression (Item3), instead of a MethodInfo. Both entries
        // use PropagateAny, a true flag and no defaults. Their names are built from the same
        // FormatStringSource arguments as the first two items of NameListPrimary, which puts them
        // in ReservedFunctionNames.
        BinaryExpressionBindings = new BinaryExpressionEntry[]
        {
            new BinaryExpressionEntry(FormatStringSource.GetString(-1288348837), FunctionTable.IsRegexMatchFunction.Instance, FunctionTable.IsRegexMatchCompiled.Instance, PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryExpressionEntry(FormatStringSource.GetString(-1288348850), FunctionTable.RegexMatchFunction.Instance, FunctionTable.RegexMatchCompiled.Instance, PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>())
        };
        // This is the same array as BinaryExpressionBindings; the loop below reads it through this
        // field.
        BinaryExpressionOverloads = BinaryExpressionBindings;
        // One metadata entry is produced per Expression-backed two-argument function, in table
        // order.
        ReserveScalarMetadata = new MetadataEntry[BinaryExpressionOverloads.Length];
        for (var index = 0; index < ReserveScalarMetadata.Length; index++)
        {
            var entry = BinaryExpressionOverloads[index];
            var name = entry.Item1;
            // The single mode value is shared by the compiled and interpreted wrappers below, as
            // in the unary loop.
            var mode = entry.Item4;
            // CompiledBinaryPropagation wraps the curried Expression builder with the mode and
            // takes the place of the BindFunction step used for method-backed tables.
            // PropagatingPairFunction wraps the evaluator, which takes both cells as one F# tuple.
            var signature = new FunctionSignature(2, new FunctionTable.CompiledBinaryPropagation(entry.Item3, mode), new FunctionTable.PropagatingPairFunction(entry.Item2, mode));
            // In this tuple shape Item5 is the boolean flag and Item6 holds the default cells,
            // which differs from the unary shape, where Item5 holds the defaults.
            ReserveScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item6, signature), entry.Item5));
        }
        // ClosingScalarMetadata is placed fourth in MetadataGroups, after the method-backed
        // two-argument group. So these two entries come after every other two-argument function in
        // MetadataEntries.
        ClosingScalarMetadata = ReserveScalarMetadata;

        // Two-argument functions backed by reflected methods. Several entries supply one trailing
        // default cell: the same text default for SetLengthFunction and SetSortFunction (also used
        // by the three-argument set functions), FunctionsText.defaultWordSeparatorsCell for
        // CountWordsFunction, the number 0 for RoundFunction and RoundXlFunction, and Cell.Nothing
        // for DateFunction. FallbackFunction uses DontPropagate, IfEmptyFunction and WhenFunction
        // use PropagateFirst, and the rest use PropagateAny. The flag is false only for
        // RandBetweenFunction.
        BinaryMethodBindings = new BinaryMethodEntry[]
        {
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348801), FunctionTable.LeftFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348822)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348904), FunctionTable.RightFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348924)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348877), FunctionTable.ContainsFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348894)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348716), FunctionTable.EndsWithFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348733)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348683), FunctionTable.StartsWithFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348698)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348774), FunctionTable.RemoveStartFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348788)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348767), FunctionTable.RemoveEndFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288349103)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288349116), FunctionTable.SubstringCountFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288349063)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288349167), FunctionTable.RemoveTextFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288349182)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288349130), FunctionTable.RemoveCharsFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288349144)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348963), FunctionTable.KeepCharsFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348979)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348960), FunctionTable.DistanceFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348945)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288349055), FunctionTable.SetLengthFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288349007)], PropagateErrorMode.PropagateAny, true, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288349012), FunctionTable.SetSortFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348326)], PropagateErrorMode.PropagateAny, true, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348341), FunctionTable.CountWordsFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348292)], PropagateErrorMode.PropagateAny, true, new Cell[] { Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText.defaultWordSeparatorsCell }),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348400), FunctionTable.CommonSubstringFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288348410)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348353), FunctionTable.MinFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348375)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348202), FunctionTable.MaxFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348224)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348211), FunctionTable.RoundFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348167)], PropagateErrorMode.PropagateAny, true, new Cell[] { Cell.NewNumber(0m) }),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348184), FunctionTable.RoundXlFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348266)], PropagateErrorMode.PropagateAny, true, new Cell[] { Cell.NewNumber(0m) }),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348281), FunctionTable.PowFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348239)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348226), FunctionTable.DivFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348248)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348587), FunctionTable.RemFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348577)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348596), FunctionTable.ArctanFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348551)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348567), FunctionTable.MroundFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348650)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348666), FunctionTable.RandBetweenFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288348616)], PropagateErrorMode.PropagateAny, false, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348627), FunctionTable.AddMonthsFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288348451)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348432), FunctionTable.AgeFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288348422)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348441), FunctionTable.FormatFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288348524)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348540), FunctionTable.DateFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288348529)], PropagateErrorMode.PropagateAny, true, new Cell[] { Cell.Nothing }),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348483), FunctionTable.AgeMonthsFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288348499)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347840), FunctionTable.AddYearsFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288347825)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347807), FunctionTable.AddHoursFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288347888)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347902), FunctionTable.CombinePathFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288347852)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347863), FunctionTable.FallbackFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288347689)], PropagateErrorMode.DontPropagate, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347704), FunctionTable.IfEmptyFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288347658)], PropagateErrorMode.PropagateFirst, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347673), FunctionTable.WhenFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288347758)], PropagateErrorMode.PropagateFirst, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347776), FunctionTable.HashHexFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288347762)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347713), FunctionTable.UriEncodeFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288347729)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348094), FunctionTable.UriDecodeFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288348046)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348059), FunctionTable.EncodeFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288348142)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348158), FunctionTable.DecodeFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288348145)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348097), FunctionTable.JsonValueFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288348113)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347966), FunctionTable.XmlValueFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288347919)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347933), FunctionTable.CombineUrlFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288348012)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288348024), FunctionTable.HexDecodeFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288347976)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>()),
            new BinaryMethodEntry(FormatStringSource.GetString(-1288347989), FunctionTable.HexEncodeFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288355493)], PropagateErrorMode.PropagateAny, true, Array.Empty<Cell>())
        };
        // This is the same array as BinaryMethodBindings, read through this name by the loop
        // below.
        BinaryMethodOverloads = BinaryMethodBindings;
        // One metadata entry is produced per method-backed two-argument function, in table order.
        BinaryScalarMetadata = new MetadataEntry[BinaryMethodOverloads.Length];
        for (var index = 0; index < BinaryScalarMetadata.Length; index++)
        {
            // Each iteration turns one tuple into one name/metadata pair and does not depend on
            // the other entries, so adding or reordering rows only shifts positions.
            var entry = BinaryMethodOverloads[index];
            var name = entry.Item1;
            var mode = entry.Item4;
            // Evaluators in this method-backed table are wrapped by PropagatingPairFunctionB, not
            // the PropagatingPairFunction used for the Expression-backed table. The compiled side
            // goes through BindFunction, as in the unary loop.
            var signature = new FunctionSignature(2, FunctionTable.BindFunction(mode, entry.Item3), new FunctionTable.PropagatingPairFunctionB(entry.Item2, mode));
            // For example, for RoundFunction BuildSignatureMap receives the two-argument signature
            // and a one-cell array holding the number 0, and the metadata flag taken from Item5 is
            // true. For RandBetweenFunction the defaults are empty and the flag is false.
            BinaryScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item6, signature), entry.Item5));
        }
        // OverflowScalarMetadata is placed third in MetadataGroups, ahead of the Expression-backed
        // two-argument group.
        OverflowScalarMetadata = BinaryScalarMetadata;

        // A single three-argument entry whose compiled form is a curried builder taking three
        // Expressions. Its name comes from the same FormatStringSource argument as the last item
        // of NameListPrimary, so it also belongs to ReservedFunctionNames.
        TernaryExpressionBindings = new TernaryExpressionEntry[]
        {
            new TernaryExpressionEntry(FormatStringSource.GetString(-1288355506), FunctionTable.RegexReplaceFunction.Instance, FunctionTable.RegexReplaceCompiled.Instance, PropagateErrorMode.PropagateAny, Array.Empty<Cell>())
        };
        // This is the same array as TernaryExpressionBindings, read through this field by the loop
        // below.
        TernaryExpressionOverloads = TernaryExpressionBindings;
        // The array has one slot per Expression-backed three-argument function, currently one.
        TernaryScalarMetadata = new MetadataEntry[TernaryExpressionOverloads.Length];
        for (var index = 0; index < TernaryScalarMetadata.Length; index++)
        {
            var entry = TernaryExpressionOverloads[index];
            var name = entry.Item1;
            var mode = entry.Item4;
            // CompiledTernaryPropagation wraps the Expression builder with the mode for the
            // compiled path. PropagatingTripleFunction wraps the evaluator, which takes its three
            // cells as one tuple, for the interpreted path.
            var signature = new FunctionSignature(3, new FunctionTable.CompiledTernaryPropagation(entry.Item3, mode), new FunctionTable.PropagatingTripleFunction(entry.Item2, mode));
            // The metadata flag is the literal true here, and the defaults come from Item5, which
            // is empty for the only entry.
            TernaryScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item5, signature), true));
        }
        // ExtendedScalarMetadata is placed seventh in MetadataGroups, after the four-argument
        // group rather than next to the other three-argument group.
        ExtendedScalarMetadata = TernaryScalarMetadata;

        // Three-argument functions backed by reflected methods. The five set functions each take
        // one text default, the same text cell used by SetLengthFunction and SetSortFunction.
        // FindFunction, KeepBeforeFunction and KeepAfterFunction each default to the number 1.
        // IfFunction uses PropagateFirst and every other entry uses PropagateAny. HmacHexFunction
        // draws its MethodInfo from the web collection, and the rest come from the text, date-time
        // and misc collections.
        TernaryMethodBindings = new TernaryMethodEntry[]
        {
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355487), FunctionTable.SetUnionFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355568)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355582), FunctionTable.SetDifferenceFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355530)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355539), FunctionTable.SetIntersectionFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355389)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355332), FunctionTable.SetContainsAllFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355439)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355447), FunctionTable.SetContainsAnyFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355394)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewText(FormatStringSource.GetString(-1288349020)) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355754), FunctionTable.MidFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355776)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355763), FunctionTable.ReplaceFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355717)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355732), FunctionTable.RemoveFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355815)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355831), FunctionTable.KeepBetweenFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355781)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355632), FunctionTable.PadStartFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355617)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355599), FunctionTable.PadEndFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355586)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355602), FunctionTable.FindFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355687)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(1m) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355705), FunctionTable.KeepBeforeFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355656)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(1m) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355668), FunctionTable.KeepAfterFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288354980)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(1m) }),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288354993), FunctionTable.MakeDateFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288354946)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355056), FunctionTable.IfFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288355047)], PropagateErrorMode.PropagateFirst, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355067), FunctionTable.MatchFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288355023)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288355040), FunctionTable.InFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288355031)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288354859), FunctionTable.PickFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288354880)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>()),
            new TernaryMethodEntry(FormatStringSource.GetString(-1288354866), FunctionTable.HmacHexFunction.Instance, FunctionsMethodInfo.functionsWebMethods[FormatStringSource.GetString(-1288354820)], PropagateErrorMode.PropagateAny, Array.Empty<Cell>())
        };
        // This is the same array as TernaryMethodBindings, read through this field by the loop
        // below.
        TernaryMethodOverloads = TernaryMethodBindings;
        // One metadata entry is produced per method-backed three-argument function, in table
        // order.
        SpareScalarMetadata = new MetadataEntry[TernaryMethodOverloads.Length];
        for (var index = 0; index < SpareScalarMetadata.Length; index++)
        {
            var entry = TernaryMethodOverloads[index];
            var name = entry.Item1;
            var mode = entry.Item4;
            // PropagatingTripleFunctionB, not the PropagatingTripleFunction used for the
            // Expression-backed entry, wraps these evaluators. BindFunction produces the compiled
            // form from the mode and MethodInfo.
            var signature = new FunctionSignature(3, FunctionTable.BindFunction(mode, entry.Item3), new FunctionTable.PropagatingTripleFunctionB(entry.Item2, mode));
            // The metadata flag is the literal true for every entry, so only the two-argument and
            // zero-argument tables read it from the tuple.
            SpareScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item5, signature), true));
        }
        // TernaryScalarMetadataAlt is placed fifth in MetadataGroups.
        TernaryScalarMetadataAlt = SpareScalarMetadata;

        // A single four-argument entry built from WorkdaysFunction, using PropagateAny. Two
        // Cell.Nothing cells are handed to BuildSignatureMap as its defaults.
        QuaternaryMethodBindings = new QuaternaryMethodEntry[]
        {
            new QuaternaryMethodEntry(FormatStringSource.GetString(-1288354835), FunctionTable.WorkdaysFunction.Instance, FunctionsMethodInfo.functionsDateTimeMethods[FormatStringSource.GetString(-1288354916)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.Nothing, Cell.Nothing })
        };
        // This is the same array as QuaternaryMethodBindings, read through this field by the loop
        // below.
        QuaternaryMethodOverloads = QuaternaryMethodBindings;
        LateScalarMetadata = new MetadataEntry[QuaternaryMethodOverloads.Length];
        for (var index = 0; index < LateScalarMetadata.Length; index++)
        {
            var entry = QuaternaryMethodOverloads[index];
            var name = entry.Item1;
            var mode = entry.Item4;
            // The argument count is 4. PropagatingQuadFunction wraps the evaluator, which takes
            // its four cells as one tuple, with the same mode that BindFunction receives.
            var signature = new FunctionSignature(4, FunctionTable.BindFunction(mode, entry.Item3), new FunctionTable.PropagatingQuadFunction(entry.Item2, mode));
            // The two Nothing defaults and the four-argument signature go to BuildSignatureMap
            // together; the metadata flag is always true.
            LateScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item5, signature), true));
        }
        // SpareScalarMetadataTwo is placed sixth in MetadataGroups, before the Expression-backed
        // three-argument group.
        SpareScalarMetadataTwo = LateScalarMetadata;

        // Five-argument functions, all using PropagateAny. PmtFunction, PvFunction, FvFunction,
        // NperFunction and RateFunction take their MethodInfo from the number collection and two
        // zero-number defaults. ReplaceBetweenFunction and ReplaceBetweenManyFunction take theirs
        // from the text collection and a single default, the number 1.
        QuinaryMethodBindings = new QuinaryMethodEntry[]
        {
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288354930), FunctionTable.PmtFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288354888)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288354907), FunctionTable.PvFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288354898)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288355238), FunctionTable.FvFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288355261)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288355249), FunctionTable.NperFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288355206)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288355224), FunctionTable.RateFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288355309)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288355327), FunctionTable.ReplaceBetweenFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355274)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(1m) }),
            new QuinaryMethodEntry(FormatStringSource.GetString(-1288355282), FunctionTable.ReplaceBetweenManyFunction.Instance, FunctionsMethodInfo.functionsTextMethods[FormatStringSource.GetString(-1288355129)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(1m) })
        };
        // This is the same array as QuinaryMethodBindings, read through this field by the loop
        // below.
        QuinaryMethodOverloads = QuinaryMethodBindings;
        FinalScalarMetadata = new MetadataEntry[QuinaryMethodOverloads.Length];
        for (var index = 0; index < FinalScalarMetadata.Length; index++)
        {
            var entry = QuinaryMethodOverloads[index];
            var name = entry.Item1;
            var mode = entry.Item4;
            // The argument count is 5. PropagatingQuintFunction wraps the evaluator's five-cell
            // tuple with the mode, and BindFunction builds the compiled form from the same mode
            // and MethodInfo.
            var signature = new FunctionSignature(5, FunctionTable.BindFunction(mode, entry.Item3), new FunctionTable.PropagatingQuintFunction(entry.Item2, mode));
            // For example, for PmtFunction BuildSignatureMap receives the five-argument signature
            // and two cells holding 0. For ReplaceBetweenFunction it receives one cell holding 1.
            FinalScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item5, signature), true));
        }
        // LateScalarMetadataTwo is placed eighth in MetadataGroups.
        LateScalarMetadataTwo = FinalScalarMetadata;

        // Six-argument functions. IpmtFunction and PpmtFunction come from the number collection
        // with two zero-number defaults. CoalesceFunction comes from the misc collection with four
        // Cell.Nothing defaults, so four of its six parameters have a default cell attached. All
        // three use PropagateAny.
        SenaryMethodBindings = new SenaryMethodEntry[]
        {
            new SenaryMethodEntry(FormatStringSource.GetString(-1288355101), FunctionTable.IpmtFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288355090)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new SenaryMethodEntry(FormatStringSource.GetString(-1288355172), FunctionTable.PpmtFunction.Instance, FunctionsMethodInfo.functionsNumberMethods[FormatStringSource.GetString(-1288355193)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.NewNumber(0m), Cell.NewNumber(0m) }),
            new SenaryMethodEntry(FormatStringSource.GetString(-1288355147), FunctionTable.CoalesceFunction.Instance, FunctionsMethodInfo.functionsMiscMethods[FormatStringSource.GetString(-1288355164)], PropagateErrorMode.PropagateAny, new Cell[] { Cell.Nothing, Cell.Nothing, Cell.Nothing, Cell.Nothing })
        };
        // This is the same array as SenaryMethodBindings, read through this field by the loop
        // below.
        SenaryMethodOverloads = SenaryMethodBindings;
        TerminalScalarMetadata = new MetadataEntry[SenaryMethodOverloads.Length];
        for (var index = 0; index < TerminalScalarMetadata.Length; index++)
        {
            var entry = SenaryMethodOverloads[index];
            var name = entry.Item1;
            var mode = entry.Item4;
            // The argument count is 6. PropagatingSextFunction wraps the evaluator's six-cell
            // tuple with the mode, and BindFunction builds the compiled form.
            var signature = new FunctionSignature(6, FunctionTable.BindFunction(mode, entry.Item3), new FunctionTable.PropagatingSextFunction(entry.Item2, mode));
            // BuildSignatureMap receives either two zero cells or, for CoalesceFunction, four
            // Nothing cells, together with the six-argument signature; the metadata flag is always
            // true.
            TerminalScalarMetadata[index] = new MetadataEntry(name, new FunctionMetadata(name, FunctionTable.BuildSignatureMap(entry.Item5, signature), true));
        }
        // FinalScalarMetadataTwo is the last group in MetadataGroups, so six-argument functions
        // come last among the regular entries.
        FinalScalarMetadataTwo = TerminalScalarMetadata;

        // Four names map directly to the SpecialFunction cases System, Eval, ColumnExists and
        // MetaData. These entries carry no signatures, evaluators or defaults, and they are added
        // to the lookup only after every regular function.
        SpecialFunctionTable = new SpecialEntry[]
        {
            new SpecialEntry(FormatStringSource.GetString(-1288354474), SpecialFunction.System),
            new SpecialEntry(FormatStringSource.GetString(-1288354493), SpecialFunction.Eval),
            new SpecialEntry(FormatStringSource.GetString(-1288354482), SpecialFunction.ColumnExists),
            new SpecialEntry(FormatStringSource.GetString(-1288354463), SpecialFunction.MetaData)
        };
        // StringComparer.InvariantCultureIgnoreCase makes the lookup ignore case, so two names
        // that differ only in letter case count as the same key. When the later Add hits such a
        // pair, it throws.
        FunctionInfoByName = new Dictionary<string, FunctionInfo>(StringComparer.InvariantCultureIgnoreCase);

        // Two slots: index 0 receives the regular entries and index 1 the special entries, and
        // they are concatenated in that order.
        var groups = new FunctionInfoEntry[2][];
        // The order of this list fixes the order of MetadataEntries: zero-argument, one-argument,
        // method-backed two-argument, Expression-backed two-argument, method-backed
        // three-argument, four-argument, Expression-backed three-argument, five-argument and
        // six-argument. So the positions follow this list, not arity.
        MetadataGroups = new MetadataEntry[][]
        {
            ScalarFunctionMetadata,
            AuxiliaryScalarMetadata,
            OverflowScalarMetadata,
            ClosingScalarMetadata,
            TernaryScalarMetadataAlt,
            SpareScalarMetadataTwo,
            ExtendedScalarMetadata,
            LateScalarMetadataTwo,
            FinalScalarMetadataTwo
        };
        // ArrayModule.Concat builds one new array holding the elements of each group in sequence.
        // For example, its first 11 elements are the zero-argument entries, and the unary entries
        // start at index 11.
        MetadataEntries = ArrayModule.Concat<MetadataEntry>(MetadataGroups);
        // One FunctionInfo pair is created per metadata entry, at the same index.
        PrimaryFunctionInfoEntries = new FunctionInfoEntry[MetadataEntries.Length];
        for (var index = 0; index < PrimaryFunctionInfoEntries.Length; index++)
        {
            var entry = MetadataEntries[index];
            // FunctionInfo.NewRegular wraps the metadata as the regular case, and the function
            // name from Item1 becomes the lookup key.
            PrimaryFunctionInfoEntries[index] = new FunctionInfoEntry(entry.Item1, FunctionInfo.NewRegular(entry.Item2));
        }
        // The regular entries occupy the first slot, so during concatenation they come ahead of
        // the special entries.
        groups[0] = PrimaryFunctionInfoEntries;
        // One FunctionInfo pair is created per special name, in the order of SpecialFunctionTable.
        SecondaryFunctionInfoEntries = new FunctionInfoEntry[SpecialFunctionTable.Length];
        for (var index = 0; index < SecondaryFunctionInfoEntries.Length; index++)
        {
            var entry = SpecialFunctionTable[index];
            // FunctionInfo.NewSpecial wraps only the SpecialFunction case, because special entries
            // have no metadata or signatures.
            SecondaryFunctionInfoEntries[index] = new FunctionInfoEntry(entry.Item1, FunctionInfo.NewSpecial(entry.Item2));
        }
        groups[1] = SecondaryFunctionInfoEntries;
        FunctionInfoGroups = groups;
        // The concatenation puts all regular entries first, followed by the four special entries,
        // and the Add loop below inserts them in that order.
        FunctionInfoEntries = ArrayModule.Concat<FunctionInfoEntry>(FunctionInfoGroups);
        // This is the same array as FunctionInfoEntries under a second name; the loop reads
        // through it.
        TertiaryFunctionInfoEntries = FunctionInfoEntries;
        for (var index = 0; index < TertiaryFunctionInfoEntries.Length; index++)
        {
            var entry = TertiaryFunctionInfoEntries[index];
            // Dictionary.Add throws ArgumentException when the key is already present under the
            // case-insensitive comparer. A name repeated in any table, or a special name that
            // equals a regular one apart from case, therefore stops the static constructor and
            // every later use of FunctionLibrary. Every newly added name must be distinct,
            // ignoring case, from all existing ones.
            FunctionInfoByName.Add(entry.Item1, entry.Item2);
        }

        // These three FormatStringSource arguments are the same ones that name the two
        // Expression-backed two-argument entries and the single Expression-backed three-argument
        // entry. The list therefore names exactly the functions whose compiled form is an
        // Expression builder. The list is written out by hand, so a new Expression-backed entry
        // does not appear here unless its name is added.
        NameListPrimary = new string[]
        {
            FormatStringSource.GetString(-1288348837),
            FormatStringSource.GetString(-1288348850),
            FormatStringSource.GetString(-1288355506)
        };
        // NameListSecondary refers to the same array as NameListPrimary.
        NameListSecondary = NameListPrimary;
        // FSharpSet is immutable, collapses duplicates and compares strings with F# structural
        // comparison, which is ordinal. Unlike FunctionInfoByName, membership in this set is
        // case-sensitive.
        ReservedFunctionNames = new FSharpSet<string>(NameListSecondary);
    }
}
