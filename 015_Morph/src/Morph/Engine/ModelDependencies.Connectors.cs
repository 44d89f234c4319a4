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
                result[i] = new ConnectorDependency(name, dataConnectorDefinition, usedFrom, dataConnectorDefinition.IsShared, OptionModule.ToObj(connector));
            }

            return result;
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

            return BuildConnectorDependencies(sharedConnectors, model.Project.DataConnectors, model.parameters, actions);
        }
    }
}
