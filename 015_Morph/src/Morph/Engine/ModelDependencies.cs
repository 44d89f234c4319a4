/*
 * Works out, for tables, groups and modules of a model, which callable units, tables, groups,
 * external programs and paths their actions use, and which other tables or groups read from a
 * given one. Each Build method runs one pipeline over an action array. A small function object
 * picks or expands the relevant actions; some of these also drop actions whose ValidateProperties
 * returns non-null. F# ArrayModule.GroupBy then buckets the results by a key from a Describe
 * method or selector, and each bucket becomes one dependency record listing its actions with an
 * ActionDependencyKind. The nested FSharpFunc classes are those function objects: stateless ones
 * share a static Instance, and the others carry the table, group, parameters or group-name filter
 * they compare against. The public Get methods only gather actions from a table, group or module
 * and pass them on, with the model's parameters where needed.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Morph.Engine
{
    public static partial class ModelDependencies
    {
        /// <summary>
        /// Choose function for BuildCallDependencies. It keeps an action only when the action
        /// implements IProgramUnitCaller and its ValidateProperties returns null, so a caller that
        /// fails validation never produces a call dependency.
        /// </summary>
        [Serializable]
        internal sealed class ProgramUnitCallerFilter : FSharpFunc<ActionBase, FSharpOption<IProgramUnitCaller>>
        {
            /// <summary>
            /// Holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly ProgramUnitCallerFilter Instance = new ProgramUnitCallerFilter();

            [DebuggerNonUserCode]
            internal ProgramUnitCallerFilter()
            {
            }

            public override FSharpOption<IProgramUnitCaller> Invoke(ActionBase action)
            {
                IProgramUnitCaller caller = action as IProgramUnitCaller;
                // Validation runs only for callers; other action types fall through to None
                // without being validated.
                if (caller != null && action.ValidateProperties() == null)
                {
                    return FSharpOption<IProgramUnitCaller>.Some(caller);
                }

                // A null FSharpOption is F#'s None, which makes ArrayModule.Choose drop the
                // action.
                return null;
            }
        }

        /// <summary>
        /// Grouping key for BuildProgramDependencies: the path type plus the raw, unresolved path
        /// value. Two actions with the same text under different path types therefore land in
        /// separate groups.
        /// </summary>
        [Serializable]
        internal sealed class ExternalProgramPathMapper : FSharpFunc<IActionWithExternalProgram, Tuple<TypifiedPathType, string>>
        {
            internal static readonly ExternalProgramPathMapper Instance = new ExternalProgramPathMapper();

            [DebuggerNonUserCode]
            internal ExternalProgramPathMapper()
            {
            }

            public override Tuple<TypifiedPathType, string> Invoke(IActionWithExternalProgram action)
            {
                TypifiedPath programPath = action.ProgramPath;
                return new Tuple<TypifiedPathType, string>(programPath.Type, programPath.Value);
            }
        }

        /// <summary>
        /// Collect function for BuildTableDependencies. It expands one action into one (table,
        /// action) pair per input dataset that OtherGroupTablePairSelector accepts: three
        /// qualifying inputs give three pairs, and an action without inputs gives none.
        /// </summary>
        [Serializable]
        internal sealed class TableActionPairSelector : FSharpFunc<ActionBase, Tuple<Table, ActionBase>[]>
        {
            /// <summary>
            /// None means no group filter; Some(name) drops inputs whose table belongs to that
            /// group.
            /// </summary>
            public FSharpOption<string> groupNameFilter;

            [DebuggerNonUserCode]
            internal TableActionPairSelector(FSharpOption<string> groupName)
            {
                groupNameFilter = groupName;
            }

            public override Tuple<Table, ActionBase>[] Invoke(ActionBase action)
            {
                Collection<ModelMetaDataset> inputs = action.Input;
                // A new selector is built per action because it must carry both the group filter
                // and the action being expanded.
                return SeqModule.ToArray(SeqModule.Choose(new OtherGroupTablePairSelector(groupNameFilter, action), inputs));
            }
        }

        /// <summary>
        /// Key selector used by GetDependentOnGroups to bucket table dependencies by the group name
        /// of their table.
        /// </summary>
        [Serializable]
        internal sealed class TableGroupNameSelector : FSharpFunc<TableDependency, string>
        {
            internal static readonly TableGroupNameSelector Instance = new TableGroupNameSelector();

            [DebuggerNonUserCode]
            internal TableGroupNameSelector()
            {
            }

            public override string Invoke(TableDependency dependency)
            {
                return dependency.Table.GroupName;
            }
        }

        /// <summary>
        /// Predicate telling whether a dataset reads the given table. Tables are compared by Name
        /// with string.Equals, which is ordinal and case-sensitive, not by reference.
        /// </summary>
        [Serializable]
        internal sealed class TableNameMatcher : FSharpFunc<ModelMetaDataset, bool>
        {
            public Table tableFilter;

            [DebuggerNonUserCode]
            internal TableNameMatcher(Table table)
            {
                tableFilter = table;
            }

            public override bool Invoke(ModelMetaDataset dataset)
            {
                // A dataset without a table never matches, and the check keeps a null Table from
                // being dereferenced.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(dataset.Table, null))
                {
                    return string.Equals(dataset.Table.Name, tableFilter.Name);
                }

                return false;
            }
        }

        /// <summary>
        /// Filter for FindDependentGroups: true when at least one input dataset of the action has a
        /// table in the given group. SeqModule.Exists stops at the first match and returns false
        /// for an action without inputs.
        /// </summary>
        [Serializable]
        internal sealed class ActionGroupMatcher : FSharpFunc<ActionBase, bool>
        {
            public Group groupFilter;

            [DebuggerNonUserCode]
            internal ActionGroupMatcher(Group group)
            {
                groupFilter = group;
            }

            public override bool Invoke(ActionBase action)
            {
                Collection<ModelMetaDataset> inputs = action.Input;
                return SeqModule.Exists(new DatasetGroupMatcher(groupFilter), inputs);
            }
        }

        /// <summary>
        /// Used by GetDependentGroups to remove the inspected group from the candidates. Groups are
        /// compared by Name, so any other group with an equal name is removed too.
        /// </summary>
        [Serializable]
        internal sealed class OtherGroupFilter : FSharpFunc<Group, bool>
        {
            public Group groupToExclude;

            [DebuggerNonUserCode]
            internal OtherGroupFilter(Group group)
            {
                groupToExclude = group;
            }

            public override bool Invoke(Group group)
            {
                return !string.Equals(group.Name, groupToExclude.Name);
            }
        }

        /// <summary>
        /// Filter for FindDependentTables: true when any input dataset of the action reads a table
        /// whose name equals the target table's name.
        /// </summary>
        [Serializable]
        internal sealed class ActionTableMatcher : FSharpFunc<ActionBase, bool>
        {
            public Table tableToMatch;

            [DebuggerNonUserCode]
            internal ActionTableMatcher(Table table)
            {
                tableToMatch = table;
            }

            public override bool Invoke(ActionBase action)
            {
                Collection<ModelMetaDataset> inputs = action.Input;
                return SeqModule.Exists(new TableNameMatcher(tableToMatch), inputs);
            }
        }

        /// <summary>
        /// Collect function for GetDependentOnGroups. It returns each table dependency's action
        /// list, so the lists of every table in one group can be concatenated into a single array.
        /// </summary>
        [Serializable]
        internal sealed class TableActionDependencyKinds : FSharpFunc<TableDependency, ActionDependencyKind[]>
        {
            internal static readonly TableActionDependencyKinds Instance = new TableActionDependencyKinds();

            [DebuggerNonUserCode]
            internal TableActionDependencyKinds()
            {
            }

            public override ActionDependencyKind[] Invoke(TableDependency dependency)
            {
                return dependency.ActionDependencyKinds;
            }
        }

        /// <summary>
        /// Grouping key for FindDependentTables: the name of the table the action itself belongs
        /// to, so reading actions are bucketed by their owning table.
        /// </summary>
        [Serializable]
        internal sealed class ActionTableNameSelector : FSharpFunc<ActionBase, string>
        {
            internal static readonly ActionTableNameSelector Instance = new ActionTableNameSelector();

            [DebuggerNonUserCode]
            internal ActionTableNameSelector()
            {
            }

            public override string Invoke(ActionBase action)
            {
                return action.Table.Name;
            }
        }

        /// <summary>
        /// Predicate used by ActionGroupMatcher. A dataset matches when its table's GroupName
        /// equals the target group's Name; a dataset with no table never matches.
        /// </summary>
        [Serializable]
        internal sealed class DatasetGroupMatcher : FSharpFunc<ModelMetaDataset, bool>
        {
            public Group groupToMatch;

            [DebuggerNonUserCode]
            internal DatasetGroupMatcher(Group group)
            {
                groupToMatch = group;
            }

            public override bool Invoke(ModelMetaDataset dataset)
            {
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(dataset.Table, null))
                {
                    return string.Equals(dataset.Table.GroupName, groupToMatch.Name);
                }

                return false;
            }
        }

        /// <summary>
        /// Used by GetDependentTables to drop the inspected table, so its own actions are not
        /// reported as depending on it; tables are compared by Name.
        /// </summary>
        [Serializable]
        internal sealed class OtherTableFilter : FSharpFunc<Table, bool>
        {
            public Table tableToExclude;

            [DebuggerNonUserCode]
            internal OtherTableFilter(Table table)
            {
                tableToExclude = table;
            }

            public override bool Invoke(Table table)
            {
                return !string.Equals(table.Name, tableToExclude.Name);
            }
        }

        /// <summary>
        /// Choose function for BuildProgramDependencies. It keeps actions that implement
        /// IActionWithExternalProgram, have a ProgramPath value and pass ValidateProperties.
        /// </summary>
        [Serializable]
        internal sealed class ExternalProgramActionFilter : FSharpFunc<ActionBase, FSharpOption<IActionWithExternalProgram>>
        {
            internal static readonly ExternalProgramActionFilter Instance = new ExternalProgramActionFilter();

            [DebuggerNonUserCode]
            internal ExternalProgramActionFilter()
            {
            }

            public override FSharpOption<IActionWithExternalProgram> Invoke(ActionBase action)
            {
                IActionWithExternalProgram programAction = action as IActionWithExternalProgram;
                if (programAction != null)
                {
                    bool isValid;
                    // ValidateProperties is called only when a path is set; an action without a
                    // path is dropped without being validated.
                    if (programAction.ProgramPath.HasValue)
                    {
                        isValid = action.ValidateProperties() == null;
                    }
                    else
                    {
                        isValid = false;
                    }

                    if (isValid)
                    {
                        return FSharpOption<IActionWithExternalProgram>.Some(programAction);
                    }
                }

                // Reached for non-program actions and for rejected ones; null is None, so Choose
                // skips them.
                return null;
            }
        }

        /// <summary>
        /// Grouping key for FindDependentGroups: the group name of the action's own table, so
        /// dependent actions gather under their owning group.
        /// </summary>
        [Serializable]
        internal sealed class ActionGroupNameSelector : FSharpFunc<ActionBase, string>
        {
            internal static readonly ActionGroupNameSelector Instance = new ActionGroupNameSelector();

            [DebuggerNonUserCode]
            internal ActionGroupNameSelector()
            {
            }

            public override string Invoke(ActionBase action)
            {
                return action.Table.GroupName;
            }
        }

        /// <summary>
        /// Grouping key for BuildCallDependencies. It delegates to DescribeCallableUnit, so all
        /// callers of the same unit fall into one group.
        /// </summary>
        [Serializable]
        internal sealed class CallableUnitKeySelector : FSharpFunc<IProgramUnitCaller, Tuple<CallableUnitType, bool, string>>
        {
            internal static readonly CallableUnitKeySelector Instance = new CallableUnitKeySelector();

            [DebuggerNonUserCode]
            internal CallableUnitKeySelector()
            {
            }

            public override Tuple<CallableUnitType, bool, string> Invoke(IProgramUnitCaller caller)
            {
                return ModelDependencies.DescribeCallableUnit(caller.CallableUnitDefinition);
            }
        }

        /// <summary>
        /// Collect function for BuildPathDependencies. It turns one valid
        /// IActionWithPathDependencies action into one (PathInfo, action) pair per path it reports,
        /// collected with the captured parameters.
        /// </summary>
        [Serializable]
        internal sealed class PathDependencyCollector : FSharpFunc<ActionBase, Tuple<PathInfo, ActionBase>[]>
        {
            public ParameterCollection parameters;

            [DebuggerNonUserCode]
            internal PathDependencyCollector(ParameterCollection parameterCollection)
            {
                parameters = parameterCollection;
            }

            public override Tuple<PathInfo, ActionBase>[] Invoke(ActionBase action)
            {
                IActionWithPathDependencies pathAction = action as IActionWithPathDependencies;
                // Other action types, and actions whose ValidateProperties returns non-null,
                // contribute no pairs.
                if (pathAction != null && action.ValidateProperties() == null)
                {
                    Tuple<PathInfo, ActionBase>[] collected;
                    try
                    {
                        PathInfo[] paths = pathAction.CollectPathDependencies(parameters);
                        if (paths == null)
                        {
                            // This throw sits inside the try, so a null path array ends in the
                            // catch below and yields no pairs, like any other failure.
                            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                        }

                        Tuple<PathInfo, ActionBase>[] pairs = new Tuple<PathInfo, ActionBase>[paths.Length];
                        // Pairs keep the order of the reported paths, and every pair refers to the
                        // same action.
                        for (int i = 0; i < pairs.Length; i++)
                        {
                            pairs[i] = new Tuple<PathInfo, ActionBase>(paths[i], action);
                        }

                        collected = pairs;
                    }
                    catch (Exception)
                    {
                        // An exception while collecting paths only empties this action's
                        // contribution; Collect still processes the remaining actions, so one
                        // failing action does not abort the whole list.
                        collected = Array.Empty<Tuple<PathInfo, ActionBase>>();
                    }

                    return collected;
                }

                return Array.Empty<Tuple<PathInfo, ActionBase>>();
            }
        }

        /// <summary>
        /// Choose function behind TableActionPairSelector. For one input dataset of sourceAction it
        /// decides whether that dataset's table counts as a dependency, returning the (table,
        /// action) pair or None.
        /// </summary>
        [Serializable]
        internal sealed class OtherGroupTablePairSelector : FSharpFunc<ModelMetaDataset, FSharpOption<Tuple<Table, ActionBase>>>
        {
            public FSharpOption<string> groupNameOption;
            public ActionBase sourceAction;

            [DebuggerNonUserCode]
            internal OtherGroupTablePairSelector(FSharpOption<string> groupName, ActionBase action)
            {
                groupNameOption = groupName;
                sourceAction = action;
            }

            public override FSharpOption<Tuple<Table, ActionBase>> Invoke(ModelMetaDataset dataset)
            {
                // Inputs without a table are ignored.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(dataset.Table, null))
                {
                    // Both tables must exist and their names must differ, so an action reading its
                    // own table is not a dependency, and an action without a table yields nothing.
                    if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(sourceAction.Table, null) && !string.Equals(dataset.Table.Name, sourceAction.Table.Name))
                    {
                        bool isOtherGroup;
                        // With no group filter, every other table qualifies.
                        if (groupNameOption == null)
                        {
                            isOtherGroup = true;
                        }
                        else
                        {
                            // With a filter, tables of the named group are excluded. With the
                            // filter "G", an input table in group "G" is dropped, while one in
                            // group "H" is kept.
                            isOtherGroup = !string.Equals(groupNameOption.Value, dataset.Table.GroupName);
                        }

                        if (isOtherGroup)
                        {
                            return FSharpOption<Tuple<Table, ActionBase>>.Some(new Tuple<Table, ActionBase>(dataset.Table, sourceAction));
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Grouping key for BuildPathDependencies, taken from DescribePathInfo for the pair's
        /// PathInfo. The action plays no part, so equal paths from different actions share a group.
        /// </summary>
        [Serializable]
        internal sealed class PathInfoKeySelector : FSharpFunc<Tuple<PathInfo, ActionBase>, Tuple<string, PathDefinitionType, bool, string, PathDefinitionType>>
        {
            internal static readonly PathInfoKeySelector Instance = new PathInfoKeySelector();

            [DebuggerNonUserCode]
            internal PathInfoKeySelector()
            {
            }

            public override Tuple<string, PathDefinitionType, bool, string, PathDefinitionType> Invoke(Tuple<PathInfo, ActionBase> pair)
            {
                return ModelDependencies.DescribePathInfo(pair.Item1);
            }
        }

        /// <summary>
        /// Grouping key for BuildTableDependencies: pairs are bucketed by table name, so several
        /// actions reading one table form a single dependency.
        /// </summary>
        [Serializable]
        internal sealed class TablePairNameSelector : FSharpFunc<Tuple<Table, ActionBase>, string>
        {
            internal static readonly TablePairNameSelector Instance = new TablePairNameSelector();

            [DebuggerNonUserCode]
            internal TablePairNameSelector()
            {
            }

            public override string Invoke(Tuple<Table, ActionBase> pair)
            {
                return pair.Item1.Name;
            }
        }

        /// <summary>
        /// Builds the grouping key of a callable unit
        /// </summary>
        internal static Tuple<CallableUnitType, bool, string> DescribeCallableUnit(CallableUnitDefinition definition)
        {
            // The flag in the key means different things per branch. For modules it tells whether
            // the module name is a constant; for other unit types, whether the project file name
            // comes from a parameter. Including Type keeps a module and a project file with the
            // same value apart.
            if (definition.Type == CallableUnitType.Module)
            {
                return new Tuple<CallableUnitType, bool, string>(definition.Type, definition.ModuleName.Type == TypifiedTextType.Constant, definition.ModuleName.Value);
            }

            return new Tuple<CallableUnitType, bool, string>(definition.Type, definition.ProjectFileName.Type == TypifiedPathType.Parameter, definition.ProjectFileName.Value);
        }

        /// <summary>
        /// Gets the CallableUnit references of the specified actions
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="actions"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        internal static CallDependency[] BuildCallDependencies(ParameterCollection parameters, ActionBase[] actions)
        {
            // Valid callers are picked out first and then grouped by DescribeCallableUnit's key;
            // actions that are not program-unit callers never reach the grouping.
            Tuple<Tuple<CallableUnitType, bool, string>, IProgramUnitCaller[]>[] groups = ArrayModule.GroupBy<IProgramUnitCaller, Tuple<CallableUnitType, bool, string>>(CallableUnitKeySelector.Instance, ArrayModule.Choose<ActionBase, IProgramUnitCaller>(ProgramUnitCallerFilter.Instance, actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            // One CallDependency is built per distinct callable-unit key.
            CallDependency[] result = new CallDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var group = groups[i];
                bool isExplicitModuleName = group.Item1.Item2;
                IProgramUnitCaller[] callers = group.Item2;
                // GroupBy never yields an empty group, so a first caller exists. All callers in
                // the group share the key, so its definition stands for the whole group.
                CallableUnitDefinition callableUnitDefinition = callers[0].CallableUnitDefinition;
                string callableUnitFilePathOrUnitName;
                // The second field of the dependency is resolved with the model parameters: as
                // text from the module name for modules, and as a path from the project file name
                // for other unit types.
                if (callableUnitDefinition.Type == CallableUnitType.Module)
                {
                    callableUnitFilePathOrUnitName = callableUnitDefinition.ModuleName.GetTextValue(parameters, null, false);
                }
                else
                {
                    callableUnitFilePathOrUnitName = callableUnitDefinition.ProjectFileName.GetPathValue(parameters, null);
                }

                if (callers == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] calledFrom = new ActionDependencyKind[callers.Length];
                for (int j = 0; j < calledFrom.Length; j++)
                {
                    IProgramUnitCaller caller = callers[j];
                    // The cast back to ActionBase holds because every caller was chosen from the
                    // ActionBase array. Each entry keeps the caller's own DependencyKind, unlike
                    // table dependencies.
                    calledFrom[j] = new ActionDependencyKind((ActionBase)caller, caller.DependencyKind);
                }

                // Trim('"') strips double quotes only at both ends of the unit name, so a name
                // stored as "Calc" with surrounding quotes becomes Calc, while inner quotes stay.
                result[i] = new CallDependency(callableUnitDefinition.UnitName.Trim('"'), callableUnitFilePathOrUnitName, callableUnitDefinition, calledFrom, isExplicitModuleName);
            }

            return result;
        }

        /// <summary>
        /// Builds the grouping key of a data connector definition
        /// </summary>
        internal static Tuple<DataConnectorDefinitionType, bool, string> DescribeConnectorDefinition(DataConnectorDefinition definition)
        {
            // Key of type, shared flag and name, so a shared connector and a non-shared one with
            // equal type and name get different keys.
            return new Tuple<DataConnectorDefinitionType, bool, string>(definition.Type, definition.IsShared, definition.Name);
        }

        /// <summary>
        /// Gets the table references of the specified actions
        /// </summary>
        /// <param name="optGroupName"></param>
        /// <param name="actions"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        internal static TableDependency[] BuildTableDependencies(FSharpOption<string> optGroupName, ActionBase[] actions)
        {
            // Every action is expanded into (table, action) pairs for its qualifying inputs, and
            // the pairs are then grouped by table name.
            Tuple<string, Tuple<Table, ActionBase>[]>[] groups = ArrayModule.GroupBy<Tuple<Table, ActionBase>, string>(TablePairNameSelector.Instance, ArrayModule.Collect<ActionBase, Tuple<Table, ActionBase>>(new TableActionPairSelector(optGroupName), actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            TableDependency[] result = new TableDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                Tuple<Table, ActionBase>[] pairs = groups[i].Item2;
                // The table of the first pair stands for the group, since all pairs in it share
                // the same table name.
                Table table = pairs[0].Item1;
                if (pairs == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                // An action that reads the same table through two inputs contributes two pairs and
                // so appears twice in this list.
                ActionBase[] dependingActions = new ActionBase[pairs.Length];
                for (int j = 0; j < dependingActions.Length; j++)
                {
                    dependingActions[j] = pairs[j].Item2;
                }

                if (dependingActions == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] kinds = new ActionDependencyKind[dependingActions.Length];
                for (int j = 0; j < kinds.Length; j++)
                {
                    // Table dependencies always get the kind UseToDepend, whatever the action
                    // is.
                    kinds[j] = new ActionDependencyKind(dependingActions[j], DependencyKind.UseToDepend);
                }

                result[i] = new TableDependency(table, kinds);
            }

            return result;
        }

        /// <summary>
        /// Gets the tables whose actions take the specified table as input
        /// </summary>
        /// <param name="table"></param>
        /// <param name="tables"></param>
        /// <returns></returns>
        internal static TableDependency[] FindDependentTables(Table table, Table[] tables)
        {
            // Actions of all candidate tables are pooled, so each of them can be tested for
            // reading the target table.
            List<ActionBase> actions = new List<ActionBase>();
            foreach (Table candidate in tables)
            {
                actions.AddRange(candidate.Actions);
            }

            // The actions that read the table are grouped by the name of the table they belong
            // to, so each dependent table gives one entry.
            Tuple<string, ActionBase[]>[] groups = ArrayModule.GroupBy<ActionBase, string>(ActionTableNameSelector.Instance, ArrayModule.Filter<ActionBase>(new ActionTableMatcher(table), actions.ToArray()));
            // A table none of whose actions reads the target is absent from the result, rather
            // than present with an empty list.
            TableDependency[] result = new TableDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                ActionBase[] dependingActions = groups[i].Item2;
                ActionDependencyKind[] kinds = new ActionDependencyKind[dependingActions.Length];
                for (int j = 0; j < kinds.Length; j++)
                {
                    kinds[j] = new ActionDependencyKind(dependingActions[j], DependencyKind.UseToDepend);
                }

                // The first action's own table represents the group, since every action in it
                // belongs to a table with that name.
                result[i] = new TableDependency(dependingActions[0].Table, kinds);
            }

            return result;
        }

        /// <summary>
        /// Gets the groups whose actions take a table of the specified group as input
        /// </summary>
        /// <param name="group"></param>
        /// <param name="groups"></param>
        /// <returns></returns>
        internal static GroupDependency[] FindDependentGroups(Group group, Group[] groups)
        {
            // Actions of all candidate groups are pooled, so each of them can be tested for
            // reading a table of the target group.
            List<ActionBase> actions = new List<ActionBase>();
            foreach (Group candidate in groups)
            {
                actions.AddRange(candidate.Actions);
            }

            // The actions that read a table of the group are grouped by the name of the group
            // their own table belongs to, so each dependent group gives one entry.
            Tuple<string, ActionBase[]>[] buckets = ArrayModule.GroupBy<ActionBase, string>(ActionGroupNameSelector.Instance, ArrayModule.Filter<ActionBase>(new ActionGroupMatcher(group), actions.ToArray()));
            // A group none of whose actions reads from the target group does not appear in the
            // result.
            GroupDependency[] result = new GroupDependency[buckets.Length];
            for (int i = 0; i < result.Length; i++)
            {
                ActionBase[] dependingActions = buckets[i].Item2;
                ActionDependencyKind[] kinds = new ActionDependencyKind[dependingActions.Length];
                for (int j = 0; j < kinds.Length; j++)
                {
                    kinds[j] = new ActionDependencyKind(dependingActions[j], DependencyKind.UseToDepend);
                }

                // The group is taken from the first action's table, since every action in the
                // bucket has a table with that group name.
                result[i] = new GroupDependency(dependingActions[0].Table.Group, kinds);
            }

            return result;
        }

        /// <summary>
        /// Builds the grouping key of a program path
        /// </summary>
        internal static Tuple<TypifiedPathType, string> DescribeTypifiedPath(TypifiedPath path)
        {
            // The same key that ExternalProgramPathMapper builds: path type plus the raw,
            // unresolved value.
            return new Tuple<TypifiedPathType, string>(path.Type, path.Value);
        }

        /// <summary>
        /// Gets the external program references of the specified actions
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="actions"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        internal static ProgramDependency[] BuildProgramDependencies(ParameterCollection parameters, ActionBase[] actions)
        {
            // Only actions with a set program path that pass validation are kept, then grouped by
            // path type and raw value.
            Tuple<Tuple<TypifiedPathType, string>, IActionWithExternalProgram[]>[] groups = ArrayModule.GroupBy<IActionWithExternalProgram, Tuple<TypifiedPathType, string>>(ExternalProgramPathMapper.Instance, ArrayModule.Choose<ActionBase, IActionWithExternalProgram>(ExternalProgramActionFilter.Instance, actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            ProgramDependency[] result = new ProgramDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                IActionWithExternalProgram[] iweps = groups[i].Item2;
                // The first action's path stands for the group, since grouping guarantees the same
                // type and value for all its members.
                TypifiedPath typifiedProgramPath = iweps[0].ProgramPath;
                Tuple<string, string> paths;
                // Each path type yields a pair of display name and resolved full path.
                switch (typifiedProgramPath.Type)
                {
                    case TypifiedPathType.Path:
                        // A literal path is shown by its file name only, so bin/convert.exe shows
                        // as convert.exe. The full path is made absolute using the project of the
                        // first action of the whole input array, and that project is used for
                        // every group.
                        paths = new Tuple<string, string>(System.IO.Path.GetFileName(typifiedProgramPath.Value), typifiedProgramPath.GetAbsolutePathValue(actions[0].Project, parameters, null));
                        break;
                    case TypifiedPathType.Parameter:
                        // A parameter reference is shown wrapped by StringUtil.InCurlyBraces and
                        // is still resolved to an absolute path through the parameters.
                        paths = new Tuple<string, string>(StringUtil.InCurlyBraces(typifiedProgramPath.Value), typifiedProgramPath.GetAbsolutePathValue(actions[0].Project, parameters, null));
                        break;
                    case TypifiedPathType.EnvironmentParameter:
                        // An environment parameter is shown wrapped by StringUtil.InBrackets and
                        // gets an empty full path, since it is not resolved here.
                        paths = new Tuple<string, string>(StringUtil.InBrackets(typifiedProgramPath.Value), string.Empty);
                        break;
                    default:
                        // Any other path type is handed to Helper.systemfail with a looked-up
                        // message.
                        paths = Helper.systemfail<Tuple<string, string>>(StringLookup.LookupString(-1667717876));
                        break;
                }

                string fullPath = paths.Item2;
                string programPath = paths.Item1;
                if (iweps == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionBase[] callers = new ActionBase[iweps.Length];
                for (int j = 0; j < callers.Length; j++)
                {
                    // The cast holds because each entry was chosen from the ActionBase array.
                    callers[j] = (ActionBase)iweps[j];
                }

                if (callers == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] usedFrom = new ActionDependencyKind[callers.Length];
                for (int j = 0; j < usedFrom.Length; j++)
                {
                    // Every program dependency is recorded with the kind Call.
                    usedFrom[j] = new ActionDependencyKind(callers[j], DependencyKind.Call);
                }

                // ProgramDependency.ConvertPathType maps the TypifiedPathType to the dependency's
                // own path type.
                result[i] = new ProgramDependency(programPath, fullPath, usedFrom, ProgramDependency.ConvertPathType(typifiedProgramPath.Type));
            }

            return result;
        }

        /// <summary>
        /// Builds the grouping key of a path
        /// </summary>
        internal static Tuple<string, PathDefinitionType, bool, string, PathDefinitionType> DescribePathInfo(PathInfo pathInfo)
        {
            PathDefinitionType secondPartType;
            string secondPart;
            PathDefinition secondPartDefinition = pathInfo.SecondPartDefinition;
            // A missing second part is keyed as an empty value with type Path.
            if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(secondPartDefinition, null))
            {
                secondPart = pathInfo.SecondPartDefinition.ConfigValue;
                secondPartType = pathInfo.SecondPartDefinition.Type;
            }
            else
            {
                secondPart = string.Empty;
                secondPartType = PathDefinitionType.Path;
            }

            // Key order is first-part value and type, folder flag, then second-part value and
            // type. Distinct PathInfo instances with equal fields therefore land in the same
            // group.
            return new Tuple<string, PathDefinitionType, bool, string, PathDefinitionType>(pathInfo.FirstPartDefinition.ConfigValue, pathInfo.FirstPartDefinition.Type, pathInfo.IsFolder, secondPart, secondPartType);
        }

        /// <summary>
        /// Gets the path references of the specified actions
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="actions"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        internal static PathDependency[] BuildPathDependencies(ParameterCollection parameters, ActionBase[] actions)
        {
            // Each valid path-dependent action is expanded into (PathInfo, action) pairs, which
            // are then grouped by DescribePathInfo's key; actions whose path collection fails
            // contribute nothing.
            Tuple<Tuple<string, PathDefinitionType, bool, string, PathDefinitionType>, Tuple<PathInfo, ActionBase>[]>[] groups = ArrayModule.GroupBy<Tuple<PathInfo, ActionBase>, Tuple<string, PathDefinitionType, bool, string, PathDefinitionType>>(PathInfoKeySelector.Instance, ArrayModule.Collect<ActionBase, Tuple<PathInfo, ActionBase>>(new PathDependencyCollector(parameters), actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            PathDependency[] result = new PathDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                Tuple<PathInfo, ActionBase>[] paGroup = groups[i].Item2;
                // The first PathInfo of a group represents all the equal ones.
                PathInfo key = paGroup[0].Item1;
                if (paGroup == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] usedFrom = new ActionDependencyKind[paGroup.Length];
                for (int j = 0; j < usedFrom.Length; j++)
                {
                    Tuple<PathInfo, ActionBase> val = paGroup[j];
                    // Each entry keeps the DependencyKind that its own PathInfo reported, so
                    // actions sharing one path can be listed with different kinds.
                    usedFrom[j] = new ActionDependencyKind(val.Item2, val.Item1.DependencyKind);
                }

                result[i] = new PathDependency(key, usedFrom);
            }

            return result;
        }

        /// <summary>
        /// Gets the result of the model call dependendency check
        /// </summary>
        /// <param name="model"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static CallDependency[] GetCallsForTable(Model model, Table table)
        {
            // The model's parameters are needed to resolve module names and project file paths in
            // BuildCallDependencies.
            var parameters = model.parameters;
            ActionCollection availableActions = table.Actions;

            return BuildCallDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        public static CallDependency[] GetCallsForGroup(Model model, Group group)
        {
            var parameters = model.parameters;
            var availableActions = group.Actions;

            // Covers every action of the group, not those of a single table.
            return BuildCallDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        public static CallDependency[] GetCallsForModule(Model model, Module modul)
        {
            var parameters = model.parameters;
            var availableActions = modul.Actions;

            // Covers every action of the module.
            return BuildCallDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets the dependencies of a table to another table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static TableDependency[] GetDependentOnTables(Table table)
        {
            ActionCollection availableActions = table.Actions;

            // No group filter is passed, so every input table other than this table counts,
            // including tables of the same group.
            return BuildTableDependencies(null, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets the dependency of a specified table to other tables
        /// </summary>
        /// <param name="modul"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static TableDependency[] GetDependentTables(Module modul, Table table)
        {
            Table tableArg = table;
            TableCollection availableTables = modul.Tables;

            // The inspected table is removed before the search, so its own actions are not
            // reported even if they read it.
            Table[] tablesArray = SeqModule.ToArray(SeqModule.Filter(new OtherTableFilter(table), availableTables));

            return FindDependentTables(tableArg, tablesArray);
        }

        /// <summary>
        /// Gets the group dependencies of a table
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static GroupDependency[] GetDependentOnGroups(Group group)
        {
            TableGroupNameSelector groupNameSelector = TableGroupNameSelector.Instance;
            var availableActions = group.Actions;
            ActionBase[] actions = SeqModule.ToArray<ActionBase>(availableActions);

            // Passing the group's name makes BuildTableDependencies skip inputs from tables of the
            // same group. The remaining table dependencies are then grouped by their table's group
            // name.
            Tuple<string, TableDependency[]>[] array = ArrayModule.GroupBy<TableDependency, string>(groupNameSelector, BuildTableDependencies(FSharpOption<string>.Some(group.Name), actions));
            if (array == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            GroupDependency[] array2 = new GroupDependency[array.Length];
            for (int i = 0; i < array2.Length; i++)
            {
                TableDependency[] tableDependencies = array[i].Item2;
                // If the group's actions read tables T1 and T2, both in group H, both dependencies
                // fall into bucket H and their action lists are concatenated into one
                // GroupDependency for H.
                array2[i] = new GroupDependency(tableDependencies[0].Table.Group, ArrayModule.Collect<TableDependency, ActionDependencyKind>(TableActionDependencyKinds.Instance, tableDependencies));
            }

            return array2;
        }

        /// <summary>
        /// Gets the dependent groups of a specified group
        /// </summary>
        /// <param name="modul"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static GroupDependency[] GetDependentGroups(Module modul, Group group)
        {
            Group groupArg = group;
            GroupCollection availableGroups = modul.Groups;

            // The inspected group is removed from the candidates, so dependencies inside it are
            // not reported.
            Group[] groupsArray = SeqModule.ToArray(SeqModule.Filter(new OtherGroupFilter(group), availableGroups));

            return FindDependentGroups(groupArg, groupsArray);
        }

        /// <summary>
        /// Gets all connector dependencies of a table
        /// </summary>
        /// <param name="sharedConnectors"></param>
        /// <param name="model"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1,
        1
        })]
        public static ConnectorDependency[] GetConnectorsForTable(DataConnectorCollection sharedConnectors, Model model, Table table)
        {
            ActionCollection availableActions = table.Actions;
            ActionBase[] actions = SeqModule.ToArray<ActionBase>(availableActions);

            // The shared connectors passed in and the project's own connectors are both handed to
            // BuildConnectorDependencies, together with the model's parameters.
            return BuildConnectorDependencies(sharedConnectors, model.Project.DataConnectors, model.parameters, actions);
        }

        /// <summary>
        /// Gets all dataconnector dependencies of the actions of a specified group
        /// </summary>
        /// <param name="sharedConnectors"></param>
        /// <param name="model"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1,
        1
        })]
        public static ConnectorDependency[] GetConnectorsForGroup(DataConnectorCollection sharedConnectors, Model model, Group group)
        {
            var availableActions = group.Actions;
            ActionBase[] actions = SeqModule.ToArray<ActionBase>(availableActions);

            // Same as GetConnectorsForTable, but over every action of the group.
            return BuildConnectorDependencies(sharedConnectors, model.Project.DataConnectors, model.parameters, actions);
        }

        /// <summary>
        /// Gets all external program dependencies of the actions of a specified table
        /// </summary>
        /// <param name="model"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static ProgramDependency[] GetExternalProgramsForTable(Model model, Table table)
        {
            ParameterCollection parameters = model.parameters;
            ActionCollection availableActions = table.Actions;

            // The parameters are needed to resolve program paths to absolute ones.
            return BuildProgramDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets all external program dependencies of the actions of a specified group
        /// </summary>
        /// <param name="model"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static ProgramDependency[] GetExternalProgramsForGroup(Model model, Group group)
        {
            ParameterCollection parameters = model.parameters;
            var availableActions = group.Actions;

            // Covers every action of the group.
            return BuildProgramDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets all external program dependencies of the actions of a specified module
        /// </summary>
        /// <param name="model"></param>
        /// <param name="modul"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static ProgramDependency[] GetExternalProgramsForModule(Model model, Module modul)
        {
            ParameterCollection parameters = model.parameters;
            var availableActions = modul.Actions;

            // Covers every action of the module.
            return BuildProgramDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets all path dependencies of the actions of a specified table
        /// </summary>
        /// <param name="model"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static PathDependency[] GetPathsForTable(Model model, Table table)
        {
            ParameterCollection parameters = model.parameters;
            ActionCollection availableActions = table.Actions;

            // The parameters are passed on to each action's CollectPathDependencies.
            return BuildPathDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets all path dependencies of the actions of a specified group
        /// </summary>
        /// <param name="model"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static PathDependency[] GetPathsForGroup(Model model, Group group)
        {
            ParameterCollection parameters = model.parameters;
            var availableActions = group.Actions;

            // Covers every action of the group.
            return BuildPathDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        /// <summary>
        /// Gets all path dependencies of the actions of a specified module
        /// </summary>
        /// <param name="model"></param>
        /// <param name="modul"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1
        })]
        public static PathDependency[] GetPathsForModule(Model model, Module modul)
        {
            ParameterCollection parameters = model.parameters;
            var availableActions = modul.Actions;

            // Covers every action of the module.
            return BuildPathDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }
    }
}
