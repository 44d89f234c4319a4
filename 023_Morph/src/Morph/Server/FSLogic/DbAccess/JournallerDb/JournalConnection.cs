/*
 * Models how a journal reaches its database as an F# union with two cases. PerCommand carries only
 * a data connector, and Held carries a connector together with a DbConnection. Instances come from
 * NewPerCommand and NewHeld. The case constructors and the base constructor are internal, so code
 * outside the assembly cannot add cases. Callers branch on Tag, IsPerCommand or IsHeld, or read
 * Connector to get the connector from either case. Equality and hashing are structural over the
 * case and its fields. Nested debug-view classes give the debugger a per-field display of each
 * case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb
{  
  /// <summary>
  /// Tag 0 is PerCommand and 1 is Held; Tag, Connector and GetHashCode treat any instance that is
  /// not one case as the other.
  /// </summary>
  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute]
  [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public abstract class JournalConnection : IEquatable<JournalConnection>, IStructuralEquatable
  {
    #region Cases

    /// <summary>
    /// Case that stores only a connector, with no DbConnection carried alongside it.
    /// </summary>
    [global::System.Serializable]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxy(typeof(PerCommandDebugView))]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class PerCommand : JournalConnection
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Morph.CSContracts.DataConnectors.DbDataConnectorBase item;

      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(

  global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(JournalConnection))]
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal PerCommand(Morph.CSContracts.DataConnectors.DbDataConnectorBase item)
      {
        this.item = item;
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public Morph.CSContracts.DataConnectors.DbDataConnectorBase Item
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item;
        }
      }

    }
    /// <summary>
    /// Case that stores a connector (Item1) together with a DbConnection (Item2). Nothing in this
    /// type opens, closes or disposes that connection, so its lifetime stays with the code that
    /// passed it to NewHeld.
    /// </summary>
    [global::System.Serializable]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxy(typeof(HeldDebugView))]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class Held : JournalConnection
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Morph.CSContracts.DataConnectors.DbDataConnectorBase item1;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::System.Data.Common.DbConnection item2;

      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(

  global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(JournalConnection))]
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal Held(Morph.CSContracts.DataConnectors.DbDataConnectorBase item1, global::System.Data.Common.DbConnection item2)
      {
        this.item1 = item1;
        this.item2 = item2;
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public Morph.CSContracts.DataConnectors.DbDataConnectorBase Item1
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item1;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public global::System.Data.Common.DbConnection Item2
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item2;
        }
      }
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// Builds tag 0; the connector is stored as given, with no null check.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static JournalConnection NewPerCommand(Morph.CSContracts.DataConnectors.DbDataConnectorBase item)
    {
      return new JournalConnection.PerCommand(item);
    }
    /// <summary>
    /// Builds tag 1; both arguments are stored as given, with no null check and no check that the
    /// connection belongs to the connector.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static JournalConnection NewHeld(Morph.CSContracts.DataConnectors.DbDataConnectorBase item1, global::System.Data.Common.DbConnection item2)
    {
      return new JournalConnection.Held(item1, item2);
    }

    #endregion

    #region Instance Properties
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsPerCommand
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is JournalConnection.PerCommand;
      }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsHeld
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is JournalConnection.Held;
      }
    }
    /// <summary>
    /// Any instance that is not Held reports 0, meaning PerCommand. Both Equals overloads compare
    /// these values before reading any field.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        if (this is JournalConnection.Held)
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }
    }
    /// <summary>
    /// Backs the DebuggerDisplay attributes on the union and on both cases, formatting the value
    /// with the F# %+0.8A pattern.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JournalConnection, string>>(
        new PrintfFormat<FSharpFunc<JournalConnection, string>, Unit, string, string, string>("%+0.8A")
      ).Invoke(this);
    }
    #endregion

    #region Object Methods

    /// <summary>
    /// Formats with the F# %+A pattern, giving the case name followed by its field values.
    /// </summary>
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JournalConnection, string>>(
        new PrintfFormat<FSharpFunc<JournalConnection, string>, Unit, string, string, JournalConnection>("%+A")
      ).Invoke(this);
    }

    /// <summary>
    /// Seeds the hash with the tag, 0 for PerCommand and 1 for Held. Each field is then mixed in
    /// with one step: add its hash to the running value shifted left 6 plus shifted right 2, then
    /// add a fixed constant. Held mixes Item2 before Item1. Fields are hashed through the supplied
    /// comparer.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        var hash = 0;
        if (this is JournalConnection.PerCommand)
        {
          var perCommand = (JournalConnection.PerCommand)this;
          hash = 0;
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.DataConnectors.DbDataConnectorBase>(comp, perCommand.item) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        {
          var held = (JournalConnection.Held)this;
          hash = 1;
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Data.Common.DbConnection>(comp, held.item2) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.CSContracts.DataConnectors.DbDataConnectorBase>(comp, held.item1) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }
      return 0;
    }
    /// <summary>
    /// Passes the F# generic equality comparer, so the hash agrees with Equals for equal values.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Two instances are equal only when their tags match and every field of that case is equal
    /// under the comparer. PerCommand compares its connector. Held compares Item1 and then Item2,
    /// stopping at the first mismatch. A PerCommand and a Held that share one connector are
    /// therefore never equal. A null argument yields false.
    /// </summary>
    public bool Equals(JournalConnection obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          return this.Tag == obj.Tag ? this.Tag == 0 ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.DataConnectors.DbDataConnectorBase>(comp, ((JournalConnection.PerCommand)this).item, ((JournalConnection.PerCommand)obj).item) : LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.CSContracts.DataConnectors.DbDataConnectorBase>(comp, ((JournalConnection.Held)this).item1, ((JournalConnection.Held)obj).item1) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Data.Common.DbConnection>(comp, ((JournalConnection.Held)this).item2, ((JournalConnection.Held)obj).item2) : false;
        }
        return false;
      }
      return !(obj != null);
    }
    /// <summary>
    /// A null or non-JournalConnection argument gives false rather than throwing.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      var that = obj as JournalConnection;
      if (that != null)
        return this.Equals(that, comp);
      return false;
    }
    /// <summary>
    /// Returns the connector from either case, item for PerCommand and item1 for Held. Code that
    /// needs only the connector can read this and skip branching on Tag.
    /// </summary>
    public Morph.CSContracts.DataConnectors.DbDataConnectorBase Connector
    {
      get
      {
        if (!(this is JournalConnection.Held))
        {
          return ((JournalConnection.PerCommand)this).item;
        }
        return ((JournalConnection.Held)this).item1;
      }
    }

    /// <summary>
    /// Same case and field rules as the comparer overload. Here fields compare with F#
    /// equivalence-relation equality instead of a supplied comparer; this is the overload
    /// IEquatable callers and the object override reach.
    /// </summary>
    public bool Equals(JournalConnection obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          return this.Tag == obj.Tag ? this.Tag == 0 ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.DataConnectors.DbDataConnectorBase>(((JournalConnection.PerCommand)this).item, ((JournalConnection.PerCommand)obj).item) : LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.DataConnectors.DbDataConnectorBase>(((JournalConnection.Held)this).item1, ((JournalConnection.Held)obj).item1) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Data.Common.DbConnection>(((JournalConnection.Held)this).item2, ((JournalConnection.Held)obj).item2) : false;
        }
        return false;
      }
      return !(obj != null);
    }
    /// <summary>
    /// Routes to the typed Equals, so null or any other type returns false.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      var that = obj as JournalConnection;
      if (that != null)
        return this.Equals(that);
      return false;
    }
    #endregion

    /// <summary>
    /// Internal, so only types inside this assembly can derive from the union; NewPerCommand and
    /// NewHeld are the public way to create values.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(

  global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(JournalConnection))]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal JournalConnection() { }

    /// <summary>
    /// Debugger proxy named by PerCommand's DebuggerTypeProxy; the debugger shows its Item property
    /// in place of the hidden raw field.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal class PerCommandDebugView
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal JournalConnection.PerCommand _obj;

      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(

  global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(JournalConnection))]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public PerCommandDebugView(JournalConnection.PerCommand obj)
      {
        // Keeps a reference to the inspected case, so each property reads the field live each time
        // the debugger asks.
        this._obj = obj;
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public Morph.CSContracts.DataConnectors.DbDataConnectorBase Item
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this._obj.item;
        }
      }
    }
    /// <summary>
    /// Debugger proxy named by Held's DebuggerTypeProxy; it shows Item1 and Item2 in place of the
    /// hidden fields item1 and item2.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal class HeldDebugView
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal JournalConnection.Held _obj;

      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(

  global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(JournalConnection))]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public HeldDebugView(JournalConnection.Held obj)
      {
        this._obj = obj;
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public Morph.CSContracts.DataConnectors.DbDataConnectorBase Item1
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this._obj.item1;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public global::System.Data.Common.DbConnection Item2
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this._obj.item2;
        }
      }
    }
  }
}
