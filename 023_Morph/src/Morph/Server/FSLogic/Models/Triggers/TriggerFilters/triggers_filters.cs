/*
 * Defines three small closed sets of options for trigger filters: a trigger's action, what to do
 * when something is missing, and how a URL is given. Each is a sealed class with one shared static
 * instance per case and an integer tag. Each type reads its case from one XML attribute through
 * Helpers.Helper.xattr and writes it back through xaddattr, so the strings in FromXml and ToXml
 * must stay in step. Equality, hashing and ordering all use the tag alone. Text output goes
 * through F# printf formatting.
 */
namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Microsoft.FSharp.Core;

    using LanguagePrimitives = Microsoft.FSharp.Core.LanguagePrimitives;
    using ExtraTopLevelOperators = Microsoft.FSharp.Core.ExtraTopLevelOperators;
    
    using System.Xml.Linq;
    using Helpers = Morph.Server.FSLogic.Helpers;

    /// <summary>
    /// Three cases, tagged Fire 0, NotFire 1 and Ignore 2. The tag decides both the Behavior text
    /// written to XML and the sort order.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class TriggerAction : IStructuralEquatable, IEquatable<TriggerAction>, System.IComparable<TriggerAction>, System.IComparable, IStructuralComparable
    {
        /// <summary>
        /// Matches the Behavior attribute text exactly and case-sensitively. Any other value, such
        /// as "fire", throws a plain Exception whose message quotes the value, so callers loading
        /// XML must be ready for it.
        /// </summary>
        public static TriggerAction FromXml(System.Xml.Linq.XElement data) =>
            Helpers.Helper.xattr(data, "Behavior") switch {
                "Fire" => TriggerAction.Fire,
                "NotFire" => TriggerAction.NotFire,
                "Ignore" => TriggerAction.Ignore,
                var value => throw new Exception($"Invalid TriggerAction value: '{value}'")
            };
        
        /// <summary>
        /// Adds the attribute to an element the caller supplies, so it can sit beside other
        /// attributes. Tags 1 and 2 map to their names, and tag 0 or anything else falls to "Fire";
        /// for example, NotFire writes Behavior="NotFire".
        /// </summary>
        public XElement ToXml(XElement elem) =>
            Helpers.Helper.xaddattr("Behavior",
                Tag switch {
                    1 => "NotFire",
                    2 => "Ignore",
                    _ => "Fire",
                }, elem);
        /// <summary>
        /// Builds a new empty element with the given name, then adds the Behavior attribute through
        /// the overload above.
        /// </summary>
        public XElement ToXml(string name) => ToXml(new XElement(XName.Get(name)));
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TriggerAction Fire => _unique_Fire;
        public bool IsFire => _tag == 0;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TriggerAction NotFire => _unique_NotFire;
        public bool IsNotFire => _tag == 1;
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static TriggerAction Ignore => _unique_Ignore;
        public bool IsIgnore => _tag == 2;

                 /// <summary>
                 /// Being internal, code outside the assembly can only use the shared instances.
                 /// Tags outside 0 to 2 match none of the Is properties.
                 /// </summary>
                 internal TriggerAction(int _tag)
        {
            this._tag = _tag;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly TriggerAction _unique_Fire = new TriggerAction(0);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly TriggerAction _unique_NotFire = new TriggerAction(1);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly TriggerAction _unique_Ignore = new TriggerAction(2);

        [CompilerGenerated]
        [DebuggerHidden]
        public int Tag => _tag;

        [CompilerGenerated]
        [DebuggerHidden]
        internal object __DebugDisplay()
        {
        // Text shown in the debugger, produced by F# structured formatting with the %+0.8A
        // pattern.
        return ExtraTopLevelOperators.PrintFormatToString(
            new Microsoft.FSharp.Core.PrintfFormat<
                Microsoft.FSharp.Core.FSharpFunc<TriggerAction, string>,
                Microsoft.FSharp.Core.Unit,
                string,
                string,
                string>("%+0.8A")).Invoke(this);
        }
        /// <summary>
        /// Same F# structured formatting as the debugger view, but with the %+A pattern.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(
                    new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<TriggerAction, string>,
                        Microsoft.FSharp.Core.Unit,
                        string,
                        string,
                        TriggerAction>("%+A")).Invoke(this);
        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(TriggerAction obj)
        {
        // Orders by tag difference: Fire.CompareTo(Ignore) gives 0 - 2 = -2, and
        // Ignore.CompareTo(NotFire) gives 2 - 1 = 1. A null argument returns 1, so null sorts
        // first.
        return this == null ?
            obj == null ? 0 : (-1) :
            obj == null ? 1 :
            _tag - obj._tag;
        }
        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for an object of another type. A null casts to
            // null, and the typed overload then returns 1.
            return CompareTo((TriggerAction)obj);
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer argument is not used; the ordering matches CompareTo(TriggerAction).
            var other = (TriggerAction)obj;
            return this == null ?
                other == null ? 0 : (-1) :
                other == null ? 1 :
                _tag - other._tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag itself (0, 1 or 2), which agrees with Equals because that also
            // compares only tags.
            return this == null ? 0 :
                _tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public sealed override int GetHashCode()
        {
            // Passes the F# generic equality comparer, which the overload ignores, so the result
            // is just the tag.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(TriggerAction obj, IEqualityComparer comp)
        {
            // Compares tags, not references, so an instance not identical to the shared one, for
            // example one rebuilt by serialization, still equals the shared instance with the same
            // tag.
            return this == null ? obj == null :
                obj != null && _tag == obj._tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(object obj, IEqualityComparer comp)
        {
            // Null or an object of another type gives false instead of throwing.
            if (obj is TriggerAction y)
            {return Equals(y, comp);}
            return false;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(TriggerAction obj)
        {
        // Tag equality, the same rule as the comparer overload, so both paths agree.
        return this == null ? obj == null :
            obj != null && _tag == obj._tag;
        }
        [CompilerGenerated]
        [DebuggerHidden]
        public sealed override bool Equals(object obj)
        {
            // Null or another type gives false; otherwise the typed Equals decides.
            if (obj is TriggerAction y)
            {return Equals(y);}
            return false;
        }
    }

    /// <summary>
    /// Two cases, Ignore 0 and Fail 1, read from and written to the Type attribute.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class MissingBehavior : IStructuralEquatable, IEquatable<MissingBehavior>, System.IComparable<MissingBehavior>, System.IComparable, IStructuralComparable
    {
        /// <summary>
        /// Accepts only the exact strings "Ignore" and "Fail". Any other value throws an Exception
        /// that names it.
        /// </summary>
        public static MissingBehavior FromXml(System.Xml.Linq.XElement data) =>
            Helpers.Helper.xattr(data, "Type") switch {
                "Ignore" => MissingBehavior.Ignore,
                "Fail" => MissingBehavior.Fail,
                var value => throw new Exception($"Invalid MissingBehavior value: '{value}'")
            };

        /// <summary>
        /// Always builds a new element with the given name. Any tag that is not Fail writes
        /// "Ignore".
        /// </summary>
        public XElement ToXml(string name) =>
            Helpers.Helper.xaddattr("Type",
                this.IsFail ? "Fail" :
                    "Ignore",
                new XElement(XName.Get(name)));
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static MissingBehavior Ignore => _unique_Ignore;
        public bool IsIgnore => _tag == 0;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static MissingBehavior Fail => _unique_Fail;
        public bool IsFail => _tag == 1;

                 /// <summary>
                 /// Internal, so outside code can only use the two shared instances.
                 /// </summary>
                 internal MissingBehavior(int _tag)
        {
            this._tag = _tag;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MissingBehavior _unique_Ignore = new MissingBehavior(0);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MissingBehavior _unique_Fail = new MissingBehavior(1);

        /// <summary>
        /// Public case number: 0 for Ignore, 1 for Fail.
        /// </summary>
        [CompilerGenerated]
        [DebuggerHidden]
        public int Tag => _tag;

        [CompilerGenerated]
        [DebuggerHidden]
        internal object __DebugDisplay()
        {
        return ExtraTopLevelOperators.PrintFormatToString(
            new Microsoft.FSharp.Core.PrintfFormat<
                Microsoft.FSharp.Core.FSharpFunc<MissingBehavior, string>,
                Microsoft.FSharp.Core.Unit,
                string,
                string,
                string>("%+0.8A")).Invoke(this);
        }
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(
                    new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<MissingBehavior, string>,
                        Microsoft.FSharp.Core.Unit,
                        string,
                        string,
                        MissingBehavior>("%+A")).Invoke(this);
        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(MissingBehavior obj)
        {
        // Ignore sorts before Fail: Ignore.CompareTo(Fail) gives 0 - 1 = -1. A null argument gives
        // 1.
        return this == null ?
            obj == null ? 0 : (-1) :
            obj == null ? 1 :
            _tag - obj._tag;
        }
        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(object obj)
        {
            // Throws InvalidCastException for an object of another type.
            return CompareTo((MissingBehavior)obj);
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer is not used; same ordering as the typed CompareTo.
            var other = (MissingBehavior)obj;
            return this == null ?
                other == null ? 0 : (-1) :
                other == null ? 1 :
                _tag - other._tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag, so Ignore hashes to 0 and Fail to 1.
            return this == null ? 0 :
                _tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(MissingBehavior obj, IEqualityComparer comp)
        {
            // Equality is by tag, so any two instances with the same tag are equal.
            return this == null ? obj == null :
                obj != null && _tag == obj._tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is MissingBehavior y)
            {return Equals(y, comp);}
            return false;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(MissingBehavior obj)
        {
        return this == null ? obj == null :
            obj != null && _tag == obj._tag;
        }
        [CompilerGenerated]
        [DebuggerHidden]
        public sealed override bool Equals(object obj)
        {
            // Null or another type gives false.
            if (obj is MissingBehavior y)
            {return Equals(y);}
            return false;
        }
    }

    /// <summary>
    /// Two cases, Connector 0 and FullUrl 1, stored in the Type attribute, the same attribute name
    /// MissingBehavior uses.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class UrlMode : IStructuralEquatable, IEquatable<UrlMode>, System.IComparable<UrlMode>, System.IComparable, IStructuralComparable
    {
        /// <summary>
        /// Accepts only "Connector" and "FullUrl", case-sensitively. Anything else throws an
        /// Exception quoting the value.
        /// </summary>
        public static UrlMode FromXml(System.Xml.Linq.XElement data) =>
            Helpers.Helper.xattr(data, "Type") switch {
                "Connector" => UrlMode.Connector,
                "FullUrl" => UrlMode.FullUrl,
                var value => throw new Exception($"Invalid UrlMode value: '{value}'")
            };

        /// <summary>
        /// Creates a new element each time. Any tag that is not FullUrl writes "Connector".
        /// </summary>
        public XElement ToXml(string name) =>
            Helpers.Helper.xaddattr("Type",
                this.IsFullUrl ? "FullUrl" :
                    "Connector",
                new XElement(XName.Get(name)));
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static UrlMode Connector => _unique_Connector;
        public bool IsConnector => _tag == 0;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static UrlMode FullUrl => _unique_FullUrl;
        public bool IsFullUrl => _tag == 1;

                 /// <summary>
                 /// Internal, so outside code can only use the shared Connector and FullUrl
                 /// instances.
                 /// </summary>
                 internal UrlMode(int _tag)
        {
            this._tag = _tag;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly UrlMode _unique_Connector = new UrlMode(0);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly UrlMode _unique_FullUrl = new UrlMode(1);

        /// <summary>
        /// Public case number: 0 for Connector, 1 for FullUrl.
        /// </summary>
        [CompilerGenerated]
        [DebuggerHidden]
        public int Tag => _tag;

        [CompilerGenerated]
        [DebuggerHidden]
        internal object __DebugDisplay()
        {
        return ExtraTopLevelOperators.PrintFormatToString(
            new Microsoft.FSharp.Core.PrintfFormat<
                Microsoft.FSharp.Core.FSharpFunc<UrlMode, string>,
                Microsoft.FSharp.Core.Unit,
                string,
                string,
                string>("%+0.8A")).Invoke(this);
        }
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(
                    new Microsoft.FSharp.Core.PrintfFormat<
                        Microsoft.FSharp.Core.FSharpFunc<UrlMode, string>,
                        Microsoft.FSharp.Core.Unit,
                        string,
                        string,
                        UrlMode>("%+A")).Invoke(this);
        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(UrlMode obj)
        {
        // Connector sorts before FullUrl: FullUrl.CompareTo(Connector) gives 1 - 0 = 1. A null
        // argument also gives 1.
        return this == null ?
            obj == null ? 0 : (-1) :
            obj == null ? 1 :
            _tag - obj._tag;
        }
        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(object obj)
        {
            return CompareTo((UrlMode)obj);
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer is not used; the result is the tag difference.
            var other = (UrlMode)obj;
            return this == null ?
                other == null ? 0 : (-1) :
                other == null ? 1 :
                _tag - other._tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag, consistent with tag-based Equals.
            return this == null ? 0 :
                _tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(UrlMode obj, IEqualityComparer comp)
        {
            // Equal when both tags match. A null argument gives false.
            return this == null ? obj == null :
                obj != null && _tag == obj._tag;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is UrlMode y)
            {return Equals(y, comp);}
            return false;
        }

        [CompilerGenerated]
        [DebuggerHidden]
        public bool Equals(UrlMode obj)
        {
        // Same tag comparison as the comparer overload.
        return this == null ? obj == null :
            obj != null && _tag == obj._tag;
        }
        [CompilerGenerated]
        [DebuggerHidden]
        public sealed override bool Equals(object obj)
        {
            // Null or an object of another type gives false rather than throwing.
            if (obj is UrlMode y)
            {return Equals(y);}
            return false;
        }
    }
}
