/*
 * Builds the report columns for a project's modules and describes what a model item depends on.
 * DependencyItem is a union-style base class: each nested case class passes its own integer to the
 * base constructor and carries one dependency payload, and equality and hashing are defined once
 * on the base. ModuleCollector, ModelFactory, ColumnFiller and ModuleAction are F# function
 * objects that are applied to one module or project each. ColumnFiller evaluates a module's
 * parameters and appends one row per parameter to the columns of a shared ColumnBuilders.
 * ColumnPair groups two proto columns and appends table-dependency rows to both of them together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using MCC = Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.FSContracts;
using Morph.Engine;
using ColumnAssembler = Morph.DataServices.Aux.Containers.ColumnAssembler;
using ConnectorInfo = Morph.Engine.ModelDependencies.ConnectorInfo;
using EvaluatedParameterInfo = Morph.Engine.Parameters.EvaluatedParameterInfo;
using ParameterError = Morph.CSContracts.Errors.ParameterError;

internal static partial class ColumnBuilding
{
    internal abstract partial class DependencyItem : IEquatable<DependencyItem>, IStructuralEquatable
    {
        /// <summary>
        /// Looks up an F# printf format by number, builds a formatting function from it and applies
        /// that function to this instance.
        /// </summary>
        public override string ToString()
        {
            var format = new PrintfFormat<FSharpFunc<DependencyItem, string>, Unit, string, string, DependencyItem>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DependencyItem, string>>(format).Invoke(this);
        }

        /// <summary>
        /// The structural hash is computed by HashDependencyItem with the caller's comparer, which
        /// lets collections that supply their own comparer hash items consistently.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            return HashDependencyItem(comparer, this, null);
        }

        /// <summary>
        /// Sends the parameterless hash through the comparer overload with F#'s generic equality
        /// comparer, so both hash paths share one implementation.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// A null argument or an object that is not a DependencyItem compares false; otherwise the
        /// comparison goes to EqualsWithComparer with the caller's comparer.
        /// </summary>
        public bool Equals(object other, IEqualityComparer comparer)
        {
            var item = other as DependencyItem;
            if (item != null)
            {
                return EqualsWithComparer(item, comparer);
            }
            return false;
        }

        /// <summary>
        /// Items whose Arity differs are rejected before any payload is compared; only items with
        /// matching Arity reach ModelDependencyEqualsDefault.
        /// </summary>
        public bool Equals(DependencyItem other)
        {
            if (other == null)
            {
                return false;
            }
            if (Arity != other.Arity)
            {
                return false;
            }
            return ModelDependencyEqualsDefault(this, other, null);
        }

        /// <summary>
        /// Goes through the typed Equals, so object equality and IEquatable equality give the same
        /// answer.
        /// </summary>
        public sealed override bool Equals(object other)
        {
            var item = other as DependencyItem;
            if (item != null)
            {
                return Equals(item);
            }
            return false;
        }

        /// <summary>
        /// Group case with tag 4, which holds the group dependency and whether its subgroups are
        /// included.
        /// </summary>
        [Serializable]
        internal sealed class GroupCase : DependencyItem
        {
            internal readonly GroupDependency Group;
            internal readonly bool IncludeSubgroups;

            internal GroupCase(GroupDependency group, bool includeSubgroups) : base(4)
            {
                Group = group;
                IncludeSubgroups = includeSubgroups;
            }
        }

        /// <summary>
        /// Program case with tag 5; Program2 returns the same field as Program.
        /// </summary>
        [Serializable]
        internal sealed class ProgramCase : DependencyItem
        {
            internal readonly ProgramDependency Program;

            internal ProgramCase(ProgramDependency program) : base(5)
            {
                Program = program;
            }

            internal ProgramDependency Program2
            {
                get { return Program; }
            }
        }

        /// <summary>
        /// Call case with tag 0.
        /// </summary>
        [Serializable]
        internal sealed class CallCase : DependencyItem
        {
            internal readonly CallDependency Call;

            internal CallCase(CallDependency call) : base(0)
            {
                Call = call;
            }
        }

        /// <summary>
        /// Connector case with tag 1.
        /// </summary>
        [Serializable]
        internal sealed class ConnectorCase : DependencyItem
        {
            internal readonly ConnectorDependency Connector;

            internal ConnectorCase(ConnectorDependency connector) : base(1)
            {
                Connector = connector;
            }
        }

        /// <summary>
        /// Table case with tag 3, which holds a table dependency and a recursion flag; Table2 and
        /// IsRecursiveFlag are read-only views of those same two fields.
        /// </summary>
        [Serializable]
        internal sealed class TableCase : DependencyItem
        {
            internal readonly TableDependency Table;
            internal readonly bool IsRecursive;

            internal TableCase(TableDependency table, bool isRecursive) : base(3)
            {
                Table = table;
                IsRecursive = isRecursive;
            }

            internal TableDependency Table2
            {
                get { return Table; }
            }

            internal bool IsRecursiveFlag
            {
                get { return IsRecursive; }
            }
        }

        /// <summary>
        /// Path case with tag 2.
        /// </summary>
        [Serializable]
        internal sealed class PathCase : DependencyItem
        {
            internal readonly PathDependency Path;

            internal PathCase(PathDependency path) : base(2)
            {
                Path = path;
            }
        }
    }

    /// <summary>
    /// Applied once per module. The connector collection, context, project and ConnectorInfos set
    /// are held as fields, so every GroupIterator this object creates receives the same set
    /// instance.
    /// </summary>
    [Serializable]
    internal sealed class ModuleCollector : FSharpFunc<MCC.Module, Unit>
    {
        public DataConnectorCollection Connectors;
        public ConnectorContext2 Context;
        public MCC.Project Project;
        public HashSet<ConnectorInfo> ConnectorInfos;

        internal ModuleCollector(DataConnectorCollection connectors, ConnectorContext2 context, MCC.Project project, HashSet<ConnectorInfo> connectorInfos)
        {
            Connectors = connectors;
            Context = context;
            Project = project;
            ConnectorInfos = connectorInfos;
        }

        public override Unit Invoke(MCC.Module module)
        {
            // The parameter map is wrapped in a lazy value, so CellMapFactory runs only when a
            // group iteration first reads it, and it runs at most once per module.
            var evaluatedParameters = LazyExtensions.Create<IDictionary<string, FSharpOption<Cell>>>(new CellMapFactory(module));
            var groups = module.Groups;
            SeqModule.Iterate<MCC.Group>(new GroupIterator(Connectors, Context, Project, ConnectorInfos, evaluatedParameters), groups);
            // Null is the F# unit value that this function type returns.
            return null;
        }
    }

    /// <summary>
    /// Factory for a module's Model. Parameters are evaluated before the model is returned, so a
    /// caller never receives an unevaluated model.
    /// </summary>
    [Serializable]
    internal sealed class ModelFactory : FSharpFunc<Unit, Model>
    {
        public MCC.Module Module;

        internal ModelFactory(MCC.Module module)
        {
            Module = module;
        }

        public override Model Invoke(Unit unit)
        {
            var model = new Model(Module);
            Parameters.Evaluate(model);
            return model;
        }
    }

    /// <summary>
    /// For each evaluated parameter, appends exactly one entry to each of columns two through
    /// seven, then fills column one with the module name once for every row added.
    /// </summary>
    [Serializable]
    internal sealed class ColumnFiller : FSharpFunc<MCC.Module, Unit>
    {
        public ColumnBuilders Output;

        internal ColumnFiller(ColumnBuilders output)
        {
            Output = output;
        }

        public override Unit Invoke(MCC.Module module)
        {
            // A fresh model is built and evaluated on each call; nothing is cached between
            // modules.
            var model = new Model(module);
            var count = 0;
            var infos = Parameters.EvaluateWithInfos(model);
            // pickedInfo is the first info accepted by EvaluationErrorFilter, or null when none
            // matches. It stays the same for every row of this module.
            var pickedInfo = ArrayModule.TryFind<EvaluatedParameterInfo>(EvaluationErrorFilter.Instance, infos);

            foreach (var info in infos)
            {
                var name = info.parameter.Name;
                // count records how many rows were added so that column one can be padded to the
                // same length afterwards.
                count = count + 1;

                ((ColumnAssembler)Output.SecondColumn).Add(name);
                ((ColumnAssembler)Output.ThirdColumn).Add(info.parameter.Description);

                var values = (ColumnAssembler)Output.FourthColumn;
                var result = info.parameter.Result;
                // A missing result still adds an empty cell, which keeps the fourth column aligned
                // with the others.
                if (result == null)
                {
                    values.AddNothing();
                }
                else
                {
                    // Each known Cell case goes to the typed Add overload; any other case adds an
                    // empty cell so the row still gets its value.
                    switch (result.Value)
                    {
                        case Cell.Number number:
                            values.Add(number.Item);
                            break;
                        case Cell.Text text:
                            values.Add(text.Item);
                            break;
                        case Cell.Boolean boolean:
                            values.Add(boolean.Item);
                            break;
                        case Cell.Error error:
                            values.Add(error.Item);
                            break;
                        default:
                            values.AddNothing();
                            break;
                    }
                }

                ((ColumnAssembler)Output.FifthColumn).Add(info.parameter.Note);

                // Only the parameter's first error is shown; any later errors are not written.
                var firstError = ArrayModule.TryHead<ParameterError>(info.GetAllParameterErrors());
                FSharpOption<string> message;
                // Chooses the message in priority order: the parameter's own first error, then (if
                // some parameter was picked and this one has validation rules) a formatted message
                // naming the picked parameter, and otherwise no message. For example, if B has
                // rules and no error of its own and A was picked, B's row gets a message built
                // from A's name.
                if (firstError != null)
                {
                    message = FSharpOption<string>.Some(firstError.Value.Message);
                }
                else if (pickedInfo != null && info.parameter.ValidationRules.Count > 0)
                {
                    var format = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667735902));
                    message = FSharpOption<string>.Some(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(format).Invoke(pickedInfo.Value.parameter.Name));
                }
                else
                {
                    message = null;
                }

                // A row with a message gets error entries in columns six and seven and skips the
                // dependency lookup. Columns two through seven still receive exactly one entry for
                // the row.
                if (message != null)
                {
                    ((ColumnAssembler)Output.SixthColumn).AddError(message.Value);
                    ((ColumnAssembler)Output.SeventhColumn).AddError(StringLookup.LookupString(-1667736041));
                    continue;
                }

                ((ColumnAssembler)Output.SixthColumn).Add(StringLookup.LookupString(-1667697322));

                // Collects the parameters that depend on this one and filters them with
                // DependentParameterFilter built from the name. Each remaining name is wrapped in
                // looked-up prefix and suffix strings, and the results are joined with a looked-up
                // separator into one cell.
                var dependencies = ArrayModule.Filter<string>(new DependentParameterFilter(name), Parameters.CollectDependentParameters(model, new string[] { name }));
                var quoted = dependencies
                    .Select(d => string.Concat(StringLookup.LookupString(-1667736051), d, StringLookup.LookupString(-1667736011)))
                    .ToArray();

                ((ColumnAssembler)Output.SeventhColumn).Add(string.Join(StringLookup.LookupString(-1667696506), quoted));
            }

            // Adds the name once and then repeats it count - 1 times; for three parameters that is
            // 1 + 2 = 3 entries, matching the other columns. When there are no parameters, nothing
            // is added, which avoids repeating -1 times.
            if (count > 0)
            {
                ((ColumnAssembler)Output.FirstColumn).Add(module.Name);
                ((ColumnAssembler)Output.FirstColumn).RepeatLastValue(count - 1);
            }
            return null;
        }
    }

    /// <summary>
    /// Identity function over an optional DependencyItem array. It holds no state, so the one
    /// shared Instance can be used everywhere.
    /// </summary>
    [Serializable]
    internal sealed class Identity2 : FSharpFunc<FSharpOption<DependencyItem[]>, FSharpOption<DependencyItem[]>>
    {
        internal Identity2()
        {
        }

        internal static readonly Identity2 Instance = new Identity2();

        public override FSharpOption<DependencyItem[]> Invoke(FSharpOption<DependencyItem[]> items)
        {
            return items;
        }
    }

    /// <summary>
    /// Two proto columns that are filled together, with structural equality over both columns.
    /// </summary>
    [Serializable]
    internal sealed class ColumnPair : IEquatable<ColumnPair>, IStructuralEquatable
    {
        internal ProtoColumn LeftColumn;
        internal ProtoColumn RightColumn;

        internal ColumnPair(ProtoColumn left, ProtoColumn right)
        {
            LeftColumn = left;
            RightColumn = right;
        }

        internal ProtoColumn Left
        {
            get { return LeftColumn; }
        }

        internal ProtoColumn Right
        {
            get { return RightColumn; }
        }

        public override string ToString()
        {
            var format = new PrintfFormat<FSharpFunc<ColumnPair, string>, Unit, string, string, ColumnPair>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ColumnPair, string>>(format).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comparer)
        {
            var hash = 0;
            // Each step adds a column's hash, a fixed constant and shifted copies of the running
            // value. Right is mixed in first and Left second, so in general swapping the columns
            // changes the hash.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, RightColumn) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, LeftColumn) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Left is compared first, and Right is checked only when Left is equal.
        /// </summary>
        internal bool EqualsWithComparer(ColumnPair other, IEqualityComparer comparer)
        {
            if (other == null)
            {
                return false;
            }
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, LeftColumn, other.LeftColumn))
            {
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, RightColumn, other.RightColumn);
            }
            return false;
        }

        public bool Equals(object other, IEqualityComparer comparer)
        {
            var pair = other as ColumnPair;
            if (pair != null)
            {
                return EqualsWithComparer(pair, comparer);
            }
            return false;
        }

        /// <summary>
        /// Both columns are first padded through PadColumnsWithOffset. Then Left gets one of two
        /// looked-up markers chosen by isRecursive and Right gets the table name, so both columns
        /// grow by exactly one entry.
        /// </summary>
        internal void AddTableRow(int offset, TableDependency dependency, bool isRecursive)
        {
            PadColumnsWithOffset(offset, ToArray3());
            if (isRecursive)
            {
                ((ColumnAssembler)LeftColumn).Add(StringLookup.LookupString(-1667736204));
                ((ColumnAssembler)RightColumn).Add(dependency.Table.Name);
                return;
            }
            ((ColumnAssembler)LeftColumn).Add(StringLookup.LookupString(-1667736210));
            ((ColumnAssembler)RightColumn).Add(dependency.Table.Name);
        }

        /// <summary>
        /// Returns a new array with Left first and Right second; the padding helper receives the
        /// columns in this order.
        /// </summary>
        internal ProtoColumn[] ToArray3()
        {
            return new ProtoColumn[] { LeftColumn, RightColumn };
        }

        /// <summary>
        /// Same Left-then-Right order as EqualsWithComparer, but it uses F#'s generic equality
        /// without an external comparer.
        /// </summary>
        public bool Equals(ColumnPair other)
        {
            if (other == null)
            {
                return false;
            }
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(LeftColumn, other.LeftColumn))
            {
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(RightColumn, other.RightColumn);
            }
            return false;
        }

        public sealed override bool Equals(object other)
        {
            var pair = other as ColumnPair;
            if (pair != null)
            {
                return Equals(pair);
            }
            return false;
        }
    }

    /// <summary>
    /// Sends a project and the shared output builders to ProcessAllModules and returns unit.
    /// </summary>
    [Serializable]
    internal sealed class ModuleAction : FSharpFunc<MCC.Project, Unit>
    {
        public ColumnBuilders Output;

        internal ModuleAction(ColumnBuilders output)
        {
            Output = output;
        }

        public override Unit Invoke(MCC.Project project)
        {
            ProcessAllModules(Output, project);
            return null;
        }
    }
}
