/*
 * Compares dependency records, hashes and compares metadata column sets, builds the column sets
 * for each metadata mode, and appends rows of project signature and connector data to them.
 * Columns are ProtoColumn objects filled row by row, so every fill method adds one entry to each
 * column of its set (a value, a blank via AddNothing, or an error) to keep the columns aligned.
 * CreateMetadataColumns and CreateDependencyColumns pick which columns exist from the mode, and
 * the fill methods then write into those same column objects. AddConnectorRows walks the modules
 * with one shared HashSet, so each distinct connector yields one row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core.LanguagePrimitives;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using String = System.String;
using Boolean = System.Boolean;
using Decimal = System.Decimal;

namespace Morph.Engine
{
internal static partial class ProjectMetadata
{
  /// <summary>
  /// Chooses the case from first's tag alone and casts second to the same case, so callers must
  /// pass two values with the same tag; a mismatched second fails the cast instead of returning
  /// false.
  /// </summary>
  internal static bool DependencyInfoEquals(DependencyInfo first, DependencyInfo second, Unit unit)
  {
    // Any tag not named below falls to the default branch and is treated as CallInfo.
    switch (first.Tag) {
      case DependencyInfo.Tags.ConnectorInfo: {
        DependencyInfo.ConnectorInfo connectorInfo1 = (DependencyInfo.ConnectorInfo)(object) first;
        DependencyInfo.ConnectorInfo connectorInfo2 = (DependencyInfo.ConnectorInfo)(object) second;
        // Uses F# structural equality in its equivalence-relation form on the wrapped dependency
        // record.
        return HashCompare.GenericEqualityERIntrinsic<ConnectorDependency>(connectorInfo1.item, connectorInfo2.item);
      }
      case DependencyInfo.Tags.PathInfo: {
        DependencyInfo.PathInfo pathInfo1 = (DependencyInfo.PathInfo)(object) first;
        DependencyInfo.PathInfo pathInfo2 = (DependencyInfo.PathInfo)(object) second;
        return HashCompare.GenericEqualityERIntrinsic<PathDependency>(pathInfo1.item, pathInfo2.item);
      }
      case DependencyInfo.Tags.TableInfo: {
        DependencyInfo.TableInfo tableInfo1 = (DependencyInfo.TableInfo)(object) first;
        DependencyInfo.TableInfo tableInfo2 = (DependencyInfo.TableInfo)(object) second;
        // Table dependencies are equal only when the dependency record and the dependent flag both
        // match, so the same table seen from the two directions counts as different.
        if (HashCompare.GenericEqualityERIntrinsic<TableDependency>(tableInfo1._dep, tableInfo2._dep))
          return tableInfo1._isDependent == tableInfo2._isDependent;
        else
          return false;
      }
      case DependencyInfo.Tags.GroupInfo: {
        DependencyInfo.GroupInfo groupInfo1 = (DependencyInfo.GroupInfo)(object) first;
        DependencyInfo.GroupInfo groupInfo2 = (DependencyInfo.GroupInfo)(object) second;
        // Group dependencies follow the same two-step rule as tables: the record must match first,
        // and then the dependent flag must match too.
        if (HashCompare.GenericEqualityERIntrinsic<GroupDependency>(groupInfo1._dep, groupInfo2._dep))
          return groupInfo1._isDependent == groupInfo2._isDependent;
        else
          return false;
      }
      case DependencyInfo.Tags.ProgramInfo: {
        DependencyInfo.ProgramInfo programInfo1 = (DependencyInfo.ProgramInfo)(object) first;
        DependencyInfo.ProgramInfo programInfo2 = (DependencyInfo.ProgramInfo)(object) second;
        return HashCompare.GenericEqualityERIntrinsic<ProgramDependency>(programInfo1.item, programInfo2.item);
      }
      default: {
        DependencyInfo.CallInfo callInfo1 = (DependencyInfo.CallInfo)(object) first;
        DependencyInfo.CallInfo callInfo2 = (DependencyInfo.CallInfo)(object) second;
        return HashCompare.GenericEqualityERIntrinsic<CallDependency>(callInfo1.item, callInfo2.item);
      }
    }
  }
  /// <summary>
  /// Mixes one value into a running hash by adding the value to the hash shifted left by 6 plus the
  /// hash shifted right by 2, then adding a fixed constant; arithmetic wraps on overflow. Worked
  /// example: hash 4, value 10 gives 256 + 1 + 10 = 267, then 267 - 1640531527 = -1640531260.
  /// Because &gt;&gt; is an arithmetic shift, negative hashes keep their sign bits.
  /// </summary>
  private static int CombineHash(int hash, int value)
  {
    return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
  }
  /// <summary>
  /// Folds the columns in array order, starting from 0, so the result depends on that order and an
  /// empty array hashes to 0. Each element is hashed with the given comparer before it is combined.
  /// </summary>
  private static int HashColumns(IEqualityComparer comparer, ProtoColumn[] columnsFromLast)
  {
    int num = 0;
    foreach (ProtoColumn column in columnsFromLast)
      num = CombineHash(num, HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, column));
    return num;
  }
  /// <summary>
  /// Hashes all thirteen action columns by passing them through HashColumns in the listed order;
  /// reordering this array changes every resulting hash value.
  /// </summary>
  internal static int ActionMetadataColumnsHash(IEqualityComparer comparer, ProjectMetadata.ActionMetadataColumns columns, Unit unit)
  {
    return HashColumns(comparer, new ProtoColumn[] {
      columns.DetailsColumn, columns.SettingColumn, columns.ConnectorScopeColumn, columns.ConnectorKindColumn,
      columns.ConnectorColumn, columns.AnnotationColumn, columns.EnabledColumn, columns.StepColumn,
      columns.ActionTypeColumn, columns.ActionColumn, columns.TableColumn, columns.GroupColumn, columns.ModuleColumn });
  }
  /// <summary>
  /// Comparer-based overload. It compares ActionColumn, ActionTypeColumn and the columns from
  /// StepColumn through DetailsColumn, stopping at the first column that differs.
  /// </summary>
  internal static bool ActionMetadataColumnsEqual(ProjectMetadata.ActionMetadataColumns first, ProjectMetadata.ActionMetadataColumns second, IEqualityComparer comparer, Unit unit)
  {
    // Uses && so evaluation stops at the first unequal column, and each column is compared through
    // the supplied comparer rather than default equality.
    return HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.ActionColumn, second.ActionColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.ActionTypeColumn, second.ActionTypeColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.StepColumn, second.StepColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.EnabledColumn, second.EnabledColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.AnnotationColumn, second.AnnotationColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.ConnectorColumn, second.ConnectorColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.ConnectorKindColumn, second.ConnectorKindColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.ConnectorScopeColumn, second.ConnectorScopeColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.SettingColumn, second.SettingColumn)
      && HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, first.DetailsColumn, second.DetailsColumn);
  }
  /// <summary>
  /// Checks the same ten columns in the same order as the comparer overload, but uses F#
  /// equivalence-relation equality per column in place of a caller-supplied comparer.
  /// </summary>
  internal static bool ActionMetadataColumnsEqual(ProjectMetadata.ActionMetadataColumns first, ProjectMetadata.ActionMetadataColumns second, Unit unit)
  {
    return HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.ActionColumn, second.ActionColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.ActionTypeColumn, second.ActionTypeColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.StepColumn, second.StepColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.EnabledColumn, second.EnabledColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.AnnotationColumn, second.AnnotationColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.ConnectorColumn, second.ConnectorColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.ConnectorKindColumn, second.ConnectorKindColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.ConnectorScopeColumn, second.ConnectorScopeColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.SettingColumn, second.SettingColumn)
      && HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(first.DetailsColumn, second.DetailsColumn);
  }
  /// <summary>
  /// Hashes the seven connector columns with the same fold as the other column sets; the order of
  /// this list fixes the resulting value.
  /// </summary>
  internal static int ConnectorMetadataColumnsHash(IEqualityComparer comparer, ProjectMetadata.ConnectorMetadataColumns columns, Unit unit)
  {
    return HashColumns(comparer, new ProtoColumn[] {
      columns.StatusColumn, columns.NoteColumn, columns.DisplayNameColumn, columns.OriginColumn,
      columns.ScopeColumn, columns.NameColumn, columns.ConnectorColumn });
  }
  /// <summary>
  /// Hashes the seven parameter columns with the same fold; as with the other sets, changing the
  /// order of this list changes the hash.
  /// </summary>
  internal static int ParameterMetadataColumnsHash(IEqualityComparer comparer, ProjectMetadata.ParameterMetadataColumns columns, Unit unit)
  {
    return HashColumns(comparer, new ProtoColumn[] {
      columns.DescriptionColumn, columns.NoteColumn, columns.DefaultColumn, columns.TypeColumn,
      columns.ValueColumn, columns.NameColumn, columns.ModuleColumn });
  }
  /// <summary>
  /// Returns new, empty column objects on every call, so column sets from separate calls never
  /// share state. The string table ids give the column headers, and several sets reuse the same id
  /// for their first column.
  /// </summary>
  internal static ProjectMetadata.MetadataColumns CreateMetadataColumns(ProjectMetadata.ProjectMetadataMode mode)
  {
    switch (mode.Tag) {
      case ProjectMetadata.ProjectMetadataMode.Tags.Connectors:
        // The connector set is the one that AddConnectorRows fills later.
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.ConnectorMetadataColumns(new ProtoColumn(StringTable.Get(-1604500315)), new ProtoColumn(StringTable.Get(-1604500191)), new ProtoColumn(StringTable.Get(-1604500133)), new ProtoColumn(StringTable.Get(-1604500166)), new ProtoColumn(StringTable.Get(-1604500013)), new ProtoColumn(StringTable.Get(-1604499988)), new ProtoColumn(StringTable.Get(-1604500093))));
      case ProjectMetadata.ProjectMetadataMode.Tags.Parameters:
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.ParameterMetadataColumns(new ProtoColumn(StringTable.Get(-1604469852)), new ProtoColumn(StringTable.Get(-1604500191)), new ProtoColumn(StringTable.Get(-1604500058)), new ProtoColumn(StringTable.Get(-1604500045)), new ProtoColumn(StringTable.Get(-1604499891)), new ProtoColumn(StringTable.Get(-1604499872)), new ProtoColumn(StringTable.Get(-1604499961))));
      case ProjectMetadata.ProjectMetadataMode.Tags.Modules:
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.ModuleMetadataColumns(new ProtoColumn(StringTable.Get(-1604469852)), new ProtoColumn(StringTable.Get(-1604469838))));
      case ProjectMetadata.ProjectMetadataMode.Tags.Groups:
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.GroupMetadataColumns(new ProtoColumn(StringTable.Get(-1604469852)), new ProtoColumn(StringTable.Get(-1604500406)), new ProtoColumn(StringTable.Get(-1604500389))));
      case ProjectMetadata.ProjectMetadataMode.Tags.Tables:
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.TableMetadataColumns(new ProtoColumn(StringTable.Get(-1604469852)), new ProtoColumn(StringTable.Get(-1604500406)), new ProtoColumn(StringTable.Get(-1604500366)), new ProtoColumn(StringTable.Get(-1604500477)), new ProtoColumn(StringTable.Get(-1604500454))));
      case ProjectMetadata.ProjectMetadataMode.Tags.Programs:
        // The program (action) set gets thirteen columns, in the constructor's parameter order.
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.ActionMetadataColumns(new ProtoColumn(StringTable.Get(-1604469852)), new ProtoColumn(StringTable.Get(-1604500406)), new ProtoColumn(StringTable.Get(-1604500366)), new ProtoColumn(StringTable.Get(-1604500431)), new ProtoColumn(StringTable.Get(-1604500277)), new ProtoColumn(StringTable.Get(-1604500263)), new ProtoColumn(StringTable.Get(-1604500226)), new ProtoColumn(StringTable.Get(-1604500330)), new ProtoColumn(StringTable.Get(-1604500315)), new ProtoColumn(StringTable.Get(-1604500290)), new ProtoColumn(StringTable.Get(-1604500133)), new ProtoColumn(StringTable.Get(-1604500111)), new ProtoColumn(StringTable.Get(-1604500215))));
      default:
        // Every mode not matched above gets the five project-level columns that
        // AddProjectSignature fills.
        return ProjectMetadata.MetadataColumns.Create(new ProjectMetadata.ProjectMetadataColumns(new ProtoColumn(StringTable.Get(-1604469966)), new ProtoColumn(StringTable.Get(-1604469822)), new ProtoColumn(StringTable.Get(-1604469798)), new ProtoColumn(StringTable.Get(-1604469776)), new ProtoColumn(StringTable.Get(-1604469873))));
    }
  }
  /// <summary>
  /// Appends exactly one entry to each of the five project columns so they stay one row long
  /// together. Only a ValidSignature result fills the editor, date, version and start module; any
  /// other result blanks them and puts an error in the signature column.
  /// </summary>
  internal static void AddProjectSignature(ProjectMetadata.ProjectMetadataColumns columns, Project project)
  {
    EditorInfo editor = project.Editor;
    Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult verificationResult = project.VerificationResult;
    Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult.ValidSignature validSignature = verificationResult as Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult.ValidSignature;
    if (validSignature != null)
    {
      Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult.ValidSignature validSignature2 = validSignature;
      columns.EditedByColumn.Add(editor.EditedBy);
      // ToOADate gives the time as OLE Automation days, a double, with the time of day as the
      // fraction (noon adds .5); it is stored as Decimal.
      columns.LastEditedColumn.Add((Decimal) validSignature2.LastEdited.ToOADate());
      columns.AppVersionColumn.Add(project.AppVersion);
      columns.StartModuleColumn.Add(project.StartModule.Name);
      // A valid signature also writes a plain status value, while the other branch writes an error
      // entry into this same column.
      columns.SignatureColumn.Add(StringTable.Get(-1604470513));
    }
    else
    {
      Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult signatureVerificationResult = verificationResult;
      // Blanks keep the row aligned with the error written into the signature column below.
      columns.EditedByColumn.AddNothing();
      columns.LastEditedColumn.AddNothing();
      columns.AppVersionColumn.AddNothing();
      columns.StartModuleColumn.AddNothing();
      ProtoColumn protoColumn = columns.SignatureColumn;
      string errorMessage;
      // Picks the error text by the result's subtype, and any unsuccessful result that is neither
      // of the two named subtypes gets the third message.
      if (signatureVerificationResult is Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult.SignatureNotSupported)
        errorMessage = StringTable.Get(-1604499943);
      else if (signatureVerificationResult is Morph.CSContracts.ProjectSignatures.ProjectSignatureVerificationResult.SignatureMismatch)
        errorMessage = StringTable.Get(-1604499735);
      else
        errorMessage = StringTable.Get(-1604499809);
      protoColumn.AddError(errorMessage);
    }
  }
  /// <summary>
  /// Turns the mode's config into six include flags and builds an optional column set for each
  /// flag. Modes without a dependency config get all six flags false, so the result holds only None
  /// options.
  /// </summary>
  internal static ProjectMetadata.DependencyColumns CreateDependencyColumns(ProjectMetadata.ProjectMetadataMode mode)
  {
    Tuple<Boolean, Boolean, Boolean, Boolean, Boolean, Boolean> tuple;
    switch (mode.Tag) {
      case ProjectMetadata.ProjectMetadataMode.Tags.Modules:
      {
        ProjectMetadata.ProjectMetadataMode.Modules modules = (ProjectMetadata.ProjectMetadataMode.Modules) mode;
        ProjectMetadata.ModuleDependenciesConfig config = modules._config;
        // Tuple order is calls, connectors, files, programs, tables, groups; module mode never
        // includes tables or groups.
        tuple = new Tuple<Boolean, Boolean, Boolean, Boolean, Boolean, Boolean>(config.IncludeCalls, config.IncludeConnectors, config.IncludeFiles, config.IncludePrograms, false, false);
        break;
      }
      case ProjectMetadata.ProjectMetadataMode.Tags.Groups:
      {
        ProjectMetadata.ProjectMetadataMode.Groups groups = (ProjectMetadata.ProjectMetadataMode.Groups) mode;
        ProjectMetadata.GroupDependenciesConfig config = groups._config;
        // Group mode can include groups but never tables.
        tuple = new Tuple<Boolean, Boolean, Boolean, Boolean, Boolean, Boolean>(config.IncludeCalls, config.IncludeConnectors, config.IncludeFiles, config.IncludePrograms, false, config.IncludeGroups);
        break;
      }
      case ProjectMetadata.ProjectMetadataMode.Tags.Tables:
      {
        ProjectMetadata.ProjectMetadataMode.Tables tables = (ProjectMetadata.ProjectMetadataMode.Tables) mode;
        ProjectMetadata.TableDependenciesConfig config = tables._config;
        // Table mode can include tables but never groups.
        tuple = new Tuple<Boolean, Boolean, Boolean, Boolean, Boolean, Boolean>(config.IncludeCalls, config.IncludeConnectors, config.IncludeFiles, config.IncludePrograms, config.IncludeTables, false);
        break;
      }
      default:
        tuple = new Tuple<Boolean, Boolean, Boolean, Boolean, Boolean, Boolean>(false, false, false, false, false, false);
        break;
    }
    Tuple<Boolean, Boolean, Boolean, Boolean, Boolean, Boolean> tuple1 = tuple;
    bool includeCalls = tuple1.Item1;
    bool includeConnectors = tuple1.Item2;
    bool includeFiles = tuple1.Item3;
    bool includePrograms = tuple1.Item4;
    bool includeTables = tuple1.Item5;
    bool includeGroups = tuple1.Item6;
    // This single column object becomes the first column of every included set, so rows added
    // through any of them land in one shared column.
    ProtoColumn protoColumn = new ProtoColumn(StringTable.Get(-1604499780));
    FSharpOption<ProjectMetadata.CallDependencyColumns> callDependencyColumnsOption;
    if (includeCalls)
      callDependencyColumnsOption = FSharpOption<ProjectMetadata.CallDependencyColumns>.Some(new ProjectMetadata.CallDependencyColumns(protoColumn, new ProtoColumn(StringTable.Get(-1604499626)), new ProtoColumn(StringTable.Get(-1604499612)), new ProtoColumn(StringTable.Get(-1604499592))));
    else
      callDependencyColumnsOption = null;
    FSharpOption<ProjectMetadata.CallDependencyColumns> fsharpOption1 = callDependencyColumnsOption;
    FSharpOption<ProjectMetadata.ConnectorDependencyColumns> connectorDependencyColumnsOption;
    if (includeConnectors)
      connectorDependencyColumnsOption = FSharpOption<ProjectMetadata.ConnectorDependencyColumns>.Some(new ProjectMetadata.ConnectorDependencyColumns(protoColumn, new ProtoColumn(StringTable.Get(-1604500133)), new ProtoColumn(StringTable.Get(-1604500315))));
    else
      connectorDependencyColumnsOption = null;
    FSharpOption<ProjectMetadata.ConnectorDependencyColumns> fsharpOption2 = connectorDependencyColumnsOption;
    FSharpOption<ProjectMetadata.FileFoldersDependencyColumns> fileFoldersDependencyColumnsOption;
    if (includeFiles)
      fileFoldersDependencyColumnsOption = FSharpOption<ProjectMetadata.FileFoldersDependencyColumns>.Some(new ProjectMetadata.FileFoldersDependencyColumns(protoColumn, new ProtoColumn(StringTable.Get(-1604499693)), new ProtoColumn(StringTable.Get(-1604499677))));
    else
      fileFoldersDependencyColumnsOption = null;
    FSharpOption<ProjectMetadata.FileFoldersDependencyColumns> fsharpOption3 = fileFoldersDependencyColumnsOption;
    FSharpOption<ProjectMetadata.TableDependencyColumns> tableDependencyColumnsOption;
    if (includeTables)
      tableDependencyColumnsOption = FSharpOption<ProjectMetadata.TableDependencyColumns>.Some(new ProjectMetadata.TableDependencyColumns(protoColumn, new ProtoColumn(StringTable.Get(-1604499663))));
    else
      tableDependencyColumnsOption = null;
    FSharpOption<ProjectMetadata.TableDependencyColumns> fsharpOption5 = tableDependencyColumnsOption;
    FSharpOption<ProjectMetadata.GroupDependencyColumns> groupDependencyColumnsOption;
    if (includeGroups)
      groupDependencyColumnsOption = FSharpOption<ProjectMetadata.GroupDependencyColumns>.Some(new ProjectMetadata.GroupDependencyColumns(protoColumn, new ProtoColumn(StringTable.Get(-1604499512))));
    else
      groupDependencyColumnsOption = null;
    FSharpOption<ProjectMetadata.GroupDependencyColumns> fsharpOption6 = groupDependencyColumnsOption;
    FSharpOption<ProjectMetadata.ProgramDependencyColumns> programDependencyColumnsOption;
    if (includePrograms)
      programDependencyColumnsOption = FSharpOption<ProjectMetadata.ProgramDependencyColumns>.Some(new ProjectMetadata.ProgramDependencyColumns(protoColumn, new ProtoColumn(StringTable.Get(-1604499485))));
    else
      programDependencyColumnsOption = null;
    FSharpOption<ProjectMetadata.ProgramDependencyColumns> fsharpOption4 = programDependencyColumnsOption;
    // The constructor takes programs before tables and groups, so the options are passed as 1, 2,
    // 3, 4, 5, 6 by meaning, not in the order they were built.
    return new ProjectMetadata.DependencyColumns(fsharpOption1, fsharpOption2, fsharpOption3, fsharpOption4, fsharpOption5, fsharpOption6);
  }
  /// <summary>
  /// Resolves the action's connector against the shared and project connectors and adds one row for
  /// it unless it was seen already. Reading parameterValues.Value forces the lazy dictionary on the
  /// first call only, and later calls reuse it.
  /// </summary>
  internal static void AddConnectorRow(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ProjectMetadata.ConnectorMetadataColumns columns, Project project, HashSet<ModelDependencies.ConnectorInfo> seen, Lazy<IDictionary<String, FSharpOption<Cell>>> parameterValues, Morph.CSContracts.Actions.IActionWithDataConnector action, Unit unit)
  {
    ModelDependencies.ConnectorInfo connectorInfo = ModelDependencies.FindConnectorInfo(sharedConnectors, project.DataConnectors, parameterValues.Value, action.DataConnectorDefinition);
    // HashSet.Add returns false for an equal ConnectorInfo that is already present, so a duplicate
    // adds nothing to any column.
    if (!seen.Add(connectorInfo))
      return;
    FSharpOption<string> fsharpOption = connectorInfo.Connector;
    // None becomes a blank cell so the row keeps one entry in every column.
    if (fsharpOption == null)
      columns.ConnectorColumn.AddNothing();
    else
      columns.ConnectorColumn.Add(fsharpOption.Value);
    fsharpOption = connectorInfo.Name;
    if (fsharpOption == null)
      columns.NameColumn.AddNothing();
    else
      columns.NameColumn.Add(fsharpOption.Value);
    ProtoColumn protoColumn1 = columns.ScopeColumn;
    string str1;
    // Scope and origin always get a value, chosen by the two flags, even when the connector was
    // not found.
    if (connectorInfo.IsShared)
      str1 = StringTable.Get(-1604470578);
    else
      str1 = StringTable.Get(-1604470722);
    protoColumn1.Add(str1);
    ProtoColumn protoColumn2 = columns.OriginColumn;
    string str2;
    if (connectorInfo.IsExternal)
      str2 = StringTable.Get(-1604499458);
    else
      str2 = StringTable.Get(-1604499581);
    protoColumn2.Add(str2);
    ModelDependencies.FindConnectorResult findConnectorResult = connectorInfo.FindResult;
    // Only a Found result supplies the display name, note and a plain status value.
    if (findConnectorResult.Tag == ModelDependencies.FindConnectorResult.Tags.Found)
    {
      ModelDependencies.FindConnectorResult.Found found = (ModelDependencies.FindConnectorResult.Found) findConnectorResult;
      Morph.CSContracts.DataConnectors.DataConnectorBase dataConnectorBase = found.item;
      columns.DisplayNameColumn.Add(dataConnectorBase.DisplayName);
      columns.NoteColumn.Add(dataConnectorBase.Note);
      columns.StatusColumn.Add(StringTable.Get(-1604470513));
    }
    else
    {
      // Reads .Value directly, so this branch relies on ConnectorErrorMessage returning Some for
      // every result that is not Found.
      fsharpOption = ProjectMetadata.ConnectorErrorMessage(connectorInfo.FindResult);
      columns.DisplayNameColumn.AddNothing();
      columns.NoteColumn.AddNothing();
      columns.StatusColumn.AddError(fsharpOption.Value);
    }
  }
  /// <summary>
  /// Creates one seen set for the whole project and hands it to the per-module callback, so a
  /// connector used in several modules gets one row. The callback runs over the modules in
  /// collection order, which fixes the row order.
  /// </summary>
  internal static void AddConnectorRows(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ProjectMetadata.ConnectorMetadataColumns columns, Project project)
  {
    HashSet<ModelDependencies.ConnectorInfo> hashSet = new HashSet<ModelDependencies.ConnectorInfo>();
    ModuleCollection modules = project.Modules;
    SeqModule.Iterate<Module>(new ProjectMetadata.AddModuleConnectors(sharedConnectors, columns, project, hashSet), modules);
  }
}
}
