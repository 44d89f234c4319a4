/*
 * Gives value semantics to the regression settings record and to the regression error union:
 * structural equality, hashing, ordering and `%A` text. The settings record compares its eight
 * fields in a fixed order, starting with `_dataset`, and folds the same fields into a hash in the
 * reverse order. The error type tells its four cases apart by an integer tag. Tag 2 is one shared
 * instance with no data; the other cases are nested subclasses that carry a payload. Every
 * equality and ordering method on the error type checks the tag first and reads a case's payload
 * only after casting both sides to the subclass that tag selects.
 */
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    public static partial class SimpleLinearRegression
    {
        public sealed partial class SimpleLinearRegressionConfig : global::System.IEquatable<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig>, global::System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// The second attribute argument, 5, is this field's position in the record's field
            /// order. F# reflection and `%A` printing read it, so it must stay in step with the
            /// other fields' indexes.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public bool AddBetaColumn { get { return this._addBetaColumn; } }

            /// <summary>
            /// Position 6 in the record's field order, between `AddBetaColumn` at 5 and
            /// `GroupingMode` at 7.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public global::Morph.Engine.SimpleLinearRegression.RegressionMode RegressionMode { get { return this._regressionMode; } }

            /// <summary>
            /// Index 7 is the last position in the record's field order, matching _groupingMode being the
            /// last field compared in Equals.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public global::Morph.Engine.SimpleLinearRegression.GroupingMode GroupingMode { get { return this._groupingMode; } }

            /// <summary>
            /// Produces F#'s structured `%A` rendering of the whole record, including the contents
            /// of `_dataset`. The text is rebuilt on every call.
            /// </summary>
            public override string ToString()
            {
                // Builds a formatter from the `%A` format, then invokes it on this instance to get
                // the string.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig, string>>(
                    new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig>("%A")).Invoke(this);
            }

            /// <summary>
            /// Passing `comp` into every field hash lets a caller-supplied comparer reach nested
            /// arrays and records. The fold order here is the reverse of the comparison order in
            /// the `Equals` overloads, and both cover the same eight fields.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                // The branch that returns 0 is taken only when the method runs with a null
                // receiver.
                if (this != null)
                {
                    // Fields are folded in reverse order, _groupingMode first and _dataset last. Each step adds
                    // the constant, the field hash and (num << 6) + (num >> 2) of the running
                    // value, and wraps on overflow in the default unchecked context.
                    int num = 0;
                    // With num still 0 both shifts give 0, so this step is just -1640531527 plus
                    // the hash of _groupingMode.
                    num = -1640531527 + (this._groupingMode.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    // The regression mode hashes itself through its own comparer-taking overload,
                    // so `comp` reaches its contents as well.
                    num = -1640531527 + (this._regressionMode.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    // Booleans contribute 1 or 0 directly, so two configs that differ only in _addBetaColumn
                    // still differ after mixing.
                    num = -1640531527 + ((this._addBetaColumn ? 1 : 0) + ((num << 6) + (num >> 2)));
                    // `_addAlphaColumn` is folded right after `_addBetaColumn`. The shifts of the
                    // running value make the two flags weigh differently, so swapping their values
                    // changes the hash.
                    num = -1640531527 + ((this._addAlphaColumn ? 1 : 0) + ((num << 6) + (num >> 2)));
                    // From here on, fields are hashed with F# generic structural hashing rather
                    // than a plain `GetHashCode` call, so their contents are hashed rather than
                    // their references.
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.Field>(comp, this._series) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.Field>(comp, this._category) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.CompressedColumn>(comp, this._categoryColumn) + ((num << 6) + (num >> 2)));
                    // `_dataset` is an array, and structural hashing looks at its elements. Two
                    // configs holding different arrays with equal contents therefore hash alike,
                    // matching how `Equals` compares `_dataset`.
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.Field[]>(comp, this._dataset) + ((num << 6) + (num >> 2)));
                    // The result is the running value after the eighth step. Overflow wraps, so
                    // any int, negative ones included, can come out.
                    return num;
                }
                return 0;
            }

            /// <summary>
            /// Dictionaries and hash sets call this overload. It uses F#'s generic equality
            /// comparer, so it hashes the same field contents that the `Equals` overloads compare.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-aware equality used by structural collections. Fields are tested in order,
            /// `_dataset` first and `_groupingMode` last, and the chain stops at the first
            /// mismatch.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    // A null `obj`, or one of any other type, turns into null here and leads to
                    // the `false` below.
                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig other = obj as global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig;
                    if (other != null)
                    {
                        // Array and record fields go through `comp`, so a custom comparer decides
                        // how `Field` elements and the category column match.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.Field[]>(comp, this._dataset, other._dataset)
                            && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.CompressedColumn>(comp, this._categoryColumn, other._categoryColumn)
                            && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.Field>(comp, this._category, other._category)
                            && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.Field>(comp, this._series, other._series)
                            && this._addAlphaColumn == other._addAlphaColumn
                            && this._addBetaColumn == other._addBetaColumn
                            && this._regressionMode.Equals(other._regressionMode, comp)
                            && this._groupingMode.Equals(other._groupingMode, comp);
                    }
                    // Reached when `obj` is null or is not a settings record.
                    return false;
                }
                // With a null receiver, two nulls count as equal.
                return obj == null;
            }

            /// <summary>
            /// Typed equality without a comparer. It uses F#'s ER equality helpers for the array
            /// and record fields, so its rules can differ from the comparer overload above.
            /// </summary>
            public bool Equals(global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Same field order as the comparer overload: array contents are compared
                        // first, then the column, the two `Field` values, the flags and the two
                        // modes.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.Field[]>(this._dataset, obj._dataset)
                            && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.CompressedColumn>(this._categoryColumn, obj._categoryColumn)
                            && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.Field>(this._category, obj._category)
                            && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.Field>(this._series, obj._series)
                            && this._addAlphaColumn == obj._addAlphaColumn
                            && this._addBetaColumn == obj._addBetaColumn
                            && this._regressionMode.Equals(obj._regressionMode)
                            && this._groupingMode.Equals(obj._groupingMode);
                    }
                    // A null argument is never equal to a non-null instance.
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Object equality passes a settings record on to the typed overload. Null, or any
            /// other type, gives `false` without comparing fields.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig other = obj as global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionConfig;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        [global::System.Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public partial class SimpleLinearRegressionError : global::System.IEquatable<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The case number, set once by the constructor: 0 is `DuplicateCategoryValue`, 1 is
            /// `LessThanTwoDataPointsInGroup`, 2 is `LessThanTwoDataPoints` and 3 is
            /// `NonNumberSeriesValue`. Every `Is*` check, comparison and hash switches on it. The
            /// casts in those switches assume the tag matches the runtime subclass.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;
            /// <summary>
            /// Holds the single instance for the payload-less tag-2 case. It is filled by the
            /// static constructor before any member can read it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError _unique_LessThanTwoDataPoints;
            /// <summary>
            /// Internal, so instances come only from the case subclasses and the static constructor
            /// in this assembly. Each of them passes its own fixed tag.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SimpleLinearRegressionError(int tag) { _tag = tag; }
            /// <summary>
            /// Tag 2 has no payload and no subclass, so one instance of the base type is made here
            /// and reused for every occurrence of that case.
            /// </summary>
            static SimpleLinearRegressionError() { _unique_LessThanTwoDataPoints = new global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError(2); }
            /// <summary>
            /// Creates the tag-0 case. Each call allocates a new instance that wraps the given
            /// `Cell`.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            public static global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError NewDuplicateCategoryValue(global::Morph.FSContracts.Cell _duplicatedCategory)
            {
                return new global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue(_duplicatedCategory);
            }

            /// <summary>
            /// Tests the tag, not the runtime type, so it depends on the tag set by the
            /// constructor.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsDuplicateCategoryValue { [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this._tag == 0; } }

            /// <summary>
            /// Creates the tag-1 case. The constructor stores the array reference as given, so
            /// later changes to that array show through this error.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            public static global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError NewLessThanTwoDataPointsInGroup(global::Morph.FSContracts.Cell[] _groupCells)
            {
                // Builds the subclass, which passes tag 1 to the base constructor.
                return new global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup(_groupCells);
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsLessThanTwoDataPointsInGroup { [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this._tag == 1; } }

            /// <summary>
            /// Always returns the same shared instance. Reference equality therefore holds between
            /// any two values taken from this property.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError LessThanTwoDataPoints
            {
                // Case index 2 here matches the tag given to the shared instance in the static
                // constructor.
                [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
                get { return global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError._unique_LessThanTwoDataPoints; }
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsLessThanTwoDataPoints { [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this._tag == 2; } }

            /// <summary>
            /// Creates the tag-3 case. Its only payload is a `decimal` stored under the name
            /// `_category`.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
            public static global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError NewNonNumberSeriesValue(decimal _category)
            {
                return new global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue(_category);
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsNonNumberSeriesValue { [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this._tag == 3; } }

            /// <summary>
            /// Exposes the raw case number (0 to 3) so callers can switch on it the same way these
            /// methods do.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public int Tag { [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this._tag; } }

            /// <summary>
            /// Backs the `DebuggerDisplay` attribute on this type and its case classes. The `nq`
            /// flag there shows the returned `%A` text without surrounding quotes.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal object __DebugDisplay()
            {
                // Gives the same text as `ToString`, typed as `object` for the debugger display
                // expression.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError, string>>(
                    new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%A")).Invoke(this);
            }

            /// <summary>
            /// Formats the error with `%A`, showing the case name and its payload if it has one.
            /// </summary>
            public override string ToString()
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError, string>>(
                    new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError>("%A")).Invoke(this);
            }

            /// <summary>
            /// Orders errors by case first and by payload second. For example,
            /// `DuplicateCategoryValue` (tag 0) against `NonNumberSeriesValue` (tag 3) returns 0 −
            /// 3 = −3 without looking at either payload.
            /// </summary>
            public int CompareTo(global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Both tags are read straight from the fields, so the subclass casts below
                        // happen only after the tags are known to match.
                        int _tag = this._tag;
                        int _tag2 = obj._tag;
                        if (_tag == _tag2)
                        {
                            // Switching on `Tag` is the same as switching on `_tag`. Since both
                            // tags are equal at this point, both casts in each case succeed.
                            switch (this.Tag)
                            {
                                case 0:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)obj;
                                    // No comparer is passed to this overload, so F#'s generic
                                    // comparer is used for the `Cell` payloads.
                                    global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                                    global::Morph.FSContracts.Cell item = _this._duplicatedCategory;
                                    global::Morph.FSContracts.Cell item_ = _obj._duplicatedCategory;
                                    // Delegates to the `Cell`'s own comparer-taking comparison.
                                    return item.CompareTo(item_, comparer);
                                }
                                case 1:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)obj;
                                    // Arrays of cells are ordered by F#'s generic structural
                                    // comparison, not by reference.
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Morph.FSContracts.Cell[]>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, _this._groupCells, _obj._groupCells);
                                }
                                case 3:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)obj;
                                    // `Decimal.Compare` compares numeric value, so 1.0m and 1.00m
                                    // compare as equal.
                                    return global::System.Decimal.Compare(_this._category, _obj._category);
                                }
                                // Only the payload-less tag-2 case lands here, and two of those
                                // are always equal.
                                default:
                                    return 0;
                            }
                        }
                        // The tags are small non-negative numbers, so subtracting them cannot
                        // overflow. The sign alone gives the order of the cases.
                        return _tag - _tag2;
                    }
                    // A non-null error sorts after a null one.
                    return 1;
                }
                // The branches for a null receiver mirror the rule above: null sorts before
                // non-null, and two nulls are equal.
                if (obj != null) { return -1; }
                return 0;
            }

            /// <summary>
            /// Casts directly, so an argument of another type throws `InvalidCastException`. A null
            /// argument passes the cast and compares as smaller, giving 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError)obj);
            }

            /// <summary>
            /// Structural comparison through an `IComparer`. It follows the same tag-then-payload
            /// rule as the typed overload but hands `comp` to the `Cell` and array payloads.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                // Direct cast: a non-error argument throws, while null goes on to the null
                // branches below.
                global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError obj_ = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError)obj;
                if (this != null)
                {
                    if (obj_ != null)
                    {
                        int _tag = this._tag;
                        int _tag2 = obj_._tag;
                        if (_tag == _tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)obj_;
                                    global::Morph.FSContracts.Cell item = _this._duplicatedCategory;
                                    global::Morph.FSContracts.Cell item_ = _obj._duplicatedCategory;
                                    // Unlike the typed overload, this uses the comparer the caller
                                    // supplied.
                                    return item.CompareTo(item_, comp);
                                }
                                case 1:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)obj_;
                                    // The supplied comparer is applied across the array elements.
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Morph.FSContracts.Cell[]>(comp, _this._groupCells, _obj._groupCells);
                                }
                                case 3:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)obj_;
                                    // The decimal payload ignores `comp` and always compares by
                                    // numeric value.
                                    return global::System.Decimal.Compare(_this._category, _obj._category);
                                }
                                default:
                                    return 0;
                            }
                        }
                        // Cases with different tags are ordered by tag, exactly as in the typed
                        // overload.
                        return _tag - _tag2;
                    }
                    return 1;
                }
                if (obj_ != null) { return -1; }
                return 0;
            }

            /// <summary>
            /// Starts the running value at the tag and then mixes in the payload hash in one step.
            /// So the same payload hash under different cases usually gives different results. Case
            /// 0 starts at 0 and adds nothing from the shifts. Case 1 starts at 1, and (1 &lt;&lt;
            /// 6) + (1 &gt;&gt; 2) adds 64. Case 3 starts at 3 and adds 192.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    switch (this.Tag)
                    {
                        case 0:
                        {
                            global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)this;
                            num = 0;
                            // With `num` at 0 both shifts add 0, so the result is the constant
                            // plus the `Cell` hash.
                            num = -1640531527 + (_this._duplicatedCategory.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            return num;
                        }
                        case 1:
                        {
                            global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)this;
                            num = 1;
                            // The cell array is hashed by content through `comp`, in line with the
                            // equality overloads that compare it by content.
                            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.Cell[]>(comp, _this._groupCells) + ((num << 6) + (num >> 2)));
                            return num;
                        }
                        case 3:
                        {
                            global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)this;
                            num = 3;
                            // The decimal is hashed through F#'s generic hashing with the given
                            // comparer.
                            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, _this._category) + ((num << 6) + (num >> 2)));
                            return num;
                        }
                        default:
                            // The payload-less tag-2 case hashes to its tag, 2.
                            return this._tag;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Hashes with F#'s generic equality comparer, so this overload and the comparer
            /// overload above give the same result.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Values of different cases are never equal. Values of the same case are equal when
            /// their payloads match under `comp`, except the decimal payload, which is compared
            /// with `==`.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    // A null or differently typed `obj` becomes null here and gives `false`.
                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError obj_ = obj as global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError;
                    if (obj_ != null)
                    {
                        int _tag = this._tag;
                        int _tag2 = obj_._tag;
                        if (_tag == _tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)obj_;
                                    global::Morph.FSContracts.Cell item = _this._duplicatedCategory;
                                    global::Morph.FSContracts.Cell item_ = _obj._duplicatedCategory;
                                    // The `Cell` compares itself using the supplied comparer.
                                    return item.Equals(item_, comp);
                                }
                                case 1:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)obj_;
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.Cell[]>(comp, _this._groupCells, _obj._groupCells);
                                }
                                case 3:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)obj_;
                                    // Decimal `==` compares numeric value, so 2.0m and 2.00m count
                                    // as equal, just as `Decimal.Compare` rates them in the
                                    // ordering methods.
                                    return _this._category == _obj._category;
                                }
                                default:
                                    // Tag 2 carries nothing, so matching tags are enough.
                                    return true;
                            }
                        }
                        // Different tags mean different cases, so the payloads are not looked at.
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Typed equality with no comparer. Case 0 uses the `Cell`'s typed `Equals`, and case 1
            /// uses F#'s ER equality helper on the arrays.
            /// </summary>
            public bool Equals(global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int _tag = this._tag;
                        int _tag2 = obj._tag;
                        if (_tag == _tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)obj;
                                    return _this._duplicatedCategory.Equals(_obj._duplicatedCategory);
                                }
                                case 1:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup)obj;
                                    // The arrays are compared element by element, not by
                                    // reference.
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.Cell[]>(_this._groupCells, _obj._groupCells);
                                }
                                case 3:
                                {
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _this = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)this;
                                    global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue _obj = (global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue)obj;
                                    return _this._category == _obj._category;
                                }
                                default:
                                    return true;
                            }
                        }
                        return false;
                    }
                    return false;
                }
                // With a null receiver, only a null argument counts as equal.
                return obj == null;
            }

            /// <summary>
            /// Object equality passes an error value on to the typed overload. Null or any other
            /// type gives `false`.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError other = obj as global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }

            /// <summary>
            /// The debugger shows this proxy in place of a `DuplicateCategoryValue` because of the
            /// `DebuggerTypeProxy` attribute on that case class. The wrapped case is hidden from
            /// the member list.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class DuplicateCategoryValueDebugView {
              [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
              internal Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue item;
              /// <summary>
              /// Keeps the case instance handed over by the debugger.
              /// </summary>
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public DuplicateCategoryValueDebugView(Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue item) {
                this.item = item;
              }
            }

            /// <summary>
            /// Debugger proxy for the tag-1 case, wired in through that class's `DebuggerTypeProxy`
            /// attribute.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class LessThanTwoDataPointsInGroupDebugView {
              [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
              internal Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup item;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public LessThanTwoDataPointsInGroupDebugView(Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroup item) {
                this.item = item;
              }
            }

            /// <summary>
            /// Debugger proxy for the tag-3 case, wrapping a `NonNumberSeriesValue`.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class NonNumberSeriesValueDebugView {
              [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
              internal Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue item;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public NonNumberSeriesValueDebugView(Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.NonNumberSeriesValue item) {
                this.item = item;
              }
            }

            /// <summary>
            /// Case class for tag 0. It carries the `Cell` that the error reports as a duplicated
            /// category value.
            /// </summary>
            [global::System.Serializable]
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
            [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValueDebugView))]
            public class DuplicateCategoryValue : global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError {

              /// <summary>
              /// Read directly by the base type's compare, equality and hash code for case 0.
              /// </summary>
              [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
              internal readonly global::Morph.FSContracts.Cell _duplicatedCategory;

              /// <summary>
              /// Fixes the tag at 0. The base-type switches cast to this class whenever they see
              /// tag 0, so the two must stay paired.
              /// </summary>
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              internal DuplicateCategoryValue(global::Morph.FSContracts.Cell _duplicatedCategory) : base(0) { this._duplicatedCategory = _duplicatedCategory; }

              /// <summary>
              /// The attribute arguments (0, 0) mark this as field 0 of union case 0 for F#
              /// reflection.
              /// </summary>
              [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public global::Morph.FSContracts.Cell duplicatedCategory { [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get { return this._duplicatedCategory; } }
            
            }

            [global::System.Serializable]
            [global::System.Runtime.CompilerServices.SpecialName]
            [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
            [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError.LessThanTwoDataPointsInGroupDebugView))]
            public partial class LessThanTwoDataPointsInGroup : global::Morph.Engine.SimpleLinearRegression.SimpleLinearRegressionError {

              /// <summary>
              /// The array is kept by reference. Comparison, equality and hashing all read its
              /// contents through F#'s structural helpers.
              /// </summary>
              [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
              internal readonly global::Morph.FSContracts.Cell[] _groupCells;

              /// <summary>
              /// Fixes the tag at 1, which the base-type switches pair with this class when they
              /// cast.
              /// </summary>
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              internal LessThanTwoDataPointsInGroup(global::Morph.FSContracts.Cell[] _groupCells) : base(1) { this._groupCells = _groupCells; }

            }

      }
    }
}
