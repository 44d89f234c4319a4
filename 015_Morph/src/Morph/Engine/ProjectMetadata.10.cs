/*
 * Closure objects that walk a project's modules, groups, tables, parameters and actions and append
 * their metadata as rows into shared column sets. Each is an FSharpFunc whose Invoke is handed to
 * SeqModule.Iterate or called once per project, and each captures the column objects, the shared
 * connector collection and the dependency columns by reference, so every call appends to the same
 * columns. The module walkers build a Lazy<Model> whose parameters are evaluated on first use, and
 * pass it down to the group and table walkers. Those walkers gather dependency infos through dwr,
 * which returns a row count. After the children run, a parent fills its own name column if that
 * column has fallen behind the child column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.Engine {
    internal static partial class ProjectMetadata
    {
        internal sealed partial class bjk : FSharpFunc<ActionBase, Unit> {
            /// <summary>
            /// Stores the values shared by every action this instance visits; the
            /// processedConnectors set is the same object on every call, so whatever dwr puts into
            /// it carries over from one action to the next.
            /// </summary>
            [DebuggerNonUserCode]
            internal bjk(DataConnectorCollection sharedConnectors, ProjectMetadata.ConnectorMetadataColumns columns, Project project, HashSet<ModelDependencies.ConnectorInfo> processedConnectors, Lazy<IDictionary<string, FSharpOption<Cell>>> parameters) {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
                this.project = project;
                this.processedConnectors = processedConnectors;
                this.parameters = parameters;
            }

            /// <summary>
            /// Handles one action: only actions with a data connector reach dwr, and every path
            /// returns null, the Unit value.
            /// </summary>
            public override Unit Invoke(ActionBase action) {
                // The as cast gives null for actions that do not implement
                // IActionWithDataConnector, and those actions are skipped.
                IActionWithDataConnector actionWithDataConnector = action as IActionWithDataConnector;
                if (actionWithDataConnector != null) {
                    DataConnectorDefinition dataConnectorDefinition = actionWithDataConnector.DataConnectorDefinition;
                    // ReferenceEquals tests for a null reference directly, so any equality
                    // operator defined on DataConnectorDefinition plays no part in the check.
                    if (!object.ReferenceEquals(dataConnectorDefinition, null)) {
                        ProjectMetadata.dwr(this.sharedConnectors, this.columns, this.project, this.processedConnectors, this.parameters, actionWithDataConnector, (Unit)null);
                        return null;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Module walker for group metadata: it visits each group of a module with bjm and then
        /// writes the module name next to the rows those groups added.
        /// </summary>
        [Serializable]
        internal sealed class bjl : FSharpFunc<Module, Unit> {
            public DataConnectorCollection sharedConnectors;

            public ProjectMetadata.DependencyColumns dependencyColumns;

            public ProjectMetadata.GroupMetadataColumns columns;

            public ProtoColumn[] metadataColumns;

            [DebuggerNonUserCode]
            internal bjl(DataConnectorCollection sharedConnectors, ProjectMetadata.DependencyColumns dependencyColumns, ProjectMetadata.GroupMetadataColumns columns, ProtoColumn[] metadataColumns) {
                this.sharedConnectors = sharedConnectors;
                this.dependencyColumns = dependencyColumns;
                this.columns = columns;
                this.metadataColumns = metadataColumns;
            }

            public override Unit Invoke(Module module) {
                // The Model is built and its parameters evaluated only when a dependency function
                // first reads Value, and at most once; every group of this module then shares that
                // one instance.
                Lazy<Model> evaluatedModel = LazyExtensions.Create<Model>(new ProjectMetadata.bjv(module));
                GroupCollection groups = module.Groups;
                // Each bjm call appends one group name to ebb, so after this loop ebb has grown by
                // at least one entry per group.
                SeqModule.Iterate<Group>(new ProjectMetadata.bjm(this.sharedConnectors, this.dependencyColumns, this.columns, this.metadataColumns, module, evaluatedModel), groups);
                // eba trails ebb only when this module's groups added rows; for example, with eba
                // at 5 and ebb at 8 the module name is added at row 5 and dws is given 8 and the
                // eba column. A module with no groups leaves both lengths equal and adds nothing.
                if (this.columns.eba.Length < this.columns.ebb.Length) {
                    this.columns.eba.Add(module.Name);
                    ProjectMetadata.dws(this.columns.ebb.Length, new ProtoColumn[]
                    {
                        this.columns.eba
                    });
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Group walker: writes a group's name and note, then its dependency rows, starting at the
        /// row where the group name was placed.
        /// </summary>
        [Serializable]
        internal sealed class bjm : FSharpFunc<Group, Unit> {
            public DataConnectorCollection sharedConnectors;

            public ProjectMetadata.DependencyColumns dependencyColumns;

            public ProjectMetadata.GroupMetadataColumns columns;

            public ProtoColumn[] metadataColumns;

            public Module m;

            public Lazy<Model> evaluatedModel;

            [DebuggerNonUserCode]
            internal bjm(DataConnectorCollection sharedConnectors, ProjectMetadata.DependencyColumns dependencyColumns, ProjectMetadata.GroupMetadataColumns columns, ProtoColumn[] metadataColumns, Module m, Lazy<Model> evaluatedModel) {
                this.sharedConnectors = sharedConnectors;
                this.dependencyColumns = dependencyColumns;
                this.columns = columns;
                this.metadataColumns = metadataColumns;
                this.m = m;
                this.evaluatedModel = evaluatedModel;
            }

            public override Unit Invoke(Group group) {
                // Read before the Add, so startRow is the index of this group's first row.
                int startRow = this.columns.ebb.Length;
                this.columns.ebb.Add(group.Name);
                this.columns.ebc.Add(group.Note);
                // The inner dwr collects the dependency infos for this group from the lazily
                // evaluated model; the outer dwr writes them from startRow on and returns the row
                // count after writing.
                int rowCount = ProjectMetadata.dwr(startRow, this.dependencyColumns, ProjectMetadata.dwr(this.sharedConnectors, this.dependencyColumns, this.evaluatedModel, this.m, group));
                // Only when the dependencies took more rows than the name column now has does the
                // rest of the metadata need the longer length; a group with at most one dependency
                // row skips this.
                if (rowCount > this.columns.ebb.Length) {
                    // Every metadata column except the first is passed on; with four metadata
                    // columns restLength is 3 and restColumns holds columns 1, 2 and 3. An empty
                    // metadataColumns array gives -1, clamped to 0, so an empty array is passed.
                    int restLength = this.metadataColumns.Length - 1;
                    if (restLength < 0) {
                        restLength = 0;
                    }
                    ProtoColumn[] restColumns = new ProtoColumn[restLength];
                    for (int i = 0; i < restLength; i++) {
                        restColumns[i] = this.metadataColumns[1 + i];
                    }
                    // Hands dws the row count reached by the dependency rows, together with the
                    // columns after the first.
                    ProjectMetadata.dws(rowCount, restColumns);
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Module walker for module metadata: one name and note per module, followed by that
        /// module's dependency rows.
        /// </summary>
        [Serializable]
        internal sealed class bjn : FSharpFunc<Module, Unit> {
            public DataConnectorCollection sharedConnectors;

            public ProjectMetadata.DependencyColumns dependencyColumns;

            public ProjectMetadata.ModuleMetadataColumns columns;

            public ProtoColumn[] metadataProtoColumns;

            [DebuggerNonUserCode]
            internal bjn(DataConnectorCollection sharedConnectors, ProjectMetadata.DependencyColumns dependencyColumns, ProjectMetadata.ModuleMetadataColumns columns, ProtoColumn[] metadataProtoColumns) {
                this.sharedConnectors = sharedConnectors;
                this.dependencyColumns = dependencyColumns;
                this.columns = columns;
                this.metadataProtoColumns = metadataProtoColumns;
            }

            public override Unit Invoke(Module module) {
                // Taken before the Add, so it is the row index of this module's name.
                int startRow = this.columns.ecq.Length;
                this.columns.ecq.Add(module.Name);
                this.columns.ecr.Add(module.Note);
                // Parameters are evaluated only if dwr reads the model, and at most once.
                Lazy<Model> evaluatedModel = LazyExtensions.Create<Model>(new ProjectMetadata.bjt(module));
                // Collects the module's dependency infos from the shared connectors and the lazy
                // model.
                ProjectMetadata.DependencyInfo[] dependencies = ProjectMetadata.dwr(this.sharedConnectors, this.dependencyColumns, evaluatedModel, module);
                int rowCount = ProjectMetadata.dwr(startRow, this.dependencyColumns, dependencies);
                // For example, if startRow is 4 and dwr returns 7 while ecq holds 5 entries, dws
                // is called with 7 and all the metadata columns; a module whose dependencies fit
                // in its own row skips this.
                if (rowCount > this.columns.ecq.Length) {
                    ProjectMetadata.dws(rowCount, this.metadataProtoColumns);
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Module walker for parameter metadata: one row per parameter the per-parameter dwr
        /// records, with the module name written next to those rows.
        /// </summary>
        [Serializable]
        internal sealed class bjo : FSharpFunc<Module, Unit> {
            public ProjectMetadata.ParameterMetadataColumns columns;

            [DebuggerNonUserCode]
            internal bjo(ProjectMetadata.ParameterMetadataColumns columns) {
                this.columns = columns;
            }

            public override Unit Invoke(Module module) {
                // The model is built eagerly here because parameters are evaluated with infos
                // right away.
                Model model = new Model(module);
                // A mutable counter shared with every per-parameter dwr call, so the calls can
                // count the rows they add; it starts at 0.
                FSharpRef<int> addedRows = new FSharpRef<int>(0);
                Parameters.EvaluatedParameterInfo[] infos = Parameters.EvaluateWithInfos(model);
                // foundInfo is the first info that bkv.efy matches, or None if none does, and the
                // same value goes to every per-parameter call.
                FSharpOption<Parameters.EvaluatedParameterInfo> foundInfo = ArrayModule.TryFind<Parameters.EvaluatedParameterInfo>(ProjectMetadata.bkv.efy, infos);
                // A null infos array throws ArgumentNullException with the name array.
                if (infos == null) {
                    throw new ArgumentNullException("array");
                }
                for (int i = 0; i < infos.Length; i++) {
                    // Each parameter info is handled in array order with the same columns, model,
                    // foundInfo and counter.
                    ProjectMetadata.dwr(this.columns, model, foundInfo, addedRows, infos[i]);
                }
                // The module name fills the ecu column once per added row: for 3 added rows it is
                // added once and RepeatLastValue gets 2. With 0 rows, nothing is written, so a
                // module without recorded parameters leaves ecu unchanged.
                if (addedRows.contents > 0) {
                    this.columns.ecu.Add(module.Name);
                    this.columns.ecu.RepeatLastValue(addedRows.contents - 1);
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Predicate that is true for every name other than paramName; string.Equals is ordinal
        /// here, and two null strings count as equal, so null is rejected when paramName is null.
        /// </summary>
        [Serializable]
        internal sealed class bjp : FSharpFunc<string, bool> {
            public string paramName;

            [DebuggerNonUserCode]
            internal bjp(string paramName) {
                this.paramName = paramName;
            }

            public override bool Invoke(string name) {
                return !string.Equals(name, this.paramName);
            }
        }
        /// <summary>
        /// Module walker for table metadata: it visits every group, and through it every table,
        /// then writes the module name next to the rows they added.
        /// </summary>
        [Serializable]
        internal sealed class bjq : FSharpFunc<Module, Unit> {
            public DataConnectorCollection sharedConnectors;

            public ProjectMetadata.DependencyColumns dependencyColumns;

            public ProjectMetadata.TableMetadataColumns columns;

            public ProtoColumn[] metadataColumns;

            [DebuggerNonUserCode]
            internal bjq(DataConnectorCollection sharedConnectors, ProjectMetadata.DependencyColumns dependencyColumns, ProjectMetadata.TableMetadataColumns columns, ProtoColumn[] metadataColumns) {
                this.sharedConnectors = sharedConnectors;
                this.dependencyColumns = dependencyColumns;
                this.columns = columns;
                this.metadataColumns = metadataColumns;
            }

            public override Unit Invoke(Module module) {
                // One lazily evaluated model per module, shared by all its groups and tables.
                Lazy<Model> evaluatedModel = LazyExtensions.Create<Model>(new ProjectMetadata.bju(module));
                GroupCollection groups = module.Groups;
                SeqModule.Iterate<Group>(new ProjectMetadata.bjr(this.sharedConnectors, this.dependencyColumns, this.columns, this.metadataColumns, module, evaluatedModel), groups);
                // efl receives one entry per table, so efj trails it only when this module's
                // tables added rows; the name goes in once and dws is given efl's length and the
                // efj column.
                if (this.columns.efj.Length < this.columns.efl.Length) {
                    this.columns.efj.Add(module.Name);
                    ProjectMetadata.dws(this.columns.efl.Length, new ProtoColumn[]
                    {
                        this.columns.efj
                    });
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Group level of the table walk: visits each table of a group, then writes the group name
        /// next to the rows those tables added.
        /// </summary>
        [Serializable]
        internal sealed class bjr : FSharpFunc<Group, Unit> {
            public DataConnectorCollection sharedConnectors;

            public ProjectMetadata.DependencyColumns dependencyColumns;

            public ProjectMetadata.TableMetadataColumns columns;

            public ProtoColumn[] metadataColumns;

            public Module m;

            public Lazy<Model> evaluatedModel;

            [DebuggerNonUserCode]
            internal bjr(DataConnectorCollection sharedConnectors, ProjectMetadata.DependencyColumns dependencyColumns, ProjectMetadata.TableMetadataColumns columns, ProtoColumn[] metadataColumns, Module m, Lazy<Model> evaluatedModel) {
                this.sharedConnectors = sharedConnectors;
                this.dependencyColumns = dependencyColumns;
                this.columns = columns;
                this.metadataColumns = metadataColumns;
                this.m = m;
                this.evaluatedModel = evaluatedModel;
            }

            public override Unit Invoke(Group group) {
                List<Table> tables = group.Tables;
                // Each bjs call appends at least one entry to efl for its table.
                SeqModule.Iterate<Table>(new ProjectMetadata.bjs(this.sharedConnectors, this.dependencyColumns, this.columns, this.metadataColumns, this.m, this.evaluatedModel), tables);
                // efk lags behind efl only when this group had tables; for example, efk at 3 and
                // efl at 6 adds the group name at row 3 and passes 6 and efk to dws. A group
                // without tables adds nothing.
                if (this.columns.efk.Length < this.columns.efl.Length) {
                    this.columns.efk.Add(group.Name);
                    ProjectMetadata.dws(this.columns.efl.Length, new ProtoColumn[]
                    {
                        this.columns.efk
                    });
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Table walker: writes name, note and a result marker for one table, then that table's
        /// dependency rows.
        /// </summary>
        [Serializable]
        internal sealed class bjs : FSharpFunc<Table, Unit>
        {
            public DataConnectorCollection sharedConnectors;

            public ProjectMetadata.DependencyColumns dependencyColumns;

            public ProjectMetadata.TableMetadataColumns columns;

            public ProtoColumn[] metadataColumns;

            public Module m;

            public Lazy<Model> evaluatedModel;

            [DebuggerNonUserCode]
            internal bjs(DataConnectorCollection sharedConnectors, ProjectMetadata.DependencyColumns dependencyColumns, ProjectMetadata.TableMetadataColumns columns, ProtoColumn[] metadataColumns, Module m, Lazy<Model> evaluatedModel)
            {
                this.sharedConnectors = sharedConnectors;
                this.dependencyColumns = dependencyColumns;
                this.columns = columns;
                this.metadataColumns = metadataColumns;
                this.m = m;
                this.evaluatedModel = evaluatedModel;
            }

            public override Unit Invoke(Table table)
            {
                // Index of this table's first row, read before the Add.
                int startRow = this.columns.efl.Length;
                this.columns.efl.Add(table.Name);
                this.columns.efm.Add(table.Note);
                // The result marker is written only when the module's ResultTableName equals the
                // table name (ordinal, case sensitive); otherwise AddNothing keeps efn the same
                // length as efl and efm.
                if (string.Equals(this.m.ResultTableName, table.Name))
                {
                    this.columns.efn.Add("$ResultTable");
                } else
                {
                    this.columns.efn.AddNothing();
                }

                // The inner dwr gathers this table's dependency infos, and the outer one writes
                // them from startRow and returns the row count reached.
                int rowCount = ProjectMetadata.dwr(startRow, this.dependencyColumns, ProjectMetadata.dwr(this.sharedConnectors, this.dependencyColumns, this.evaluatedModel, this.m, table));
                if (rowCount > this.columns.efl.Length) {
                    // The first two metadata columns are left out; with five columns restLength is
                    // 3 and protoColumns holds columns 2, 3 and 4. Fewer than two columns clamps
                    // to 0 and passes an empty array.
                    int restLength = this.metadataColumns.Length - 2;
                    if (restLength < 0) {
                        restLength = 0;
                    }
                    ProtoColumn[] protoColumns = new ProtoColumn[restLength];
                    for (int i = 0; i < restLength; i++) {
                        protoColumns[i] = this.metadataColumns[2 + i];
                    }
                    ProjectMetadata.dws(rowCount, protoColumns);
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Factory for the module walker's lazy model: builds a Model from the captured module and
        /// evaluates its parameters before returning it.
        /// </summary>
        [Serializable]
        internal sealed class bjt : FSharpFunc<Unit, Model> {
            public Module m;

            [DebuggerNonUserCode]
            internal bjt(Module m) {
                this.m = m;
            }

            public override Model @Invoke(Unit unit) {
                Model model = new Model(this.m);
                Parameters.Evaluate(model);
                return model;
            }
        }
        /// <summary>
        /// Same factory as bjt, used by the table walker's lazy model.
        /// </summary>
        [Serializable]
        internal sealed class bju : FSharpFunc<Unit, Model> {
            public Module m;

            [DebuggerNonUserCode]
            internal bju(Module m) {
                this.m = m;
            }

            public override Model @Invoke(Unit unit) {
                Model model = new Model(this.m);
                Parameters.Evaluate(model);
                return model;
            }
        }
        /// <summary>
        /// Same factory as bjt, used by the group walker's lazy model.
        /// </summary>
        [Serializable]
        internal sealed class bjv : FSharpFunc<Unit, Model> {
            public Module m;

            [DebuggerNonUserCode]
            internal bjv(Module m) {
                this.m = m;
            }

            public override Model @Invoke(Unit unit) {
                Model model = new Model(this.m);
                Parameters.Evaluate(model);
                return model;
            }
        }
        /// <summary>
        /// Maps an evaluated parameter info to a pair of its name and its result option.
        /// </summary>
        [Serializable]
        internal sealed class bjw : FSharpFunc<Parameters.EvaluatedParameterInfo, Tuple<string, FSharpOption<Cell>>> {
            /// <summary>
            /// Single shared instance; the function holds no state, so one object serves every
            /// caller.
            /// </summary>
            internal static readonly ProjectMetadata.bjw efu = new ProjectMetadata.bjw();

            [DebuggerNonUserCode]
            internal bjw() {
            }

            public override Tuple<string, FSharpOption<Cell>> Invoke(Parameters.EvaluatedParameterInfo info) {
                return new Tuple<string, FSharpOption<Cell>>(info.dvq.Name, info.dvq.Result);
            }
        }
        /// <summary>
        /// Dependency function for calls: builds a DependencyInfo for each call dependency of the
        /// captured group.
        /// </summary>
        [Serializable]
        internal sealed class bjx : FSharpFunc<ProjectMetadata.CallDependencyColumns, ProjectMetadata.DependencyInfo[]> {
            public Lazy<Model> evaluatedModel;

            public Group g;

            [DebuggerNonUserCode]
            internal bjx(Lazy<Model> evaluatedModel, Group g) {
                this.evaluatedModel = evaluatedModel;
                this.g = g;
            }

            public override ProjectMetadata.DependencyInfo[] Invoke(ProjectMetadata.CallDependencyColumns columns) {
                // Reading Value here evaluates the model's parameters on the first read if no
                // other dependency function has done so yet.
                Morph.CSContracts.ModelDependencies.CallDependency[] callsForGroup = ModelDependencies.GetCallsForGroup(this.evaluatedModel.Value, this.g);
                // A null result throws ArgumentNullException with the name array; an empty one
                // gives an empty DependencyInfo array.
                if (callsForGroup == null) {
                    throw new ArgumentNullException("array");
                }
                // Built one to one and in the same order as the calls, so the output length equals
                // the number of call dependencies.
                ProjectMetadata.DependencyInfo[] array = new ProjectMetadata.DependencyInfo[callsForGroup.Length];
                for (int i = 0; i < array.Length; i++) {
                    array[i] = ProjectMetadata.DependencyInfo.dzi(callsForGroup[i]);
                }

                return array;
            }
        }
        /// <summary>
        /// Dependency function for data connectors: looks up the group's connectors through the
        /// shared connector collection and the lazy model.
        /// </summary>
        [Serializable]
        internal sealed class bjy : FSharpFunc<ProjectMetadata.ConnectorDependencyColumns, ProjectMetadata.DependencyInfo[]> {
            public DataConnectorCollection sharedConnectors;

            public Lazy<Model> evaluatedModel;

            public Group g;

            [DebuggerNonUserCode]
            internal bjy(DataConnectorCollection sharedConnectors, Lazy<Model> evaluatedModel, Group g) {
                this.sharedConnectors = sharedConnectors;
                this.evaluatedModel = evaluatedModel;
                this.g = g;
            }

            public override ProjectMetadata.DependencyInfo[] Invoke(ProjectMetadata.ConnectorDependencyColumns columns) {
                Morph.CSContracts.ModelDependencies.ConnectorDependency[] connectorsForGroup = ModelDependencies.GetConnectorsForGroup(this.sharedConnectors, this.evaluatedModel.Value, this.g);
                if (connectorsForGroup == null) {
                    throw new ArgumentNullException("array");
                }
                ProjectMetadata.DependencyInfo[] array = new ProjectMetadata.DependencyInfo[connectorsForGroup.Length];
                for (int i = 0; i < array.Length; i++) {
                    array[i] = ProjectMetadata.DependencyInfo.dzi(connectorsForGroup[i]);
                }

                return array;
            }
        }
        /// <summary>
        /// Dependency function for file and folder paths used by the captured group.
        /// </summary>
        [Serializable]
        internal sealed class bjz : FSharpFunc<ProjectMetadata.FileFoldersDependencyColumns, ProjectMetadata.DependencyInfo[]> {
            public Lazy<Model> evaluatedModel;

            public Group g;

            [DebuggerNonUserCode]
            internal bjz(Lazy<Model> evaluatedModel, Group g) {
                this.evaluatedModel = evaluatedModel;
                this.g = g;
            }

            public override ProjectMetadata.DependencyInfo[] Invoke(ProjectMetadata.FileFoldersDependencyColumns columns) {
                Morph.CSContracts.ModelDependencies.PathDependency[] pathsForGroup = ModelDependencies.GetPathsForGroup(this.evaluatedModel.Value, this.g);
                if (pathsForGroup == null) {
                    throw new ArgumentNullException("array");
                }
                ProjectMetadata.DependencyInfo[] array = new ProjectMetadata.DependencyInfo[pathsForGroup.Length];
                for (int i = 0; i < array.Length; i++) {
                    array[i] = ProjectMetadata.DependencyInfo.dzi(pathsForGroup[i]);
                }

                return array;
            }
        }
        /// <summary>
        /// Dependency function for external programs the captured group uses.
        /// </summary>
        [Serializable]
        internal sealed class bka : FSharpFunc<ProjectMetadata.ProgramDependencyColumns, ProjectMetadata.DependencyInfo[]> {
            public Lazy<Model> evaluatedModel;

            public Group g;

            [DebuggerNonUserCode]
            internal bka(Lazy<Model> evaluatedModel, Group g) {
                this.evaluatedModel = evaluatedModel;
                this.g = g;
            }

            public override ProjectMetadata.DependencyInfo[] Invoke(ProjectMetadata.ProgramDependencyColumns columns) {
                Morph.CSContracts.ModelDependencies.ProgramDependency[] externalProgramsForGroup = ModelDependencies.GetExternalProgramsForGroup(this.evaluatedModel.Value, this.g);
                if (externalProgramsForGroup == null) {
                    throw new ArgumentNullException("array");
                }
                ProjectMetadata.DependencyInfo[] array = new ProjectMetadata.DependencyInfo[externalProgramsForGroup.Length];
                for (int i = 0; i < array.Length; i++) {
                    array[i] = ProjectMetadata.DependencyInfo.dzi(externalProgramsForGroup[i]);
                }

                return array;
            }
        }
        /// <summary>
        /// Dependency function for group links in both directions, built from the module and the
        /// group without reading the lazy model.
        /// </summary>
        [Serializable]
        internal sealed class bkb : FSharpFunc<ProjectMetadata.GroupDependencyColumns, ProjectMetadata.DependencyInfo[]> {
            public Module m;

            public Group g;

            [DebuggerNonUserCode]
            internal bkb(Module m, Group g) {
                this.m = m;
                this.g = g;
            }

            public override ProjectMetadata.DependencyInfo[] Invoke(ProjectMetadata.GroupDependencyColumns columns) {
                Morph.CSContracts.ModelDependencies.GroupDependency[] dependentGroups = ModelDependencies.GetDependentGroups(this.m, this.g);
                if (dependentGroups == null) {
                    throw new ArgumentNullException("array");
                }
                ProjectMetadata.DependencyInfo[] array = new ProjectMetadata.DependencyInfo[dependentGroups.Length];
                for (int i = 0; i < array.Length; i++) {
                    // Groups from GetDependentGroups are converted with the flag true.
                    array[i] = ProjectMetadata.DependencyInfo.dzi(dependentGroups[i], true);
                }
                ProjectMetadata.DependencyInfo[] array2 = array;
                // The same variable is reused for the second query, GetDependentOnGroups, which
                // takes only the group.
                dependentGroups = ModelDependencies.GetDependentOnGroups(this.g);
                if (dependentGroups == null) {
                    throw new ArgumentNullException("array");
                }
                array = new ProjectMetadata.DependencyInfo[dependentGroups.Length];
                for (int i = 0; i < array.Length; i++) {
                    // Groups from the second query are converted with the flag false.
                    array[i] = ProjectMetadata.DependencyInfo.dzi(dependentGroups[i], false);
                }

                // Append puts the false-flag entries first; with 2 entries from the first query
                // and 3 from the second, the result holds 5, the 3 from the second query in
                // positions 0 to 2.
                return ArrayModule.Append<ProjectMetadata.DependencyInfo>(array, array2);
            }
        }
        /// <summary>
        /// Identity function over an optional DependencyInfo array, returning its input unchanged;
        /// efv is its single shared instance.
        /// </summary>
        [Serializable]
        internal sealed class bkc : FSharpFunc<FSharpOption<ProjectMetadata.DependencyInfo[]>, FSharpOption<ProjectMetadata.DependencyInfo[]>> {
            internal static readonly ProjectMetadata.bkc efv = new ProjectMetadata.bkc();

            [DebuggerNonUserCode]
            internal bkc() {
            }

            public override FSharpOption<ProjectMetadata.DependencyInfo[]> Invoke(FSharpOption<ProjectMetadata.DependencyInfo[]> value) {
                return value;
            }
        }
        /// <summary>
        /// Project-level entry point for project metadata: forwards the captured columns and the
        /// project to dwr.
        /// </summary>
        [Serializable]
        internal sealed class bkd : FSharpFunc<Project, Unit> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ProjectMetadata.ProjectMetadataColumns columns;

            [DebuggerNonUserCode]
            internal bkd(ProjectMetadata.ProjectMetadataColumns columns) {
                this.columns = columns;
            }

            public override Unit Invoke(Project project) {
                ProjectMetadata.dwr(this.columns, project);
                return null;
            }
        }
        /// <summary>
        /// Project-level entry point for module metadata, passing the shared connectors, the
        /// dependency columns and the module columns to dwr together with the project.
        /// </summary>
        [Serializable]
        internal sealed class bke : FSharpFunc<Project, Unit>
        {
            public ProjectMetadata.DependencyColumns dependencyColumns;

            public DataConnectorCollection sharedConnectors;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ProjectMetadata.ModuleMetadataColumns columns;

            [DebuggerNonUserCode]
            internal bke(ProjectMetadata.DependencyColumns dependencyColumns, DataConnectorCollection sharedConnectors, ProjectMetadata.ModuleMetadataColumns columns)
            {
                this.dependencyColumns = dependencyColumns;
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
            }

            public override Unit Invoke(Project project) {
                ProjectMetadata.dwr(this.sharedConnectors, this.dependencyColumns, this.columns, project);
                return null;
            }
        }
        /// <summary>
        /// Project-level entry point for parameter metadata: forwards the parameter columns and the
        /// project to dwr.
        /// </summary>
        [Serializable]
        internal sealed class bkf : FSharpFunc<Project, Unit> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ProjectMetadata.ParameterMetadataColumns columns;

            [DebuggerNonUserCode]
            internal bkf(ProjectMetadata.ParameterMetadataColumns columns) {
                this.columns = columns;
            }

            public override Unit Invoke(Project project) {
                ProjectMetadata.dwr(this.columns, project);
                return null;
            }
        }
        /// <summary>
        /// Project-level entry point for connector metadata: forwards the shared connectors, the
        /// connector columns and the project to dwr.
        /// </summary>
        [Serializable]
        internal sealed class bkg : FSharpFunc<Project, Unit>
        {
            public DataConnectorCollection sharedConnectors;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ProjectMetadata.ConnectorMetadataColumns columns;

            [DebuggerNonUserCode]
            internal bkg(DataConnectorCollection sharedConnectors, ProjectMetadata.ConnectorMetadataColumns columns)
            {
                this.sharedConnectors = sharedConnectors;
                this.columns = columns;
            }

            public override Unit Invoke(Project project) {
                ProjectMetadata.dwr(this.sharedConnectors, this.columns, project);
                return null;
            }
        }
        [Serializable]
        internal sealed partial class bkh : FSharpFunc<Project, Unit> {
            /// <summary>
            /// State captured for group metadata at project level: the dependency columns, the
            /// shared connectors and the group columns.
            /// </summary>
            public ProjectMetadata.DependencyColumns dependencyColumns;

            public DataConnectorCollection sharedConnectors;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ProjectMetadata.GroupMetadataColumns columns;
        }
    }
}
