/*
 * Models the outcome of checking a polled web response as a four-case F# union. FireAndSave and
 * SaveOnly carry a new value, Error carries a message, and Ignore carries nothing. Each case is a
 * nested subclass that passes a fixed integer tag to the base constructor. The Is* properties,
 * comparison, equality and hashing all branch on that tag before they cast to the subclass and
 * read its single string field. Ignore has no payload, so one shared instance serves every use of
 * it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    /// <summary>
    /// Base of the four case classes, built only through the static New* factories and the Ignore
    /// property. Equality, ordering and hashing are by value: two results match when they share a
    /// tag and their strings are ordinally equal.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class EvaluationResult : IEquatable<EvaluationResult>, IStructuralEquatable, IComparable<EvaluationResult>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Case number, fixed at construction: 0 FireAndSave, 1 SaveOnly, 2 Ignore, 3 Error. Every
        /// comparison and equality branch reads it to choose which subclass to cast to, so a tag
        /// that does not match its subclass would make those casts throw.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// The one Ignore instance, built here with tag 2 and returned by the Ignore property, so
        /// every Ignore value is the same reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly EvaluationResult _unique_Ignore = new EvaluationResult(2);

        [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                 global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
                 | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                 | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes
                 | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes
                 | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                 | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties,
                 typeof(EvaluationResult)
             )]
        [DebuggerNonUserCode]
        internal EvaluationResult(int _tag)
        {
            // The tag is the only state kept in the base class. Each case's payload lives in its
            // own subclass field.
            this._tag = _tag;
        }

        /// <summary>
        /// Builds the tag-0 case. The value is stored as given, and null is not rejected; a null
        /// value then hashes as 0 and sorts before any string.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static EvaluationResult NewFireAndSave(string _newValue)
        {
            return new EvaluationResult.FireAndSave(_newValue);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFireAndSave
        {
            [DebuggerNonUserCode]
            get
            {
                // Tests the tag instead of the runtime type. The same tag check is used by
                // IsSaveOnly, IsIgnore and IsError.
                return Tag == 0;
            }
        }

        /// <summary>
        /// Builds the tag-1 case. It holds a new value like FireAndSave, and only the tag tells the
        /// two apart in comparisons and equality.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static EvaluationResult NewSaveOnly(string _newValue)
        {
            return new EvaluationResult.SaveOnly(_newValue);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSaveOnly
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static EvaluationResult Ignore
        {
            // Returns the shared singleton rather than a new object, so reference equality also
            // holds between Ignore values.
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get
            {
                return _unique_Ignore;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsIgnore
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 2;
            }
        }

        /// <summary>
        /// Builds the tag-3 case, holding a message string that may be null.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static EvaluationResult NewError(string _message)
        {
            return new EvaluationResult.Error(_message);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsError
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 3;
            }
        }

        /// <summary>
        /// Always one of 0, 1, 2 or 3, read straight from the field set by the constructor.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return _tag;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Backs the DebuggerDisplay attributes on this class and its case classes. It formats
            // the value with the F# structured printer, so the debugger shows the case name and
            // its field.
            return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<EvaluationResult, string>, Unit, string, string, string>("%+0.8A")
                ).Invoke(this);
        }

        public override string ToString()
        {
            // Uses the same F# structured %+A formatting as the debugger display, giving the case
            // name followed by its payload.
            return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<EvaluationResult, string>, Unit, string, string, EvaluationResult>("%+A")
                ).Invoke(this);
        }

        /// <summary>
        /// Orders first by tag and then by payload. For example, SaveOnly("z") against Error("a")
        /// gives 1 - 3 = -2, so SaveOnly sorts first whatever the strings are. FireAndSave("a")
        /// against FireAndSave("b") falls through to CompareOrdinal and gives a negative result.
        /// </summary>
        public int CompareTo(EvaluationResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    var _tag = this._tag;
                    var _tag2 = obj._tag;

                    // The tags match, so both objects are the same subclass and the casts below
                    // cannot fail.
                    if (_tag == _tag2)
                    {
                        switch (Tag)
                        {
                            case 0:
                                {
                                    var _tag_new1 = (FireAndSave)this;
                                    var _tag_new2 = (FireAndSave)obj;

                                    // Ordinal comparison by UTF-16 code units, not culture-aware;
                                    // a null value sorts before any string.
                                    return string.CompareOrdinal(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 1:
                                {
                                    var _tag_new1 = (SaveOnly)this;
                                    var _tag_new2 = (SaveOnly)obj;

                                    return string.CompareOrdinal(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 3:
                                {
                                    var _tag_new1 = (Error)this;
                                    var _tag_new2 = (Error)obj;

                                    return string.CompareOrdinal(_tag_new1._message, _tag_new2._message);
                                }
                        }

                        // Only Ignore (tag 2) reaches this point. It has no payload, so two Ignore
                        // values compare equal.
                        return 0;
                    }

                    // A tag difference of at most 3 in either direction, so the subtraction cannot
                    // overflow; only its sign matters to callers.
                    return _tag - _tag2;
                }

                // A non-null result is greater than a null argument, so nulls sort first.
                return 1;
            }

            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Casts and delegates. An argument that is not an EvaluationResult throws
        /// InvalidCastException; a null argument passes through and yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((EvaluationResult)obj);
        }

        /// <summary>
        /// The comparer argument is never used: the strings are always compared ordinally, exactly
        /// as in the typed CompareTo.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var objTag = ((EvaluationResult)obj);

            if (this != null)
            {
                if (((EvaluationResult)obj) != null)
                {
                    var _tag = this._tag;
                    var _tag2 = objTag._tag;

                    if (_tag == _tag2)
                    {
                        switch (Tag)
                        {
                            case 0:
                                {
                                    var _tag_new1 = (FireAndSave)this;
                                    var _tag_new2 = (FireAndSave)objTag;

                                    return string.CompareOrdinal(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 1:
                                {
                                    var _tag_new1 = (SaveOnly)this;
                                    var _tag_new2 = (SaveOnly)objTag;

                                    return string.CompareOrdinal(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 3:
                                {
                                    var _tag_new1 = (Error)this;
                                    var _tag_new2 = (Error)objTag;

                                    return string.CompareOrdinal(_tag_new1._message, _tag_new2._message);
                                }
                        }

                        return 0;
                    }

                    return _tag - _tag2;
                }

                return 1;
            }

            if (((EvaluationResult)obj) != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Ignores the comparer and hashes the payload with string's own GetHashCode, mixed with a
        /// shifted form of the tag. For SaveOnly, num = 1 gives (1 &lt;&lt; 6) + (1 &gt;&gt; 2) =
        /// 64 + 0 = 64, added to the constant and the string hash. For Error, num = 3 gives 192 + 0
        /// = 192. For FireAndSave it gives 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                var num = 0;

                switch (Tag)
                {
                    case 0:
                        {
                            var _tag_new = (FireAndSave)this;

                            num = 0;
                            // A null payload counts as 0, so NewFireAndSave(null) hashes to the
                            // constant alone.
                            return -1640531527 + ((_tag_new._newValue == null) ? 0 : _tag_new._newValue.GetHashCode()) + ((num << 6) + (num >> 2));
                        }
                    case 1:
                        {
                            var _tag_new = (SaveOnly)this;

                            num = 1;
                            return -1640531527 + ((_tag_new._newValue == null) ? 0 : _tag_new._newValue.GetHashCode()) + ((num << 6) + (num >> 2));
                        }
                    case 3:
                        {
                            var _tag_new = (Error)this;

                            num = 3;
                            return -1640531527 + ((_tag_new._message == null) ? 0 : _tag_new._message.GetHashCode()) + ((num << 6) + (num >> 2));
                        }
                }

                // Ignore has no payload and hashes to its tag, 2.
                return _tag;
            }

            return 0;
        }

        /// <summary>
        /// Sealed so no case class can change it. Equal values share a tag and ordinally equal
        /// strings, so they always get the same hash here.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is not used. Matching tags lead to an ordinal string.Equals on the
        /// payloads, where two nulls count as equal.
        /// </summary>
        public bool Equals(EvaluationResult obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    var num = _tag;
                    var _tag2 = obj._tag;

                    if (num == _tag2)
                    {
                        switch (Tag)
                        {
                            case 0:
                                {
                                    var _tag_new1 = (FireAndSave)this;
                                    var _tag_new2 = (FireAndSave)obj;

                                    return string.Equals(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 1:
                                {
                                    var _tag_new1 = (SaveOnly)this;
                                    var _tag_new2 = (SaveOnly)obj;

                                    return string.Equals(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 3:
                                {
                                    var _tag_new1 = (Error)this;
                                    var _tag_new2 = (Error)obj;

                                    return string.Equals(_tag_new1._message, _tag_new2._message);
                                }
                        }

                        // Ignore against Ignore: no payload to compare, so the values are equal.
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// Anything that is not an EvaluationResult, including null, gives false before the typed
        /// overload is reached.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            var objResult = obj as EvaluationResult;

            if (objResult != null)
            {
                return Equals(objResult, comp);
            }

            return false;
        }

        /// <summary>
        /// Same logic as the comparer overload: different tags are never equal, and matching tags
        /// compare payloads ordinally.
        /// </summary>
        public bool Equals(EvaluationResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    var num = _tag;
                    var _tag2 = obj._tag;

                    if (num == _tag2)
                    {
                        switch (Tag)
                        {
                            case 0:
                                {
                                    var _tag_new1 = (FireAndSave)this;
                                    var _tag_new2 = (FireAndSave)obj;

                                    return string.Equals(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 1:
                                {
                                    var _tag_new1 = (SaveOnly)this;
                                    var _tag_new2 = (SaveOnly)obj;

                                    return string.Equals(_tag_new1._newValue, _tag_new2._newValue);
                                }
                            case 3:
                                {
                                    var _tag_new1 = (Error)this;
                                    var _tag_new2 = (Error)obj;

                                    return string.Equals(_tag_new1._message, _tag_new2._message);
                                }
                        }

                        return true;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// Sealed so the case classes keep value equality. A null or foreign-typed argument returns
        /// false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var objResult = obj as EvaluationResult;

            if (objResult != null)
            {
                return Equals(objResult);
            }

            return false;
        }

        /// <summary>
        /// Tag-0 case: the new value is to be stored and the trigger fired. Its constructor is
        /// internal, so instances come from NewFireAndSave.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(EvaluationResult.FireAndSaveDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class FireAndSave : EvaluationResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _newValue;

            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                     global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields,
                     typeof(EvaluationResult)
                 )]
            [DebuggerNonUserCode]
            internal FireAndSave(string _newValue)
                : base(0)
            {
                // Read-only after construction, so a result's hash and ordering never change once
                // it is built.
                this._newValue = _newValue;
            }

            /// <summary>
            /// Public read access to the payload that the comparison, equality and hash members
            /// read through the internal field.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public string newValue
            {
                [DebuggerNonUserCode]
                get
                {
                    return _newValue;
                }
            }
        }

        /// <summary>
        /// Tag-1 case: the new value is to be stored without firing. Its data is the same as
        /// FireAndSave's, but its tag differs, so the two never compare equal.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(EvaluationResult.SaveOnlyDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SaveOnly : EvaluationResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _newValue;

            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                     global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields,
                     typeof(EvaluationResult)
                 )]
            [DebuggerNonUserCode]
            internal SaveOnly(string _newValue)
                : base(1)
            {
                this._newValue = _newValue;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public string newValue
            {
                [DebuggerNonUserCode]
                get
                {
                    return _newValue;
                }
            }
        }

        /// <summary>
        /// Tag-3 case holding a message instead of a new value. It is built through NewError.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(EvaluationResult.ErrorDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Error : EvaluationResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _message;

            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                     global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields,
                     typeof(EvaluationResult)
                 )]
            [DebuggerNonUserCode]
            internal Error(string _message)
                : base(3)
            {
                this._message = _message;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode]
            public string message
            {
                [DebuggerNonUserCode]
                get
                {
                    return _message;
                }
            }
        }

        /// <summary>
        /// Named by DebuggerTypeProxy on FireAndSave, so the debugger shows newValue in place of
        /// the raw fields. SaveOnlyDebugView and ErrorDebugView do the same for their cases.
        /// </summary>
        [SpecialName]
        internal class FireAndSaveDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FireAndSave _obj;

            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                     global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties,
                     typeof(EvaluationResult)
                 )]
            [DebuggerNonUserCode]
            public FireAndSaveDebugView(FireAndSave obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public string newValue
            {
                [DebuggerNonUserCode]
                get
                {
                    return _obj._newValue;
                }
            }
        }

        /// <summary>
        /// Debugger proxy for SaveOnly, exposing only its new value.
        /// </summary>
        [SpecialName]
        internal class SaveOnlyDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal SaveOnly _obj;

            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                     global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties,
                     typeof(EvaluationResult)
                 )]
            [DebuggerNonUserCode]
            public SaveOnlyDebugView(SaveOnly obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public string newValue
            {
                [DebuggerNonUserCode]
                get
                {
                    return _obj._newValue;
                }
            }
        }

        /// <summary>
        /// Debugger proxy for Error, exposing only its message.
        /// </summary>
        [SpecialName]
        internal class ErrorDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Error _obj;

            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(
                     global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties
                     | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties,
                     typeof(EvaluationResult)
                 )]
            [DebuggerNonUserCode]
            public ErrorDebugView(Error obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode]
            public string message
            {
                [DebuggerNonUserCode]
                get
                {
                    return _obj._message;
                }
            }
        }
    }
}
