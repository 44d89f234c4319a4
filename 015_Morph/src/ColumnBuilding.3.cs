/*
 * Gives F#-style record and closure types structural equality and hashing, and walks projects,
 * modules, groups, tables and actions to fill shared columns with one entry per produced row.
 * Module, group and table walkers nest through SeqModule.Iterate, each closure capturing the
 * column bundles, connector collection and context it passes down. A module's name or a group's
 * name is appended only after its children have added their rows, then repeated to fill the rows
 * they produced. The record types compare and hash their columns field by field, so two records
 * are equal only when every column slot matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices.Aux.Containers;

using Cell = Morph.FSContracts.Cell;
using ConnectorInfo = Morph.Engine.ModelDependencies.ConnectorInfo;
using EvaluatedParameterInfo = Morph.Engine.Parameters.EvaluatedParameterInfo;
using Group = Morph.CSContracts.Group;
using GroupDependency = Morph.CSContracts.ModelDependencies.GroupDependency;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;
using Model = Morph.Engine.Model;
using Module = Morph.CSContracts.Module;
using Project = Morph.CSContracts.Project;
using ProtoColumn = Morph.FSContracts.ProtoColumn;
using Table = Morph.CSContracts.Table;

internal static partial class ColumnBuilding
{
    // Combines the hashes of the given columns in the order they are passed.
    private static int HashColumns(IEqualityComparer comparer, params ProtoColumn[] columns)
    {
        int hash = 0;
        foreach (ProtoColumn column in columns)
        {
            // Each step shifts the running hash both ways, adds the column's hash and a fixed
            // offset, so order matters. For two columns with hashes a then b: step one gives
            // -1640531527 + a, since shifting 0 yields 0; step two gives -1640531527 + b + (h<<6)
            // + (h>>2) for that h. Callers pass fields last-to-first, so swapping two columns
            // changes the result.
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, column) + ((hash << 6) + (hash >> 2)));
        }
        return hash;
    }

    internal sealed partial class CallSelector : IEquatable<CallSelector>, IStructuralEquatable
    {
        /// <summary>
        /// Hashes the four columns in reverse field order with the given comparer, so equal records
        /// under that comparer must hash alike.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            return HashColumns(comparer, fourthCell, thirdCell, secondCell, firstCell);
        }

        /// <summary>
        /// The parameterless hash uses F#'s generic equality comparer, keeping it consistent with
        /// Equals(CallSelector) for dictionary and set use.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Anything that is not a CallSelector, including null, is unequal; otherwise the
        /// comparison goes through the comparer-aware field check.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comparer)
        {
            CallSelector other = obj as CallSelector;
            return other != null && EqualsWithComparer(other, comparer);
        }

        public bool Equals(CallSelector other)
        {
            // Uses F#'s ER equality, which compares each column structurally and treats NaN as
            // equal to itself, so it agrees with GetHashCode.
            return other != null
                && HashCompare.GenericEqualityERIntrinsic(firstCell, other.firstCell)
                && HashCompare.GenericEqualityERIntrinsic(secondCell, other.secondCell)
                && HashCompare.GenericEqualityERIntrinsic(thirdCell, other.thirdCell)
                && HashCompare.GenericEqualityERIntrinsic(fourthCell, other.fourthCell);
        }

        public sealed override bool Equals(object obj)
        {
            CallSelector other = obj as CallSelector;
            return other != null && Equals(other);
        }
    }

    /// <summary>
    /// Closure run once per module; its fields are the state captured when the walk was set up and
    /// are shared by every module it is applied to.
    /// </summary>
    internal sealed class ModuleProcessor : FSharpFunc<Module, Unit>
    {
        public DataConnectorCollection DataConnectors;
        public ColumnRecord13 Columns;
        public Project ProjectSource;

        internal ModuleProcessor(DataConnectorCollection dataConnectors, ColumnRecord13 columns, Project projectSource)
        {
            DataConnectors = dataConnectors;
            Columns = columns;
            ProjectSource = projectSource;
        }

        public override Unit Invoke(Module module)
        {
            // Parameters are evaluated against a model built from the whole module, before any
            // group is visited, so each group and table sees the same parameter values.
            EvaluatedParameterInfo[] infos = Morph.Engine.Parameters.EvaluateWithInfos(new Model(module));
            // Maps each evaluated parameter to a (name, optional result) pair and builds a lookup
            // keyed by parameter name; a parameter with no result is stored as None rather than
            // left out.
            IDictionary<string, FSharpOption<Cell>> parameters =
                ExtraTopLevelOperators.CreateDictionary(
                    SeqModule.Map<EvaluatedParameterInfo, Tuple<string, FSharpOption<Cell>>>(ParameterTupleProjector.Instance, infos));

            // Mutable counter shared with the group handler, which raises it as rows are produced;
            // it starts at zero for each module.
            FSharpRef<int> rowCount = new FSharpRef<int>(0);
            SeqModule.Iterate<Group>(new GroupHandler(DataConnectors, Columns, ProjectSource, parameters, rowCount), module.Groups);

            // label every row produced for this module with the module's name
            if (rowCount.contents > 0)
            {
                // Assumes the first column slot holds a ColumnAssembler; any other ProtoColumn
                // would fail this cast.
                ColumnAssembler moduleNames = (ColumnAssembler)Columns.firstCell;
                moduleNames.Add(module.Name);
                // One Add plus rowCount - 1 repeats gives exactly rowCount entries, e.g. 3 rows
                // give one Add and 2 repeats. A module with no rows adds nothing, which is why the
                // check above is needed.
                moduleNames.RepeatLastValue(rowCount.contents - 1);
            }
            // F# unit is represented by null when a closure returns Unit.
            return null;
        }
    }

    internal sealed class ParameterNameResultMapper : FSharpFunc<EvaluatedParameterInfo, Tuple<string, FSharpOption<Cell>>>
    {
        internal static readonly ParameterNameResultMapper Instance = new ParameterNameResultMapper();

        internal ParameterNameResultMapper()
        {
        }

        public override Tuple<string, FSharpOption<Cell>> Invoke(EvaluatedParameterInfo info)
        {
            // Pairs the parameter's name with its result option, unchanged.
            return new Tuple<string, FSharpOption<Cell>>(info.parameter.Name, info.parameter.Result);
        }
    }

    /// <summary>
    /// Closure applied to each group of a module; the table handler it creates receives the same
    /// captured columns, context and lazily built model.
    /// </summary>
    internal sealed class GroupWalker : FSharpFunc<Group, Unit>
    {
        public DataConnectorCollection DataConnectors;
        public ConnectorContext Context;
        public AssemblerBundle ColumnSet;
        public ProtoColumn[] ProtoColumns;
        public Module Module;
        public Lazy<Model> LazyModel;

        internal GroupWalker(DataConnectorCollection dataConnectors, ConnectorContext context, AssemblerBundle columnSet, ProtoColumn[] protoColumns, Module module, Lazy<Model> lazyModel)
        {
            DataConnectors = dataConnectors;
            Context = context;
            ColumnSet = columnSet;
            ProtoColumns = protoColumns;
            Module = module;
            LazyModel = lazyModel;
        }

        public override Unit Invoke(Group group)
        {
            // Tables are processed first so the third column already holds this group's rows when
            // the group-name column is filled.
            SeqModule.Iterate<Table>(new TableHandler(DataConnectors, Context, ColumnSet, ProtoColumns, Module, LazyModel), group.Tables);

            ColumnAssembler groupNames = (ColumnAssembler)ColumnSet.SecondColumn;
            int targetLength = ((ColumnAssembler)ColumnSet.ThirdColumn).Length;
            // The group-name column trails the third column only when this group's tables added
            // rows; a group with no rows leaves the lengths equal and gets no entry.
            if (groupNames.Length < targetLength)
            {
                // Example: third column at 10, group names at 7; the Add brings names to 8 and the
                // padding call, given the third column's length as target, brings them to 10, one
                // name per row.
                groupNames.Add(group.Name);
                PadColumnsRepeatingLast(((ColumnAssembler)ColumnSet.ThirdColumn).Length, new ProtoColumn[] { ColumnSet.SecondColumn });
            }
            return null;
        }
    }

    /// <summary>
    /// Closure run over a project's actions; it records a connector row only for actions that carry
    /// a data connector.
    /// </summary>
    internal sealed class ConnectorActionHandler : FSharpFunc<ActionBase, Unit>
    {
        public DataConnectorCollection DataConnectors;
        public ConnectorContext2 ActionContext;
        public Project ProjectSource;
        public HashSet<ConnectorInfo> ConnectorInfos;
        public Lazy<IDictionary<string, FSharpOption<Cell>>> LazyParameters;

        internal ConnectorActionHandler(DataConnectorCollection dataConnectors, ConnectorContext2 actionContext, Project projectSource, HashSet<ConnectorInfo> connectorInfos, Lazy<IDictionary<string, FSharpOption<Cell>>> lazyParameters)
        {
            DataConnectors = dataConnectors;
            ActionContext = actionContext;
            ProjectSource = projectSource;
            ConnectorInfos = connectorInfos;
            LazyParameters = lazyParameters;
        }

        public override Unit Invoke(ActionBase action)
        {
            IActionWithDataConnector connectorAction = action as IActionWithDataConnector;
            if (connectorAction != null)
            {
                DataConnectorDefinition definition = connectorAction.DataConnectorDefinition;
                // Compared with F# generic equality against null, so actions whose connector
                // definition is missing are skipped rather than passed on.
                if (!HashCompare.GenericEqualityIntrinsic<DataConnectorDefinition>(definition, null))
                {
                    // The captured parameter lookup is lazy, so it is built only if some action
                    // actually needs a connector row; the final argument is passed as null.
                    AddConnectorRow(DataConnectors, ActionContext, ProjectSource, ConnectorInfos, LazyParameters, connectorAction, null);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Forwards each project to ProcessProjectTables with the context, connector collection and
    /// column bundle it captured.
    /// </summary>
    internal sealed class ProjectConnectorHandler : FSharpFunc<Project, Unit>
    {
        public ConnectorContext Context;
        public DataConnectorCollection DataConnectors;
        public AssemblerBundle ColumnSet;

        internal ProjectConnectorHandler(ConnectorContext context, DataConnectorCollection dataConnectors, AssemblerBundle columnSet)
        {
            Context = context;
            DataConnectors = dataConnectors;
            ColumnSet = columnSet;
        }

        public override Unit Invoke(Project project)
        {
            ProcessProjectTables(DataConnectors, Context, ColumnSet, project);
            return null;
        }
    }

    /// <summary>
    /// Five-column record; equality and hashing are structural over all five slots in field order.
    /// </summary>
    internal sealed class ProjectRow : IEquatable<ProjectRow>, IStructuralEquatable
    {
        internal ProtoColumn firstCell;
        internal ProtoColumn secondCell;
        internal ProtoColumn thirdCell;
        internal ProtoColumn fourthCell;
        internal ProtoColumn fifthCell;

        internal ProjectRow(ProtoColumn first, ProtoColumn second, ProtoColumn third, ProtoColumn fourth, ProtoColumn fifth)
        {
            firstCell = first;
            secondCell = second;
            thirdCell = third;
            fourthCell = fourth;
            fifthCell = fifth;
        }

        internal ProtoColumn FirstColumn
        {
            get { return firstCell; }
        }

        internal ProtoColumn SecondColumn
        {
            get { return secondCell; }
        }

        internal ProtoColumn ThirdColumn
        {
            get { return thirdCell; }
        }

        internal ProtoColumn FourthColumn
        {
            get { return fourthCell; }
        }

        internal ProtoColumn FifthColumn
        {
            get { return fifthCell; }
        }

        public override string ToString()
        {
            // Formats the record through an F# printf format string looked up at run time, applied
            // to this instance.
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<ProjectRow, string>, Unit, string, string, ProjectRow>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comparer)
        {
            // Fields are fed last-to-first, the same ordering the other records here use.
            return HashColumns(comparer, fifthCell, fourthCell, thirdCell, secondCell, firstCell);
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        internal bool EqualsWithComparer(ProjectRow other, IEqualityComparer comparer)
        {
            // Comparer-aware check; fields are tested in order and the first mismatch ends the
            // comparison.
            return other != null
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, firstCell, other.firstCell)
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, secondCell, other.secondCell)
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, thirdCell, other.thirdCell)
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, fourthCell, other.fourthCell)
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, fifthCell, other.fifthCell);
        }

        public bool Equals(object obj, IEqualityComparer comparer)
        {
            ProjectRow other = obj as ProjectRow;
            return other != null && EqualsWithComparer(other, comparer);
        }

        internal ProtoColumn[] ToColumnArray()
        {
            // Fields in declaration order; used wherever every column of the row must be padded or
            // written together.
            return new ProtoColumn[] { firstCell, secondCell, thirdCell, fourthCell, fifthCell };
        }

        public bool Equals(ProjectRow other)
        {
            // ER equality path, matching the parameterless GetHashCode.
            return other != null
                && HashCompare.GenericEqualityERIntrinsic(firstCell, other.firstCell)
                && HashCompare.GenericEqualityERIntrinsic(secondCell, other.secondCell)
                && HashCompare.GenericEqualityERIntrinsic(thirdCell, other.thirdCell)
                && HashCompare.GenericEqualityERIntrinsic(fourthCell, other.fourthCell)
                && HashCompare.GenericEqualityERIntrinsic(fifthCell, other.fifthCell);
        }

        public sealed override bool Equals(object obj)
        {
            ProjectRow other = obj as ProjectRow;
            return other != null && Equals(other);
        }
    }

    internal sealed class ParameterTupleProjector : FSharpFunc<EvaluatedParameterInfo, Tuple<string, FSharpOption<Cell>>>
    {
        internal static readonly ParameterTupleProjector Instance = new ParameterTupleProjector();

        internal ParameterTupleProjector()
        {
        }

        public override Tuple<string, FSharpOption<Cell>> Invoke(EvaluatedParameterInfo info)
        {
            return new Tuple<string, FSharpOption<Cell>>(info.parameter.Name, info.parameter.Result);
        }
    }

    internal sealed class GroupColumnPair : IEquatable<GroupColumnPair>, IStructuralEquatable
    {
        internal ProtoColumn firstCell;
        internal ProtoColumn secondCell;

        internal GroupColumnPair(ProtoColumn first, ProtoColumn second)
        {
            firstCell = first;
            secondCell = second;
        }

        internal ProtoColumn FirstColumn
        {
            get { return firstCell; }
        }

        internal ProtoColumn SecondColumn
        {
            get { return secondCell; }
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<GroupColumnPair, string>, Unit, string, string, GroupColumnPair>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comparer)
        {
            // Second column is hashed before the first, following the reverse-field convention.
            return HashColumns(comparer, secondCell, firstCell);
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        internal bool EqualsWithComparer(GroupColumnPair other, IEqualityComparer comparer)
        {
            return other != null
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, firstCell, other.firstCell)
                && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, secondCell, other.secondCell);
        }

        public bool Equals(object obj, IEqualityComparer comparer)
        {
            GroupColumnPair other = obj as GroupColumnPair;
            return other != null && EqualsWithComparer(other, comparer);
        }

        /// <summary>
        /// Adds one dependency entry to both columns so they stay the same length as each other.
        /// </summary>
        internal void AddGroupEntry(int offset, GroupDependency dependency, bool flagged)
        {
            // Both columns are brought up to the offset first, so the new entry lines up with the
            // row position given by offset.
            PadColumnsWithOffset(offset, ToColumnArray());
            // The flag picks one of two looked-up labels for the first column; the second column
            // always receives the dependency's group name.
            string label = flagged
                ? StringLookup.LookupString(-1667736263)
                : StringLookup.LookupString(-1667736237);
            ((ColumnAssembler)firstCell).Add(label);
            ((ColumnAssembler)secondCell).Add(dependency.Group.Name);
        }

        internal ProtoColumn[] ToColumnArray()
        {
            // Order matches the fields, so padding treats the label column first and the
            // group-name column second.
            return new ProtoColumn[] { firstCell, secondCell };
        }

        public bool Equals(GroupColumnPair other)
        {
            // Null or any column mismatch makes the pair unequal; both columns use ER structural
            // equality.
            return other != null
                && HashCompare.GenericEqualityERIntrinsic(firstCell, other.firstCell)
                && HashCompare.GenericEqualityERIntrinsic(secondCell, other.secondCell);
        }

        public sealed override bool Equals(object obj)
        {
            GroupColumnPair other = obj as GroupColumnPair;
            return other != null && Equals(other);
        }
    }

    internal sealed partial class ColumnRecord13 : IEquatable<ColumnRecord13>, IStructuralEquatable
    {
        /// <summary>
        /// Thirteen column slots built together; the module walker writes module names into the
        /// first one.
        /// </summary>
        internal ProtoColumn firstCell;
        internal ProtoColumn secondCell;
        internal ProtoColumn thirdCell;
        internal ProtoColumn fourthCell;
        internal ProtoColumn fifthCell;
        internal ProtoColumn sixthCell;
        internal ProtoColumn seventhCell;
        internal ProtoColumn eighthCell;
        internal ProtoColumn ninthCell;
        internal ProtoColumn tenthCell;
        internal ProtoColumn eleventhCell;
        internal ProtoColumn twelfthCell;
        internal ProtoColumn thirteenthCell;

        internal ColumnRecord13(ProtoColumn first, ProtoColumn second, ProtoColumn third, ProtoColumn fourth, ProtoColumn fifth, ProtoColumn sixth, ProtoColumn seventh, ProtoColumn eighth, ProtoColumn ninth, ProtoColumn tenth, ProtoColumn eleventh, ProtoColumn twelfth, ProtoColumn thirteenth)
        {
            firstCell = first;
            secondCell = second;
            thirdCell = third;
            fourthCell = fourth;
            fifthCell = fifth;
            sixthCell = sixth;
            seventhCell = seventh;
            eighthCell = eighth;
            ninthCell = ninth;
            tenthCell = tenth;
            eleventhCell = eleventh;
            twelfthCell = twelfth;
            thirteenthCell = thirteenth;
        }
    }
}
