/*
 * Represents a two-level diagnostic severity as a sealed class with one shared instance per level:
 * Info with tag 0 and Error with tag 1. Equality, hashing and ordering all reduce to the integer
 * tag, so Info sorts before Error and the hash code equals the tag. ToString renders the level as
 * the upper-case text INFO or ERROR.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Morph.Server.FSLogic.Models
{
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public sealed class DiagnosticLogLevel : IEquatable<DiagnosticLogLevel>, IStructuralEquatable, IComparable<DiagnosticLogLevel>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Holds 0 for Info and 1 for Error; the constructor is internal, so outside code reaches only
    /// the two static instances.
    /// </summary>
    internal readonly int _tag;

    internal static readonly DiagnosticLogLevel _unique_Info = new DiagnosticLogLevel(0);

    internal static readonly DiagnosticLogLevel _unique_Error = new DiagnosticLogLevel(1);

    internal DiagnosticLogLevel(int _tag)
    {
      this._tag = _tag;
    }

    public static DiagnosticLogLevel Info => _unique_Info;

    public bool IsInfo => Tag == 0;

    public static DiagnosticLogLevel Error => _unique_Error;

    public bool IsError => Tag == 1;

    public int Tag => _tag;

    [SpecialName]
    internal object __DebugDisplay()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DiagnosticLogLevel, string>>(
        new PrintfFormat<FSharpFunc<DiagnosticLogLevel, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// Compares tags, so Info.CompareTo(Error) is 0.CompareTo(1) = -1; a null argument sorts first
    /// and gives 1.
    /// </summary>
    public int CompareTo(DiagnosticLogLevel obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int num = _tag.CompareTo(obj._tag);
          if (num == 0)
          {
            return 0;
          }
          return num;
        }
        return 1;
      }
      if (obj != null)
      {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// Throws InvalidCastException for a non-DiagnosticLogLevel argument; null passes the cast and
    /// compares as null.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((DiagnosticLogLevel)obj);

    /// <summary>
    /// Produces the same ordering as CompareTo(DiagnosticLogLevel); comp is not used.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      DiagnosticLogLevel other = (DiagnosticLogLevel)obj;
      if (this != null)
      {
        if (other != null)
        {
          int num = _tag.CompareTo(other._tag);
          if (num == 0)
          {
            return 0;
          }
          return num;
        }
        return 1;
      }
      if (other != null)
      {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// The hash is the tag itself, 0 for Info and 1 for Error; comp is not used.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        return _tag;
      }
      return 0;
    }

    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Equal when obj is a DiagnosticLogLevel with the same tag; other objects give false, and comp
    /// is not used.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        DiagnosticLogLevel diagnosticLogLevel = obj as DiagnosticLogLevel;
        if (diagnosticLogLevel != null)
        {
          int tag = _tag;
          int tag2 = diagnosticLogLevel._tag;
          return tag == tag2;
        }
        return false;
      }
      return (obj == null);
    }

    /// <summary>
    /// Any tag other than 1 prints as INFO.
    /// </summary>
    public override string ToString()
    {
      int tag = Tag;
      if (tag == 1)
      {
        return "ERROR";
      }
      return "INFO";
    }

    /// <summary>
    /// Compares tags only; a null argument gives false.
    /// </summary>
    public bool Equals(DiagnosticLogLevel obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int tag = _tag;
          int tag2 = obj._tag;
          return tag == tag2;
        }
        return false;
      }
      return (obj == null);
    }

    /// <summary>
    /// Any object that is not a DiagnosticLogLevel, null included, gives false before the call is
    /// delegated to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      DiagnosticLogLevel diagnosticLogLevel = obj as DiagnosticLogLevel;
      if (diagnosticLogLevel != null)
      {
        return Equals(diagnosticLogLevel);
      }
      return false;
    }
  }
}
