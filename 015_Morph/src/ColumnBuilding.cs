/*
 * Turns project metadata into columnar report data. A mode value decides which named ProtoColumn
 * sets are created, and the fill routines cast those columns to ColumnAssembler and append one
 * value, blank or error per row. BuildDependencyRecord and CreateOptionalSections set up the
 * columns for a mode. FillProjectColumns writes a project's signature details, and AddConnectorRow
 * uses a set shared across modules by FillConnectorRows to skip connectors it has already written.
 * CollectModuleDependencies gathers a module's enabled dependency kinds, and WriteDependencyRows
 * writes them at consecutive row indexes. The columns of one record must each get the same number
 * of appends so that their rows line up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.ProjectSignatures;
using Morph.DataServices.Aux.Containers;
using Morph.Engine;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

internal static partial class ColumnBuilding
{
  /// <summary>
  /// Compares two ColumnRecord13 values using F# structural equality on fourthCell through
  /// thirteenthCell only, so records that differ only in their first three cells compare equal. The
  /// Unit argument is ignored, and the &amp;&amp; chain stops at the first unequal cell.
  /// </summary>
  internal static bool AreRowsEqual(ColumnBuilding.ColumnRecord13 v, ColumnBuilding.ColumnRecord13 ad, Unit @as) => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.fourthCell, ad.fourthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.fifthCell, ad.fifthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.sixthCell, ad.sixthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.seventhCell, ad.seventhCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.eighthCell, ad.eighthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.ninthCell, ad.ninthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.tenthCell, ad.tenthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.eleventhCell, ad.eleventhCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.twelfthCell, ad.twelfthCell) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(v.thirteenthCell, ad.thirteenthCell);

  /// <summary>
  /// Combines per-column hashes from the given comparer in a fixed order, SeventhColumn first and
  /// FirstColumn last, so two ConnectorContext2 values with equal columns hash alike. The Unit
  /// argument is unused.
  /// </summary>
  internal static int HashNumberedRow(IEqualityComparer v, ColumnBuilding.ConnectorContext2 ad, Unit @as)
  {
    // Each step adds a fixed constant, the column's hash and (by << 6) + (by >> 2) of the running
    // value; for example, the first step leaves by = constant + hash(SeventhColumn), because the
    // shifts of 0 are 0. Sums wrap silently in the default unchecked context, and >> is an
    // arithmetic shift, so negative values keep their sign bit.
    int by = 0;
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.SeventhColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.SixthColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.FifthColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.FourthColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.ThirdColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.SecondColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.FirstColumn) + ((by << 6) + (by >> 2)));
    return by;
  }

  /// <summary>
  /// Uses the same mixing steps and column order as HashNumberedRow, but over a ColumnBuilders
  /// value, so the two record types hash their seven columns the same way.
  /// </summary>
  internal static int HashTaggedRow(IEqualityComparer v, ColumnBuilding.ColumnBuilders ad, Unit @as)
  {
    int by = 0;
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.SeventhColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.SixthColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.FifthColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.FourthColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.ThirdColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.SecondColumn) + ((by << 6) + (by >> 2)));
    by = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(v, ad.FirstColumn) + ((by << 6) + (by >> 2)));
    return by;
  }

  /// <summary>
  /// Maps a ConnectorMode tag to a DependencyRecord holding freshly created, named ProtoColumns;
  /// the column count depends on the case (7, 7, 2, 3, 5, 13, 4, or 5 for the default). Each call
  /// creates new columns, so callers must keep the returned record if they want to fill the same
  /// columns later.
  /// </summary>
  internal static ColumnBuilding.DependencyRecord BuildDependencyRecord(ColumnBuilding.ConnectorMode v)
  {
    switch (v.Tag)
    {
      // Tags 0 and 1 both produce seven columns, but tag 0 uses ConnectorContext2 and tag 1 uses
      // ColumnBuilders, which are hashed by HashNumberedRow and HashTaggedRow respectively.
      case 0:
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ConnectorContext2(new ProtoColumn(StringLookup.LookupString(-1667736878)), new ProtoColumn(StringLookup.LookupString(-1667737002)), new ProtoColumn(StringLookup.LookupString(-1667736856)), new ProtoColumn(StringLookup.LookupString(-1667737013)), new ProtoColumn(StringLookup.LookupString(-1667736992)), new ProtoColumn(StringLookup.LookupString(-1667736683)), new ProtoColumn(StringLookup.LookupString(-1667736656))));
      case 1:
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ColumnBuilders(new ProtoColumn(StringLookup.LookupString(-1667737171)), new ProtoColumn(StringLookup.LookupString(-1667737002)), new ProtoColumn(StringLookup.LookupString(-1667736657)), new ProtoColumn(StringLookup.LookupString(-1667736640)), new ProtoColumn(StringLookup.LookupString(-1667736582)), new ProtoColumn(StringLookup.LookupString(-1667736815)), new ProtoColumn(StringLookup.LookupString(-1667736820))));
      case 2:
        // Cases 1 through 5 all name their first column with the same lookup key, so those layouts
        // share a leading header text.
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ColumnPair2(new ProtoColumn(StringLookup.LookupString(-1667737171)), new ProtoColumn(StringLookup.LookupString(-1667737149))));
      case 3:
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ColumnRowB(new ProtoColumn(StringLookup.LookupString(-1667737171)), new ProtoColumn(StringLookup.LookupString(-1667737093)), new ProtoColumn(StringLookup.LookupString(-1667737112))));
      case 4:
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.AssemblerBundle(new ProtoColumn(StringLookup.LookupString(-1667737171)), new ProtoColumn(StringLookup.LookupString(-1667737093)), new ProtoColumn(StringLookup.LookupString(-1667737341)), new ProtoColumn(StringLookup.LookupString(-1667737296)), new ProtoColumn(StringLookup.LookupString(-1667737301))));
      case 5:
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ColumnRecord13(new ProtoColumn(StringLookup.LookupString(-1667737171)), new ProtoColumn(StringLookup.LookupString(-1667737093)), new ProtoColumn(StringLookup.LookupString(-1667737341)), new ProtoColumn(StringLookup.LookupString(-1667737274)), new ProtoColumn(StringLookup.LookupString(-1667737224)), new ProtoColumn(StringLookup.LookupString(-1667737234)), new ProtoColumn(StringLookup.LookupString(-1667736953)), new ProtoColumn(StringLookup.LookupString(-1667736897)), new ProtoColumn(StringLookup.LookupString(-1667736878)), new ProtoColumn(StringLookup.LookupString(-1667736889)), new ProtoColumn(StringLookup.LookupString(-1667736856)), new ProtoColumn(StringLookup.LookupString(-1667737082)), new ProtoColumn(StringLookup.LookupString(-1667737026))));
      // Tag 6 has no case of its own, so it falls to the default along with any other tag not
      // listed.
      case 7:
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ColumnRowD(new ProtoColumn(StringLookup.LookupString(-1667736786)), new ProtoColumn(StringLookup.LookupString(-1667736741)), new ProtoColumn(StringLookup.LookupString(-1667736759)), new ProtoColumn(StringLookup.LookupString(-1667736705))));
      default:
        // The default layout is the five-column ProjectRow that FillProjectColumns fills.
        return ColumnBuilding.DependencyRecord.Create(new ColumnBuilding.ProjectRow(new ProtoColumn(StringLookup.LookupString(-1667737533)), new ProtoColumn(StringLookup.LookupString(-1667737485)), new ProtoColumn(StringLookup.LookupString(-1667737493)), new ProtoColumn(StringLookup.LookupString(-1667737215)), new ProtoColumn(StringLookup.LookupString(-1667737164))));
    }
  }

  /// <summary>
  /// Appends exactly one entry to each of the five ProjectRow columns for one project, keeping the
  /// columns aligned. Only a ValidSignature result yields editor, date, app version and
  /// start-module values; every other outcome leaves those four blank and puts an error in the
  /// fifth column.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static void FillProjectColumns(ColumnBuilding.ProjectRow v, Project ad)
  {
    EditorInfo editor = ad.Editor;
    ProjectSignatureVerificationResult @as = ad.VerificationResult;
    ProjectSignatureVerificationResult.ValidSignature ck;
    // On a valid signature, the last-edited time is stored as an OLE Automation date converted to
    // decimal, and the fifth column gets a plain status string rather than an error.
    // SignatureNotSupported, SignatureMismatch and any other result each write their own error
    // text there.
    if ((ck = @as as ProjectSignatureVerificationResult.ValidSignature) != null)
    {
      ((ColumnAssembler) v.firstCell).Add(editor.EditedBy);
      ((ColumnAssembler) v.secondCell).Add(Convert.ToDecimal(ck.LastEdited.ToOADate()));
      ((ColumnAssembler) v.thirdCell).Add(ad.AppVersion);
      ((ColumnAssembler) v.fourthCell).Add(ad.StartModule.Name);
      ((ColumnAssembler) v.fifthCell).Add(StringLookup.LookupString(-1667697322));
    }
    else if (@as is ProjectSignatureVerificationResult.SignatureNotSupported)
    {
      ((ColumnAssembler) v.firstCell).AddNothing();
      ((ColumnAssembler) v.secondCell).AddNothing();
      ((ColumnAssembler) v.thirdCell).AddNothing();
      ((ColumnAssembler) v.fourthCell).AddNothing();
      ((ColumnAssembler) v.fifthCell).AddError(StringLookup.LookupString(-1667736722));
    }
    else if (@as is ProjectSignatureVerificationResult.SignatureMismatch)
    {
      ((ColumnAssembler) v.firstCell).AddNothing();
      ((ColumnAssembler) v.secondCell).AddNothing();
      ((ColumnAssembler) v.thirdCell).AddNothing();
      ((ColumnAssembler) v.fourthCell).AddNothing();
      ((ColumnAssembler) v.fifthCell).AddError(StringLookup.LookupString(-1667738402));
    }
    else
    {
      ((ColumnAssembler) v.firstCell).AddNothing();
      ((ColumnAssembler) v.secondCell).AddNothing();
      ((ColumnAssembler) v.thirdCell).AddNothing();
      ((ColumnAssembler) v.fourthCell).AddNothing();
      ((ColumnAssembler) v.fifthCell).AddError(StringLookup.LookupString(-1667738396));
    }
  }

  /// <summary>
  /// Decides which optional dependency sections a mode enables and creates columns only for those
  /// sections, returning None (null) for the rest. Tag 2 never enables tables or groups, tag 3 can
  /// enable groups, tag 4 can enable tables, and every other tag enables nothing.
  /// </summary>
  internal static ColumnBuilding.ConnectorContext CreateOptionalSections(ColumnBuilding.ConnectorMode v)
  {
    bool has1;
    bool has2;
    bool has3;
    bool has4;
    bool hasTables;
    bool hasGroups;
    switch (v.Tag)
    {
      // Tag 2 reads four flags; tables and groups are forced off because this flag type has no
      // switch for them.
      case 2:
        ColumnBuilding.DependencyFlags lmlInfo = ((ColumnBuilding.ConnectorMode.VariantKindA) v).Flags;
        has1 = lmlInfo.IncludeCalls;
        has2 = lmlInfo.IncludeConnectors;
        has3 = lmlInfo.IncludePaths;
        has4 = lmlInfo.IncludeExternalPrograms;
        hasTables = false;
        hasGroups = false;
        break;
      // Tag 3 can also enable groups, while tables stay off.
      case 3:
        ColumnBuilding.FlagsA conversionInfo = ((ColumnBuilding.ConnectorMode.VariantKindB) v).Flags;
        has1 = conversionInfo.IncludeCalls;
        has2 = conversionInfo.IncludeConnectors;
        has3 = conversionInfo.IncludePaths;
        has4 = conversionInfo.IncludeExternalPrograms;
        hasTables = false;
        hasGroups = conversionInfo.IncludeGroups;
        break;
      // Tag 4 can also enable tables, while groups stay off.
      case 4:
        ColumnBuilding.FlagsB getFileLocalInfo = ((ColumnBuilding.ConnectorMode.VariantKindC) v).Flags;
        has1 = getFileLocalInfo.IncludeCalls;
        has2 = getFileLocalInfo.IncludeConnectors;
        has3 = getFileLocalInfo.IncludePaths;
        has4 = getFileLocalInfo.IncludeExternalPrograms;
        hasTables = getFileLocalInfo.IncludeTables;
        hasGroups = false;
        break;
      // For any other tag, all six sections end up None, and the ConnectorContext holds only empty
      // options.
      default:
        has1 = has2 = has3 = has4 = false;
        hasTables = false;
        hasGroups = false;
        break;
    }
    // One ProtoColumn instance is passed to every section that gets created, so all enabled
    // sections append into the same shared first column.
    ProtoColumn kindCol1 = new ProtoColumn(StringLookup.LookupString(-1667738619));
    // A null FSharpOption is how F# represents None, which is what later null checks such as
    // ad.Calls != null test for.
    FSharpOption<ColumnBuilding.CallSelector> calls = has1 ? FSharpOption<ColumnBuilding.CallSelector>.Some(new ColumnBuilding.CallSelector(kindCol1, new ProtoColumn(StringLookup.LookupString(-1667738561)), new ProtoColumn(StringLookup.LookupString(-1667738579)), new ProtoColumn(StringLookup.LookupString(-1667738551)))) : (FSharpOption<ColumnBuilding.CallSelector>) null;
    FSharpOption<ColumnBuilding.ColumnTriple> connectors = has2 ? FSharpOption<ColumnBuilding.ColumnTriple>.Some(new ColumnBuilding.ColumnTriple(kindCol1, new ProtoColumn(StringLookup.LookupString(-1667736856)), new ProtoColumn(StringLookup.LookupString(-1667736878)))) : (FSharpOption<ColumnBuilding.ColumnTriple>) null;
    FSharpOption<ColumnBuilding.ColumnTriple2> paths = has3 ? FSharpOption<ColumnBuilding.ColumnTriple2>.Some(new ColumnBuilding.ColumnTriple2(kindCol1, new ProtoColumn(StringLookup.LookupString(-1667738528)), new ProtoColumn(StringLookup.LookupString(-1667738224)))) : (FSharpOption<ColumnBuilding.ColumnTriple2>) null;
    FSharpOption<ColumnBuilding.ColumnPair> tables = hasTables ? FSharpOption<ColumnBuilding.ColumnPair>.Some(new ColumnBuilding.ColumnPair(kindCol1, new ProtoColumn(StringLookup.LookupString(-1667738234)))) : (FSharpOption<ColumnBuilding.ColumnPair>) null;
    FSharpOption<ColumnBuilding.GroupColumnPair> groups = hasGroups ? FSharpOption<ColumnBuilding.GroupColumnPair>.Some(new ColumnBuilding.GroupColumnPair(kindCol1, new ProtoColumn(StringLookup.LookupString(-1667738183)))) : (FSharpOption<ColumnBuilding.GroupColumnPair>) null;
    FSharpOption<ColumnBuilding.ProgramSelector> programs = has4 ? FSharpOption<ColumnBuilding.ProgramSelector>.Some(new ColumnBuilding.ProgramSelector(kindCol1, new ProtoColumn(StringLookup.LookupString(-1667738160)))) : (FSharpOption<ColumnBuilding.ProgramSelector>) null;
    // The constructor takes programs before tables and groups, which differs from the order in
    // which the options are built above.
    return new ColumnBuilding.ConnectorContext(calls, connectors, paths, programs, tables, groups);
  }

  /// <summary>
  /// Writes one seven-column row for a connector used by an action, unless an equal ConnectorInfo
  /// was already recorded in the set passed as by. The Unit argument is unused.
  /// </summary>
  internal static void AddConnectorRow(
    DataConnectorCollection v,
    ColumnBuilding.ConnectorContext2 ad,
    Project @as,
    HashSet<ModelDependencies.ConnectorInfo> by,
    Lazy<IDictionary<string, FSharpOption<Morph.FSContracts.Cell>>> cm,
    IActionWithDataConnector @do,
    Unit em)
  {
    // Reading cm.Value forces the lazy dictionary on the first call; Lazy caches the result, so
    // later calls reuse it.
    ModelDependencies.ConnectorInfo connectorInfo = ModelDependencies.BuildConnectorInfo(v, @as.DataConnectors, cm.Value, @do.DataConnectorDefinition);
    // HashSet.Add returns false for a duplicate, and in that case the method returns before
    // touching any column, so each distinct connector adds exactly one row.
    if (!by.Add(connectorInfo))
      return;
    FSharpOption<string> connectorTypename;
    // Optional name and parameter values become blanks via AddNothing when None, so this row still
    // gets an entry in those columns.
    if ((connectorTypename = connectorInfo.connectorName) != null)
    {
      string str = connectorTypename.Value;
      ((ColumnAssembler) ad.FirstColumn).Add(str);
    }
    else
      ((ColumnAssembler) ad.FirstColumn).AddNothing();
    FSharpOption<string> str1;
    if ((str1 = connectorInfo.paramNameOption) != null)
    {
      string str2 = str1.Value;
      ((ColumnAssembler) ad.SecondColumn).Add(str2);
    }
    else
      ((ColumnAssembler) ad.SecondColumn).AddNothing();
    ProtoColumn protoColumn1 = ad.ThirdColumn;
    string explicitText;
    // Both flags are rendered as text chosen from two lookup strings, never as blanks, so the
    // third and fourth columns always hold a value.
    if (connectorInfo.explicitFlag)
      explicitText = StringLookup.LookupString(-1667736067);
    else
      explicitText = StringLookup.LookupString(-1667736115);
    ((ColumnAssembler) protoColumn1).Add(explicitText);
    ProtoColumn protoColumn3 = ad.FourthColumn;
    string sharedText;
    if (connectorInfo.sharedFlag)
      sharedText = StringLookup.LookupString(-1667738169);
    else
      sharedText = StringLookup.LookupString(-1667738128);
    ((ColumnAssembler) protoColumn3).Add(sharedText);
    ModelDependencies.FindConnectorResult connectorResult = connectorInfo.connectorResult;
    // Tag 0 is the Found case: display name, note and the same status string that
    // FillProjectColumns uses for a valid project fill the last three columns.
    if (connectorResult.Tag == 0)
    {
      ModelDependencies.FindConnectorResult.Found found = (ModelDependencies.FindConnectorResult.Found) connectorResult;
      DataConnectorBase ownValue = found.dataConnector;
      ((ColumnAssembler) ad.FifthColumn).Add(ownValue.DisplayName);
      ((ColumnAssembler) ad.SixthColumn).Add(ownValue.Note);
      ((ColumnAssembler) ad.SeventhColumn).Add(StringLookup.LookupString(-1667697322));
    }
    else
    {
      // For every non-Found result, the error text comes from DescribeConnectorResult; this relies
      // on it returning Some, since .Value is read directly.
      FSharpOption<string> ownIssue = ColumnBuilding.DescribeConnectorResult(connectorInfo.connectorResult);
      ((ColumnAssembler) ad.FifthColumn).AddNothing();
      ((ColumnAssembler) ad.SixthColumn).AddNothing();
      ((ColumnAssembler) ad.SeventhColumn).AddError(ownIssue.Value);
    }
  }

  /// <summary>
  /// Creates one deduplication set and uses it across every module of the project, so a connector
  /// reached from several modules is written once for the whole project rather than once per
  /// module.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1, 1})]
  internal static void FillConnectorRows(DataConnectorCollection v, ColumnBuilding.ConnectorContext2 ad, Project @as)
  {
    HashSet<ModelDependencies.ConnectorInfo> byConnectorInfos = new HashSet<ModelDependencies.ConnectorInfo>();
    ModuleCollection modules = @as.Modules;
    // SeqModule.Iterate runs the ModuleCollector closure, which captures the collection, columns,
    // project and shared set, once for each module in collection order.
    SeqModule.Iterate<Module>((FSharpFunc<Module, Unit>) new ColumnBuilding.ModuleCollector(v, ad, @as, byConnectorInfos), (IEnumerable<Module>) modules);
  }

  /// <summary>
  /// Gathers a module's call, connector, path and external-program dependencies, but only for
  /// sections whose option in ad is Some, and returns them in a single array in that order. Tables
  /// and groups are never collected here.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
  internal static ColumnBuilding.DependencyItem[] CollectModuleDependencies(DataConnectorCollection v, ColumnBuilding.ConnectorContext ad, Lazy<Model> @as, Module by)
  {
    // ArrayModule.Choose keeps only the slots for which this function returns Some, so the filter
    // decides which of the four sections survive.
    FSharpFunc<FSharpOption<ColumnBuilding.DependencyItem[]>, FSharpOption<ColumnBuilding.DependencyItem[]>> fSharpFunc = ColumnBuilding.NoDependencyFilter.Instance;
    // Slot positions are fixed: 0 calls, 1 connectors, 2 paths, 3 programs; slots of disabled
    // sections stay null, which F# treats as None.
    FSharpOption<ColumnBuilding.DependencyItem[]>[] sections = new FSharpOption<ColumnBuilding.DependencyItem[]>[4];
    if (ad.Calls != null)
    {
      // The lazy model is forced only when at least one section is enabled, so a mode with no
      // sections never builds the Model.
      CallDependency[] callsForModule = ModelDependencies.GetCallsForModule(@as.Value, by);
      // A null array from ModelDependencies raises ArgumentNullException, whereas an empty array
      // just adds no items.
      if (callsForModule == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      ColumnBuilding.DependencyItem[] cells = new ColumnBuilding.DependencyItem[callsForModule.Length];
      for (int index = 0; index < cells.Length; ++index)
        cells[index] = ColumnBuilding.DependencyItem.Create(callsForModule[index]);
      sections[0] = FSharpOption<ColumnBuilding.DependencyItem[]>.Some(cells);
    }
    if (ad.Connectors != null)
    {
      ConnectorDependency[] connectorsForModule = ModelDependencies.GetConnectorsForModule(v, @as.Value, by);
      if (connectorsForModule == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      ColumnBuilding.DependencyItem[] cells = new ColumnBuilding.DependencyItem[connectorsForModule.Length];
      for (int index = 0; index < cells.Length; ++index)
        cells[index] = ColumnBuilding.DependencyItem.Create(connectorsForModule[index]);
      sections[1] = FSharpOption<ColumnBuilding.DependencyItem[]>.Some(cells);
    }
    if (ad.Paths != null)
    {
      PathDependency[] pathsForModule = ModelDependencies.GetPathsForModule(@as.Value, by);
      if (pathsForModule == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      ColumnBuilding.DependencyItem[] cells = new ColumnBuilding.DependencyItem[pathsForModule.Length];
      for (int index = 0; index < cells.Length; ++index)
        cells[index] = ColumnBuilding.DependencyItem.Create(pathsForModule[index]);
      sections[2] = FSharpOption<ColumnBuilding.DependencyItem[]>.Some(cells);
    }
    if (ad.ExternalPrograms != null)
    {
      ProgramDependency[] programsForModule = ModelDependencies.GetExternalProgramsForModule(@as.Value, by);
      if (programsForModule == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      ColumnBuilding.DependencyItem[] cells = new ColumnBuilding.DependencyItem[programsForModule.Length];
      for (int index = 0; index < cells.Length; ++index)
        cells[index] = ColumnBuilding.DependencyItem.Create(programsForModule[index]);
      sections[3] = FSharpOption<ColumnBuilding.DependencyItem[]>.Some(cells);
    }
    ColumnBuilding.DependencyItem[][] arrays = ArrayModule.Choose<FSharpOption<ColumnBuilding.DependencyItem[]>, ColumnBuilding.DependencyItem[]>(fSharpFunc, sections);
    // Concat flattens the kept sections while keeping their order; for example, 2 calls and 3
    // paths give 5 items, calls first.
    return ArrayModule.Concat<ColumnBuilding.DependencyItem>((IEnumerable<ColumnBuilding.DependencyItem[]>) arrays);
  }

  /// <summary>
  /// Writes each item into its section's columns at consecutive row indexes starting at v, and
  /// returns the next free index. For example, v = 10 with 3 items writes rows 10, 11 and 12 and
  /// returns 13; an empty array returns v unchanged.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1, 1})]
  internal static int WriteDependencyRows(int v, ColumnBuilding.ConnectorContext ad, ColumnBuilding.DependencyItem[] @as)
  {
    int index = v;
    // A null array throws before anything is written, so no rows are written and the index does
    // not move.
    if (@as == null)
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
    for (int index1 = 0; index1 < @as.Length; ++index1)
    {
      ColumnBuilding.DependencyItem item = @as[index1];
      switch (item.Tag)
      {
        // Each case reads .Value of the matching section option, so every item kind in the array
        // needs its section to be enabled in ad. Items built by CollectModuleDependencies meet
        // this for calls, connectors, paths and programs.
        case 1:
          ColumnBuilding.DependencyItem.ConnectorCase connectorCase = (ColumnBuilding.DependencyItem.ConnectorCase) item;
          ad.Connectors.Value.AddConnectorRow(index, connectorCase.Connector);
          ++index;
          continue;
        case 2:
          ColumnBuilding.DependencyItem.PathCase pathCase = (ColumnBuilding.DependencyItem.PathCase) item;
          ad.Paths.Value.AddPathRow(index, pathCase.Path);
          ++index;
          continue;
        case 3:
          ColumnBuilding.DependencyItem.TableCase tableCase = (ColumnBuilding.DependencyItem.TableCase) item;
          // Tables and groups pass an extra flag for recursion or subgroups through to their row
          // writers.
          ad.Tables.Value.AddTableRow(index, tableCase.Table, tableCase.IsRecursive);
          ++index;
          continue;
        case 4:
          ColumnBuilding.DependencyItem.GroupCase groupCase = (ColumnBuilding.DependencyItem.GroupCase) item;
          ad.DependentGroups.Value.AddGroupEntry(index, groupCase.Group, groupCase.IncludeSubgroups);
          ++index;
          continue;
        case 5:
          ColumnBuilding.DependencyItem.ProgramCase programCase = (ColumnBuilding.DependencyItem.ProgramCase) item;
          ad.ExternalPrograms.Value.AddProgramRow(index, programCase.Program);
          ++index;
          continue;
        // Tag 0 and any tag not listed above are both handled as calls.
        case 0:
        default:
          ColumnBuilding.DependencyItem.CallCase callCase = (ColumnBuilding.DependencyItem.CallCase) item;
          ad.Calls.Value.AddCallRow(index, callCase.Call);
          ++index;
          continue;
      }
    }
    // index now equals v plus the item count, which lets a caller chain calls so each module's
    // rows follow the previous module's rows.
    return index;
  }

  /// <summary>
  /// Collects the two table-dependency columns into an array, then runs a ModuleDependencyWriter
  /// over every module of the project, giving it the connector collection, section columns, column
  /// pair and that array.
  /// </summary>
  [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
  internal static void FillTableDependencyColumns(DataConnectorCollection v, ColumnBuilding.ConnectorContext ad, ColumnBuilding.ColumnPair2 @as, Project by)
  {
    // The array is built once and captured by the writer, so every module's callback sees the same
    // two ProtoColumn instances.
    ProtoColumn[] protoColumnArray = new ProtoColumn[2]
    {
      @as.FirstColumn,
      @as.SecondColumn
    };
    ModuleCollection modules = by.Modules;
    // Modules are visited in collection order, one callback per module.
    SeqModule.Iterate<Module>((FSharpFunc<Module, Unit>) new ColumnBuilding.ModuleDependencyWriter(v, ad, @as, protoColumnArray), (IEnumerable<Module>) modules);
  }
}
