/*
 * Models a diagnostic-log setting as one of two cases: a single shared Disabled value, or a
 * FlushInfoFile value that carries a full file path. The constructors are internal, so outside
 * callers obtain values through Disabled, NewFlushInfoFile or NewFromXml. Tag is 0 for Disabled
 * and 1 for FlushInfoFile, and it drives ordering, hashing and equality; the path is consulted
 * only when both sides are FlushInfoFile. ToXml and NewFromXml round-trip a value through a Type
 * attribute and, for FlushInfoFile, a FullFilePath entry handled by the helper methods.
 */
using Morph.Server.FSLogic.Models;
using Morph.Scheduler;
using Helper = Morph.Server.FSLogic.Helpers.Helper;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models
{
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public abstract partial class DiagnosticLog : IEquatable<DiagnosticLog>, IStructuralEquatable, IComparable<DiagnosticLog>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Shared instance returned by Disabled and by NewFromXml, so every Disabled obtained through
    /// those members is the same object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly DiagnosticLog _unique_Disabled = new _Disabled();

    internal DiagnosticLog()
    {
    }

    public static DiagnosticLog Disabled => _unique_Disabled;

    public bool IsDisabled => this is _Disabled;

    public static DiagnosticLog NewFlushInfoFile(string _fullFilePath) => new FlushInfoFile(_fullFilePath);

    public bool IsFlushInfoFile => this is FlushInfoFile;

    /// <summary>
    /// Serves as the primary sort key, so Disabled sorts before any FlushInfoFile because 0 &lt; 1.
    /// </summary>
    public int Tag => this is FlushInfoFile ? 1 : 0;

    [SpecialName]
    internal object __DebugDisplay()
    {
      // Renders the value with F# structured printing (%A); the DebuggerDisplay attributes on this
      // type and its cases call this method.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DiagnosticLog, string>>(
        new PrintfFormat<FSharpFunc<DiagnosticLog, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DiagnosticLog, string>>(
        new PrintfFormat<FSharpFunc<DiagnosticLog, string>, Unit, string, string, DiagnosticLog>("%+A")).Invoke(this);
    }

    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [SpecialName, Serializable, DebuggerTypeProxy(typeof(DisabledDebugView))]
    internal class _Disabled : DiagnosticLog
    {
      internal _Disabled()
      {
      }
    }

    /// <summary>
    /// Case that holds a file path exactly as given, null included, exposed read-only through
    /// fullFilePath.
    /// </summary>
    [Serializable, DebuggerTypeProxy(typeof(FlushInfoFileDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}"), SpecialName]
    public class FlushInfoFile : DiagnosticLog
    {

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _fullFilePath;

      internal FlushInfoFile(string _fullFilePath)
      {
        this._fullFilePath = _fullFilePath;
      }

      public string fullFilePath => _fullFilePath;

    }

    /// <summary>
    /// Debugger proxy for the Disabled case; it shows nothing because that case has no data.
    /// </summary>
    [SpecialName]
    internal class DisabledDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal _Disabled _obj;

      public DisabledDebugView(_Disabled obj)
      {
        _obj = obj;
      }
    }

    [SpecialName]
    internal class FlushInfoFileDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FlushInfoFile _obj;

      public FlushInfoFileDebugView(FlushInfoFile obj)
      {
        _obj = obj;
      }

      /// <summary>
      /// Exposes the path in the debugger while the raw field stays hidden.
      /// </summary>
      public string fullFilePath => _obj._fullFilePath;
    }

    /// <summary>
    /// Orders first by Tag, then orders two FlushInfoFile values by ordinal path comparison; a null
    /// argument sorts first, so x.CompareTo(null) is 1. Example: Disabled against a FlushInfoFile
    /// gives 0.CompareTo(1) = -1.
    /// </summary>
    public int CompareTo(DiagnosticLog obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int num = this.Tag.CompareTo(obj.Tag);
          if (num == 0)
          {
            if (this is FlushInfoFile)
            {
              FlushInfoFile flushInfoFile = (FlushInfoFile)this;
              // The cast is valid because equal tags mean obj is also a FlushInfoFile.
              FlushInfoFile flushInfoFile2 = (FlushInfoFile)obj;
              return string.CompareOrdinal(flushInfoFile._fullFilePath, flushInfoFile2._fullFilePath);
            }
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
    /// Throws InvalidCastException for a non-DiagnosticLog argument; null passes the cast and is
    /// handled as a null comparison.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((DiagnosticLog)obj);

    /// <summary>
    /// Produces the same ordering as CompareTo(DiagnosticLog); the comp argument is not used.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      DiagnosticLog other = (DiagnosticLog)obj;
      if (this != null)
      {
        if (other != null)
        {
          int num = this.Tag.CompareTo(other.Tag);
          if (num == 0)
          {
            if (this is FlushInfoFile)
            {
              FlushInfoFile flushInfoFile = (FlushInfoFile)this;
              FlushInfoFile flushInfoFile2 = (FlushInfoFile)other;
              return string.CompareOrdinal(flushInfoFile._fullFilePath, flushInfoFile2._fullFilePath);
            }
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
    /// Disabled hashes to its Tag, which is 0, while FlushInfoFile mixes its path hash into a fixed
    /// seed; comp is not used.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        if (this is FlushInfoFile)
        {
          FlushInfoFile flushInfoFile = (FlushInfoFile)this;
          num = 1;
          int seed = -1640531527;
          string fullFilePath = flushInfoFile._fullFilePath;
          int pathHash;
          if (fullFilePath != null)
          {
            pathHash = fullFilePath.GetHashCode();
          }
          else
          {
            pathHash = 0;
          }
          // With num = 1 this adds (1 << 6) + (1 >> 2) = 64 + 0 = 64, so the result is seed +
          // pathHash + 64, and a null path gives seed + 64.
          num = seed + (pathHash + (num << 6) + (num >> 2));
          return num;
        }
        return this.Tag;
      }
      return 0;
    }

    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Equal only when obj is a DiagnosticLog with the same Tag and, for FlushInfoFile, an equal
    /// path; any other object gives false.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        DiagnosticLog diagnosticLog = obj as DiagnosticLog;
        if (diagnosticLog != null)
        {
          int tag = this.Tag;
          int tag2 = diagnosticLog.Tag;
          if (tag == tag2)
          {
            if (this is FlushInfoFile)
            {
              FlushInfoFile flushInfoFile = (FlushInfoFile)this;
              FlushInfoFile flushInfoFile2 = (FlushInfoFile)diagnosticLog;
              // Ordinal, case-sensitive comparison, so paths that differ only in letter case are
              // unequal, matching CompareOrdinal in the ordering.
              return string.Equals(flushInfoFile._fullFilePath, flushInfoFile2._fullFilePath);
            }
            return true;
          }
          return false;
        }
        return false;
      }
      return (obj == null);
    }

    /// <summary>
    /// The element name comes from the caller, and only the Type attribute and the FullFilePath
    /// entry carry the case; NewFromXml reads back exactly those names.
    /// </summary>
    public XElement ToXml(string name)
    {
      XElement xml = new XElement(XName.Get(name));
      if (this is FlushInfoFile)
      {
        FlushInfoFile flushInfoFile = (FlushInfoFile)this;
        return Helper.xadd("FullFilePath", flushInfoFile._fullFilePath, Helper.xaddattr("Type", "FlushInfoFile", xml));
      }
      return Helper.xaddattr("Type", "Disabled", xml);
    }

    /// <summary>
    /// A null element yields Disabled, and a Type value other than the two exact, case-sensitive
    /// names throws NotSupportedException.
    /// </summary>
    public static DiagnosticLog NewFromXml(XElement data)
    {
      if (data != null)
      {
        string value = data.Attribute(XName.Get("Type")).Value;
        if (string.Equals(value, "Disabled"))
        {
          return Disabled;
        }
        if (string.Equals(value, "FlushInfoFile"))
        {
          string fullFilePath = Helper.xstr(data, "FullFilePath");
          return NewFlushInfoFile(fullFilePath);
        }
        throw new NotSupportedException($"DiagnosticLog type '{value}' is not supported.");
      }
      return Disabled;
    }

    /// <summary>
    /// Uses the same rules as Equals(object, IEqualityComparer); a null argument gives false.
    /// </summary>
    public bool Equals(DiagnosticLog obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int tag = this.Tag;
          int tag2 = obj.Tag;
          if (tag == tag2)
          {
            if (this is FlushInfoFile)
            {
              FlushInfoFile flushInfoFile = (FlushInfoFile)this;
              FlushInfoFile flushInfoFile2 = (FlushInfoFile)obj;
              return string.Equals(flushInfoFile._fullFilePath, flushInfoFile2._fullFilePath);
            }
            return true;
          }
          return false;
        }
        return false;
      }
      return (obj == null);
    }

    /// <summary>
    /// Any object that is not a DiagnosticLog, null included, gives false before the call is
    /// delegated to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      DiagnosticLog diagnosticLog = obj as DiagnosticLog;
      if (diagnosticLog != null)
      {
        return Equals(diagnosticLog);
      }
      return false;
    }
  }
}
