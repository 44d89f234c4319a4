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
        /// Result of resolving one connector definition. It keeps the name that was looked up, the
        /// parameter it came from if any, and how the lookup ended. Equality and hashing cover all
        /// five fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class ConnectorInfo : IEquatable<ConnectorInfo>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> connectorName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> paramNameOption;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool explicitFlag;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FindConnectorResult connectorResult;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool sharedFlag;

            public ConnectorInfo(FSharpOption<string> name,
                FSharpOption<string> parameterName,
                bool isExplicit,
                ModelDependencies.FindConnectorResult connector,
                bool isShared)
            {
                this.connectorName = name;
                this.paramNameOption = parameterName;
                this.explicitFlag = isExplicit;
                this.connectorResult = connector;
                this.sharedFlag = isShared;
            }

            public FSharpOption<string> Name => this.connectorName;

            public FSharpOption<string> ParameterName => this.paramNameOption;

            public bool IsExplicit => this.explicitFlag;

            public ModelDependencies.FindConnectorResult Connector => this.connectorResult;

            public bool IsShared => this.sharedFlag;

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConnectorInfo, string>>(new PrintfFormat<FSharpFunc<ConnectorInfo, string>, Unit, string, string, ConnectorInfo>(StringLookup.LookupString(-1667707898))).Invoke(this);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // Each step folds one field into the running value as seed + field + (num <<
                    // 6) + (num >> 2). Because earlier fields are shifted again by every later
                    // step, reordering the steps changes every hash.
                    num = -1640531527 + ((this.sharedFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    // The connector result hashes through its own comparer-aware method, so the
                    // tag and payload of the union case take part in this record's hash.
                    num = -1640531527 + (this.connectorResult.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.explicitFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.paramNameOption) + ((num << 6) + (num >> 2)));
                    // The name is folded in last. The fields must stay the same set that Equals
                    // compares, otherwise equal records could hash differently.
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.connectorName) + ((num << 6) + (num >> 2)));
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(ConnectorInfo obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.connectorName, obj.connectorName) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.paramNameOption, obj.paramNameOption) && (this.explicitFlag == obj.explicitFlag && (this.connectorResult.Equals(obj.connectorResult, comp) && this.sharedFlag == obj.sharedFlag))))
                        {
                            return true;
                        }

                        return false;
                    }

                    return false;
                }

                // When this instance is null it equals only null. The same rule applies to every
                // Equals overload here.
                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                ModelDependencies.ConnectorInfo connectorInfo = obj as ModelDependencies.ConnectorInfo;
                if (connectorInfo != null)
                {
                    return this.Equals(connectorInfo, comp);
                }

                return false;
            }

            public bool Equals(ModelDependencies.ConnectorInfo obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.connectorName, obj.connectorName) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.paramNameOption, obj.paramNameOption) && (this.explicitFlag == obj.explicitFlag && (this.connectorResult.Equals(obj.connectorResult) && this.sharedFlag == obj.sharedFlag))))
                        {
                            return true;
                        }

                        return false;
                    }

                    return false;
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                ModelDependencies.ConnectorInfo connectorInfo = obj as ModelDependencies.ConnectorInfo;
                if (connectorInfo != null)
                {
                    return this.Equals(connectorInfo);
                }

                return false;
            }
        }

        /// <summary>
        /// Errors that can occur during runtime.
        /// Normally only NotFoundByParam can happen during runtime because
        /// parameters can change. 
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class FindConnectorResult : IEquatable<ModelDependencies.FindConnectorResult>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int caseTag;

            [DebuggerNonUserCode]
            internal FindConnectorResult(int tag)
            {
                this.caseTag = tag;
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ModelDependencies.FindConnectorResult NewFound(DataConnectorBase item)
            {
                return new ModelDependencies.FindConnectorResult.Found(item);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFound
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 0;
                }
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static ModelDependencies.FindConnectorResult NewNameParameterIsNotDefined(string _paramName)
            {
                return new ModelDependencies.FindConnectorResult.NameParameterIsNotDefined(_paramName);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNameParameterIsNotDefined
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 1;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            public static ModelDependencies.FindConnectorResult NewNameParameterIsNotEvaluated(string _paramName)
            {
                return new ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated(_paramName);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNameParameterIsNotEvaluated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 2;
                }
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static ModelDependencies.FindConnectorResult NewNotFoundExplicit(bool _isShared, string _explicitName)
            {
                return new ModelDependencies.FindConnectorResult.NotFoundExplicit(_isShared, _explicitName);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNotFoundExplicit
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 3;
                }
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static ModelDependencies.FindConnectorResult NewNotFoundByParam(bool _isShared, string _paramName)
            {
                return new ModelDependencies.FindConnectorResult.NotFoundByParam(_isShared, _paramName);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNotFoundByParam
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.Tag == 4;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.caseTag;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ModelDependencies.FindConnectorResult, string>>(new PrintfFormat<FSharpFunc<ModelDependencies.FindConnectorResult, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ModelDependencies.FindConnectorResult, string>>(new PrintfFormat<FSharpFunc<ModelDependencies.FindConnectorResult, string>, Unit, string, string, ModelDependencies.FindConnectorResult>(StringLookup.LookupString(-1667707898))).Invoke(this);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return ModelDependencies.ComputeConnectorResultHash(comp, this, (Unit)null);
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(ModelDependencies.FindConnectorResult obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return ModelDependencies.ConnectorResultsEqualWithComparer(this, obj, comp, (Unit)null);
                    }

                    return false;
                }

                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                ModelDependencies.FindConnectorResult findConnectorResult = obj as ModelDependencies.FindConnectorResult;
                if (findConnectorResult != null)
                {
                    return this.Equals(findConnectorResult, comp);
                }

                return false;
            }

            public bool Equals(ModelDependencies.FindConnectorResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return ModelDependencies.ConnectorResultsEqual(this, obj, (Unit)null);
                    }

                    return false;
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                ModelDependencies.FindConnectorResult findConnectorResult = obj as ModelDependencies.FindConnectorResult;
                if (findConnectorResult != null)
                {
                    return this.Equals(findConnectorResult);
                }

                return false;
            }

            [SpecialName]
            internal sealed class NotFoundExplicitCase
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ModelDependencies.FindConnectorResult.NotFoundExplicit caseValue;

                [DebuggerNonUserCode]
                public NotFoundExplicitCase(ModelDependencies.FindConnectorResult.NotFoundExplicit value)
                {
                    caseValue = value;
                }
            }

            [SpecialName]
            internal sealed class NameParameterIsNotDefinedCase
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ModelDependencies.FindConnectorResult.NameParameterIsNotDefined caseValue;

                [DebuggerNonUserCode]
                public NameParameterIsNotDefinedCase(ModelDependencies.FindConnectorResult.NameParameterIsNotDefined value)
                {
                    caseValue = value;
                }
            }

            [SpecialName]
            internal sealed class FoundCase
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ModelDependencies.FindConnectorResult.Found caseValue;

                [DebuggerNonUserCode]
                public FoundCase(ModelDependencies.FindConnectorResult.Found value)
                {
                    caseValue = value;
                }
            }

            [SpecialName]
            internal sealed class NameParameterIsNotEvaluatedCase
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated caseValue;

                [DebuggerNonUserCode]
                public NameParameterIsNotEvaluatedCase(ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated value)
                {
                    caseValue = value;
                }
            }

            [SpecialName]
            internal sealed class NotFoundByParamCase
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ModelDependencies.FindConnectorResult.NotFoundByParam caseValue;

                [DebuggerNonUserCode]
                public NotFoundByParamCase(ModelDependencies.FindConnectorResult.NotFoundByParam value)
                {
                    caseValue = value;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ModelDependencies.FindConnectorResult.FoundCase))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Found : ModelDependencies.FindConnectorResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly DataConnectorBase dataConnector;

                [DebuggerNonUserCode]
                internal Found(DataConnectorBase connector) : base(0)
                {
                    this.dataConnector = connector;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public DataConnectorBase Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.dataConnector;
                    }
                }
            }

            /// <summary>
            /// Parameter collection (due to a runtime vs compile time check mismatch)
            /// doesn't contain this parameter at all
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ModelDependencies.FindConnectorResult.NameParameterIsNotDefinedCase))]
            public class NameParameterIsNotDefined : ModelDependencies.FindConnectorResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string notDefinedName;

                [DebuggerNonUserCode]
                internal NameParameterIsNotDefined(string name) : base(1)
                {
                    this.notDefinedName = name;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public string paramName
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.notDefinedName;
                    }
                }
            }

            /// <summary>
            /// this parameter doesn't have a ValueContent during runtime
            /// </summary>
            [SpecialName]
            [DebuggerTypeProxy(typeof(ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluatedCase))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [Serializable]
            public class NameParameterIsNotEvaluated : ModelDependencies.FindConnectorResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string notEvaluatedName;

                [DebuggerNonUserCode]
                internal NameParameterIsNotEvaluated(string name) : base(2)
                {
                    this.notEvaluatedName = name;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode]
                public string paramName
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.notEvaluatedName;
                    }
                }
            }

            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ModelDependencies.FindConnectorResult.NotFoundExplicitCase))]
            [Serializable]
            public class NotFoundExplicit : ModelDependencies.FindConnectorResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly bool sharedFlag;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string explicitNameValue;

                [DebuggerNonUserCode]
                internal NotFoundExplicit(bool shared, string name) : base(3)
                {
                    this.sharedFlag = shared;
                    this.explicitNameValue = name;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                [DebuggerNonUserCode]
                public bool isShared
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.sharedFlag;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                public string explicitName
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.explicitNameValue;
                    }
                }
            }

            [DebuggerTypeProxy(typeof(ModelDependencies.FindConnectorResult.NotFoundByParamCase))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName]
            [Serializable]
            public class NotFoundByParam : ModelDependencies.FindConnectorResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly bool isSharedFlag;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string byParamName;

                [DebuggerNonUserCode]
                internal NotFoundByParam(bool shared, string name) : base(4)
                {
                    this.isSharedFlag = shared;
                    this.byParamName = name;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public bool isShared
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.isSharedFlag;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                public string paramName
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.byParamName;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps an action only if it calls a program unit and passes validation. Returning null
        /// means None, so the action is dropped.
        /// </summary>
        [Serializable]
        internal sealed class ProgramUnitCallerFilter : FSharpFunc<ActionBase, FSharpOption<IProgramUnitCaller>>
        {
            internal static readonly ProgramUnitCallerFilter Instance = new ProgramUnitCallerFilter();

            [DebuggerNonUserCode]
            internal ProgramUnitCallerFilter()
            {
            }

            public override FSharpOption<IProgramUnitCaller> Invoke(ActionBase action)
            {
                IProgramUnitCaller caller = action as IProgramUnitCaller;
                // Callers that fail validation are filtered out here. Validation counts as passed
                // only when it returns null.
                if (caller != null && action.ValidateProperties() == null)
                {
                    return FSharpOption<IProgramUnitCaller>.Some(caller);
                }

                return null;
            }
        }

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

        [Serializable]
        internal sealed class TableActionPairSelector : FSharpFunc<ActionBase, Tuple<Table, ActionBase>[]>
        {
            public FSharpOption<string> groupNameFilter;

            [DebuggerNonUserCode]
            internal TableActionPairSelector(FSharpOption<string> groupName)
            {
                groupNameFilter = groupName;
            }

            public override Tuple<Table, ActionBase>[] Invoke(ActionBase action)
            {
                Collection<ModelMetaDataset> inputs = action.Input;
                return SeqModule.ToArray(SeqModule.Choose(new OtherGroupTablePairSelector(groupNameFilter, action), inputs));
            }
        }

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
                // Datasets without a table never match.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(dataset.Table, (Table)null))
                {
                    // Tables are matched by name only, using ordinal comparison.
                    return string.Equals(dataset.Table.Name, tableFilter.Name);
                }

                return false;
            }
        }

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
                // Groups are compared by name, so any group that shares the given group's name is
                // excluded as well.
                return !string.Equals(group.Name, groupToExclude.Name);
            }
        }

        [Serializable]
        internal sealed class ParameterNameResultMapper : FSharpFunc<ParameterBase, Tuple<string, FSharpOption<Cell>>>
        {
            internal static readonly ParameterNameResultMapper Instance = new ParameterNameResultMapper();

            [DebuggerNonUserCode]
            internal ParameterNameResultMapper()
            {
            }

            public override Tuple<string, FSharpOption<Cell>> Invoke(ParameterBase parameter)
            {
                return new Tuple<string, FSharpOption<Cell>>(parameter.Name, parameter.Result);
            }
        }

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

        [Serializable]
        internal sealed class ConnectorDefinitionKeyMapper : FSharpFunc<IActionWithDataConnector, Tuple<DataConnectorDefinitionType, bool, string>>
        {
            internal static readonly ConnectorDefinitionKeyMapper Instance = new ConnectorDefinitionKeyMapper();

            [DebuggerNonUserCode]
            internal ConnectorDefinitionKeyMapper()
            {
            }

            public override Tuple<DataConnectorDefinitionType, bool, string> Invoke(IActionWithDataConnector action)
            {
                DataConnectorDefinition definition = action.DataConnectorDefinition;
                return new Tuple<DataConnectorDefinitionType, bool, string>(definition.Type, definition.IsShared, definition.Name);
            }
        }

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
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(dataset.Table, (Table)null))
                {
                    // This matches on the dataset table's group name, compared with the group's
                    // name.
                    return string.Equals(dataset.Table.GroupName, groupToMatch.Name);
                }

                return false;
            }
        }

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
                // Tables are excluded by name, so the given table, and any table with the same
                // name, are left out of the candidates.
                return !string.Equals(table.Name, tableToExclude.Name);
            }
        }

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
                    // An action with no program path is skipped before validation runs.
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

                return null;
            }
        }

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
        /// Pairs every path an action reports with that action, so the dependency kinds can be
        /// traced back later.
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
                // Only actions that expose path dependencies and pass validation are asked for
                // paths.
                if (pathAction != null && action.ValidateProperties() == null)
                {
                    Tuple<PathInfo, ActionBase>[] collected;
                    try
                    {
                        // Paths are collected with the current parameters, so the result can
                        // change when parameter values change.
                        PathInfo[] paths = pathAction.CollectPathDependencies(parameters);
                        if (paths == null)
                        {
                            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                        }

                        Tuple<PathInfo, ActionBase>[] pairs = new Tuple<PathInfo, ActionBase>[paths.Length];
                        for (int i = 0; i < pairs.Length; i++)
                        {
                            pairs[i] = new Tuple<PathInfo, ActionBase>(paths[i], action);
                        }

                        collected = pairs;
                    }
                    catch (Exception)
                    {
                        collected = Array.Empty<Tuple<PathInfo, ActionBase>>();
                    }

                    return collected;
                }

                return Array.Empty<Tuple<PathInfo, ActionBase>>();
            }
        }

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
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(dataset.Table, (Table)null))
                {
                    // A dataset without a table, or an action without a table, contributes
                    // nothing. Inputs that read the action's own table are excluded by name.
                    if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(sourceAction.Table, (Table)null) && !string.Equals(dataset.Table.Name, sourceAction.Table.Name))
                    {
                        bool isOtherGroup;
                        // With no group filter, every other table counts. With a filter, tables
                        // whose group name equals the filter are dropped, so only tables in other
                        // groups remain.
                        if (groupNameOption == null)
                        {
                            isOtherGroup = true;
                        }
                        else
                        {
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

        [Serializable]
        internal sealed class DataConnectorActionFilter : FSharpFunc<ActionBase, FSharpOption<IActionWithDataConnector>>
        {
            internal static readonly DataConnectorActionFilter Instance = new DataConnectorActionFilter();

            [DebuggerNonUserCode]
            internal DataConnectorActionFilter()
            {
            }

            public override FSharpOption<IActionWithDataConnector> Invoke(ActionBase action)
            {
                IActionWithDataConnector connectorAction = action as IActionWithDataConnector;
                if (connectorAction != null)
                {
                    DataConnectorDefinition definition = connectorAction.DataConnectorDefinition;
                    bool isValid;
                    // Actions with no connector definition, or that fail validation, are left out
                    // of the connector report.
                    if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(definition, (DataConnectorDefinition)null))
                    {
                        isValid = action.ValidateProperties() == null;
                    }
                    else
                    {
                        isValid = false;
                    }

                    if (isValid)
                    {
                        return FSharpOption<IActionWithDataConnector>.Some(connectorAction);
                    }
                }

                return null;
            }
        }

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

        #region Internal helper funtions - private

        /// <summary>
        /// Computes the hash code of a FindConnectorResult
        /// </summary>
        internal static int ComputeConnectorResultHash(IEqualityComparer comparer, ModelDependencies.FindConnectorResult result, Unit unit)
        {
            int hash;
            // Tag 0 (Found) is handled by the default branch. Any tag outside 1 to 4 is therefore
            // cast as Found, so a new case needs its own branch here.
            switch (result.Tag)
            {
                case 1:
                    {
                        ModelDependencies.FindConnectorResult.NameParameterIsNotDefined notDefined = (ModelDependencies.FindConnectorResult.NameParameterIsNotDefined)result;
                        hash = 1;
                        string name = notDefined.notDefinedName;
                        int nameHash = name == null ? 0 : name.GetHashCode();
                        // Cases 1 to 4 seed the hash with their own tag, so equal names in
                        // different cases still hash apart. For a tag of 1 the mixing term is (1
                        // << 6) + (1 >> 2) = 64, giving -1640531527 + nameHash + 64.
                        hash = -1640531527 + (nameHash + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 2:
                    {
                        ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated notEvaluated = (ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated)result;
                        hash = 2;
                        string name = notEvaluated.notEvaluatedName;
                        int nameHash = name == null ? 0 : name.GetHashCode();
                        hash = -1640531527 + (nameHash + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 3:
                    {
                        ModelDependencies.FindConnectorResult.NotFoundExplicit notFoundExplicit = (ModelDependencies.FindConnectorResult.NotFoundExplicit)result;
                        hash = 3;
                        string name = notFoundExplicit.explicitNameValue;
                        int nameHash = name == null ? 0 : name.GetHashCode();
                        hash = -1640531527 + (nameHash + ((hash << 6) + (hash >> 2)));
                        // For the two not-found cases the name is folded in before the shared
                        // flag. A shared and a local connector with the same name are equal only
                        // in name, and hash differently.
                        hash = -1640531527 + ((notFoundExplicit.sharedFlag ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 4:
                    {
                        ModelDependencies.FindConnectorResult.NotFoundByParam notFoundByParam = (ModelDependencies.FindConnectorResult.NotFoundByParam)result;
                        hash = 4;
                        string name = notFoundByParam.byParamName;
                        int nameHash = name == null ? 0 : name.GetHashCode();
                        hash = -1640531527 + (nameHash + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + ((notFoundByParam.isSharedFlag ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                default:
                    {
                        ModelDependencies.FindConnectorResult.Found found = (ModelDependencies.FindConnectorResult.Found)result;
                        hash = 0;
                        // Found hashes only the connector object and starts from 0. Two results
                        // holding equal connectors get equal hashes.
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, found.dataConnector) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
            }
        }

        /// <summary>
        /// Implements the IEquatable interface
        /// for FindConnectorResult
        /// </summary>
        internal static bool ConnectorResultsEqualWithComparer(FindConnectorResult first,
            FindConnectorResult second,
            IEqualityComparer comparer,
            Unit unit)
        {
            // Values from different cases are never equal, even when they carry the same name.
            // Comparing tags first is what lets each branch below cast both arguments to the same
            // case type.
            if (first.caseTag == second.caseTag)
            {
                switch (first.Tag)
                {
                    case 1:
                        {
                            ModelDependencies.FindConnectorResult.NameParameterIsNotDefined nameParameterIsNotDefined = (ModelDependencies.FindConnectorResult.NameParameterIsNotDefined)first;
                            ModelDependencies.FindConnectorResult.NameParameterIsNotDefined nameParameterIsNotDefined2 = (ModelDependencies.FindConnectorResult.NameParameterIsNotDefined)second;
                            return string.Equals(nameParameterIsNotDefined.notDefinedName, nameParameterIsNotDefined2.notDefinedName);
                        }
                    case 2:
                        {
                            ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated nameParameterIsNotEvaluated = (ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated)first;
                            ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated nameParameterIsNotEvaluated2 = (ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated)second;
                            return string.Equals(nameParameterIsNotEvaluated.notEvaluatedName, nameParameterIsNotEvaluated2.notEvaluatedName);
                        }
                    case 3:
                        {
                            ModelDependencies.FindConnectorResult.NotFoundExplicit notFoundExplicit = (ModelDependencies.FindConnectorResult.NotFoundExplicit)first;
                            ModelDependencies.FindConnectorResult.NotFoundExplicit notFoundExplicit2 = (ModelDependencies.FindConnectorResult.NotFoundExplicit)second;
                            // The shared flag must match as well as the name. An explicit name
                            // missing from the shared collection is different from the same name
                            // missing from the local one.
                            if (notFoundExplicit.sharedFlag == notFoundExplicit2.sharedFlag)
                            {
                                return string.Equals(notFoundExplicit.explicitNameValue, notFoundExplicit2.explicitNameValue);
                            }

                            return false;
                        }
                    case 4:
                        {
                            ModelDependencies.FindConnectorResult.NotFoundByParam notFoundByParam = (ModelDependencies.FindConnectorResult.NotFoundByParam)first;
                            ModelDependencies.FindConnectorResult.NotFoundByParam notFoundByParam2 = (ModelDependencies.FindConnectorResult.NotFoundByParam)second;
                            if (notFoundByParam.isSharedFlag == notFoundByParam2.isSharedFlag)
                            {
                                return string.Equals(notFoundByParam.byParamName, notFoundByParam2.byParamName);
                            }

                            return false;
                        }
                    default:
                        {
                            ModelDependencies.FindConnectorResult.Found found = (ModelDependencies.FindConnectorResult.Found)first;
                            ModelDependencies.FindConnectorResult.Found found2 = (ModelDependencies.FindConnectorResult.Found)second;
                            // Only the Found case uses the supplied comparer. The string cases
                            // always compare by ordinal string equality.
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, found.dataConnector, found2.dataConnector);
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Implements the IEquatable interface
        /// for FindConnectorResult
        /// </summary>
        internal static bool ConnectorResultsEqual(ModelDependencies.FindConnectorResult first,
            ModelDependencies.FindConnectorResult second,
            Unit unit)
        {
            // This follows the same case rules as the comparer-aware overload, so the two
            // overloads must be changed together.
            if (first.caseTag == second.caseTag)
            {
                switch (first.Tag)
                {
                    case 1:
                        {
                            ModelDependencies.FindConnectorResult.NameParameterIsNotDefined nameParameterIsNotDefined = (ModelDependencies.FindConnectorResult.NameParameterIsNotDefined)first;
                            ModelDependencies.FindConnectorResult.NameParameterIsNotDefined nameParameterIsNotDefined2 = (ModelDependencies.FindConnectorResult.NameParameterIsNotDefined)second;
                            return string.Equals(nameParameterIsNotDefined.notDefinedName, nameParameterIsNotDefined2.notDefinedName);
                        }
                    case 2:
                        {
                            ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated nameParameterIsNotEvaluated = (ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated)first;
                            ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated nameParameterIsNotEvaluated2 = (ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated)second;
                            return string.Equals(nameParameterIsNotEvaluated.notEvaluatedName, nameParameterIsNotEvaluated2.notEvaluatedName);
                        }
                    case 3:
                        {
                            ModelDependencies.FindConnectorResult.NotFoundExplicit notFoundExplicit = (ModelDependencies.FindConnectorResult.NotFoundExplicit)first;
                            ModelDependencies.FindConnectorResult.NotFoundExplicit notFoundExplicit2 = (ModelDependencies.FindConnectorResult.NotFoundExplicit)second;
                            if (notFoundExplicit.sharedFlag == notFoundExplicit2.sharedFlag)
                            {
                                return string.Equals(notFoundExplicit.explicitNameValue, notFoundExplicit2.explicitNameValue);
                            }

                            return false;
                        }
                    case 4:
                        {
                            ModelDependencies.FindConnectorResult.NotFoundByParam notFoundByParam = (ModelDependencies.FindConnectorResult.NotFoundByParam)first;
                            ModelDependencies.FindConnectorResult.NotFoundByParam notFoundByParam2 = (ModelDependencies.FindConnectorResult.NotFoundByParam)second;
                            if (notFoundByParam.isSharedFlag == notFoundByParam2.isSharedFlag)
                            {
                                return string.Equals(notFoundByParam.byParamName, notFoundByParam2.byParamName);
                            }

                            return false;
                        }
                    default:
                        {
                            ModelDependencies.FindConnectorResult.Found found = (ModelDependencies.FindConnectorResult.Found)first;
                            ModelDependencies.FindConnectorResult.Found found2 = (ModelDependencies.FindConnectorResult.Found)second;
                            // This overload compares the connectors with F# ER equality and uses
                            // no external comparer. It backs IEquatable and the object Equals
                            // override.
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(found.dataConnector, found2.dataConnector);
                        }
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Finds a DataConnector in the specified collection
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isShared"></param>
        /// <param name="sharedConnectors"></param>
        /// <param name="localConnectors"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1,
        1,
        1
        })]
        internal static FSharpOption<DataConnectorBase> FindConnectorByName(string name, 
            bool isShared, 
            DataConnectorCollection sharedConnectors,
            DataConnectorCollection localConnectors)
        {
            DataConnectorCollection dataConnectorCollection;
            // The collection is chosen from the shared flag alone. The name is looked up only in
            // that one collection, never in the other as a fallback.
            if (isShared)
            {
                dataConnectorCollection = sharedConnectors;
            }
            else
            {
                dataConnectorCollection = localConnectors;
            }

            // A null or empty name gives None without any lookup. A parameter whose content is
            // empty therefore reports as not found rather than failing.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            DataConnectorBase connector = dataConnectorCollection.FindByKey(name);
            // The lookup is expected to return null for an unknown key, and that null becomes None
            // here.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(connector, (DataConnectorBase)null))
            {
                return null;
            }

            return FSharpOption<DataConnectorBase>.Some(connector);
        }

        /// <summary>
        /// Gets the connector references of the specified connector
        /// </summary>
        /// <param name="sharedConnectors"></param>
        /// <param name="localConnectors"></param>
        /// <param name="parameters"></param>
        /// <param name="connector"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1,
        1,
        1
        })]
        internal static ModelDependencies.ConnectorInfo BuildConnectorInfo(DataConnectorCollection sharedConnectors, 
            DataConnectorCollection localConnectors, 
            IDictionary<string, FSharpOption<Cell>> parameters,
            DataConnectorDefinition connector)
        {
            string text;
            // Explicit definitions carry the connector name directly. ParameterContent definitions
            // carry a parameter name, and that parameter's current value names the connector.
            switch (connector.Type)
            {
                case DataConnectorDefinitionType.Explicit:
                    {
                        text = connector.Name;
                        FSharpOption<DataConnectorBase> found = FindConnectorByName(text, connector.IsShared, sharedConnectors, localConnectors);
                        FindConnectorResult result;
                        if (found != null)
                        {
                            result = FindConnectorResult.NewFound(found.Value);
                        }
                        else
                        {
                            // The explicit name that was not found is recorded, together with the
                            // collection it was looked for in.
                            result = FindConnectorResult.NewNotFoundExplicit(connector.IsShared, text);
                        }

                        // For explicit definitions, Name is the connector name, ParameterName is
                        // None and IsExplicit is true.
                        return new ModelDependencies.ConnectorInfo(FSharpOption<string>.Some(text), null, true, result, connector.IsShared);
                    }
                case DataConnectorDefinitionType.ParameterContent:
                    {
                        text = connector.Name;
                        FSharpOption<Cell> value;
                        // There are three outcomes for a parameter. If the name is absent from the
                        // dictionary, the result is NameParameterIsNotDefined. If it is present
                        // with no result, the result is NameParameterIsNotEvaluated. If it has a
                        // value, the cell content is used as the connector name.
                        if (parameters.TryGetValue(text, out value))
                        {
                            if (value != null)
                            {
                                string content = value.Value.Content;
                                FSharpOption<DataConnectorBase> found = FindConnectorByName(content, connector.IsShared, sharedConnectors, localConnectors);
                                FindConnectorResult result;
                                if (found != null)
                                {
                                    result = FindConnectorResult.NewFound(found.Value);
                                }
                                else
                                {
                                    // The result records the parameter name, not the content that
                                    // failed to match. Name still holds the content so both can be
                                    // shown.
                                    result = FindConnectorResult.NewNotFoundByParam(connector.IsShared, text);
                                }

                                return new ModelDependencies.ConnectorInfo(FSharpOption<string>.Some(content), FSharpOption<string>.Some(text), false, result, connector.IsShared);
                            }

                            // No content is available, so Name is None and only the parameter name
                            // is kept.
                            return new ModelDependencies.ConnectorInfo(null, FSharpOption<string>.Some(text), false, FindConnectorResult.NewNameParameterIsNotEvaluated(text), connector.IsShared);
                        }

                        return new ModelDependencies.ConnectorInfo(null, FSharpOption<string>.Some(text), false, FindConnectorResult.NewNameParameterIsNotDefined(text), connector.IsShared);
                    }
                default:
                    // Only the two definition types above are handled. Any other type fails hard
                    // instead of producing a partial record.
                    return Helper.systemfail<ModelDependencies.ConnectorInfo>(StringLookup.LookupString(-1667717661));
            }
        }

        /// <summary>
        /// Builds the grouping key of a callable unit
        /// </summary>
        internal static Tuple<CallableUnitType, bool, string> DescribeCallableUnit(CallableUnitDefinition definition)
        {
            // The grouping key is (unit type, flag, text). For procedures the text is the module
            // name and the flag says whether that name is a constant. For other unit types the
            // text is the project file path and the flag says whether the path comes from a
            // parameter. The meaning of the flag therefore depends on the unit type.
            if (definition.Type == CallableUnitType.Procedure)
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
            // Only actions that call a program unit and pass property validation are counted. The
            // rest are dropped before grouping, so one invalid action does not stop the report.
            Tuple<Tuple<CallableUnitType, bool, string>, IProgramUnitCaller[]>[] groups = ArrayModule.GroupBy<IProgramUnitCaller, Tuple<CallableUnitType, bool, string>>(CallableUnitKeySelector.Instance, ArrayModule.Choose<ActionBase, IProgramUnitCaller>(ProgramUnitCallerFilter.Instance, actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            CallDependency[] result = new CallDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var group = groups[i];
                // The flag comes from the grouping key, so it means "constant module name" for
                // procedures and "parameter path" otherwise.
                bool isExplicitModuleName = group.Item1.Item2;
                IProgramUnitCaller[] callers = group.Item2;
                // All callers in a group share the same key, so the first caller's definition
                // stands for the whole group.
                CallableUnitDefinition callableUnitDefinition = callers[0].CallableUnitDefinition;
                string callableUnitFilePathOrUnitName;
                if (callableUnitDefinition.Type == CallableUnitType.Procedure)
                {
                    // The name is resolved against the current parameters with no dataset. A
                    // parameter-driven name therefore reflects the values at the time of the call.
                    callableUnitFilePathOrUnitName = callableUnitDefinition.ModuleName.GetTextValue(parameters, (MetaDataset)null, false);
                }
                else
                {
                    callableUnitFilePathOrUnitName = callableUnitDefinition.ProjectFileName.GetPathValue(parameters, (MetaDataset)null);
                }

                if (callers == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] calledFrom = new ActionDependencyKind[callers.Length];
                for (int j = 0; j < calledFrom.Length; j++)
                {
                    IProgramUnitCaller caller = callers[j];
                    // Each caller keeps its own dependency kind, so one entry can list different
                    // kinds of use.
                    calledFrom[j] = new ActionDependencyKind((ActionBase)caller, caller.DependencyKind);
                }

                // Surrounding double quotes are stripped from the unit name before display. For
                // example, "Load" becomes Load.
                result[i] = new CallDependency(callableUnitDefinition.UnitName.Trim('"'), callableUnitFilePathOrUnitName, callableUnitDefinition, calledFrom, isExplicitModuleName);
            }

            return result;
        }

        /// <summary>
        /// Builds the grouping key of a data connector definition
        /// </summary>
        internal static Tuple<DataConnectorDefinitionType, bool, string> DescribeConnectorDefinition(DataConnectorDefinition definition)
        {
            return new Tuple<DataConnectorDefinitionType, bool, string>(definition.Type, definition.IsShared, definition.Name);
        }

        /// <summary>
        /// Gets the DataConnectorDependency references of the specified actions
        /// </summary>
        /// <param name="sharedConnectors"></param>
        /// <param name="localConnectors"></param>
        /// <param name="parameters"></param>
        /// <param name="actions"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1,
        1,
        1
        })]
        internal static ConnectorDependency[] BuildConnectorDependencies(DataConnectorCollection sharedConnectors, 
            DataConnectorCollection localConnectors, 
            ParameterCollection parameters, 
            ActionBase[] actions)
        {
            // This snapshot maps each parameter name to its current result. Connector names held
            // in parameters are resolved against it once for all groups.
            IDictionary<string, FSharpOption<Cell>> parameterValues = ExtraTopLevelOperators.CreateDictionary<string, FSharpOption<Cell>>(SeqModule.Map<ParameterBase, Tuple<string, FSharpOption<Cell>>>(ParameterNameResultMapper.Instance, parameters));
            // Actions are grouped by (definition type, shared, name). An explicit name and a
            // parameter of the same text are never merged, and neither are the shared and local
            // variants of one name.
            Tuple<Tuple<DataConnectorDefinitionType, bool, string>, IActionWithDataConnector[]>[] groups = ArrayModule.GroupBy<IActionWithDataConnector, Tuple<DataConnectorDefinitionType, bool, string>>(ConnectorDefinitionKeyMapper.Instance, ArrayModule.Choose<ActionBase, IActionWithDataConnector>(DataConnectorActionFilter.Instance, actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            ConnectorDependency[] result = new ConnectorDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                IActionWithDataConnector[] connectorActions = groups[i].Item2;
                DataConnectorDefinition dataConnectorDefinition = connectorActions[0].DataConnectorDefinition;
                // The connector is resolved once per group, from the first action's definition,
                // because every action in the group has the same key.
                ModelDependencies.ConnectorInfo connectorInfo = BuildConnectorInfo(sharedConnectors, localConnectors, parameterValues, dataConnectorDefinition);
                string name;
                if (dataConnectorDefinition.Type == DataConnectorDefinitionType.ParameterContent)
                {
                    // Parameter-driven names are shown in curly braces, so they can be told apart
                    // from literal connector names in the report.
                    name = StringUtil.InCurlyBraces(dataConnectorDefinition.Name);
                }
                else
                {
                    name = dataConnectorDefinition.Name;
                }

                FindConnectorResult findResult = connectorInfo.connectorResult;
                FSharpOption<DataConnectorBase> connector;
                // Only tag 0 (Found) yields a connector. Every not-found or parameter case leaves
                // the connector as None.
                if (findResult.Tag == 0)
                {
                    ModelDependencies.FindConnectorResult.Found found = (ModelDependencies.FindConnectorResult.Found)findResult;
                    connector = FSharpOption<DataConnectorBase>.Some(found.dataConnector);
                }
                else
                {
                    connector = null;
                }

                if (connectorActions == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] usedFrom = new ActionDependencyKind[connectorActions.Length];
                for (int j = 0; j < usedFrom.Length; j++)
                {
                    IActionWithDataConnector val = connectorActions[j];
                    usedFrom[j] = new ActionDependencyKind((ActionBase)val, val.DependencyKind);
                }

                // The shared flag is taken from the definition, not from the result, so it is set
                // even when nothing was found.
                result[i] = new ConnectorDependency(name, dataConnectorDefinition, usedFrom, dataConnectorDefinition.IsShared, connector);
            }

            return result;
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
            // Each action contributes one (table, action) pair per input table that belongs to
            // another table. The pairs are grouped by table name, so tables with equal names merge
            // into one entry.
            Tuple<string, Tuple<Table, ActionBase>[]>[] groups = ArrayModule.GroupBy<Tuple<Table, ActionBase>, string>(TablePairNameSelector.Instance, ArrayModule.Collect<ActionBase, Tuple<Table, ActionBase>>(new TableActionPairSelector(optGroupName), actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            TableDependency[] result = new TableDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                Tuple<Table, ActionBase>[] pairs = groups[i].Item2;
                // The first pair's table represents every pair in the group, since they share the
                // table name.
                Table table = pairs[0].Item1;
                if (pairs == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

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
                    // Table dependencies always get the kind USE_TO_DEPEND, whatever the action
                    // is.
                    kinds[j] = new ActionDependencyKind(dependingActions[j], DependencyKind.USE_TO_DEPEND);
                }

                result[i] = new TableDependency(table, kinds);
            }

            return result;
        }

        /// <summary>
        /// Builds the grouping key of a program path
        /// </summary>
        internal static Tuple<TypifiedPathType, string> DescribeTypifiedPath(TypifiedPath path)
        {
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
            // Actions are grouped by (path type, raw path value). The same file reached through a
            // constant and through a parameter gives two entries.
            Tuple<Tuple<TypifiedPathType, string>, IActionWithExternalProgram[]>[] groups = ArrayModule.GroupBy<IActionWithExternalProgram, Tuple<TypifiedPathType, string>>(ExternalProgramPathMapper.Instance, ArrayModule.Choose<ActionBase, IActionWithExternalProgram>(ExternalProgramActionFilter.Instance, actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            ProgramDependency[] result = new ProgramDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                IActionWithExternalProgram[] iweps = groups[i].Item2;
                TypifiedPath typifiedProgramPath = iweps[0].ProgramPath;
                Tuple<string, string> paths;
                switch (typifiedProgramPath.Type)
                {
                    // A constant path is shown by file name only, with the resolved absolute path
                    // alongside. For example, C:\tools\run.exe is shown as run.exe.
                    case TypifiedPathType.Constant:
                        // The project used for resolving the path is taken from the first action
                        // passed in, not from the group's own action.
                        paths = new Tuple<string, string>(System.IO.Path.GetFileName(typifiedProgramPath.Value), typifiedProgramPath.GetAbsolutePathValue(actions[0].Project, parameters, (MetaDataset)null));
                        break;
                    case TypifiedPathType.Parameter:
                        // A parameter path is shown as the parameter name in curly braces. The
                        // absolute path is resolved from the current parameter values.
                        paths = new Tuple<string, string>(StringUtil.InCurlyBraces(typifiedProgramPath.Value), typifiedProgramPath.GetAbsolutePathValue(actions[0].Project, parameters, (MetaDataset)null));
                        break;
                    case TypifiedPathType.EnvironmentParameter:
                        // An environment parameter is shown in brackets and is not resolved here,
                        // so its full path is always empty.
                        paths = new Tuple<string, string>(StringUtil.InBrackets(typifiedProgramPath.Value), string.Empty);
                        break;
                    default:
                        // Any other path type fails hard.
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
                    callers[j] = (ActionBase)iweps[j];
                }

                if (callers == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] usedFrom = new ActionDependencyKind[callers.Length];
                for (int j = 0; j < usedFrom.Length; j++)
                {
                    // Every program dependency is recorded with the kind CALLS.
                    usedFrom[j] = new ActionDependencyKind(callers[j], DependencyKind.CALLS);
                }

                result[i] = new ProgramDependency(programPath, fullPath, usedFrom, ProgramDependency.ConvertPathType(typifiedProgramPath.Type));
            }

            return result;
        }

        /// <summary>
        /// Builds the grouping key of a path
        /// </summary>
        internal static Tuple<string, PathDefinitionType, bool, string, PathDefinitionType> DescribePathInfo(PathInfo pathInfo)
        {
            // The key is (first part value, first type, folder flag, second part value, second
            // type). When the second part is missing, an empty constant is used, so it groups
            // together with an explicit empty constant second part.
            PathDefinitionType secondPartType;
            string secondPart;
            PathDefinition secondPartDefinition = pathInfo.SecondPartDefinition;
            if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(secondPartDefinition, (PathDefinition)null))
            {
                secondPart = pathInfo.SecondPartDefinition.ConfigValue;
                secondPartType = pathInfo.SecondPartDefinition.Type;
            }
            else
            {
                secondPart = string.Empty;
                secondPartType = PathDefinitionType.Constant;
            }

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
            Tuple<Tuple<string, PathDefinitionType, bool, string, PathDefinitionType>, Tuple<PathInfo, ActionBase>[]>[] groups = ArrayModule.GroupBy<Tuple<PathInfo, ActionBase>, Tuple<string, PathDefinitionType, bool, string, PathDefinitionType>>(PathInfoKeySelector.Instance, ArrayModule.Collect<ActionBase, Tuple<PathInfo, ActionBase>>(new PathDependencyCollector(parameters), actions));
            if (groups == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            PathDependency[] result = new PathDependency[groups.Length];
            for (int i = 0; i < result.Length; i++)
            {
                Tuple<PathInfo, ActionBase>[] paGroup = groups[i].Item2;
                // The first path in the group stands for the group's key.
                PathInfo key = paGroup[0].Item1;
                if (paGroup == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }

                ActionDependencyKind[] usedFrom = new ActionDependencyKind[paGroup.Length];
                for (int j = 0; j < usedFrom.Length; j++)
                {
                    Tuple<PathInfo, ActionBase> val = paGroup[j];
                    // The dependency kind comes from each path, not from the action, so one action
                    // can appear with several kinds.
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
            var parameters = model.Parameter;
            ActionCollection availableActions = table.Actions;

            // Parameters come from the model, not from the table, so parameter-driven unit names
            // resolve against model-wide values.
            return BuildCallDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        public static CallDependency[] GetCallsForGroup(Model model, Group group)
        {
            var parameters = model.Parameter;
            var availableActions = group.Actions;

            return BuildCallDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }

        public static CallDependency[] GetCallsForModule(Model model, Module modul)
        {
            var parameters = model.Parameter;
            var availableActions = modul.Actions;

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

            // No group filter is passed, so every input table other than the table itself counts
            // as a dependency.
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

            // The table itself is removed from the candidates before searching for tables that
            // depend on it.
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

            // The group's own name is passed as the filter, so tables in the same group are not
            // reported. The remaining table dependencies are then grouped by group name.
            Tuple<string, TableDependency[]>[] array = ArrayModule.GroupBy<TableDependency, string>(groupNameSelector, BuildTableDependencies(FSharpOption<string>.Some(group.Name), actions));
            if (array == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }

            GroupDependency[] array2 = new GroupDependency[array.Length];
            for (int i = 0; i < array2.Length; i++)
            {
                TableDependency[] tableDependencies = array[i].Item2;
                // The group object is taken from the first table of each bucket, and the action
                // kinds of all its tables are joined together.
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

            // The group itself is removed from the candidates before searching for groups that
            // depend on it.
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

            // Local connectors come from the model's project. Shared connectors are supplied by
            // the caller.
            return BuildConnectorDependencies(sharedConnectors, model.Project.DataConnectors, model.Parameter, actions);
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

            return BuildConnectorDependencies(sharedConnectors, model.Project.DataConnectors, model.Parameter, actions);
        }

        /// <summary>
        /// Gets all dataconnector dependencies of the actions of a specified module
        /// </summary>
        /// <param name="sharedConnectors"></param>
        /// <param name="model"></param>
        /// <param name="modul"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[]
        {
        1,
        1,
        1
        })]
        public static ConnectorDependency[] GetConnectorsForModule(DataConnectorCollection sharedConnectors, Model model, Module modul)
        {
            var availableActions = modul.Actions;
            ActionBase[] actions = SeqModule.ToArray<ActionBase>(availableActions);

            return BuildConnectorDependencies(sharedConnectors, model.Project.DataConnectors, model.Parameter, actions);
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
            ParameterCollection parameters = model.Parameter;
            ActionCollection availableActions = table.Actions;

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
            ParameterCollection parameters = model.Parameter;
            var availableActions = group.Actions;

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
            ParameterCollection parameters = model.Parameter;
            var availableActions = modul.Actions;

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
            ParameterCollection parameters = model.Parameter;
            ActionCollection availableActions = table.Actions;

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
            ParameterCollection parameters = model.Parameter;
            var availableActions = group.Actions;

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
            ParameterCollection parameters = model.Parameter;
            var availableActions = modul.Actions;

            return BuildPathDependencies(parameters, SeqModule.ToArray<ActionBase>(availableActions));
        }
    }
}
