/*
 * Builds dependency and project columns for a set of project files and turns them into fields.
 * LoadProjectFields reads each listed project file and runs one per-project action on it.
 * CreateProjectAction picks that action from the case of a DependencyRecord. The helpers walk
 * every module of a project with a visitor, or collect a table's or group's dependencies into a
 * flat DependencyItem array. ConnectorContext holds one optional section per dependency kind, and
 * a section that is None (null) turns off that kind wherever the context is read.
 * LoadProjectFields uses the first record column's length as the running row count, so an optional
 * tag column and the extra context columns stay aligned with it.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.DataServices.Aux.Containers;
using Morph.Engine;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

internal static partial class ColumnBuilding
{
  #region Helper functions
  /// <summary>
  /// Each parameter is its own argument group for F# callers. Gathers a table's dependencies in a
  /// fixed order: calls, connectors, paths, external programs, then dependent tables. A kind is
  /// skipped when its section in the context is None. The model is lazy and is only forced when the
  /// calls, connectors, paths or programs section is present; the dependent-tables step uses only
  /// the module and the table.
  /// </summary>
  [CompilationArgumentCounts(new int[]{1, 1, 1, 1, 1})]
  internal static DependencyItem[] CollectTableDependencies(DataConnectorCollection connectors, ConnectorContext context, Lazy<Model> model, Module module, Table table)
  {
    // Identity over options, so Choose at the end keeps the arrays of the Some slots and drops the
    // None slots.
    FSharpFunc<FSharpOption<DependencyItem[]>, FSharpOption<DependencyItem[]>> option = Identity2.Instance;
    // One slot per dependency kind; a null slot is an F# None and means that kind was not
    // requested.
    FSharpOption<DependencyItem[]>[] array =
      new FSharpOption<DependencyItem[]>[5];

    FSharpOption<DependencyItem[]> calls;
    if (context.Calls != null)
    {
        CallDependency[] callDependencies = ModelDependencies.GetCallsForTable(model.Value, table);

        // A null array from the lookup stops the whole collection with an exception, while an
        // empty array just adds nothing.
        if (callDependencies == null)
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

        DependencyItem[] items = new DependencyItem[callDependencies.Length];
        for (int num = 0; num < items.Length; num++)
        {
          items[num] = DependencyItem.From(callDependencies[num]);
        }
        calls = new FSharpOption<DependencyItem[]>(items);
    }
    else
    {
      calls = null;
    }
    array[0] = calls;

    FSharpOption<DependencyItem[]> connectorItems;
    if (context.Connectors != null)
    {
        ConnectorDependency[] connectorDependencies = ModelDependencies.GetConnectorsForTable(connectors, model.Value, table);
        if (connectorDependencies == null)
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

        DependencyItem[] items = new DependencyItem[connectorDependencies.Length];
        for (int num = 0; num < items.Length; num++)
        {
          items[num] = DependencyItem.From(connectorDependencies[num]);
        }
        connectorItems = new FSharpOption<DependencyItem[]>(items);
    }
    else
    {
      connectorItems = null;
    }
    array[1] = connectorItems;

    FSharpOption<DependencyItem[]> paths;
    if (context.Paths != null)
    {
        PathDependency[] pathDependencies = ModelDependencies.GetPathsForTable(model.Value, table);
        if (pathDependencies == null)
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

        DependencyItem[] items = new DependencyItem[pathDependencies.Length];
        for (int num = 0; num < items.Length; num++)
        {
          items[num] = DependencyItem.From(pathDependencies[num]);
        }
        paths = new FSharpOption<DependencyItem[]>(items);
    }
    else
    {
      paths = null;
    }
    array[2] = paths;

    FSharpOption<DependencyItem[]> programs;
    if (context.ExternalPrograms != null)
    {
        ProgramDependency[] programDependencies = ModelDependencies.GetExternalProgramsForTable(model.Value, table);
        if (programDependencies == null)
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

        DependencyItem[] items = new DependencyItem[programDependencies.Length];
        for (int num = 0; num < items.Length; num++)
        {
          items[num] = DependencyItem.From(programDependencies[num]);
        }
        programs = new FSharpOption<DependencyItem[]>(items);
    }
    else
    {
      programs = null;
    }
    array[3] = programs;

    FSharpOption<DependencyItem[]> callMergeItem;
    if (context.DependentTables != null)
    {
        // Items from GetDependentTables are built with the flag true, and items from
        // GetDependentOnTables below are built with the flag false, which keeps the two directions
        // apart in one array.
        TableDependency[] t = ModelDependencies.GetDependentTables(module, table);

        if (t == null)
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

        DependencyItem[] tableItems = new DependencyItem[t.Length];
        for (int i = 0; i < tableItems.Length; i++)
        {
          tableItems[i] = DependencyItem.From(t[i], true);
        }

        TableDependency[] depTables = ModelDependencies.GetDependentOnTables(table);
        if (depTables == null)
          throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

        DependencyItem[] depItems = new DependencyItem[depTables.Length];
        for (int i = 0; i < depItems.Length; i++)
        {
          depItems[i] = DependencyItem.From(depTables[i], false);
        }
        // The false-flagged items come first. For example, 2 GetDependentOnTables items and 3
        // GetDependentTables items give 5 items: the 2 false ones, then the 3 true ones.
        callMergeItem = new FSharpOption<DependencyItem[]>(ArrayModule.Append<DependencyItem>(depItems, tableItems));
    }
    else
    {
      callMergeItem = null;
    }
    array[4] = callMergeItem;
    // Choose drops the disabled kinds, and Concat flattens the rest in slot order. If every
    // section is None the result is an empty array rather than null.
    DependencyItem[][] chosen = ArrayModule.Choose<FSharpOption<DependencyItem[]>, DependencyItem[]>(option, array);
    return ArrayModule.Concat<DependencyItem>(chosen);
  }

  [CompilationArgumentCounts(new int[]
        {
          1, 1, 1, 1
        })]
  internal static void ProcessProjectTables(DataConnectorCollection connectors, ConnectorContext context, AssemblerBundle bundle, Project project)
  {
    // The bundle's column array is taken once and shared by the visitor for every module, so all
    // modules write into the same columns.
    var dataIndexHeaders = bundle.ToColumnArray();

    var modules = project.Modules;
    // Visits each module of the project in sequence order with one visitor instance.
    SeqModule.Iterate<Module>(new ModuleTableVisitor(connectors, context, bundle, dataIndexHeaders), modules);
  }

  [CompilationArgumentCounts(new int[]
        {
          1, 1, 1
        })]
  internal static void ProcessProjectModules(DataConnectorCollection connectors, ColumnRecord13 record, Project project)
  {
    var modules = project.Modules;
    // Same module walk, but the visitor also gets the project itself and a column record instead
    // of a connector context.
    SeqModule.Iterate<Module>(new ModuleProcessor(connectors, record, project), modules);
  }

  [CompilationArgumentCounts(new int[]
        {
          1, 1
        })]
  internal static void ProcessToDoActions(ColumnRowD rows, Project project)
  {
    var visitor = new ToDoVisitor(rows);
    var actions = project.AllActions;

    SeqModule.Iterate<ToDoAction>(
        visitor,
        SeqModule.Choose<ActionBase, ToDoAction>(ToDoActionFilter.Instance, actions)
    );
  }

  /// <summary>
  /// Mirrors CollectTableDependencies for a group, with the same slot order, the same lazy-model
  /// behaviour and the same exception on a null lookup. The last slot is governed by the
  /// DependentGroups section instead of DependentTables.
  /// </summary>
  [CompilationArgumentCounts(new int[]
        {
          1, 1, 1, 1, 1
        })]
  internal static DependencyItem[] CollectGroupDependencies(DataConnectorCollection connectors, ConnectorContext context, Lazy<Model> model, Module module, Group group)
  {
      FSharpFunc<FSharpOption<DependencyItem[]>, FSharpOption<DependencyItem[]>> option = GroupDependencyHelper.Identity;
      FSharpOption<DependencyItem[]>[] array =
          new FSharpOption<DependencyItem[]>[5];

      FSharpOption<DependencyItem[]> calls;
      if (context.Calls != null)
      {
          CallDependency[] callDependencies = ModelDependencies.GetCallsForGroup(model.Value, group);
          if (callDependencies == null)
              throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

          DependencyItem[] items = new DependencyItem[callDependencies.Length];
          for (int num = 0; num < items.Length; num++)
          {
              items[num] = DependencyItem.From(callDependencies[num]);
          }
          calls = new FSharpOption<DependencyItem[]>(items);
      }
      else
      {
          calls = null;
      }
      array[0] = calls;

      FSharpOption<DependencyItem[]> connectorItems;
      if (context.Connectors != null)
      {
          ConnectorDependency[] connectorDependencies = ModelDependencies.GetConnectorsForGroup(connectors, model.Value, group);
          if (connectorDependencies == null)
              throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

          DependencyItem[] items = new DependencyItem[connectorDependencies.Length];
          for (int num = 0; num < items.Length; num++)
          {
              items[num] = DependencyItem.From(connectorDependencies[num]);
          }
          connectorItems = new FSharpOption<DependencyItem[]>(items);
      }
      else
      {
          connectorItems = null;
      }
      array[1] = connectorItems;

      FSharpOption<DependencyItem[]> paths;
      if (context.Paths != null)
      {
          PathDependency[] pathDependencies = ModelDependencies.GetPathsForGroup(model.Value, group);
          if (pathDependencies == null)
              throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

          DependencyItem[] items = new DependencyItem[pathDependencies.Length];
          for (int num = 0; num < items.Length; num++)
          {
              items[num] = DependencyItem.From(pathDependencies[num]);
          }
          paths = new FSharpOption<DependencyItem[]>(items);
      }
      else
      {
          paths = null;
      }
      array[2] = paths;

      FSharpOption<DependencyItem[]> programs;
      if (context.ExternalPrograms != null)
      {
          ProgramDependency[] programDependencies = ModelDependencies.GetExternalProgramsForGroup(model.Value, group);
          if (programDependencies == null)
              throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

          DependencyItem[] items = new DependencyItem[programDependencies.Length];
          for (int num = 0; num < items.Length; num++)
          {
              items[num] = DependencyItem.From(programDependencies[num]);
          }
          programs = new FSharpOption<DependencyItem[]>(items);
      }
      else
      {
          programs = null;
      }
      array[3] = programs;

      FSharpOption<DependencyItem[]> callMergeItem;
      if (context.DependentGroups != null)
      {
          GroupDependency[] t = ModelDependencies.GetDependentGroups(module, group);

          if (t == null)
              throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

          DependencyItem[] groupItems = new DependencyItem[t.Length];
          for (int i = 0; i < groupItems.Length; i++)
          {
              groupItems[i] = DependencyItem.From(t[i], true);
          }

          GroupDependency[] depGroups = ModelDependencies.GetDependentOnGroups(group);
          if (depGroups == null)
              throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

          DependencyItem[] depItems = new DependencyItem[depGroups.Length];
          for (int i = 0; i < depItems.Length; i++)
          {
              depItems[i] = DependencyItem.From(depGroups[i], false);
          }
          // As for tables: the GetDependentOnGroups items (flag false) come before the
          // GetDependentGroups items (flag true).
          callMergeItem = new FSharpOption<DependencyItem[]>(ArrayModule.Append<DependencyItem>(depItems, groupItems));
      }
      else
      {
          callMergeItem = null;
      }
      array[4] = callMergeItem;
      // Disabled kinds fall out here, and the remaining arrays are joined in slot order.
      DependencyItem[][] chosen = ArrayModule.Choose<FSharpOption<DependencyItem[]>, DependencyItem[]>(option, array);
      return ArrayModule.Concat<DependencyItem>(chosen);
  }

  [CompilationArgumentCounts(new int[]
        {
          1, 1, 1, 1
        })]
  internal static void ProcessProjectColumns(DataConnectorCollection connectors, ConnectorContext context, ColumnRowB columns, Project project)
  {
      // The three columns are passed as headers in left, middle, right order, next to the
      // ColumnRowB they come from.
      var dataIndexHeaders = new ProtoColumn[]
            {
          columns.LeftColumn,
          columns.MiddleColumn,
          columns.RightColumn
            };
      var modules = project.Modules;
      SeqModule.Iterate<Module>(new ColumnVisitor(connectors, context, columns, dataIndexHeaders), modules);
  }

  [CompilationArgumentCounts(new int[]
  {
    1, 1
  })]
  internal static void ProcessAllModules(ColumnBuilders builders, Project project)
  {
    var modules = project.Modules;
    // One ColumnFiller, built from the shared builders, visits every module.
    SeqModule.Iterate<Module>(new ColumnFiller(builders), modules);
  }

  [CompilationArgumentCounts(new int[]
  {
    1, 1, 1
  })]
  internal static FSharpFunc<Project, Unit> CreateProjectAction(ConnectorContext context, DataConnectorCollection connectors, DependencyRecord record)
  {
    // Maps each record case to a function that is later run once per project. Tags 1 to 7 each
    // have a named case; any other tag is read as the leaf case, which yields a NoOpAction over
    // its body.
    switch (record.Tag)
    {
      case 1:
        ColumnPair2 pair = ((DependencyRecord.DependencyCase)record).Pair;
        return new DependencyAction(context, connectors, pair);
      case 2:
        ColumnRowB columns = ((DependencyRecord.AssemblyCase)record).Columns;
        return new AssemblyAction(context, connectors, columns);
      case 3:
        AssemblerBundle inner = ((DependencyRecord.ProjectCase)record).Inner;
        return new ProjectConnectorHandler(context, connectors, inner);
      case 4:
        ColumnRecord13 range = ((DependencyRecord.ModuleListCase)record).Range;
        return new ModuleListAction(connectors, range);
      case 5:
        ConnectorContext2 name = ((DependencyRecord.ColumnsCase)record).Name;
        return new ColumnsAction(connectors, name);
      case 6:
        ColumnBuilders chain = ((DependencyRecord.ChainCase)record).Chain;
        return new ModuleAction(chain);
      case 7:
        ColumnRowD content = ((DependencyRecord.TaggedCase)record).Content;
        return new ToDoListAction(content);
      default:
        ProjectRow body = ((DependencyRecord.LeafCase)record).Body;
        return new NoOpAction(body);
    }
  }

  internal static Field[] LoadProjectFields(ConnectorSettings settings)
  {
    // The context and the record are both derived from the same mode. The context decides which
    // optional dependency sections and extra columns exist, and the record decides the main
    // columns and the per-project action.
    ConnectorContext context = CreateOptionalSections(settings.Mode);
    ProtoColumn[] extraColumns = context.ToProtoColumns();
    DependencyRecord record = BuildDependencyRecord(settings.Mode);
    FSharpFunc<Project, Unit> projectAction = CreateProjectAction(context, settings.Connectors, record);

    FSharpOption<ProtoColumn> tagColumn;
    if (settings.IsEnabled)
    {
      // The tag column exists only when the settings are enabled; it gets one project-file entry
      // per row the action adds.
      tagColumn = new FSharpOption<ProtoColumn>(new ProtoColumn(StringLookup.LookupString(-1667738141)));
    }
    else
    {
      tagColumn = null;
    }

    // The main columns come from the record that also built the action. The length of the first
    // one is read before and after each project to count the rows that project produced.
    ProtoColumn[] columns = record.ToColumns();
    string[] projectFiles = settings.Tags;
    // The file list is required. A null list throws before any file is read, while an empty list
    // yields only the column shapes with no project rows.
    if (projectFiles == null)
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

    for (int ndx = 0; ndx < projectFiles.Length; ndx++)
    {
      string projectFile = projectFiles[ndx];
      Project project = new Project();
      try
      {
        // The second argument to ReadFile is false for every file.
        project.ReadFile(projectFile, false);
      }
      catch (Exception)
      {
        // The format string gets the file path; the F# printf-then-fail call raises a new
        // exception with that message, which ends the loop for the remaining files.
        PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(
          new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>(StringLookup.LookupString(-1667738346)))
          .Invoke(projectFile);
      }

      // Row count of the first main column before this project is processed; the difference after
      // the action is the number of rows this project added.
      int countBefore = ((ColumnAssembler)columns[0]).Length;
      projectAction.Invoke(project);
      int countAfter = ((ColumnAssembler)columns[0]).Length;
      int added = countAfter - countBefore;
      // Adding the path once and then repeating it added - 1 times writes exactly added entries.
      // For example, going from 10 to 13 rows gives added = 3: one Add plus two repeats. A project
      // that adds no rows leaves the tag column untouched.
      if (added > 0 && tagColumn != null)
      {
        ((ColumnAssembler)tagColumn.Value).Add(projectFile);
        ((ColumnAssembler)tagColumn.Value).RepeatLastValue(added - 1);
      }
    }

    // The extra context columns are given the final row count of the first main column, so they
    // can be brought to the same height as the rows written by all projects.
    PadColumnsWithOffset(((ColumnAssembler)columns[0]).Length, extraColumns);

    ProtoColumn[] leadingColumns;
    if (tagColumn != null)
    {
      // The tag column, when present, becomes the first column, ahead of the record columns.
      leadingColumns = ArrayModule.Concat<ProtoColumn>(new ProtoColumn[][] { new ProtoColumn[] { tagColumn.Value }, columns });
    }
    else
    {
      leadingColumns = columns;
    }

    // Final column order is: the optional tag column, then the record columns, then the extra
    // context columns. The returned fields keep this order.
    ProtoColumn[] allColumns = ArrayModule.Concat<ProtoColumn>(new ProtoColumn[][] { leadingColumns, extraColumns });
    if (allColumns == null)
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

    Field[] fields = new Field[allColumns.Length];
    for (int ndx = 0; ndx < fields.Length; ndx++)
    {
      // Each column becomes one field, at the same index.
      fields[ndx] = allColumns[ndx].ToField();
    }
    return fields;
  }

  [CompilationArgumentCounts(new int[]
  {
    1, 1
  })]
  internal static Field[] BuildMetadataFields(EvaluationContext context, ProjectMetadataAction action)
  {
    // Settings are derived from the evaluation context and the action, the project fields are
    // loaded with them, and the action then gets the final say over the field array through
    // NewFields.
    Field[] fields = LoadProjectFields(BuildProjectMetadata(context, action));
    return action.NewFields(fields);
  }
  #endregion

  [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
  [Serializable]
  internal sealed partial class ConnectorContext :
    IEquatable<ConnectorContext>, IStructuralEquatable
  {
    /// <summary>
    /// Each section is an F# option: null is None and disables that dependency kind in both
    /// collectors, and Some carries the column shape for that kind.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<CallSelector> Calls;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<ColumnTriple> Connectors;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<ColumnTriple2> Paths;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<ProgramSelector> ExternalPrograms;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<ColumnPair> DependentTables;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<GroupColumnPair> DependentGroups;

    /// <summary>
    /// All six sections are stored as given, so a caller turns a kind off by passing null.
    /// </summary>
    internal ConnectorContext(FSharpOption<CallSelector> calls, FSharpOption<ColumnTriple> connectors, FSharpOption<ColumnTriple2> paths, FSharpOption<ProgramSelector> externalPrograms, FSharpOption<ColumnPair> dependentTables, FSharpOption<GroupColumnPair> dependentGroups)
    {
      this.Calls = calls;
      this.Connectors = connectors;
      this.Paths = paths;
      this.ExternalPrograms = externalPrograms;
      this.DependentTables = dependentTables;
      this.DependentGroups = dependentGroups;
    }

    public override string ToString()
    {
      // Formats the whole record through a printf format taken from the string table, with this
      // record as the only argument.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectorContext, string>>(new PrintfFormat<FSharpFunc<ConnectorContext, string>, Unit, string, string, ConnectorContext>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }
    #region Equality helpers
    /// <summary>
    /// Combines the six field hashes from DependentGroups back to Calls. Each step computes
    /// constant + fieldHash + (prev &lt;&lt; 6) + (prev &gt;&gt; 2), with prev starting at 0, so
    /// reordering the fields changes the result. The comparer is passed down so nested option
    /// values hash structurally.
    /// </summary>
    public int GetHashCode(IEqualityComparer comparer)
    {
      if (this == null)
      {
        return 0;
      }
      else
      {
        int num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<GroupColumnPair>>(comparer, this.DependentGroups) + ((0 << 6) + (0 >> 2));
        num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ColumnPair>>(comparer, this.DependentTables) + ((num << 6) + (num >> 2));
        num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ProgramSelector>>(comparer, this.ExternalPrograms) + ((num << 6) + (num >> 2));
        num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ColumnTriple2>>(comparer, this.Paths) + ((num << 6) + (num >> 2));
        num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ColumnTriple>>(comparer, this.Connectors) + ((num << 6) + (num >> 2));
        return -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<CallSelector>>(comparer, this.Calls) + ((num << 6) + (num >> 2));
      }
    }

    public sealed override int GetHashCode()
    {
      // The parameterless overload uses F#'s generic equality comparer, so it agrees with
      // structural Equals.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(object obj, IEqualityComparer comparer)
    {
      bool result;
      // The same reference short-circuits to true. A non-ConnectorContext or null argument is
      // false. Otherwise the six sections are compared field by field with the given comparer.
      if (this == obj)
      {
        result = true;
      }
      else
      {
        ConnectorContext other = obj as ConnectorContext;
        if (other == null)
        {
          result = false;
        }
        else
        {
          result = this.StructuralEquals(other, comparer);
        }
      }
      return result;
    }
    #endregion
  }
}
#pragma warning restore 1591
