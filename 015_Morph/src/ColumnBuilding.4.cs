/*
 * Builds row-aligned report columns from a project's modules, groups and tables. ModuleListAction
 * hands a project to ProcessProjectModules; ColumnVisitor walks each module's groups; GroupHandler
 * and TableHandler append names, notes and dependency rows to ColumnAssembler columns. Each
 * handler is an F# function object that keeps its state in public fields, so the shared FSharpRef
 * counters and column bundles change as calls go by. A parent's label is written only after its
 * children have added their rows, and is then repeated or padded so the parent column catches up
 * with the child columns. The remaining types bundle ProtoColumn references and connector settings
 * with structural equality and hashing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Cell = Morph.FSContracts.Cell;
using ColumnAssembler = Morph.DataServices.Aux.Containers.ColumnAssembler;
using DataConnectorCollection = Morph.CSContracts.DataConnectors.DataConnectorCollection;
using Group = Morph.CSContracts.Group;
using Module = Morph.CSContracts.Module;
using Project = Morph.CSContracts.Project;
using ProtoColumn = Morph.FSContracts.ProtoColumn;
using StringUtil = Morph.CSContracts.Util.StringUtil;
using Table = Morph.CSContracts.Table;

internal static partial class ColumnBuilding
{
    internal sealed partial class ColumnTriple : IEquatable<ColumnTriple>, IStructuralEquatable
    {
        /// <summary>
        /// Formats the record through F# printf, using a format string fetched from StringLookup;
        /// the other records in this file use the same lookup key.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ColumnTriple, string>>(
                new PrintfFormat<FSharpFunc<ColumnTriple, string>, Unit, string, string, ColumnTriple>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Folds the three columns from ThirdColumn back to FirstColumn: each step adds the
        /// column's hash to the running value shifted left by 6 plus the running value shifted
        /// right by 2, then adds the constant. Starting from 0, the first step yields just the
        /// constant plus ThirdColumn's hash. Equal columns always give equal hashes, which is what
        /// Equals needs.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, ThirdColumn) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, SecondColumn) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, FirstColumn) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer, so hashing agrees with the parameterless Equals
        /// overloads below.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a ColumnTriple. Otherwise it passes
        /// the caller's comparer on to StructurallyEquals.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comparer)
        {
            ColumnTriple other = obj as ColumnTriple;
            if (other != null)
            {
                return StructurallyEquals(other, comparer);
            }
            return false;
        }

        /// <summary>
        /// Compares the columns in First, Second, Third order with F#'s generic equality and stops
        /// at the first mismatch. A null argument is unequal.
        /// </summary>
        public bool Equals(ColumnTriple other)
        {
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(FirstColumn, other.FirstColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(SecondColumn, other.SecondColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(ThirdColumn, other.ThirdColumn);
        }

        /// <summary>
        /// Type-checks the object and then reuses the typed Equals, so both overloads always agree.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ColumnTriple other = obj as ColumnTriple;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Runs once per group. It writes that group's tables through TableVisitor and then labels the
    /// rows they produced with the group name.
    /// </summary>
    internal sealed class GroupHandler : FSharpFunc<Group, Unit>
    {
        public DataConnectorCollection Connectors;
        public ColumnRecord13 ColumnSink;
        public Project Project;
        /// <summary>
        /// The same dictionary instance is passed on to every TableVisitor this handler creates.
        /// </summary>
        public IDictionary<string, FSharpOption<Cell>> CellMap;
        /// <summary>
        /// Shared by reference with every TableVisitor this handler creates, so its value carries
        /// over from one group to the next.
        /// </summary>
        public FSharpRef<int> Counter;

        internal GroupHandler(DataConnectorCollection connectors, ColumnRecord13 columnSink, Project project, IDictionary<string, FSharpOption<Cell>> cellMap, FSharpRef<int> counter)
        {
            Connectors = connectors;
            ColumnSink = columnSink;
            Project = project;
            CellMap = cellMap;
            Counter = counter;
        }

        /// <summary>
        /// Returns null because F# represents Unit as null.
        /// </summary>
        public override Unit Invoke(Group group)
        {
            // A new counter is made for each group so that tables from earlier groups do not count
            // toward this group's label.
            FSharpRef<int> tableCount = new FSharpRef<int>(0);
            SeqModule.Iterate<Table>(new TableVisitor(Connectors, ColumnSink, Project, CellMap, Counter, tableCount), group.Tables);
            // If the counter is still 0 after the tables are visited, the group name is not
            // written at all. If it ends at 3, the name is added once and repeated 2 more times,
            // giving one entry for each of the three rows.
            if (tableCount.contents > 0)
            {
                ((ColumnAssembler)ColumnSink.secondCell).Add(group.Name);
                ((ColumnAssembler)ColumnSink.secondCell).RepeatLastValue(tableCount.contents - 1);
            }
            return null;
        }
    }

    /// <summary>
    /// Wraps StringUtil.InCurlyBraces as an F# function value, so it can be passed to F# collection
    /// functions that expect FSharpFunc&lt;string, string&gt;.
    /// </summary>
    internal sealed class CurlyBraceWrapper : FSharpFunc<string, string>
    {
        internal CurlyBraceWrapper()
        {
        }

        /// <summary>
        /// The wrapper holds no state, so this single shared instance can serve every call.
        /// </summary>
        internal static readonly CurlyBraceWrapper Instance = new CurlyBraceWrapper();

        public override string Invoke(string value)
        {
            return StringUtil.InCurlyBraces(value);
        }
    }

    /// <summary>
    /// Writes one table's name, note and result marker, followed by its dependency rows, into the
    /// bundle of assemblers.
    /// </summary>
    internal sealed class TableHandler : FSharpFunc<Table, Unit>
    {
        public DataConnectorCollection Connectors;
        public ConnectorContext Context;
        public AssemblerBundle Assemblers;
        public ProtoColumn[] Columns;
        public Module Module;
        /// <summary>
        /// Lazy, so the module's model is built only if some dependency lookup actually forces it.
        /// </summary>
        public System.Lazy<Morph.Engine.Model> Model;

        internal TableHandler(DataConnectorCollection connectors, ConnectorContext context, AssemblerBundle assemblers, ProtoColumn[] columns, Module module, System.Lazy<Morph.Engine.Model> model)
        {
            Connectors = connectors;
            Context = context;
            Assemblers = assemblers;
            Columns = columns;
            Module = module;
            Model = model;
        }

        public override Unit Invoke(Table table)
        {
            // The third column's length is read before the table name is added, so it gives the
            // row index where this table starts. That index is the anchor from which the
            // dependency rows are written.
            int startRow = ((ColumnAssembler)Assemblers.ThirdColumn).Length;
            ((ColumnAssembler)Assemblers.ThirdColumn).Add(table.Name);
            ((ColumnAssembler)Assemblers.FourthColumn).Add(table.Note);
            // string.Equals returns false rather than throwing when either name is null. If no
            // table matches, the fifth column always gets AddNothing.
            if (string.Equals(Module.ResultTableName, table.Name))
            {
                ((ColumnAssembler)Assemblers.FifthColumn).Add(StringLookup.LookupString(-1667736003));
            }
            else
            {
                ((ColumnAssembler)Assemblers.FifthColumn).AddNothing();
            }
            // Collects the table's dependencies, writes them from startRow, and returns the
            // resulting row count. The module and the lazy model are passed along so they are used
            // only when a dependency needs them.
            int rowCount = WriteDependencyRows(startRow, Context, CollectTableDependencies(Connectors, Context, Model, Module, table));
            // Padding happens only if the dependency rows go past the table-level rows. For
            // example, if the third column holds 11 entries after the name is added and the call
            // returns 13, every column from the third one on is filled to 13 by repeating its last
            // value. The first two columns are left alone here.
            if (rowCount > ((ColumnAssembler)Assemblers.ThirdColumn).Length)
            {
                PadColumnsRepeatingLast(rowCount, Columns.Skip(2).ToArray());
            }
            return null;
        }
    }

    /// <summary>
    /// Runs once per module. It visits the module's groups and then labels the rows they produced
    /// with the module name.
    /// </summary>
    internal sealed class ColumnVisitor : FSharpFunc<Module, Unit>
    {
        public DataConnectorCollection Connectors;
        public ConnectorContext Context;
        public ColumnRowB Columns;
        public ProtoColumn[] Targets;

        internal ColumnVisitor(DataConnectorCollection connectors, ConnectorContext context, ColumnRowB columns, ProtoColumn[] targets)
        {
            Connectors = connectors;
            Context = context;
            Columns = columns;
            Targets = targets;
        }

        public override Unit Invoke(Module module)
        {
            // The model is created lazily per module, so ModelFactory runs at most once per module
            // and only if a table handler forces it.
            System.Lazy<Morph.Engine.Model> model = LazyExtensions.Create<Morph.Engine.Model>(new ModelFactory(module));
            // The same Columns bundle and Targets array are shared by every GroupVisitor, so all
            // groups of the module append to the same columns.
            SeqModule.Iterate<Group>(new GroupVisitor(Connectors, Context, Columns, Targets, module, model), module.Groups);
            // The module name is written only if its groups added rows to the middle column. If
            // the module produced no rows, the left column stays as it was.
            if (((ColumnAssembler)Columns.LeftColumn).Length < ((ColumnAssembler)Columns.MiddleColumn).Length)
            {
                ((ColumnAssembler)Columns.LeftColumn).Add(module.Name);
                // For example, if LeftColumn held 5 entries and MiddleColumn holds 9, the name
                // becomes entry 6 and is repeated until LeftColumn also reaches 9.
                PadColumnsRepeatingLast(((ColumnAssembler)Columns.MiddleColumn).Length, new ProtoColumn[] { Columns.LeftColumn });
            }
            return null;
        }
    }

    /// <summary>
    /// Adapts ProcessProjectModules to an F# function over Project, closing over the connectors and
    /// the sink so that it can be passed as a callback.
    /// </summary>
    internal sealed class ModuleListAction : FSharpFunc<Project, Unit>
    {
        public DataConnectorCollection Connectors;
        public ColumnRecord13 Sink;

        internal ModuleListAction(DataConnectorCollection connectors, ColumnRecord13 sink)
        {
            Connectors = connectors;
            Sink = sink;
        }

        public override Unit Invoke(Project project)
        {
            ProcessProjectModules(Connectors, Sink, project);
            return null;
        }
    }

    /// <summary>
    /// An immutable record of connector tags, mode, enabled flag and connector collection, with
    /// structural equality.
    /// </summary>
    internal sealed class ConnectorSettings : IEquatable<ConnectorSettings>, IStructuralEquatable
    {
        internal string[] Tags;
        internal ConnectorMode Mode;
        internal bool IsEnabled;
        internal DataConnectorCollection Connectors;

        internal ConnectorSettings(string[] tags, ConnectorMode mode, bool isEnabled, DataConnectorCollection connectors)
        {
            Tags = tags;
            Mode = mode;
            IsEnabled = isEnabled;
            Connectors = connectors;
        }

        internal string[] TagList
        {
            get { return Tags; }
        }

        internal ConnectorMode ModeValue
        {
            get { return Mode; }
        }

        internal bool Enabled
        {
            get { return IsEnabled; }
        }

        internal DataConnectorCollection ConnectorList
        {
            get { return Connectors; }
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectorSettings, string>>(
                new PrintfFormat<FSharpFunc<ConnectorSettings, string>, Unit, string, string, ConnectorSettings>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Uses the same fold as ColumnTriple but runs over the fields in reverse order of
        /// declaration: Connectors, IsEnabled (as 1 or 0), Mode, then Tags. The Tags array is
        /// hashed by F#'s generic structural hashing.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DataConnectorCollection>(comparer, Connectors) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((IsEnabled ? 1 : 0) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (Mode.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comparer, Tags) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks Tags first, comparing elements through the given comparer, then Mode, IsEnabled
        /// and Connectors. It stops at the first difference, and a null argument is unequal.
        /// </summary>
        internal bool StructurallyEquals(ConnectorSettings other, IEqualityComparer comparer)
        {
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string[]>(comparer, Tags, other.Tags)
                && Mode.StructurallyEquals(other.Mode, comparer)
                && IsEnabled == other.IsEnabled
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DataConnectorCollection>(comparer, Connectors, other.Connectors);
        }

        /// <summary>
        /// Returns false for null or for a non-ConnectorSettings object; otherwise it delegates to
        /// StructurallyEquals with the caller's comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comparer)
        {
            ConnectorSettings other = obj as ConnectorSettings;
            if (other != null)
            {
                return StructurallyEquals(other, comparer);
            }
            return false;
        }

        /// <summary>
        /// Same field order as StructurallyEquals, but it uses F#'s generic equality and
        /// Mode.Equals instead of a caller-supplied comparer.
        /// </summary>
        public bool Equals(ConnectorSettings other)
        {
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>(Tags, other.Tags)
                && Mode.Equals(other.Mode)
                && IsEnabled == other.IsEnabled
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DataConnectorCollection>(Connectors, other.Connectors);
        }

        public sealed override bool Equals(object obj)
        {
            ConnectorSettings other = obj as ConnectorSettings;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// The identity function over optional DependencyItem arrays: it returns its input unchanged,
    /// including None.
    /// </summary>
    internal sealed class GroupDependencyHelper : FSharpFunc<FSharpOption<DependencyItem[]>, FSharpOption<DependencyItem[]>>
    {
        internal GroupDependencyHelper()
        {
        }

        /// <summary>
        /// Holds no state, so a single shared instance is reused.
        /// </summary>
        internal static readonly GroupDependencyHelper Identity = new GroupDependencyHelper();

        public override FSharpOption<DependencyItem[]> Invoke(FSharpOption<DependencyItem[]> value)
        {
            return value;
        }
    }

    /// <summary>
    /// A record of three ProtoColumn references. ColumnVisitor treats Left as the module column and
    /// Middle as the column that decides how long Left must become.
    /// </summary>
    internal sealed class ColumnRowB : IEquatable<ColumnRowB>, IStructuralEquatable
    {
        internal ProtoColumn LeftColumn;
        internal ProtoColumn MiddleColumn;
        internal ProtoColumn RightColumn;

        internal ColumnRowB(ProtoColumn left, ProtoColumn middle, ProtoColumn right)
        {
            LeftColumn = left;
            MiddleColumn = middle;
            RightColumn = right;
        }

        internal ProtoColumn Left
        {
            get { return LeftColumn; }
        }

        internal ProtoColumn Middle
        {
            get { return MiddleColumn; }
        }

        internal ProtoColumn Right
        {
            get { return RightColumn; }
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ColumnRowB, string>>(
                new PrintfFormat<FSharpFunc<ColumnRowB, string>, Unit, string, string, ColumnRowB>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Combines RightColumn, then MiddleColumn, then LeftColumn, using the same shift-and-add
        /// fold as the other records.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, RightColumn) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, MiddleColumn) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, LeftColumn) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares Left, Middle and Right in that order through the caller's comparer, stopping at
        /// the first mismatch.
        /// </summary>
        internal bool StructurallyEquals(ColumnRowB other, IEqualityComparer comparer)
        {
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, LeftColumn, other.LeftColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, MiddleColumn, other.MiddleColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, RightColumn, other.RightColumn);
        }

        public bool Equals(object obj, IEqualityComparer comparer)
        {
            ColumnRowB other = obj as ColumnRowB;
            if (other != null)
            {
                return StructurallyEquals(other, comparer);
            }
            return false;
        }

        /// <summary>
        /// Builds a new array on every call, in Left, Middle, Right order. Changing the array
        /// afterwards does not change the record's fields.
        /// </summary>
        internal ProtoColumn[] ToArray2()
        {
            return new ProtoColumn[] { LeftColumn, MiddleColumn, RightColumn };
        }

        /// <summary>
        /// Uses F#'s generic equality field by field. A null argument is unequal.
        /// </summary>
        public bool Equals(ColumnRowB other)
        {
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(LeftColumn, other.LeftColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(MiddleColumn, other.MiddleColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(RightColumn, other.RightColumn);
        }

        public sealed override bool Equals(object obj)
        {
            ColumnRowB other = obj as ColumnRowB;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    internal sealed partial class ConnectorContext2 : IEquatable<ConnectorContext2>, IStructuralEquatable
    {
        /// <summary>
        /// Seven ProtoColumn references that are held together. Equality and hashing use all of
        /// them.
        /// </summary>
        internal ProtoColumn FirstColumn;
        internal ProtoColumn SecondColumn;
        internal ProtoColumn ThirdColumn;
        internal ProtoColumn FourthColumn;
        internal ProtoColumn FifthColumn;
        internal ProtoColumn SixthColumn;
        internal ProtoColumn SeventhColumn;

        internal ConnectorContext2(ProtoColumn first, ProtoColumn second, ProtoColumn third, ProtoColumn fourth, ProtoColumn fifth, ProtoColumn sixth, ProtoColumn seventh)
        {
            FirstColumn = first;
            SecondColumn = second;
            ThirdColumn = third;
            FourthColumn = fourth;
            FifthColumn = fifth;
            SixthColumn = sixth;
            SeventhColumn = seventh;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectorContext2, string>>(
                new PrintfFormat<FSharpFunc<ConnectorContext2, string>, Unit, string, string, ConnectorContext2>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Delegates hashing to HashNumberedRow, passing this record and null as its last argument.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            return HashNumberedRow(comparer, this, null);
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comparer)
        {
            ConnectorContext2 other = obj as ConnectorContext2;
            if (other != null)
            {
                return StructurallyEquals(other, comparer);
            }
            return false;
        }

        /// <summary>
        /// Compares all seven columns in declaration order and returns false at the first one that
        /// differs.
        /// </summary>
        public bool Equals(ConnectorContext2 other)
        {
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(FirstColumn, other.FirstColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(SecondColumn, other.SecondColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(ThirdColumn, other.ThirdColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(FourthColumn, other.FourthColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(FifthColumn, other.FifthColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(SixthColumn, other.SixthColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(SeventhColumn, other.SeventhColumn);
        }

        /// <summary>
        /// Type-checks the object and then defers to the typed Equals, so that both overloads
        /// agree.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ConnectorContext2 other = obj as ConnectorContext2;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    internal sealed partial class TableVisitor : FSharpFunc<Table, Unit>
    {
        /// <summary>
        /// Holds the state a group's handler passes in for walking that group's tables.
        /// </summary>
        public DataConnectorCollection Connectors;
        public ColumnRecord13 ColumnSink;
        public Project Project;
        public IDictionary<string, FSharpOption<Cell>> CellMap;
        /// <summary>
        /// The same FSharpRef that GroupHandler holds, so changes made here are visible across
        /// groups.
        /// </summary>
        public FSharpRef<int> Counter;
        /// <summary>
        /// The per-group counter that GroupHandler creates. GroupHandler reads it after the tables
        /// have been visited to decide how many rows get the group name.
        /// </summary>
        public FSharpRef<int> TableCounter;
    }
}
