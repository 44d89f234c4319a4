/*
 * Defines a closed set of four aggregation kinds. Each kind carries a function that takes an int
 * array and produces a different result: text, an optional decimal, an optional integer or a Cell.
 * Every constructor is internal, so code outside this assembly can build values only through the
 * static New factories, each of which creates the matching nested case class with its fixed tag.
 * Callers test Tag or an Is property, cast to the nested class and read Item to get the function,
 * then invoke it with their int array. The proxy classes only shape how each case appears in a
 * debugger.
 */
namespace Morph.Engine {  
    using global::System;  
    using global::System.Collections.Generic;  
    using global::System.Linq;  
    using global::System.Text;  
    using global::System.Threading.Tasks;  
    using Microsoft.FSharp.Collections;  
    using Microsoft.FSharp.Core;  

    [Serializable]  
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]  
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]  
    [CompilationMapping(SourceConstructFlags.SumType)]  
    public abstract partial class AggregationType {  
        /// <summary>
        /// Case number fixed at construction: 0 text, 1 number, 2 int, 3 cell. Each Is property,
        /// each nested class's base call and each factory's UnionCase index must agree with this
        /// numbering.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
        internal readonly int _tag;  
        /// <summary>
        /// Internal, so types outside this assembly cannot add cases; each nested case passes its
        /// own tag here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]  
        internal AggregationType(int tag) { _tag = tag; }  
        /// <summary>
        /// Check this, or an Is property, before casting to a nested case class, since an explicit
        /// cast to the wrong case throws InvalidCastException.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
        public int Tag => this._tag;  
      
        /// <summary>
        /// Wraps the function in a TextAggregation with tag 0; the function is stored, not called.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]  
        public static AggregationType NewTextAggregation(FSharpFunc<int[], string> item) => new AggregationType.TextAggregation(item);  
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
        public bool IsTextAggregation => this.Tag == 0;  
        /// <summary>
        /// Tag 1; the wrapped function's decimal result is nullable, so it can report that there is
        /// no value.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]  
        public static AggregationType NewNumberAggregation(FSharpFunc<int[], Nullable<decimal>> item) => new AggregationType.NumberAggregation(item);  
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
        public bool IsNumberAggregation => this.Tag == 1;  
        /// <summary>
        /// Tag 2; as in the number case the result is nullable, here an int.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]  
        public static AggregationType NewIntAggregation(FSharpFunc<int[], Nullable<int>> item) => new AggregationType.IntAggregation(item);  
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
        public bool IsIntAggregation => this.Tag == 2;  
        /// <summary>
        /// Tag 3; the wrapped function yields a Cell.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]  
        public static AggregationType NewCellAggregation(FSharpFunc<int[], Morph.FSContracts.Cell> item) => new AggregationType.CellAggregation(item);  
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
        public bool IsCellAggregation => this.Tag == 3;  
      
        /// <summary>
        /// Text shown by the DebuggerDisplay attributes on this class and its cases: it applies an
        /// F# printf-style format, whose text is the result of bl.bjw, to this value.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName] internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AggregationType, string>>(new PrintfFormat<FSharpFunc<AggregationType, string>, Unit, string, string, string>(bl.bjw(-423123330))).Invoke(this);  
      
        /// <summary>
        /// Same formatting route as the debugger text but with a different format string from
        /// bl.bjw; every case inherits this as its string conversion.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AggregationType, string>>(new PrintfFormat<FSharpFunc<AggregationType, string>, Unit, string, string, AggregationType>(bl.bjw(-423123383))).Invoke(this);  
      
        [Serializable]  
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]  
        [System.Diagnostics.DebuggerTypeProxy(typeof(TextAggregationProxy))]  
        [System.Runtime.CompilerServices.SpecialName]  
        public class TextAggregation: AggregationType {  
            /// <summary>
            /// The single payload of the text case; readonly, so the stored function cannot be
            /// replaced after construction.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal readonly FSharpFunc<int[], string> item;  
            [System.Diagnostics.DebuggerStepThrough]  
            internal TextAggregation(FSharpFunc<int[], string> item): base(0)   
            { this.item = item; }  
            /// <summary>
            /// Read-only access to the stored function; invoking it with an int array gives the
            /// text.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]  
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]  
            public FSharpFunc<int[], string> Item { [System.Diagnostics.DebuggerNonUserCode] get { return item;} }  
        }  
    
        [Serializable]  
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]  
        [System.Diagnostics.DebuggerTypeProxy(typeof(NumberAggregationProxy))]  
        [System.Runtime.CompilerServices.SpecialName]  
        public class NumberAggregation: AggregationType {  
            /// <summary>
            /// Payload of the number case; readonly like the other cases.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal readonly FSharpFunc<int[], Nullable<decimal>> item;  
            [System.Diagnostics.DebuggerStepThrough]  
            internal NumberAggregation(FSharpFunc<int[], Nullable<decimal>> item): base(1)   
            { this.item = item; }  
            /// <summary>
            /// Returns the decimal-producing function; callers should check HasValue on its result
            /// before reading Value.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]  
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]  
            public FSharpFunc<int[], Nullable<decimal>> Item { [System.Diagnostics.DebuggerNonUserCode] get { return item;} }  
        }  
    
        [Serializable]  
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]  
        [System.Diagnostics.DebuggerTypeProxy(typeof(IntAggregationProxy))]  
        [System.Runtime.CompilerServices.SpecialName]  
        public class IntAggregation: AggregationType {  
            /// <summary>
            /// Payload of the int case; readonly like the other cases.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal readonly FSharpFunc<int[], Nullable<int>> item;  
            [System.Diagnostics.DebuggerStepThrough]  
            internal IntAggregation(FSharpFunc<int[], Nullable<int>> item): base(2)   
            { this.item = item; }  
            /// <summary>
            /// Returns the int-producing function, whose result may have no value.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]  
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]  
            public FSharpFunc<int[], Nullable<int>> Item { [System.Diagnostics.DebuggerNonUserCode] get { return item;} }  
        }  
    
        [Serializable]  
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]  
        [System.Diagnostics.DebuggerTypeProxy(typeof(CellAggregationProxy))]  
        [System.Runtime.CompilerServices.SpecialName]  
        public class CellAggregation: AggregationType {  
            /// <summary>
            /// Payload of the cell case; readonly like the other cases.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal readonly FSharpFunc<int[], Morph.FSContracts.Cell> item;  
            [System.Diagnostics.DebuggerStepThrough]  
            internal CellAggregation(FSharpFunc<int[], Morph.FSContracts.Cell> item): base(3)   
            { this.item = item; }  
            /// <summary>
            /// Returns the function that builds a Cell from an int array.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]  
            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]  
            public FSharpFunc<int[], Morph.FSContracts.Cell> Item { [System.Diagnostics.DebuggerNonUserCode] get { return item;} }  
        }  
    
        /// <summary>
        /// Debugger type proxy for CellAggregation: the debugger constructs it with the instance
        /// being shown and displays the proxy's members in place of the case's own.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]  
        internal sealed class CellAggregationProxy {  
            /// <summary>
            /// Holds the inspected case instance; the attribute keeps the field itself out of the
            /// debugger view.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal CellAggregation Cell;  
            [System.Diagnostics.DebuggerStepThrough]  
            public CellAggregationProxy(CellAggregation obj) {  
               this.Cell = obj;  
            }  
        }
    
        /// <summary>
        /// Debugger type proxy for IntAggregation, built the same way as the cell proxy.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]  
        internal sealed class IntAggregationProxy {  
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal IntAggregation Integer;  
            [System.Diagnostics.DebuggerStepThrough]  
            public IntAggregationProxy(IntAggregation obj) {  
               this.Integer = obj;  
            }  
        }
    
        /// <summary>
        /// Debugger type proxy for NumberAggregation, built the same way as the cell proxy.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]  
        internal sealed class NumberAggregationProxy {  
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal NumberAggregation Number;  
            [System.Diagnostics.DebuggerStepThrough]  
            public NumberAggregationProxy(NumberAggregation obj) {  
               this.Number = obj;  
            }  
        }
    
        /// <summary>
        /// Debugger type proxy for TextAggregation, built the same way as the cell proxy.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]  
        internal sealed class TextAggregationProxy {  
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]  
            internal TextAggregation Text;  
            [System.Diagnostics.DebuggerStepThrough]  
            public TextAggregationProxy(TextAggregation obj) {  
               this.Text = obj;  
            }  
        }
    }  
}
