/*
 * Models a two-valued body status, empty or not empty, as a sealed class whose instances carry an
 * integer tag (0 or 1), and converts it to and from XML through a "Type" attribute. The two shared
 * instances are built once in static fields and handed out by the Empty and NotEmpty properties.
 * The constructor is internal, so outside code gets values only from those properties or from
 * FromXml. Equality, hashing and ordering all reduce to the tag, so two instances with the same
 * tag act as the same value. FromXml and ToXml use the same two attribute strings, so a value
 * written by ToXml reads back as an equal value.
 */
using Morph.Server.FSLogic.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::Microsoft.FSharp.Core.RequireQualifiedAccess]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public sealed class BodyStatus : global::System.IEquatable<BodyStatus>, global::System.Collections.IStructuralEquatable, global::System.IComparable<BodyStatus>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Runtime.CompilerServices.SpecialName]
      internal object __DebugDisplay()
      {
        // Builds the debugger text with F# structured formatting, so a watch window shows the case
        // rather than the bare type name.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Orders by tag difference, so Empty sorts before NotEmpty: Empty.CompareTo(NotEmpty) gives
      /// 0 - 1 = -1. A null argument sorts below any instance and yields 1.
      /// </summary>
      public int CompareTo(global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus obj)
      {
        if (this != null)
          return obj != null ? this._tag - obj._tag : 1;
        return obj != null ? -1 : 0;
      }

      [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus))]
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal BodyStatus(int _tag)
      {
        this._tag = _tag;
      }

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public static global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus Empty
      {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        get
        {
          return global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus._unique_Empty;
        }
      }

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public bool IsEmpty
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          // Tests the tag, not the reference, so it holds for any instance built with tag 0.
          return this.Tag == 0;
        }
      }

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public static global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus NotEmpty
      {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        get
        {
          return global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus._unique_NotEmpty;
        }
      }

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public bool IsNotEmpty
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Tag == 1;
        }
      }

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public int Tag
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this._tag;
        }
      }

      /// <summary>
      /// Created during static initialization, before any property can return them.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus _unique_Empty = new global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus(0);

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus _unique_NotEmpty = new global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus(1);

      public int CompareTo(object obj)
      {
        // The cast throws InvalidCastException when the argument is not a BodyStatus. A null
        // argument casts without error and yields 1.
        return this.CompareTo((global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus)obj);
      }

      /// <summary>
      /// The comparer argument is never consulted, so the result always matches
      /// CompareTo(BodyStatus).
      /// </summary>
      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
        global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus byType = (global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus)obj;
        if (this != null)
          return (global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus)obj != null ? this._tag - byType._tag : 1;
        return (global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus)obj != null ? -1 : 0;
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        // The hash is the tag itself, 0 or 1, which stays consistent with equality based only on
        // the tag. The comparer is unused.
        if (this != null)
          return this._tag;
        return 0;
      }

      public sealed override int GetHashCode()
      {
        // Passes F#'s generic equality comparer to the overload above, which ignores it, so the
        // hash is still just the tag.
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
          return obj != null && this._tag == obj._tag;
        return obj == null;
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus byType = this;
        global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus byType1 = obj as global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus;
        // Returns false for null or for any other type rather than throwing, unlike
        // CompareTo(object).
        if (byType1 != null)
          return byType.Equals(byType1, comp);
        return false;
      }

      public static global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus FromXml(XElement data)
      {
        // The attribute is matched with ordinal, case-sensitive string.Equals. For example,
        // Type="NotEmpty" returns the shared NotEmpty instance, while "notempty" or any other text
        // falls through to the exception.
        string str = global::Morph.Server.FSLogic.Helpers.Helper.xattr(data, "Type");
        if (string.Equals(str, "Empty"))
          return global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus.Empty;
        if (string.Equals(str, "NotEmpty"))
          return global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus.NotEmpty;
        // Puts the rejected text in quotes in the message. For example, Type="Full" gives "Invalid
        // BodyStatus value: 'Full'".
        string str1 = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new global::Microsoft.FSharp.Core.PrintfFormat<string, global::Microsoft.FSharp.Core.Unit, string, string, string>("Invalid BodyStatus value: '%P()'", new object[1]
        {
          str
        }, null));
        // Throws a plain System.Exception, so callers that catch only narrower exception types
        // will not intercept it.
        throw new global::System.Exception(str1);
      }

      public XElement ToXml(string name)
      {
        // Creates an element with the given name and adds a Type attribute through
        // Helper.xaddattr. Tag 1 writes "NotEmpty" and any other tag writes "Empty". For example,
        // NotEmpty.ToXml("Body") gives an element named Body whose Type is NotEmpty.
        return global::Morph.Server.FSLogic.Helpers.Helper.xaddattr<string>("Type", this.Tag != 1 ? "Empty" : "NotEmpty", new XElement(global::System.Xml.Linq.XName.Get(name)));
      }

      public bool Equals(global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus obj)
      {
        // Compares tags only, so any two instances with equal tags are equal. A null argument
        // gives false.
        if (this != null)
          return obj != null && this._tag == obj._tag;
        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        // Routes BodyStatus arguments to the typed overload. Null and other types give false,
        // which matches the tag-based GetHashCode.
        global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus byType = obj as global::Morph.Server.FSLogic.Models.Triggers.TriggerFilters.BodyStatus;
        if (byType != null)
          return this.Equals(byType);
        return false;
      }
    }
}
