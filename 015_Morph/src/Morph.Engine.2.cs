/*
 * Builds connector settings for project-metadata actions, turns connector-lookup failures into
 * optional messages, and pads prototype columns to a target length. It also supplies the
 * comparison, hashing and equality routines for two five-flag records, a six-case dependency union
 * and a thirteen-column record. The hash routines fold a case tag and each field into one integer
 * through CombineHash. The equality routines assume both arguments are the same union case.
 * FormatWithName and the failure paths in the padding methods read their format text through
 * StringLookup by integer key.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.DataServices.Aux.Containers;
using Morph.Engine;
using Morph.Engine.ModelDependencies;
using Morph.FSContracts;

internal static partial class ColumnBuilding {

    /// <summary>
    /// Maps true to 1 and false to 0 and subtracts them, so equal flags give 0, (true, false) gives
    /// 1 and (false, true) gives -1, which orders false before true.
    /// </summary>
    private static int CompareFlag(bool left, bool right) => (left ? 1 : 0) - (right ? 1 : 0);

    /// <summary>
    /// Mixes one value into a running hash with shifts and an addition in unchecked arithmetic, so
    /// overflow wraps and never throws; for value 1 and hash 0 the result is -1640531527 + (1 + 0)
    /// = -1640531526.
    /// </summary>
    private static int CombineHash(int value, int hash) => unchecked(-1640531527 + (value + ((hash << 6) + (hash >> 2))));

    /// <summary>
    /// Parses the looked-up text as an F# printf format expecting one string, applies it to name
    /// and returns the formatted string; the looked-up format must take exactly one %s-style
    /// argument for the types here to match at runtime.
    /// </summary>
    private static string FormatWithName(int formatKey, string name) =>
        PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
            new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(formatKey))
        ).Invoke(name);

    /// <summary>
    /// Compares two flag records field by field in the order Groups, Calls, Connectors, Paths,
    /// Programs and returns the first non-zero result. For example, if v.Groups is true and
    /// ad.Groups is false, it returns 1 whatever the later flags hold.
    /// </summary>
    internal static int CompareLayoutFlags(FlagsB v, FlagsB ad, Unit unitVar) {
        int content = CompareFlag(v.Groups, ad.Groups);
        if (content != 0) {
            return content;
        }
        int content1 = CompareFlag(v.Calls, ad.Calls);
        if (content1 != 0) {
            return content1;
        }
        int content2 = CompareFlag(v.Connectors, ad.Connectors);
        if (content2 != 0) {
            return content2;
        }
        int content3 = CompareFlag(v.Paths, ad.Paths);
        if (content3 != 0) {
            return content3;
        }
        return CompareFlag(v.Programs, ad.Programs);
    }

    /// <summary>
    /// Uses the same field order and per-flag rule as CompareLayoutFlags, so both give the same
    /// result for the same pair.
    /// </summary>
    internal static int CompareLayoutFlagsFast(FlagsB v, FlagsB ad, Unit unitVar) {
        int content = CompareFlag(v.Groups, ad.Groups);
        if (content != 0) {
            return content;
        }
        int content1 = CompareFlag(v.Calls, ad.Calls);
        if (content1 != 0) {
            return content1;
        }
        int content2 = CompareFlag(v.Connectors, ad.Connectors);
        if (content2 != 0) {
            return content2;
        }
        int content3 = CompareFlag(v.Paths, ad.Paths);
        if (content3 != 0) {
            return content3;
        }
        return CompareFlag(v.Programs, ad.Programs);
    }

    /// <summary>
    /// Compares the requirement flag records in the order Tables, Calls, Connectors, Paths,
    /// Programs; only the first field differs from the layout ordering, where Groups leads instead.
    /// </summary>
    internal static int CompareRequirementFlags(FlagsA v, FlagsA ad, Unit unitVar) {
        int content = CompareFlag(v.Tables, ad.Tables);
        if (content != 0) {
            return content;
        }
        int content1 = CompareFlag(v.Calls, ad.Calls);
        if (content1 != 0) {
            return content1;
        }
        int content2 = CompareFlag(v.Connectors, ad.Connectors);
        if (content2 != 0) {
            return content2;
        }
        int content3 = CompareFlag(v.Paths, ad.Paths);
        if (content3 != 0) {
            return content3;
        }
        return CompareFlag(v.Programs, ad.Programs);
    }

    /// <summary>
    /// Uses the same order and per-flag rule as CompareRequirementFlags, so the two agree on every
    /// pair.
    /// </summary>
    internal static int CompareRequirementFlagsFast(FlagsA v, FlagsA ad, Unit unitVar) {
        int content = CompareFlag(v.Tables, ad.Tables);
        if (content != 0) {
            return content;
        }
        int content1 = CompareFlag(v.Calls, ad.Calls);
        if (content1 != 0) {
            return content1;
        }
        int content2 = CompareFlag(v.Connectors, ad.Connectors);
        if (content2 != 0) {
            return content2;
        }
        int content3 = CompareFlag(v.Paths, ad.Paths);
        if (content3 != 0) {
            return content3;
        }
        return CompareFlag(v.Programs, ad.Programs);
    }

    /// <summary>
    /// Chooses a connector mode from the action's metadata type, resolves the action's input files
    /// and packs both into a ConnectorSettings with the file-path option and the context's project.
    /// </summary>
    internal static ConnectorSettings BuildProjectMetadata(EvaluationContext context, ProjectMetadataAction action) {
        ConnectorMode mode;
        bool calls, programs, paths, connectors;
        // Plain metadata types map straight to a fixed mode, while the three dependency types
        // build a flag record from which entries appear in action.DependencyTypes.
        switch (action.MetadataType) {
            case ProjectMetadataType.Connectors:
                mode = ConnectorMode.Connectors;
                break;
            case ProjectMetadataType.Modules:
                mode = ConnectorMode.Modules;
                break;
            case ProjectMetadataType.Tables:
                mode = ConnectorMode.Tables;
                break;
            // Module dependencies use a four-flag record with no table or group flag; the
            // connector flag is read inline as the second argument, which sits between calls and
            // paths.
            case ProjectMetadataType.ModuleDependencies:
                calls = action.DependencyTypes.Contains(DependencyType.Call);
                programs = action.DependencyTypes.Contains(DependencyType.Program);
                paths = action.DependencyTypes.Contains(DependencyType.Path);
                mode = ConnectorMode.FromFlags(new DependencyFlags(calls, action.DependencyTypes.Contains(DependencyType.Connector), paths, programs));
                break;
            // The table flag leads this record, matching the field order that
            // CompareRequirementFlags walks.
            case ProjectMetadataType.TableDependencies:
                calls = action.DependencyTypes.Contains(DependencyType.Call);
                programs = action.DependencyTypes.Contains(DependencyType.Program);
                paths = action.DependencyTypes.Contains(DependencyType.Path);
                connectors = action.DependencyTypes.Contains(DependencyType.Connector);
                mode = ConnectorMode.FromFlags(new FlagsA(action.DependencyTypes.Contains(DependencyType.Table), calls, connectors, paths, programs));
                break;
            // The group flag leads this record, matching the field order that CompareLayoutFlags
            // walks.
            case ProjectMetadataType.GroupDependencies:
                calls = action.DependencyTypes.Contains(DependencyType.Call);
                programs = action.DependencyTypes.Contains(DependencyType.Program);
                paths = action.DependencyTypes.Contains(DependencyType.Path);
                connectors = action.DependencyTypes.Contains(DependencyType.Connector);
                mode = ConnectorMode.FromFlags(new FlagsB(action.DependencyTypes.Contains(DependencyType.Group), calls, connectors, paths, programs));
                break;
            case ProjectMetadataType.ToDoList:
                mode = ConnectorMode.ToDos;
                break;
            case ProjectMetadataType.Parameters:
                mode = ConnectorMode.Parameters;
                break;
            default:
                // Any other metadata type goes to Helper.systemfail with a looked-up message
                // instead of a real mode.
                mode = Helper.systemfail<ConnectorMode>(StringLookup.LookupString(-1667736021));
                break;
        }
        // The first input is cast directly to MetaDataset, so an input of another type throws
        // InvalidCastException here; ToArray materialises the file list once, before it is stored
        // in the settings.
        string[] files = action.InputFileDefinition.GetFiles(context.FileContext.Resolver, context.FileContext.Folder, (MetaDataset)action.FirstInput).ToArray();
        bool includeFilePaths;
        // A single-file definition never includes file paths, whatever IncludeFilePaths holds;
        // every other mode passes that flag through unchanged.
        switch (action.InputFileDefinition.Mode) {
            case InputFileDefinitionMode.SingleFile:
                includeFilePaths = false;
                break;
            default:
                includeFilePaths = action.InputFileDefinition.IncludeFilePaths;
                break;
        }
        return new ConnectorSettings(files, mode, includeFilePaths, context.Project);
    }

    /// <summary>
    /// Returns Some with a formatted message for the four failure cases and null otherwise; null is
    /// how FSharpOption represents None, so callers receive None for found or unlisted results.
    /// </summary>
    internal static FSharpOption<string> DescribeConnectorResult(FindConnectorResult v) {
        switch (v) {
            // The shared flag picks one of two message formats, and both are filled with the
            // parameter name.
            case FindConnectorResult.NotFoundByParam byParam: {
                    string text = byParam.isSharedFlag
                        ? FormatWithName(-1667735988, byParam.byParamName)
                        : FormatWithName(-1667735618, byParam.byParamName);
                    return FSharpOption<string>.Some(text);
                }
            // Explicit-name failures also pick between two formats by the shared flag, using the
            // explicit name instead of a parameter name.
            case FindConnectorResult.NotFoundExplicit notFound: {
                    string text = notFound.sharedFlag
                        ? FormatWithName(-1667735808, notFound.explicitNameValue)
                        : FormatWithName(-1667735743, notFound.explicitNameValue);
                    return FSharpOption<string>.Some(text);
                }
            case FindConnectorResult.NameParameterIsNotDefined notDefined:
                return FSharpOption<string>.Some(FormatWithName(-1667735698, notDefined.notDefinedName));
            case FindConnectorResult.NameParameterIsNotEvaluated notEvaluated:
                return FSharpOption<string>.Some(FormatWithName(-1667737386, notEvaluated.notEvaluatedName));
            default:
                return null;
        }
    }

    /// <summary>
    /// Brings every column up to offset entries by calling Offset with the shortfall. For example,
    /// with offset 10, a column of length 7 gets Offset(3), a column of length 10 is left alone,
    /// and a column of length 12 raises a formatted failure.
    /// </summary>
    internal static void PadColumnsWithOffset(int offset, ProtoColumn[] columns) {
        if (columns == null) {
            // A null array throws before any column is touched; an empty array passes and the loop
            // does nothing.
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        for (int index = 0; index < columns.Length; index++) {
            ProtoColumn column = columns[index];
            // Each column is cast to ColumnAssembler, so a column of another type throws
            // InvalidCastException; columns earlier in the array have already been padded when a
            // later one fails.
            int i = offset - ((ColumnAssembler)column).Length;
            if (i > 0) {
                ((ColumnAssembler)column).Offset(i);
            }
            else if (i < 0) {
                // Failing through the printf-fail form raises an exception whose message is the
                // looked-up format filled with offset.
                PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(
                    new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667737596))
                ).Invoke(offset);
            }
        }
    }

    /// <summary>
    /// Works like PadColumnsWithOffset but fills each shortfall with RepeatLastValue; with offset 5
    /// and a column of length 2, it calls RepeatLastValue(3).
    /// </summary>
    internal static void PadColumnsRepeatingLast(int offset, ProtoColumn[] columns) {
        if (columns == null) {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        for (int index = 0; index < columns.Length; index++) {
            ProtoColumn column = columns[index];
            int i = offset - ((ColumnAssembler)column).Length;
            if (i > 0) {
                ((ColumnAssembler)column).RepeatLastValue(i);
            }
            else if (i < 0) {
                // A column longer than offset raises a formatted failure using a different
                // looked-up message from the one in PadColumnsWithOffset.
                PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(
                    new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667737567))
                ).Invoke(offset);
            }
        }
    }

    /// <summary>
    /// Starts from a tag per case (Call 0, Connector 1, Path 2, Table 3, Group 4, Program 5) and
    /// mixes in the payload hash, so equal payloads in different cases still tend to hash apart.
    /// For a Program payload hashing to h, the result is -1640531527 + h + (5 &lt;&lt; 6) + (5
    /// &gt;&gt; 2) = h - 1640531206.
    /// </summary>
    internal static int HashDependencyItem(IEqualityComparer comparer, DependencyItem item, Unit unitVar) {
        int hash;
        switch (item) {
            case DependencyItem.ConnectorCase connector:
                hash = 1;
                return CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ConnectorDependency>(comparer, connector.Connector), hash);
            case DependencyItem.PathCase path:
                hash = 2;
                return CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PathDependency>(comparer, path.Path), hash);
            case DependencyItem.TableCase table:
                hash = 3;
                // The recursion flag is mixed in before the table hash, so two table items that
                // differ only in IsRecursive get different hashes, which stays consistent with
                // ModelDependencyEquals comparing that flag.
                hash = CombineHash(table.IsRecursive ? 1 : 0, hash);
                return CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TableDependency>(comparer, table.Table), hash);
            case DependencyItem.GroupCase group:
                hash = 4;
                hash = CombineHash(group.IncludeSubgroups ? 1 : 0, hash);
                return CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<GroupDependency>(comparer, group.Group), hash);
            case DependencyItem.ProgramCase program:
                hash = 5;
                return CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProgramDependency>(comparer, program.Program), hash);
        }
        // Every case not matched above is taken as a call; a null item also reaches this cast and
        // then fails when call.Call is read.
        DependencyItem.CallCase call = (DependencyItem.CallCase)item;
        hash = 0;
        return CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CallDependency>(comparer, call.Call), hash);
    }

    /// <summary>
    /// Compares two dependency items with the supplied comparer, case by case. The second item is
    /// cast to the first item's case, so the caller must pass two items of the same case, or
    /// InvalidCastException is thrown.
    /// </summary>
    internal static bool ModelDependencyEquals(DependencyItem v, DependencyItem ad, IEqualityComparer comparer, Unit unitVar) {
        switch (v) {
            case DependencyItem.ConnectorCase connector:
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ConnectorDependency>(comparer, connector.Connector, ((DependencyItem.ConnectorCase)ad).Connector);
            case DependencyItem.PathCase path:
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PathDependency>(comparer, path.Path, ((DependencyItem.PathCase)ad).Path);
            case DependencyItem.TableCase table: {
                    DependencyItem.TableCase other = (DependencyItem.TableCase)ad;
                    // Table items are equal only when both the table payload and the IsRecursive
                    // flag match; the flag is checked only once the payloads are equal.
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TableDependency>(comparer, table.Table, other.Table)) {
                        return table.IsRecursive == other.IsRecursive;
                    }
                    return false;
                }
            case DependencyItem.GroupCase group: {
                    DependencyItem.GroupCase other = (DependencyItem.GroupCase)ad;
                    // Group items also need matching IncludeSubgroups, which mirrors how
                    // HashDependencyItem mixes that flag into the group hash.
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<GroupDependency>(comparer, group.Group, other.Group)) {
                        return group.IncludeSubgroups == other.IncludeSubgroups;
                    }
                    return false;
                }
            case DependencyItem.ProgramCase program:
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProgramDependency>(comparer, program.Program, ((DependencyItem.ProgramCase)ad).Program);
        }
        DependencyItem.CallCase call = (DependencyItem.CallCase)v;
        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CallDependency>(comparer, call.Call, ((DependencyItem.CallCase)ad).Call);
    }

    /// <summary>
    /// Uses the same case rules and same-case precondition as ModelDependencyEquals but F#'s
    /// equivalence-relation equality instead of a supplied comparer, under which a floating-point
    /// NaN equals itself.
    /// </summary>
    internal static bool ModelDependencyEqualsDefault(DependencyItem v, DependencyItem ad, Unit unitVar) {
        switch (v) {
            case DependencyItem.ConnectorCase connector:
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ConnectorDependency>(connector.Connector, ((DependencyItem.ConnectorCase)ad).Connector);
            case DependencyItem.PathCase path:
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<PathDependency>(path.Path, ((DependencyItem.PathCase)ad).Path);
            case DependencyItem.TableCase table: {
                    DependencyItem.TableCase other = (DependencyItem.TableCase)ad;
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TableDependency>(table.Table, other.Table)) {
                        return table.IsRecursive == other.IsRecursive;
                    }
                    return false;
                }
            case DependencyItem.GroupCase group: {
                    DependencyItem.GroupCase other = (DependencyItem.GroupCase)ad;
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<GroupDependency>(group.Group, other.Group)) {
                        return group.IncludeSubgroups == other.IncludeSubgroups;
                    }
                    return false;
                }
            case DependencyItem.ProgramCase program:
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProgramDependency>(program.Program, ((DependencyItem.ProgramCase)ad).Program);
        }
        DependencyItem.CallCase call = (DependencyItem.CallCase)v;
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CallDependency>(call.Call, ((DependencyItem.CallCase)ad).Call);
    }

    /// <summary>
    /// Folds the thirteen cell hashes in reverse, from thirteenthCell down to firstCell, so
    /// firstCell is mixed in last; reordering these steps changes every resulting hash value.
    /// </summary>
    internal static int HashColumnRecord(IEqualityComparer comparer, ColumnRecord13 record, Unit unitVar) {
        int hash = 0;
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.thirteenthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.twelfthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.eleventhCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.tenthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.ninthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.eighthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.seventhCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.sixthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.fifthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.fourthCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.thirdCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.secondCell), hash);
        hash = CombineHash(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, record.firstCell), hash);
        return hash;
    }

    /// <summary>
    /// Checks cells from first to thirteenth and stops at the first mismatch; it agrees with
    /// HashColumnRecord because both use the same comparer on the same thirteen cells.
    /// </summary>
    internal static bool ProtoColumnSetEquals(ColumnRecord13 v, ColumnRecord13 ad, IEqualityComparer comparer, Unit unitVar) =>
        LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.firstCell, ad.firstCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.secondCell, ad.secondCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.thirdCell, ad.thirdCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.fourthCell, ad.fourthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.fifthCell, ad.fifthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.sixthCell, ad.sixthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.seventhCell, ad.seventhCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.eighthCell, ad.eighthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.ninthCell, ad.ninthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.tenthCell, ad.tenthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.eleventhCell, ad.eleventhCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.twelfthCell, ad.twelfthCell)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, v.thirteenthCell, ad.thirteenthCell);
}
