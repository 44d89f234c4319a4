using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Library;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Parsing
{
    /// <summary>
    /// Parsed abstract syntax tree.
    /// </summary>
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SuppressMessage("Style", "IDE1006", Justification = "FSharpy", Scope = "type")]
    [SuppressMessage("Naming", "RCS1141:Add 'param' element to documentation comment.", Justification = "FSharpy", Scope = "member")]
    [SuppressMessage("Design", "MA0048:File name must match type name", Justification = "FSharpy", Scope = "type")]
    [SuppressMessage("Readability", "RCS1023:Use block body for local functions.", Justification = "FSharpy", Scope = "type")]
    [SuppressMessage("Readability", "RCS1240:Operator is unnecessarily parenthesized.", Justification = "FSharpy", Scope = "member")]
    [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "FSharpy", Scope = "member")]
    [SuppressMessage("Usage", "CA2226:Operators should have symmetrical overloads", Justification = "FSharpy", Scope = "member")]
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1025:Code should not contain multiple whitespace in a row", Justification = "FSharpy", Scope = "type")]
    [SuppressMessage("Naming", "MA0051: Method is too long", Justification = "FSharpy", Scope = "member")]
    [SuppressMessage("Maintainability", "CA1502: Avoid excessive complexity", Justification = "FSharpy", Scope = "member")]
    [SuppressMessage("Roslynator", "RCS1037:Remove trailing white-space.", Justification = "FSharpy", Scope = "type")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class AstNode : IEquatable<AstNode>, System.Collections.IStructuralEquatable {
    
        // The tag is 0 to 5, in the same order as the case classes below. It is set once by each
        // case constructor through base(n) and never changes. The Is* properties, Tag, and the tag
        // check in Equals all rely on a case class passing the matching number.
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;
        // The constructor is internal, so only the nested case classes in this assembly can set a
        // tag. A new case would need a fresh tag, its own New* factory and Is* property, and
        // handling in AstNodeComparer.
        [DebuggerNonUserCode()]
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
        internal AstNode(int tag) { this._tag = tag; }
        /// <summary>
        /// Creates an 'Argument' value
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase,0)]
        [DebuggerNonUserCode()]
        public static AstNode NewArgument(Cell _value) => new Argument(_value);
        
        /// <summary>
        /// Returns true if this is a 'Argument' value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsArgument { get => _tag == 0; }
        /// <summary>
        /// Creates a 'RefField' value
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase,1)]
        [DebuggerNonUserCode()]
        public static AstNode NewRefField(string _fieldName) => new RefField(_fieldName);
        
        /// <summary>
        /// Returns true if this is a 'RefField' value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsRefField { get => _tag == 1; }
        /// <summary>
        /// Creates a 'RefParam' value
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase,2)]
        [DebuggerNonUserCode()]
        public static AstNode NewRefParam(string _paramName) => new RefParam(_paramName);
        
        /// <summary>
        /// Returns true if this is a 'RefParam' value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsRefParam { get => _tag == 2; }
        /// <summary>
        /// Creates a 'Variable' value
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase,3)]
        [DebuggerNonUserCode()]
        public static AstNode NewVariable(string _variableName) => new Variable(_variableName);
        
        /// <summary>
        /// Returns true if this is a 'Variable' value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsVariable { get => _tag == 3; }
        /// <summary>
        /// Creates a 'RegularOperationCall' value
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase,4)]
        [DebuggerNonUserCode()]
        public static AstNode NewRegularOperationCall(OperationCallInfo _operationInfo, AstNodeInfo[] _arguments) => new RegularOperationCall(_operationInfo, _arguments);
        
        /// <summary>
        /// Returns true if this is a 'RegularOperationCall' value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsRegularOperationCall { get => _tag == 4; }
        /// <summary>
        /// Creates a 'SpecialOperationCall' value
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase,5)]
        [DebuggerNonUserCode()]
        public static AstNode NewSpecialOperationCall(SpecialFunction item1, AstNodeInfo item2) => new SpecialOperationCall(item1,item2);
        
        /// <summary>
        /// Returns true if this is a 'SpecialOperationCall' value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSpecialOperationCall { get => _tag == 5; }
        /// <summary>
        /// Returns the tag for this instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag { get => this._tag; }
        // The DebuggerDisplay attribute on AstNode and on each case class calls this method. It is
        // separate from ToString so the debugger view can use its own format string.
        [DebuggerNonUserCode()]
        [SpecialName]
        internal object __DebugDisplay() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AstNode,string>>(new PrintfFormat<FSharpFunc<AstNode,string>, Unit, string, string, string>("%+0A")).Invoke(this); }
        /// <summary>
        /// Prints the contents of the union.
        /// </summary>
        /// <returns>A textual representation of this union.</returns>
        public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AstNode,string>>(new PrintfFormat<FSharpFunc<AstNode,string>,Unit,string,string,AstNode>("%+A")).Invoke(this); }
        /// <summary>
        /// Returns the hash code for the union.
        /// </summary>
        /// <param name="comp">Specifies a comparer</param>
        /// <returns>A hash code.</returns>
        [SuppressMessage("Readability", "RCS1146:Use conditional access.", Justification = "<Pending>")]
        public int GetHashCode(IEqualityComparer comp) { return this == null ? 0 : AstNodeComparer.GetNodeHashCode(comp,this,null); }
        /// <summary>
        /// Returns the hash code for the union.
        /// </summary>
        /// <returns>A hash code.</returns>
        [DebuggerNonUserCode()]
        public sealed override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
        /// <summary>
        /// Indicates whether the values are considered equal according to their tags
        /// </summary>
        /// <param name="obj">The value to compare to this value.</param>
        /// <param name="comp">Specified comparer</param>
        /// <returns>True if the objects are considered equal; otherwise false.</returns>
        [DebuggerNonUserCode()]
        [SuppressMessage("Readability", "RCS1146:Use conditional access.", Justification = "<Pending>")]
        public bool Equals(AstNode obj, IEqualityComparer comp) { return this == null ? obj == null : obj != null && this._tag == obj._tag && AstNodeComparer.NodesEqualWithComparer(this,obj,comp,null); }
        /// <summary>
        /// Indicates whether two values are considered equal according to F# structural equality.
        /// </summary>
        /// <param name="obj">The value to compare</param>
        /// <param name="comp">Specified comparer</param>
        /// <returns>True if the objects are considered equal; otherwise false.</returns>
        [DebuggerNonUserCode()]
        public bool Equals(object obj, IEqualityComparer comp) { return obj is AstNode && this.Equals((AstNode)obj, comp); }
        /// <summary>
        /// Indicates whether the values are considered equal according to their tags
        /// </summary>
        /// <param name="obj">The value to compare to this value.</param>
        /// <returns>True if the objects are considered equal; otherwise false.</returns>
        [SuppressMessage("Readability", "RCS1146:Use conditional access.", Justification = "<Pending>")]
        public bool Equals(AstNode obj) { return this == null ? obj == null : obj != null && this._tag == obj._tag && AstNodeComparer.NodesEqual(this,obj,null); }
        /// <summary>
        /// Indicates whether values are considered equal according to their tags
        /// </summary>
        /// <param name="obj">The value to compare to this instance.</param>
        /// <returns>True if <c>obj</c> is a <c>AstNode</c> and is equal to the current instance; otherwise false.</returns>
        [DebuggerNonUserCode()]
        public sealed override bool Equals(object obj) { return obj is AstNode && this.Equals((AstNode)obj); }

        // This is the debugger view for SpecialOperationCall, named by DebuggerTypeProxy on that
        // class. The hidden Target field keeps the proxy from showing itself as an extra level in
        // the watch window.
        [SpecialName]
        internal sealed class SpecialOperationCallProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal SpecialOperationCall Target;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            public SpecialOperationCallProxy(SpecialOperationCall target) {
                // The debugger builds the proxy from the node it displays, so Target is always the
                // concrete case instance.
                this.Target = target;
            }
        }

        // This is the debugger view for RefField, following the same pattern as the other proxies.
        [SpecialName]
        internal sealed class RefFieldProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RefField Target;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            public RefFieldProxy(RefField target) {
                this.Target = target;
            }
        }

        [SpecialName]
        internal sealed class ArgumentProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Argument Target;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            public ArgumentProxy(Argument target) {
                this.Target = target;
            }
        }

        [SpecialName]
        internal sealed class RefParamProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RefParam Target;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            public RefParamProxy(RefParam target) {
                this.Target = target;
            }
        }

        [SpecialName]
        internal sealed class RegularOperationCallProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RegularOperationCall Target;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            public RegularOperationCallProxy(RegularOperationCall target) {
                this.Target = target;
            }
        }

        [SpecialName]
        internal sealed class VariableProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Variable Target;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            public VariableProxy(Variable target) {
                this.Target = target;
            }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(ArgumentProxy))]
        [SpecialName]
        [Serializable]
        public class Argument : AstNode {
            /// <summary>
            /// The value is held as given; the factory and constructor accept any Cell, including
            /// null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Cell _value;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            internal Argument(Cell value) : base(0) {
                // This is tag 0 through base(0), matching IsArgument and UnionCase index 0 on
                // NewArgument.
                this._value = value;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode()]
            public Cell value { get => this._value; }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(RefFieldProxy))]
        [SpecialName]
        [Serializable]
        public class RefField : AstNode {
            /// <summary>
            /// The name is stored as given, with no check for null or empty. Equality and hashing
            /// treat it as whatever string was passed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _fieldName;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            internal RefField(string fieldName) : base(1) {
                // This is tag 1, matching IsRefField and UnionCase index 1 on NewRefField.
                this._fieldName = fieldName;
            }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode()]
            public string fieldName { get => this._fieldName; }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(RefParamProxy))]
        [SpecialName]
        [Serializable]
        public class RefParam : AstNode {
            /// <summary>
            /// The name is stored as given, with no check for null or empty.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _paramName;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            internal RefParam(string paramName) : base(2) {
                // This is tag 2, matching IsRefParam and UnionCase index 2 on NewRefParam.
                this._paramName = paramName;
            }
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode()]
            public string paramName { get => this._paramName; }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(VariableProxy))]
        [SpecialName]
        [Serializable]
        public class Variable : AstNode {
            /// <summary>
            /// The name is stored as given, with no check for null or empty.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _variableName;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            internal Variable(string variableName) : base(3) {
                // This is tag 3, matching IsVariable and UnionCase index 3 on NewVariable.
                this._variableName = variableName;
            }
            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode()]
            public string variableName { get => this._variableName; }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(RegularOperationCallProxy))]
        [SpecialName]
        [Serializable]
        public class RegularOperationCall : AstNode
        {
            /// <summary>
            /// Both fields are readonly, but only the array reference is fixed; its elements can
            /// still be replaced.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly OperationCallInfo _operationInfo;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly AstNodeInfo[] _arguments;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            internal RegularOperationCall(OperationCallInfo operationInfo, AstNodeInfo[] arguments) : base(4) {
                this._operationInfo = operationInfo;
                // The caller's array is stored by reference, not copied. Later writes to that
                // array change this node's arguments, its equality and its hash.
                this._arguments = arguments;
            }
            /// <summary>
            /// The two numbers are the case tag and the field position within the case. F#
            /// reflection and printing read these, so they must match base(4) and the constructor
            /// argument order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            [DebuggerNonUserCode()]
            public OperationCallInfo operationInfo { get => this._operationInfo; }
            /// <summary>
            /// The array is returned directly, so callers can modify the node's arguments through
            /// this getter.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
            [DebuggerNonUserCode()]
            public AstNodeInfo[] arguments { get => this._arguments; }
        }

        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(SpecialOperationCallProxy))]
        [SpecialName]
        [Serializable]
        public class SpecialOperationCall : AstNode
        {
            /// <summary>
            /// The names follow the Item1/Item2 pattern used for unnamed case fields. The public
            /// properties below expose them with a capital first letter.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly SpecialFunction item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly AstNodeInfo item2;
            [DebuggerNonUserCode()]
            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNode))]
            internal SpecialOperationCall(SpecialFunction item1, AstNodeInfo item2) : base(5) {
                // This is tag 5, matching IsSpecialOperationCall and UnionCase index 5 on
                // NewSpecialOperationCall.
                this.item1 = item1;
                this.item2 = item2;
            }
            /// <summary>
            /// The index pair (5, 0) ties Item1 to the first constructor argument of tag 5.
            /// Renaming the property does not affect this mapping, but reordering the fields does.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            [DebuggerNonUserCode()]
            public SpecialFunction Item1 { get => this.item1; }
            [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
            [DebuggerNonUserCode()]
            public AstNodeInfo Item2 { get => this.item2; }
        }
    }

    /// <summary>
    /// Parsed abstract syntax tree subnode.
    /// This is just a node plus description of the formula it has been taken from.
    /// </summary>
    [Serializable]
    [SuppressMessage("Style", "IDE1006", Justification = "FSharpy", Scope = "type")]
    [SuppressMessage("Design", "MA0048:File name must match type name", Justification = "FSharpy", Scope = "type")]
    [SuppressMessage("Readability", "RCS1023:Use block body for local functions.", Justification = "FSharpy", Scope = "type")]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class AstNodeInfo : IEquatable<AstNodeInfo>, System.Collections.IStructuralEquatable {
    
        /// <summary>
        /// Neither field is readonly, so code inside the assembly can reassign them. Doing so after
        /// the record has been used as a hash key changes its hash and its equality. The field
        /// order matches the CompilationMapping indices 0 and 1 below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]  internal AstNode node;
        /// <summary>
        /// The location takes part in both equality and hashing. Two records with the same node but
        /// different positions in the formula are therefore unequal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]  internal FormulaLocation formulaLocation;
        /// <summary>
        /// Create a <c>AstNodeInfo</c>
        /// </summary>
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AstNodeInfo))]
        public AstNodeInfo(AstNode node, FormulaLocation formulaLocation){
            // Nothing here is validated, so a null node or location is accepted at construction.
            // Such a record then fails later in GetHashCode or Equals.
            this.node = node;
            this.formulaLocation = formulaLocation;
        }
        /// <summary>
        /// The node is exposed read-only here, but the backing field stays assignable inside the
        /// assembly.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        [DebuggerNonUserCode()]
        public AstNode Node { get => node; }
        /// <summary>
        /// The index 1 places the location second in the record layout, even though GetHashCode
        /// folds it in first.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        [DebuggerNonUserCode()]
        public FormulaLocation FormulaLocation { get => formulaLocation; }
        /// <summary>
        /// Prints the contents of the record.
        /// </summary>
        /// <returns>A textual representation of this record.</returns>
        public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AstNodeInfo,string>>(new PrintfFormat<FSharpFunc<AstNodeInfo,string>,Unit,string,string,AstNodeInfo>("%+A")).Invoke(this); }
        /// <summary>
        /// Returns a hash code for this value
        /// </summary>
        /// <param name="comp">Specifies a comparer</param>
        /// <returns>The hash code.</returns>
        [SuppressMessage("Readability", "RCS1146:Use conditional access.", Justification = "<Pending>")]
        public int GetHashCode(IEqualityComparer comp) {
            // An instance method only runs on a non-null receiver, so in practice this branch does
            // not decide the result.
            if (this == null) return 0;
            int num = 0;
            // The seed is zero, so the first step reduces to the constant plus the location hash:
            // with a location hash of 10, num becomes -1640531517. The location is folded in
            // before the node, so swapping these two lines changes every hash value. C# arithmetic
            // here is unchecked by default, so the addition and the left shift wrap on overflow
            // instead of throwing. The right shift is arithmetic on int, so a negative num stays
            // negative.
            num = -1640531527 + (this.formulaLocation.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            // The node is dereferenced without a null check, so a record built with a null node
            // throws here. The same holds in both typed Equals overloads.
            num = -1640531527 + (this.node.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
        }
        /// <summary>
        /// Returns a hash code for this value
        /// </summary>
        /// <returns>A hash code.</returns>
        public sealed override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
        /// <summary>
        /// Indicates whether the values are considered equal using F# structural equality.
        /// </summary>
        /// <param name="obj">The value to compare to this value.</param>
        /// <param name="comp">Specified comparer</param>
        /// <returns>True if the objects are considered equal; otherwise false.</returns>
        [SuppressMessage("Readability", "RCS1146:Use conditional access.", Justification = "<Pending>")]
        public bool Equals(AstNodeInfo obj, IEqualityComparer comp) { return this == null ? obj == null : obj != null && this.node.Equals(obj.node, comp) && this.formulaLocation.Equals(obj.formulaLocation, comp); }
        /// <summary>
        /// Indicates whether the values are considered equal using F# structural equality.
        /// </summary>
        /// <param name="obj">The object to compare to this value.</param>
        /// <param name="comp">Specified comparer</param>
        /// <returns>True if the objects are considered equal; otherwise false.</returns>
        public bool Equals(object obj, IEqualityComparer comp) { return (obj is AstNodeInfo && this.Equals((AstNodeInfo)obj, comp)); }
        /// <summary>
        /// Indicates whether the values are considered equal according to their fields
        /// </summary>
        /// <param name="obj">The value to compare to this value.</param>
        /// <returns>True if the objects are considered equal; otherwise false.</returns>
        [SuppressMessage("Readability", "RCS1146:Use conditional access.", Justification = "<Pending>")]
        public bool Equals(AstNodeInfo obj) { return this == null ? obj == null : obj != null && this.node.Equals(obj.node) && this.formulaLocation.Equals(obj.formulaLocation); }
        /// <summary>
        /// Indicates whether values are considered equal according to their fields
        /// </summary>
        /// <param name="obj">The value to compare to this instance.</param>
        /// <returns>True if <c>obj</c> is a <c>AstNodeInfo</c> and is equal to the current instance; otherwise false.</returns>
        public sealed override bool Equals(object obj) { return (obj is AstNodeInfo && this.Equals((AstNodeInfo)obj)); }
    }    
}
