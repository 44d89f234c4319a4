/*
 * Models a row-grouping outcome as a two-case value: HashGroups carries a RowGroupingMap, and
 * EqualityGroups carries a jagged int array. Every constructor is internal, so code outside this
 * assembly can only create values through NewHashGroups and NewEqualityGroups. Callers branch on
 * IsHashGroups, IsEqualityGroups or Tag and then read the payload from the case's Item. Equality
 * and hashing go through F# core structural primitives, so two values match when they are the same
 * case and their payloads compare equal, even if they are different instances. ToString and the
 * debugger display both format the value with F# %A printing, and the nested view classes back
 * each case's debugger proxy.
 */
namespace Morph.DataServices
{
    /// <summary>
    /// 行のグループ化結果を表すDUです。
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class HashGroupingResult :
      global::System.IEquatable<global::Morph.DataServices.HashGroupingResult>,
      global::System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// The constructor is internal and takes nothing, so no other assembly can derive a new
        /// case, and a value never holds data of its own outside the case types below.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::TypeMemberAccessAttribute(
                            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes |
                            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes |
                            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                            typeof(global::Morph.DataServices.HashGroupingResult))]
        internal HashGroupingResult()
        {
        }

        #region 機能
        /// <summary>
        /// [static: Morph.DataServices.HashGroupingResult] NewHashGroups(Morph.DataServices.Aux.Containers.RowGroupingMap)
        /// 
        /// HashGroupsケースを生成するFactory。
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(
                            global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 
                            0)]
        public static HashGroupingResult NewHashGroups(global::Morph.DataServices.Aux.Containers.RowGroupingMap item)
        {
            // The payload is stored as given, with no null check or copy, so later changes made
            // through the caller's reference show up in Item.
            return new global::Morph.DataServices.HashGroupingResult.HashGroups(item);
        }
        /// <summary>
        /// This is a plain type test on the runtime case. The attribute hides it from the
        /// debugger's member list, and the debugger proxy view shows the case instead.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsHashGroups
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                return this is HashGroupingResult.HashGroups;
            }
        }

        /// <summary>
        /// [static: Morph.DataServices.HashGroupingResult] NewEqualityGroups(int[][])
        /// 
        /// EqualityGroupsケースを生成するFactory。
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(
                            global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 
                            1)]
        public static HashGroupingResult NewEqualityGroups(int[][] item)
        {
            // The jagged array is kept by reference; later writes to the caller's array or its
            // inner arrays change what this value holds and compares as.
            return new global::Morph.DataServices.HashGroupingResult.EqualityGroups(item);
        }
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsEqualityGroups
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                // The counterpart of IsHashGroups. For a value created through either factory,
                // exactly one of the two is true.
                return this is HashGroupingResult.EqualityGroups;
            }
        }

        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int Tag
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get
            {
                // The tag matches the UnionCase indices on the factories: 1 for EqualityGroups and
                // 0 otherwise. Code that switches on Tag must change if the cases are reordered.
                return this is HashGroupingResult.EqualityGroups ? 1 : 0;
            }
        }
        #endregion


        #region ユーティリティ
        /// <summary>
        /// The DebuggerDisplay attribute on the base and case types calls this method. It uses a
        /// different %A format string than ToString, so the debugger text can differ from ToString
        /// output.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal object __DebugDisplay()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<
                                                global::Microsoft.FSharp.Core.FSharpFunc<
                                                            global::Morph.DataServices.HashGroupingResult, 
                                                            string
                                                >>(
                        new global::Microsoft.FSharp.Core.PrintfFormat<
                                            global::Microsoft.FSharp.Core.FSharpFunc<
                                                            global::Morph.DataServices.HashGroupingResult, 
                                                            string
                                            >, 
                                            global::Microsoft.FSharp.Core.Unit, 
                                            string, 
                                            string, 
                                            string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// F# %A printing with the + flag renders the case name together with its payload, so the
        /// text depends on how the payload types print.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<
                                                global::Microsoft.FSharp.Core.FSharpFunc<
                                                            global::Morph.DataServices.HashGroupingResult, 
                                                            string
                                                >>(
                        new global::Microsoft.FSharp.Core.PrintfFormat<
                                            global::Microsoft.FSharp.Core.FSharpFunc<
                                                            global::Morph.DataServices.HashGroupingResult, 
                                                            string
                                            >, 
                                            global::Microsoft.FSharp.Core.Unit, 
                                            string, 
                                            string, 
                                            global::Morph.DataServices.HashGroupingResult>("%+A")).Invoke(this);
        }
        /// <summary>
        /// The hash is seeded with the case index before the payload hash is mixed in, so the two
        /// cases with equal payload hashes still tend to differ. The comparer is passed down into
        /// the payload hash, so structural comparers reach nested values.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this is null) { return 0; }
            int num = 0;
            if (this is HashGroupingResult.HashGroups hashGroups)
            {
                num = 0;
                // With num at 0 the shift term is (0<<6)+(0>>2)=0, so the result is just the fixed
                // constant plus the payload hash.
                num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.DataServices.Aux.Containers.RowGroupingMap>(comp, hashGroups.item) + ((num << 6) + (num >> 2)));
                return num;
            }
            // Any value that is not HashGroups is treated as EqualityGroups here, which holds for
            // the two case types declared in this type.
            HashGroupingResult.EqualityGroups equalityGroups = (HashGroupingResult.EqualityGroups)this;
            num = 1;
            // With num at 1 the shift term is (1<<6)+(1>>2)=64+0=64, so an EqualityGroups hash is
            // the constant plus the payload hash plus 64. This offset is what separates it from a
            // HashGroups value with the same payload hash.
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[][]>(comp, equalityGroups.item) + ((num << 6) + (num >> 2)));
            return num;
        }

        public sealed override int GetHashCode()
        {
            // The F# generic equality comparer is passed in so that the parameterless hash agrees
            // with the parameterless Equals overloads, which is needed for dictionary and set
            // keys.
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// This overload passes the caller's comparer down to the payload comparison. It is the
        /// path used when the value sits inside another structure being compared with a custom
        /// comparer.
        /// </summary>
        public bool Equals(global::Morph.DataServices.HashGroupingResult obj, global::System.Collections.IEqualityComparer comp)
        {
            if (this is null) { return obj is null; }
            if (obj is null) { return false; }

            // Comparing the two "is EqualityGroups" tests checks that both sides are the same case
            // in one step. If the cases differ, the result is false at once and the payloads are
            // never looked at.
            if ((this is HashGroupingResult.EqualityGroups) == (obj is HashGroupingResult.EqualityGroups))
            {
                // Once both sides are known to be the same case, the cast of obj below cannot
                // fail.
                if (this is HashGroupingResult.HashGroups hashGroups)
                {
                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.DataServices.Aux.Containers.RowGroupingMap>(comp, hashGroups.item, ((HashGroupingResult.HashGroups)obj).item);
                }
                HashGroupingResult.EqualityGroups equalityGroups = (HashGroupingResult.EqualityGroups)this;
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[][]>(comp, equalityGroups.item, ((HashGroupingResult.EqualityGroups)obj).item);
            }
            // Different cases are never equal, even if the payloads happen to match.
            return false;
        }

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            // A non-null argument of another type yields false, and so does null, because a type
            // pattern never matches null.
            return obj is HashGroupingResult hashGroupingResult && Equals(hashGroupingResult, comp);
        }

        /// <summary>
        /// This overload uses F# generic equality rather than a caller-supplied comparer. For
        /// example, two EqualityGroups built from separate arrays that both hold {0,2} and {1}
        /// compare equal, because arrays are compared element by element.
        /// </summary>
        public bool Equals(global::Morph.DataServices.HashGroupingResult obj)
        {
            if (this is null) { return obj is null; }
            if (obj is null) { return false; }

            if ((this is HashGroupingResult.EqualityGroups) == (obj is HashGroupingResult.EqualityGroups))
            {
                if (this is HashGroupingResult.HashGroups hashGroups)
                {
                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(hashGroups.item, ((HashGroupingResult.HashGroups)obj).item);
                }
                HashGroupingResult.EqualityGroups equalityGroups = (HashGroupingResult.EqualityGroups)this;
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(equalityGroups.item, ((HashGroupingResult.EqualityGroups)obj).item);
            }
            return false;
        }

        public sealed override bool Equals(object obj)
        {
            // Sealed, like GetHashCode, so the case classes cannot break the pairing of equality
            // and hashing.
            return obj is HashGroupingResult obj2 && Equals(obj2);
        }
        #endregion


        #region デバッグ表示
        /// <summary>
        /// The HashGroups case names this class as its DebuggerTypeProxy, so the debugger shows
        /// this view in place of the case object.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class HashGroupsDebugView
        {
            /// <summary>
            /// The wrapped case is hidden from browsing, so the debugger doesn't show it twice,
            /// once as the proxy field and once as the value.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal HashGroupingResult.HashGroups hashGroups;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::TypeMemberAccessAttribute(
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                typeof(global::Morph.DataServices.HashGroupingResult))]
            public HashGroupsDebugView(HashGroupingResult.HashGroups hashGroups)
            {
                this.hashGroups = hashGroups;
            }
        }

        /// <summary>
        /// This class plays the same proxy role for the EqualityGroups case as HashGroupsDebugView
        /// does for HashGroups.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class EqualityGroupsDebugView
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal HashGroupingResult.EqualityGroups equalityGroups;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::TypeMemberAccessAttribute(
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                typeof(global::Morph.DataServices.HashGroupingResult))]
            public EqualityGroupsDebugView(HashGroupingResult.EqualityGroups equalityGroups)
            {
                this.equalityGroups = equalityGroups;
            }
        }
        #endregion


        #region ケース型
        /// <summary>
        /// This case class inherits every equality, hashing and formatting member from the base
        /// type. Those members are sealed there or not virtual, so the case can't replace them.
        /// </summary>
        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        [global::System.Serializable]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(HashGroupingResult.HashGroupsDebugView))]
        [global::System.Runtime.CompilerServices.SpecialName]
        public class HashGroups : HashGroupingResult
        {
            /// <summary>
            /// The field is readonly, so the case always refers to the same map it was created
            /// with, though the map's contents are not protected by this.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Morph.DataServices.Aux.Containers.RowGroupingMap item;

            /// <summary>
            /// [+DU] HashGroupingResult.HashGroups(Morph.DataServices.Aux.Containers.RowGroupingMap)
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::TypeMemberAccessAttribute(
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                typeof(global::Morph.DataServices.HashGroupingResult))]
            internal HashGroups(global::Morph.DataServices.Aux.Containers.RowGroupingMap item) :
                base()
            {
                this.item = item;
            }
            /// <summary>
            ///  Morph.DataServices.Aux.Containers.RowGroupingMap { get; }
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(
                                global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 
                                0, 
                                0)]
            public global::Morph.DataServices.Aux.Containers.RowGroupingMap Item
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    // This returns the same reference the factory received, not a copy.
                    return this.item;
                }
            }
        }

        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        [global::System.Serializable]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(HashGroupingResult.EqualityGroupsDebugView))]
        [global::System.Runtime.CompilerServices.SpecialName]
        public class EqualityGroups : HashGroupingResult
        {
            /// <summary>
            /// Readonly protects only the reference. The arrays can still be changed in place,
            /// which would also change this value's equality and hash.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int[][] item;

            /// <summary>
            /// [+DU] HashGroupingResult.EqualityGroups(int[][])
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::TypeMemberAccessAttribute(
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                                typeof(global::Morph.DataServices.HashGroupingResult))]
            internal EqualityGroups(int[][] item) :
                base()
            {
                this.item = item;
            }
            /// <summary>
            ///  int[][] { get; }
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(
                                global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 
                                1, 
                                0)]
            public int[][] Item
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    // This returns the stored array itself, so changes made through it affect this
                    // value's equality and hash and should be avoided once the value is used as a
                    // key.
                    return this.item;
                }
            }
        }
        #endregion
    }
}
