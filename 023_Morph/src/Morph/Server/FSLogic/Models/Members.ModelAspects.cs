/*
 * Defines two closed sets of role labels and maps each to and from a short database string.
 * RoleType has two cases, Regular and Extension, and each is a cached instance told apart by an
 * integer tag. RoleKind has three cached tag-only cases plus Unknown, a subclass that keeps the
 * raw text it was read from. Values are read with FromDbString and written with AsDbString.
 * RoleType turns any unrecognised text into Regular, while RoleKind keeps unrecognised text in
 * Unknown and then refuses to write it back. Equality, hashing and ordering compare tags first
 * and, only for Unknown, the stored name.
 */
namespace Morph.Server.FSLogic.Models
{
  /// <summary>
  /// Two-case value compared only by its tag: Regular is tag 0 and Extension is tag 1, so any
  /// ordering puts Regular before Extension.
  /// </summary>
  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::Microsoft.FSharp.Core.RequireQualifiedAccess]
  [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public sealed class RoleType : global::System.IEquatable<RoleType>, global::System.Collections.IStructuralEquatable, global::System.IComparable<RoleType>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Case number read by every Is property, comparison, hash and AsDbString; 0 is Regular and 1
    /// is Extension.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    /// <summary>
    /// Shared instance for Regular, built once when the type is first initialised; the Regular
    /// property hands out this object on each call instead of allocating.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.RoleType _unique_Regular = new global::Morph.Server.FSLogic.Models.RoleType(0);
  
    /// <summary>
    /// Shared instance for Extension, built once with tag 1 and handed out by the Extension
    /// property.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.RoleType _unique_Extension = new global::Morph.Server.FSLogic.Models.RoleType(1);
  
    /// <summary>
    /// Internal constructor, so other assemblies get cases only through the static properties and
    /// FromDbString.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal RoleType(int _tag)
    {
      this._tag = _tag;
    }
    /// <summary>
    /// Static accessor for the Regular case, returning the cached tag-0 instance.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    public static global::Morph.Server.FSLogic.Models.RoleType Regular
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return global::Morph.Server.FSLogic.Models.RoleType._unique_Regular;
      }
    }
    /// <summary>
    /// True for tag 0; because equality looks only at the tag, a RoleType equals Regular exactly
    /// when this is true.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsRegular
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this._tag == 0);
      }
    }
    /// <summary>
    /// Accessor for the cached tag-1 instance; FromDbString returns it only for the exact lowercase
    /// text "extension".
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    public static global::Morph.Server.FSLogic.Models.RoleType Extension
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return global::Morph.Server.FSLogic.Models.RoleType._unique_Extension;
      }
    }
    /// <summary>
    /// True for tag 1; for the two cases defined here it is the opposite of IsRegular.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsExtension
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this._tag == 1);
      }
    }
    /// <summary>
    /// Raw case number, which AsDbString tests to choose the stored string.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._tag;
      }
    }
    /// <summary>
    /// Text the debugger shows through the class's DebuggerDisplay attribute, produced by the F# %A
    /// formatter.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleType, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleType, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.RoleType>("%+0.8A")).Invoke(this);
    }
    /// <summary>
    /// Uses the F# structured formatter, so the text is the case name rather than the storage
    /// string; use AsDbString when writing to the database.
    /// </summary>
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleType, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleType, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.RoleType>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders by tag. For example, Regular.CompareTo(Extension) compares 0 with 1 and returns a
    /// negative number. A null argument sorts below any instance and yields 1.
    /// </summary>
    public int CompareTo(global::Morph.Server.FSLogic.Models.RoleType obj)
    {
      return (this == null) ? ((obj == null) ? 0 : (-1)) : ((obj == null) ? 1 : global::System.Collections.Generic.Comparer<int>.Default.Compare(this._tag, obj._tag));
    }
    /// <summary>
    /// Casts the argument, so an object of another type throws InvalidCastException instead of
    /// returning a result; null casts and yields 1.
    /// </summary>
    public int CompareTo(object obj)
    {
      return this.CompareTo((global::Morph.Server.FSLogic.Models.RoleType)obj);
    }
    /// <summary>
    /// Same ordering as the typed CompareTo; the supplied comparer is not consulted because only
    /// the integer tag is compared.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      global::Morph.Server.FSLogic.Models.RoleType roleType = (global::Morph.Server.FSLogic.Models.RoleType)obj;
      return (this != null) ? (((global::Morph.Server.FSLogic.Models.RoleType)obj != null) ? global::System.Collections.Generic.Comparer<int>.Default.Compare(this._tag, roleType._tag) : 1) : (((global::Morph.Server.FSLogic.Models.RoleType)obj == null) ? 0 : (-1));
    }
    /// <summary>
    /// Hash is the tag itself, 0 or 1, which keeps it consistent with Equals, which also looks only
    /// at the tag.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      return (this == null) ? 0 : global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._tag);
    }
    /// <summary>
    /// Delegates to the F# generic equality comparer, which for this type ends in the structural
    /// overload above.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer.GetHashCode(this);
    }
    /// <summary>
    /// True only when obj is a RoleType with the same tag; null or another type gives false.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      global::Morph.Server.FSLogic.Models.RoleType roleType;
      return (this != null) ? ((roleType = (obj as global::Morph.Server.FSLogic.Models.RoleType)) != null) ? global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._tag, roleType._tag) : false : ((obj != null) ? false : true);
    }
    /// <summary>
    /// Case-sensitive ordinal match. "regular" gives Regular and "extension" gives Extension. Any
    /// other text, such as null or "Extension", falls back to Regular instead of failing.
    /// </summary>
    public static global::Morph.Server.FSLogic.Models.RoleType FromDbString(string str)
    {
      return string.Equals(str, "regular") ? global::Morph.Server.FSLogic.Models.RoleType.Regular : (string.Equals(str, "extension") ? global::Morph.Server.FSLogic.Models.RoleType.Extension : global::Morph.Server.FSLogic.Models.RoleType.Regular);
    }
    /// <summary>
    /// Storage string for Regular used by AsDbString; FromDbString repeats the same literal, so the
    /// two must change together.
    /// </summary>
    public static string RegularDbString()
    {
      return "regular";
    }
    /// <summary>
    /// Storage string for Extension; FromDbString also compares against the same literal, so keep
    /// them in step.
    /// </summary>
    public static string ExtensionDbString()
    {
      return "extension";
    }
    /// <summary>
    /// Tag 0 gives the regular string and any other tag the extension string; for the two cases
    /// here, the result read back through FromDbString gives the same case.
    /// </summary>
    public string AsDbString()
    {
      return (this.Tag == 0) ? global::Morph.Server.FSLogic.Models.RoleType.RegularDbString() : global::Morph.Server.FSLogic.Models.RoleType.ExtensionDbString();
    }
    /// <summary>
    /// Typed equality by tag alone; a null argument gives false.
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.RoleType obj)
    {
      return (this != null) ? ((obj != null) ? global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._tag, obj._tag) : false) : ((obj != null) ? false : true);
    }
    /// <summary>
    /// The as-cast turns null or a non-RoleType argument into false before the typed comparison
    /// runs.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      global::Morph.Server.FSLogic.Models.RoleType roleType;
      return ((roleType = (obj as global::Morph.Server.FSLogic.Models.RoleType)) != null) && this.Equals(roleType);
    }
  }

  /// <summary>
  /// Role kind with three fixed cases, SystemDefault (tag 0), Anonymous (1) and UserDefined (2),
  /// plus Unknown (3), a nested subclass holding the text it was parsed from. The class is not
  /// sealed because Unknown derives from it.
  /// </summary>
  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::Microsoft.FSharp.Core.RequireQualifiedAccess]
  [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public class RoleKind : global::System.IEquatable<global::Morph.Server.FSLogic.Models.RoleKind>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Server.FSLogic.Models.RoleKind>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Case number from 0 to 3. Tag 3 is what the Unknown constructor passes, and code that sees
    /// tag 3 casts to Unknown to reach its name.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    /// <summary>
    /// Cached instance for SystemDefault; this case, Anonymous and UserDefined carry no data, so
    /// their static properties share these objects.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.RoleKind _unique_SystemDefault = new global::Morph.Server.FSLogic.Models.RoleKind(0);
  
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.RoleKind _unique_Anonymous = new global::Morph.Server.FSLogic.Models.RoleKind(1);
  
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.RoleKind _unique_UserDefined = new global::Morph.Server.FSLogic.Models.RoleKind(2);
  
    /// <summary>
    /// Internal constructor taking the raw tag; other assemblies obtain cases through the static
    /// properties, NewUnknown and FromDbString.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal RoleKind(int _tag)
    {
      this._tag = _tag;
    }
    /// <summary>
    /// Accessor for the cached tag-0 instance, which FromDbString returns for "SD" and AsDbString
    /// writes back as "SD".
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    public static global::Morph.Server.FSLogic.Models.RoleKind SystemDefault
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return global::Morph.Server.FSLogic.Models.RoleKind._unique_SystemDefault;
      }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsSystemDefault
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this._tag == 0);
      }
    }
    /// <summary>
    /// Accessor for the cached tag-1 instance, which FromDbString returns for "anon".
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    public static global::Morph.Server.FSLogic.Models.RoleKind Anonymous
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return global::Morph.Server.FSLogic.Models.RoleKind._unique_Anonymous;
      }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsAnonymous
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this._tag == 1);
      }
    }
    /// <summary>
    /// Accessor for the cached tag-2 instance, which FromDbString returns for "uDef".
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
    public static global::Morph.Server.FSLogic.Models.RoleKind UserDefined
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return global::Morph.Server.FSLogic.Models.RoleKind._unique_UserDefined;
      }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsUserDefined
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this._tag == 2);
      }
    }
    /// <summary>
    /// Builds a new Unknown on every call, storing the given name as is, null included; unlike the
    /// other cases nothing is cached.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
    public static global::Morph.Server.FSLogic.Models.RoleKind NewUnknown(string _name)
    {
      return new global::Morph.Server.FSLogic.Models.RoleKind.Unknown(_name);
    }
    /// <summary>
    /// True for tag 3, the only case whose equality, hashing and ordering also depend on a stored
    /// name.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsUnknown
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this._tag == 3);
      }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._tag;
      }
    }
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleKind, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleKind, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.RoleKind>("%+0.8A")).Invoke(this);
    }
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleKind, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleKind, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.RoleKind>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders first by tag, then by ordinal name for two Unknown values. Example: SystemDefault
    /// against UserDefined returns 0 - 2 = -2, and Unknown "a" against Unknown "b" is negative. A
    /// null argument returns 1.
    /// </summary>
    public int CompareTo(global::Morph.Server.FSLogic.Models.RoleKind obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int tag = this._tag;
          global::Morph.Server.FSLogic.Models.RoleKind roleKind = obj;
          if (tag == roleKind._tag)
          {
            // With equal tags, only Unknown has a name to break the tie; the casts rely on tag-3
            // values being Unknown instances, as NewUnknown creates them.
            return (this.Tag == 3) ? string.CompareOrdinal(((global::Morph.Server.FSLogic.Models.RoleKind.Unknown)this)._name, ((global::Morph.Server.FSLogic.Models.RoleKind.Unknown)roleKind)._name) : 0;
          }
          // Tags lie between 0 and 3, so the difference is between -3 and 3 and cannot overflow.
          return tag - roleKind._tag;
        }
        return 1;
      }
      return (obj != null) ? -1 : 0;
    }
    public int CompareTo(object obj)
    {
      return this.CompareTo((global::Morph.Server.FSLogic.Models.RoleKind)obj);
    }
    /// <summary>
    /// Same ordering as the typed CompareTo, with the comparer argument ignored and names compared
    /// ordinally; a non-RoleKind argument throws on the cast.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      global::Morph.Server.FSLogic.Models.RoleKind obj2 = (global::Morph.Server.FSLogic.Models.RoleKind)obj;
      if (this != null)
      {
        if ((global::Morph.Server.FSLogic.Models.RoleKind)obj != null)
        {
          int tag = this._tag;
          global::Morph.Server.FSLogic.Models.RoleKind roleKind = obj2;
          if (tag == roleKind._tag)
          {
            return (this.Tag == 3) ? string.CompareOrdinal(((global::Morph.Server.FSLogic.Models.RoleKind.Unknown)this)._name, ((global::Morph.Server.FSLogic.Models.RoleKind.Unknown)roleKind)._name) : 0;
          }
          return tag - roleKind._tag;
        }
        return 1;
      }
      return ((global::Morph.Server.FSLogic.Models.RoleKind)obj != null) ? (-1) : 0;
    }
    /// <summary>
    /// Fixed cases hash to their tag: 0, 1 or 2. For Unknown, num starts at 3, so (3 &lt;&lt; 6) +
    /// (3 &gt;&gt; 2) = 192 is added to the constant and the name's hash; with a null name the
    /// result is -1640531527 + 192 = -1640531335.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        global::Morph.Server.FSLogic.Models.RoleKind roleKind = this;
        if (this.Tag == 3)
        {
          global::Morph.Server.FSLogic.Models.RoleKind.Unknown unknown = (global::Morph.Server.FSLogic.Models.RoleKind.Unknown)roleKind;
          num = 3;
          num = ((-1640531527) + ((unknown._name == null) ? 0 : global::System.Collections.StructuralComparisons.StructuralEqualityComparer.GetHashCode(unknown._name)) + ((num << 6) + (num >> 2)));
        }
        else
        {
          num = this._tag;
        }
        return num;
      }
      return 0;
    }
    /// <summary>
    /// Goes through the F# generic equality comparer into the structural overload above, so Unknown
    /// values with equal names hash alike.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer.GetHashCode(this);
    }
    /// <summary>
    /// Equal when obj is a RoleKind with the same tag and, for Unknown, a matching name. Two
    /// Unknown values with null names count as equal, and a null name never equals a non-null one.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        global::Morph.Server.FSLogic.Models.RoleKind roleKind;
        if ((roleKind = (obj as global::Morph.Server.FSLogic.Models.RoleKind)) != null)
        {
          int tag = this._tag;
          global::Morph.Server.FSLogic.Models.RoleKind roleKind2 = roleKind;
          if (tag == roleKind2._tag)
          {
            if (this.Tag == 3)
            {
              global::Morph.Server.FSLogic.Models.RoleKind.Unknown unknown = (global::Morph.Server.FSLogic.Models.RoleKind.Unknown)this;
              global::Morph.Server.FSLogic.Models.RoleKind.Unknown unknown2 = (global::Morph.Server.FSLogic.Models.RoleKind.Unknown)roleKind2;
              // String operators compare by value, so these nested checks together amount to
              // ordinal equality of the two names.
              if (unknown._name != unknown2._name)
              {
                string text = unknown._name;
                string text2 = unknown2._name;
                if (text != text2)
                {
                  if (text != null)
                  {
                    return text == text2;
                  }
                  return false;
                }
              }
            }
            return true;
          }
        }
        return false;
      }
      if (obj != null)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Case-sensitive match of the three stored codes. Any other text, null included, is kept in a
    /// new Unknown rather than rejected, so reading never throws here.
    /// </summary>
    public static global::Morph.Server.FSLogic.Models.RoleKind FromDbString(string str)
    {
      string text = str;
      if (text != null)
      {
        if (text == "SD")
        {
          return global::Morph.Server.FSLogic.Models.RoleKind.SystemDefault;
        }
        if (text == "anon")
        {
          return global::Morph.Server.FSLogic.Models.RoleKind.Anonymous;
        }
        if (text == "uDef")
        {
          return global::Morph.Server.FSLogic.Models.RoleKind.UserDefined;
        }
        return global::Morph.Server.FSLogic.Models.RoleKind.NewUnknown(str);
      }
      return global::Morph.Server.FSLogic.Models.RoleKind.NewUnknown(str);
    }
    /// <summary>
    /// Inverse of FromDbString for the fixed cases: tag 1 gives "anon", tag 2 gives "uDef", and tag
    /// 0 reaches the default "SD". Calling it on an Unknown throws with the name in the message, so
    /// a value parsed from an unrecognised code can be held but not written back.
    /// </summary>
    public string AsDbString()
    {
      switch (this.Tag)
      {
      case 1:
        return "anon";
      case 2:
        return "uDef";
      case 3:
        throw new global::System.Exception("Unknown RoleKind " + ((global::Morph.Server.FSLogic.Models.RoleKind.Unknown)this)._name);
      default:
        return "SD";
      }
    }
    /// <summary>
    /// Same rules as the structural Equals: tags must match, and for Unknown the names must match
    /// ordinally; a null argument gives false.
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.RoleKind obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int tag = this._tag;
          global::Morph.Server.FSLogic.Models.RoleKind roleKind = obj;
          if (tag == roleKind._tag)
          {
            if (this.Tag == 3)
            {
              global::Morph.Server.FSLogic.Models.RoleKind.Unknown unknown = (global::Morph.Server.FSLogic.Models.RoleKind.Unknown)this;
              global::Morph.Server.FSLogic.Models.RoleKind.Unknown unknown2 = (global::Morph.Server.FSLogic.Models.RoleKind.Unknown)roleKind;
              if (unknown._name != unknown2._name)
              {
                string text = unknown._name;
                string text2 = unknown2._name;
                if (text != text2)
                {
                  if (text != null)
                  {
                    return text == text2;
                  }
                  return false;
                }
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
    /// The as-cast turns null or a non-RoleKind argument into false before the typed check runs.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      global::Morph.Server.FSLogic.Models.RoleKind roleKind;
      return ((roleKind = (obj as global::Morph.Server.FSLogic.Models.RoleKind)) != null) && this.Equals(roleKind);
    }
    /// <summary>
    /// Case for codes outside the three known ones. Its tag is set to 3 through the base
    /// constructor call, and the original text is kept for comparison and for the AsDbString error
    /// message.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Server.FSLogic.Models.RoleKind.UnknownDebugView))]
    public class Unknown : global::Morph.Server.FSLogic.Models.RoleKind
    {
      /// <summary>
      /// Raw stored code, which is null when FromDbString or NewUnknown was given null; Equals,
      /// CompareTo and the hash all read it.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly string _name;
  
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal Unknown(string _name)
        : base(3)
      {
        this._name = _name;
      }
      /// <summary>
      /// Read-only access to the stored code.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public string name
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this._name;
        }
      }
    }
  
    /// <summary>
    /// Debugger proxy named by the DebuggerTypeProxy attribute on Unknown; it shows the name in
    /// place of the hidden internal fields.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal class UnknownDebugView
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Morph.Server.FSLogic.Models.RoleKind.Unknown _obj;

        /// <summary>
        /// Holds the Unknown being inspected, which the debugger passes in when it builds the view.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        public UnknownDebugView(global::Morph.Server.FSLogic.Models.RoleKind.Unknown obj)
        {
            this._obj = obj;
        }
        /// <summary>
        /// Exposes the wrapped value's name for display in the debugger.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public string name
        {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
          {
            return this._obj._name;
          }
        }
    }
  }
}
