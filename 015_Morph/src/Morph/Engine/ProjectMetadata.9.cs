/*
 * Builds column-oriented metadata for a project model: small holder types keep named ProtoColumn
 * values and compare them field by field, and chains of F# function objects walk modules, then
 * groups, then tables, then actions to fill those columns. In the action walk, each level creates
 * an int ref counter and passes it down, together with the counters of the levels above it. Every
 * action increments all the counters it receives, and once its children are done each level writes
 * its own name as many times as its counter shows. Every action adds exactly one entry to each of
 * the action columns, using AddNothing where no connector applies, so that all the columns grow by
 * the same count. The connector walk passes one HashSet and a per-module Lazy parameter dictionary
 * down to a bjk function object for each action.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Module = Morph.CSContracts.Module;

namespace Morph.Engine
{
    internal static partial class ProjectMetadata
    {
        internal sealed partial class TableDependencyColumns : IEquatable<TableDependencyColumns>, global::System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Structural equality under a caller-supplied comparer: the result is true only when
            /// obj is a TableDependencyColumns and both eff and efg are equal under that comparer.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comparer)
            {
                if (this != null)
                {
                    TableDependencyColumns other = obj as TableDependencyColumns;
                    if (other != null)
                    {
                        // eff is compared first, and efg is compared only if eff matches, so a
                        // mismatch in eff means efg's comparison never runs.
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, eff, other.eff))
                        {
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, efg, other.efg);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Records one dependency, adding exactly one entry to eff and one to efg, so both
            /// columns keep the same length across calls.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
            {
            1,
            1,
            1
            })]
            internal void AddDependency(int index, global::Morph.CSContracts.ModelDependencies.TableDependency dependency, bool isTable)
            {
                TableDependencyColumns columns = this;
                // dwr gets the index and both columns before either column receives its new entry,
                // so it sees them as they were before this dependency.
                ProjectMetadata.dwr(index, columns.AllColumns());
                // The flag only chooses the label that goes into eff, "Table" or "Server"; both
                // branches add dependency.Table.Name to efg.
                if (isTable)
                {
                    columns.eff.Add("Table");
                    columns.efg.Add(dependency.Table.Name);
                    return;
                }
                columns.eff.Add("Server");
                columns.efg.Add(dependency.Table.Name);
            }

            /// <summary>
            /// Returns a new array on each call, with eff first and efg second; callers that rely
            /// on the position of each column depend on this order.
            /// </summary>
            internal ProtoColumn[] AllColumns()
            {
                return new ProtoColumn[]
                {
                eff,
                efg
                };
            }

            /// <summary>
            /// Typed equality uses F#'s ER-mode generic equality, which treats NaN as equal to
            /// itself, unlike the comparer overload when it is given PER semantics; eff is checked
            /// before efg.
            /// </summary>
            public bool Equals(TableDependencyColumns other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(eff, other.eff))
                        {
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(efg, other.efg);
                        }
                        return false;
                    }
                    return false;
                }
                return !(other != null);
            }

            /// <summary>
            /// A null obj or one of another type gives false; otherwise the typed, ER-mode Equals
            /// decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                TableDependencyColumns other = obj as TableDependencyColumns;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Holds five ProtoColumn values set by the constructor; the properties are read-only, but
        /// the backing fields are internal and so stay writable inside the assembly.
        /// </summary>
        [Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class TableMetadataColumns : IEquatable<TableMetadataColumns>, global::System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// DebuggerBrowsable Never hides the backing fields so that the debugger shows only the
            /// matching properties.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ProtoColumn firstColumn;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ProtoColumn secondColumn;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ProtoColumn thirdColumn;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ProtoColumn fourthColumn;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ProtoColumn fifthColumn;

            /// <summary>
            /// Stores the arguments in the order given; nothing here checks for null, so a null
            /// column is kept as it is.
            /// </summary>
            internal TableMetadataColumns(ProtoColumn first, ProtoColumn second, ProtoColumn third, ProtoColumn fourth, ProtoColumn fifth)
            {
                firstColumn = first;
                secondColumn = second;
                thirdColumn = third;
                fourthColumn = fourth;
                fifthColumn = fifth;
            }

            /// <summary>
            /// The Field mapping indices 0 to 4 give F# reflection and %A printing the field order
            /// first to fifth, the same order that AllColumns and Equals use.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            internal ProtoColumn FirstColumn
            {
                get
                {
                    return firstColumn;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            internal ProtoColumn SecondColumn
            {
                get
                {
                    return secondColumn;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            internal ProtoColumn ThirdColumn
            {
                get
                {
                    return thirdColumn;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            internal ProtoColumn FourthColumn
            {
                get
                {
                    return fourthColumn;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            internal ProtoColumn FifthColumn
            {
                get
                {
                    return fifthColumn;
                }
            }

            /// <summary>
            /// Formats the object with F#'s %A structured printer, so the text is built from the
            /// five column values rather than from the type name alone.
            /// </summary>
            public override string ToString()
            {
                PrintfFormat<FSharpFunc<TableMetadataColumns, string>, Unit, string, string, TableMetadataColumns> printfFormat =
                    new PrintfFormat<FSharpFunc<TableMetadataColumns, string>, Unit, string, string, TableMetadataColumns>("%A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TableMetadataColumns, string>>(printfFormat).Invoke(this);
            }

            /// <summary>
            /// Combines the hashes from fifthColumn back to firstColumn; at each step the result is
            /// the constant plus the field's hash plus hash shifted left by 6 plus hash shifted
            /// right by 2.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comparer)
            {
                if (this != null)
                {
                    int hash = 0;
                    // Starting from hash = 0, both shift terms are 0, so after this step hash is
                    // -1640531527 plus the hash of fifthColumn; in C#'s default unchecked context
                    // these sums wrap on overflow instead of throwing.
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, fifthColumn) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, fourthColumn) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, thirdColumn) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, secondColumn) + ((hash << 6) + (hash >> 2)));
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProtoColumn>(comparer, firstColumn) + ((hash << 6) + (hash >> 2)));
                }
                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer, so the parameterless hash agrees with
            /// GetHashCode(comparer) when both get that comparer.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares firstColumn through fifthColumn in order under the given comparer and
            /// returns false at the first field that differs; obj must be a TableMetadataColumns or
            /// the result is false.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comparer)
            {
                if (this != null)
                {
                    TableMetadataColumns other = obj as TableMetadataColumns;
                    if (other != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, firstColumn, other.firstColumn))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, secondColumn, other.secondColumn))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, thirdColumn, other.thirdColumn))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, fourthColumn, other.fourthColumn))
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, fifthColumn, other.fifthColumn);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Returns a new array on each call, in field order first to fifth, so changing the
            /// array does not change the instance's fields.
            /// </summary>
            internal ProtoColumn[] AllColumns()
            {
                return new ProtoColumn[]
                {
                firstColumn,
                secondColumn,
                thirdColumn,
                fourthColumn,
                fifthColumn
                };
            }

            /// <summary>
            /// ER-mode equality of all five fields in order, stopping at the first mismatch; a null
            /// other gives false.
            /// </summary>
            public bool Equals(TableMetadataColumns other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(firstColumn, other.firstColumn))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(secondColumn, other.secondColumn))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(thirdColumn, other.thirdColumn))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(fourthColumn, other.fourthColumn))
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ProtoColumn>(fifthColumn, other.fifthColumn);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(other != null);
            }

            /// <summary>
            /// Sends matching types to the typed Equals; null or any other type gives false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                TableMetadataColumns other = obj as TableMetadataColumns;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// A function object with no state that turns an Error into its message text; AddAction
        /// uses it to map the first validation error.
        /// </summary>
        [Serializable]
        internal sealed class ErrorToMessage : FSharpFunc<Morph.CSContracts.Errors.Error, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ErrorToMessage()
            {
            }

            /// <summary>
            /// A single shared instance is enough because Invoke reads nothing but its argument.
            /// </summary>
            internal static readonly ErrorToMessage Instance = new ErrorToMessage();
            public override string Invoke(Morph.CSContracts.Errors.Error error)
            {
                // The cast requires every Error passed in to be a RuntimeEvent; any other Error
                // subtype throws InvalidCastException here.
                return ((Morph.CSContracts.Errors.RuntimeEvent)error).Message;
            }
        }

        /// <summary>
        /// Fills the action columns for one module. The shared connectors, the column set and the
        /// project are captured once and handed to each level below.
        /// </summary>
        [Serializable]
        internal sealed class AddModuleActions : FSharpFunc<Module, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ActionMetadataColumns columns;
            public Morph.CSContracts.Project project;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddModuleActions(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ActionMetadataColumns columns, Morph.CSContracts.Project project)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
            }

            /// <summary>
            /// Evaluates the module's parameters, walks its groups to add action rows, and then
            /// adds the module name to dwt once for each action found.
            /// </summary>
            public override Unit Invoke(Module module)
            {
                Model model = new Model(module);
                // Parameters are evaluated once per module, and the resulting dictionary is shared
                // by every group, table and action of that module.
                Parameters.EvaluatedParameterInfo[] parameterInfos = Parameters.EvaluateWithInfos(model);
                // Turns each EvaluatedParameterInfo into a (name, optional Cell) pair through
                // bjw.efu and builds a read-only F# dictionary from the pairs, which the connector
                // lookups in AddAction receive.
                IDictionary<string, FSharpOption<Cell>> evaluatedParameters = ExtraTopLevelOperators.CreateDictionary<string, FSharpOption<Cell>>(SeqModule.Map<Parameters.EvaluatedParameterInfo, Tuple<string, FSharpOption<Cell>>>(ProjectMetadata.bjw.efu, parameterInfos));
                // The module's counter starts at 0 and goes through AddGroupActions and
                // AddTableActions to AddAction, which adds 1 for each action in the module.
                FSharpRef<int> actionCount = new FSharpRef<int>(0);
                Morph.CSContracts.GroupCollection groups = module.Groups;
                SeqModule.Iterate<Morph.CSContracts.Group>(new AddGroupActions(this.sharedConnectors, this.columns, this.project, evaluatedParameters, actionCount), groups);
                // With 3 actions, dwt gets module.Name from Add and then RepeatLastValue(2); a
                // module with no actions adds nothing to dwt.
                if (actionCount.contents > 0)
                {
                    this.columns.dwt.Add(module.Name);
                    this.columns.dwt.RepeatLastValue(actionCount.contents - 1);
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Fills the action rows for one group and then adds the group name to dwu in the same way
        /// AddModuleActions fills dwt.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupActions : FSharpFunc<Morph.CSContracts.Group, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ActionMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public IDictionary<string, FSharpOption<Cell>> evaluatedParameters;
            /// <summary>
            /// The module's counter, received from AddModuleActions, is passed on unchanged so that
            /// AddAction can increment it.
            /// </summary>
            public FSharpRef<int> moduleCount;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddGroupActions(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ActionMetadataColumns columns, Morph.CSContracts.Project project, IDictionary<string, FSharpOption<Cell>> evaluatedParameters, FSharpRef<int> moduleCount)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.evaluatedParameters = evaluatedParameters;
                this.moduleCount = moduleCount;
            }

            public override Unit Invoke(Morph.CSContracts.Group group)
            {
                // A new counter for this group only; it is separate from moduleCount, so it counts
                // only this group's actions.
                FSharpRef<int> actionCount = new FSharpRef<int>(0);
                List<Morph.CSContracts.Table> tables = group.Tables;
                SeqModule.Iterate<Morph.CSContracts.Table>(new AddTableActions(this.sharedConnectors, this.columns, this.project, this.evaluatedParameters, this.moduleCount, actionCount), tables);
                // A group with no actions adds nothing to dwu; otherwise the name is added once
                // and RepeatLastValue gets actionCount - 1.
                if (actionCount.contents > 0)
                {
                    this.columns.dwu.Add(group.Name);
                    this.columns.dwu.RepeatLastValue(actionCount.contents - 1);
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Fills the action rows for one table and then adds the table name to dwv, one entry for
        /// each action counted.
        /// </summary>
        [Serializable]
        internal sealed class AddTableActions : FSharpFunc<Morph.CSContracts.Table, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ActionMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public IDictionary<string, FSharpOption<Cell>> evaluatedParameters;
            public FSharpRef<int> moduleCount;
            public FSharpRef<int> groupCount;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddTableActions(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ActionMetadataColumns columns, Morph.CSContracts.Project project, IDictionary<string, FSharpOption<Cell>> evaluatedParameters, FSharpRef<int> moduleCount, FSharpRef<int> groupCount)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.evaluatedParameters = evaluatedParameters;
                this.moduleCount = moduleCount;
                this.groupCount = groupCount;
            }

            public override Unit Invoke(Morph.CSContracts.Table table)
            {
                FSharpRef<int> actionCount = new FSharpRef<int>(0);
                // The Actions and Name members are read through the ModelObject cast, so each
                // Table passed in must be a ModelObject.
                Morph.CSContracts.Actions.ActionCollection actions = ((Morph.CSContracts.ModelObject)table).Actions;
                // IterateIndexed passes each action's zero-based position within this table, so
                // numbering starts again for every table.
                SeqModule.IterateIndexed<Morph.CSContracts.Actions.ActionBase>(new AddAction(this.sharedConnectors, this.columns, this.project, this.evaluatedParameters, this.moduleCount, this.groupCount, actionCount), actions);
                if (actionCount.contents > 0)
                {
                    // Same rule as the levels above: the table name is added once and then
                    // repeated actionCount - 1 times; a table with no actions adds nothing.
                    this.columns.dwv.Add(((Morph.CSContracts.ModelObject)table).Name);
                    this.columns.dwv.RepeatLastValue(actionCount.contents - 1);
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Writes one row for an action, adding exactly one entry to each of the columns from dww
        /// to dxf, and increments the three counters from the levels above.
        /// </summary>
        [Serializable]
        internal sealed class AddAction : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Morph.CSContracts.Actions.ActionBase, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ActionMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public IDictionary<string, FSharpOption<Cell>> evaluatedParameters;
            public FSharpRef<int> moduleCount;
            public FSharpRef<int> groupCount;
            public FSharpRef<int> tableCount;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddAction(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ActionMetadataColumns columns, Morph.CSContracts.Project project, IDictionary<string, FSharpOption<Cell>> evaluatedParameters, FSharpRef<int> moduleCount, FSharpRef<int> groupCount, FSharpRef<int> tableCount)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.evaluatedParameters = evaluatedParameters;
                this.moduleCount = moduleCount;
                this.groupCount = groupCount;
                this.tableCount = tableCount;
            }

            public override Unit Invoke(int index, Morph.CSContracts.Actions.ActionBase action)
            {
                // All three counters go up by 1 for each action, so each level's counter ends
                // equal to the number of actions under that level.
                this.tableCount.contents += 1;
                this.groupCount.contents += 1;
                this.moduleCount.contents += 1;
                // CollectParameterNames runs before RefParameterNames is read two lines below.
                action.CollectParameterNames();
                FSharpOption<string> option; ModelDependencies.ConnectorInfo connectorInfo;
                Morph.CSContracts.Actions.IActionWithDataConnector actionWithDataConnector;
                // Maps each referenced parameter name through bky.ega and joins the results with
                // ", ".
                string parameterNames = Morph.CSContracts.Util.StringUtil.FormatStrings(SeqModule.Map<string, string>(ProjectMetadata.bky.ega, action.RefParameterNames), ", ");
                FSharpFunc<Morph.CSContracts.Errors.Error, string> errorMessage = ErrorToMessage.Instance;
                // ValidateProperties yields an optional array; None becomes an empty array,
                // TryHead keeps only the first error, and ErrorToMessage turns it into text, so
                // later errors are not reported.
                FSharpOption<string> validationError = OptionModule.Map<Morph.CSContracts.Errors.Error, string>(errorMessage, ArrayModule.TryHead<Morph.CSContracts.Errors.Error>(OptionModule.DefaultValue<Morph.CSContracts.Errors.Error[]>(new Morph.CSContracts.Errors.Error[0], action.ValidateProperties())));

                // The zero-based position is stored plus one as a decimal, so a table's first
                // action gets 1.
                this.columns.dww.Add(Convert.ToDecimal(index + 1));
                this.columns.dwx.Add(action.DisplayName);
                this.columns.dwy.Add(action.Description);
                this.columns.dwz.Add(action.Note);
                // dxa reads "Disabled" when IsDisabled is true and "Enabled" otherwise.
                this.columns.dxa.Add(action.IsDisabled ? "Disabled" : "Enabled");

                // The connector columns are filled only if the action implements
                // IActionWithDataConnector and its DataConnectorDefinition is not null; every
                // other case goes to the else branch.
                if (((actionWithDataConnector = (action as Morph.CSContracts.Actions.IActionWithDataConnector)) != null) && 
                    actionWithDataConnector.DataConnectorDefinition != null)
                {
                    // Resolves the connector from the shared connectors, the project's own
                    // connectors and the module's evaluated parameters.
                    connectorInfo = ModelDependencies.dtx(this.sharedConnectors, this.project.DataConnectors, this.evaluatedParameters, actionWithDataConnector.DataConnectorDefinition);  
                    
                    option = connectorInfo.dty;
                    // An F# option None is null at runtime, so a null option means no value and
                    // dxb gets an empty entry from AddNothing.
                    if (option == null)
                    {
                        this.columns.dxb.AddNothing();
                    }
                    else
                    {
                        this.columns.dxb.Add(option.Value);
                    }
                    option = connectorInfo.dtz;
                    if (option == null)
                    {
                        this.columns.dxc.AddNothing();
                    }
                    else
                    {
                        this.columns.dxc.Add(option.Value);
                    }

                    // Here "Enabled" stands for a true dua; this is the opposite test from the
                    // IsDisabled check used for dxa.
                    this.columns.dxd.Add(connectorInfo.dua ? "Enabled" : "Disabled");
                    // The variable option now holds the connector's error text, if there is one,
                    // as returned by dwr for dub.
                    option = ProjectMetadata.dwr(connectorInfo.dub);
                }
                else
                {
                    // No connector means one empty entry in each of the three connector columns,
                    // so this row stays as long as the others.
                    this.columns.dxb.AddNothing();
                    this.columns.dxc.AddNothing();
                    this.columns.dxd.AddNothing();
                    option = null;
                }
                FSharpOption<string> connectorError = option;

                this.columns.dxe.Add(parameterNames);
                // OrElse keeps validationError when it has a value and falls back to
                // connectorError, so a property error comes before a connector error.
                option = OptionModule.OrElse<string>(validationError, connectorError);
                if (option == null)
                {
                    this.columns.dxf.Add("Valid");
                    return null;
                }
                // Only one message is written: the first property error, or else the connector
                // error.
                this.columns.dxf.AddError(option.Value);
                return null;
            }
        }

        /// <summary>
        /// Starts the connector walk for one module. processedConnectors is the same set for every
        /// module, so anything added to it while one module is walked is still there for the next.
        /// </summary>
        [Serializable]
        internal sealed class AddModuleConnectors : FSharpFunc<Module, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ConnectorMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public HashSet<ModelDependencies.ConnectorInfo> processedConnectors;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddModuleConnectors(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ConnectorMetadataColumns columns, Morph.CSContracts.Project project, HashSet<ModelDependencies.ConnectorInfo> processedConnectors)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.processedConnectors = processedConnectors;
            }

            public override Unit Invoke(Module module)
            {
                // The parameter dictionary is wrapped in a Lazy built from bkw(module); its value
                // is computed on first access and then reused by every group and table of this
                // module.
                Lazy<IDictionary<string, FSharpOption<Cell>>> lazy = LazyExtensions.Create<IDictionary<string, FSharpOption<Cell>>>(new bkw(module));
                Morph.CSContracts.GroupCollection groups = module.Groups;
                Morph.CSContracts.DataConnectors.DataConnectorCollection connectors = this.sharedConnectors;
                ConnectorMetadataColumns connectorColumns = this.columns;
                Morph.CSContracts.Project currentProject = this.project;
                // Passes the same set and the same Lazy to each group, so one module's groups all
                // share one parameter dictionary.
                SeqModule.Iterate<Morph.CSContracts.Group>(new AddGroupConnectors(connectors, connectorColumns, currentProject, this.processedConnectors, lazy), groups);
                return null;
            }
        }

        /// <summary>
        /// Passes the connector walk on from a group to each of its tables, carrying the shared set
        /// and the module's Lazy unchanged.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupConnectors : FSharpFunc<Morph.CSContracts.Group, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ConnectorMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public HashSet<ModelDependencies.ConnectorInfo> processedConnectors;
            public Lazy<IDictionary<string, FSharpOption<Cell>>> parameters;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddGroupConnectors(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ConnectorMetadataColumns columns, Morph.CSContracts.Project project, HashSet<ModelDependencies.ConnectorInfo> processedConnectors, Lazy<IDictionary<string, FSharpOption<Cell>>> parameters)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.processedConnectors = processedConnectors;
                this.parameters = parameters;
            }

            public override Unit Invoke(Morph.CSContracts.Group group)
            {
                List<Morph.CSContracts.Table> tables = group.Tables;
                SeqModule.Iterate<Morph.CSContracts.Table>(new AddTableConnectors(this.sharedConnectors, this.columns, this.project, this.processedConnectors, this.parameters), tables);
                return null;
            }
        }

        /// <summary>
        /// Passes the connector walk on from a table to each of its actions through bjk.
        /// </summary>
        [Serializable]
        internal sealed class AddTableConnectors : FSharpFunc<Morph.CSContracts.Table, Unit>
        {
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ConnectorMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public HashSet<ModelDependencies.ConnectorInfo> processedConnectors;
            public Lazy<IDictionary<string, FSharpOption<Cell>>> parameters;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddTableConnectors(Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors, ConnectorMetadataColumns columns, Morph.CSContracts.Project project, HashSet<ModelDependencies.ConnectorInfo> processedConnectors, Lazy<IDictionary<string, FSharpOption<Cell>>> parameters)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.processedConnectors = processedConnectors;
                this.parameters = parameters;
            }

            public override Unit Invoke(Morph.CSContracts.Table table)
            {
                // As in AddTableActions, Actions is read through the ModelObject cast.
                Morph.CSContracts.Actions.ActionCollection actions = ((Morph.CSContracts.ModelObject)table).Actions;
                Morph.CSContracts.DataConnectors.DataConnectorCollection connectors = this.sharedConnectors;
                ConnectorMetadataColumns connectorColumns = this.columns;
                Morph.CSContracts.Project currentProject = this.project;
                // Each table gets a new bjk, but it holds the same set, column set and Lazy as
                // every other table in the module.
                SeqModule.Iterate<Morph.CSContracts.Actions.ActionBase>(new bjk(connectors, connectorColumns, currentProject, this.processedConnectors, this.parameters), actions);
                return null;
            }
        }

        [Serializable]
        internal sealed partial class bjk : FSharpFunc<Morph.CSContracts.Actions.ActionBase, Unit>
        {
            /// <summary>
            /// These fields hold the references AddTableConnectors passes in, so
            /// processedConnectors and the Lazy parameter dictionary are shared objects, not
            /// copies.
            /// </summary>
            public Morph.CSContracts.DataConnectors.DataConnectorCollection sharedConnectors;
            public ConnectorMetadataColumns columns;
            public Morph.CSContracts.Project project;
            public HashSet<ModelDependencies.ConnectorInfo> processedConnectors;
            public Lazy<IDictionary<string, FSharpOption<Cell>>> parameters;
        }
    }
}
