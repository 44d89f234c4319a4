/*
 * Holds the context a server-side run is given: service shims, a space file resolver, shared
 * memory, the space name, permissions, a run id, an optional initiator identity and invocator
 * details, plus a separate permissions record with one flag. Both types take every value through
 * their constructor and expose it through getter-only properties backed by internal fields.
 * Equality and hashing are structural over all fields. ServerRunEnv calls
 * ServerRunEnvPermissions.Equals and GetHashCode for its permissions field, so changes to one
 * type's equality affect the other. Only the permissions type supports ordering, because
 * ServerRunEnv implements equality interfaces but no comparison interfaces.
 */
namespace Morph.Engine
{
   [global::System.Serializable]
   [global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute]
   [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
   public sealed partial class ServerRunEnv : global::System.IEquatable<Morph.Engine.ServerRunEnv>, global::System.Collections.IStructuralEquatable
   {
      /// <summary>
      /// The number in each CompilationMapping attribute is the field's position in the record.
      /// Positions 0 to 8 follow the constructor's parameter order, and new fields must keep that
      /// sequence.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public Morph.FSContracts.Catalog.ICatalogServiceShim CatalogServiceShim
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.catalogShim;
         }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public Morph.CSContracts.Boards.Issues.IIssuesServiceShim IssuesServiceShim
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.issuesShim;
         }
      }

      /// <summary>
      /// Resolves files for the space this run belongs to; it is returned as stored and never
      /// inspected here.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver SpaceFileResolver
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.fileResolver;
         }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public Morph.CSContracts.MutableStates.ISharedMemoryShim SharedMemory
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.sharedState;
         }
      }

      /// <summary>
      /// Space name as passed to the constructor. It may be null: hashing maps null to 0, and
      /// string.Equals treats two nulls as equal.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public string SpaceName
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.spaceLabel;
         }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public Morph.Engine.ServerRunEnvPermissions Permissions
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.permissionSet;
         }
      }

      /// <summary>
      /// Run id; it takes part in equality and hashing like every other field, so two environments
      /// differing only by run id are unequal.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
      public global::System.Guid InstanceRunId
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.runId;
         }
      }

      /// <summary>
      /// None when no initiator identity was supplied; equality compares None and Some values
      /// structurally, so None never equals Some.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
      public global::Microsoft.FSharp.Core.FSharpOption<string> InitiatorWindowsIdentity
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.initiatorIdentity;
         }
      }

      /// <summary>
      /// Its comparer-aware and plain Equals methods are called by this record's equality, and its
      /// GetHashCode(comp) by hashing.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
      public Morph.FSContracts.RunEnvironments.InvocatorDetails InvocatorDetails
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.invocatorInfo;
         }
      }

      /// <summary>
      /// Backing fields are hidden from the debugger and internal, which lets the Equals methods
      /// read the other instance's fields directly.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.FSContracts.Catalog.ICatalogServiceShim catalogShim;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.CSContracts.Boards.Issues.IIssuesServiceShim issuesShim;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver fileResolver;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.CSContracts.MutableStates.ISharedMemoryShim sharedState;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string spaceLabel;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.Engine.ServerRunEnvPermissions permissionSet;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::System.Guid runId;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Microsoft.FSharp.Core.FSharpOption<string> initiatorIdentity;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.FSContracts.RunEnvironments.InvocatorDetails invocatorInfo;

      /// <summary>
      /// Copies each argument into its field unchanged, without validation or null checks.
      /// </summary>
      public ServerRunEnv(global::Morph.FSContracts.Catalog.ICatalogServiceShim catalogServiceShim, global::Morph.CSContracts.Boards.Issues.IIssuesServiceShim issuesServiceShim, global::Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver spaceFileResolver, global::Morph.CSContracts.MutableStates.ISharedMemoryShim sharedMemory, string spaceName, Morph.Engine.ServerRunEnvPermissions permissions, global::System.Guid instanceRunId, global::Microsoft.FSharp.Core.FSharpOption<string> initiatorWindowsIdentity, Morph.FSContracts.RunEnvironments.InvocatorDetails invocatorDetails)
      {
         catalogShim = catalogServiceShim;
         issuesShim = issuesServiceShim;
         fileResolver = spaceFileResolver;
         sharedState = sharedMemory;
         spaceLabel = spaceName;
         permissionSet = permissions;
         runId = instanceRunId;
         initiatorIdentity = initiatorWindowsIdentity;
         invocatorInfo = invocatorDetails;
      }

      /// <summary>
      /// The format string is fetched from StringLookup by an integer key and applied to this
      /// record through F# printf formatting. ServerRunEnvPermissions.ToString uses the same key.
      /// </summary>
      public override string ToString()
      {
         return
            global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<Morph.Engine.ServerRunEnv, string>>(
               new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<Morph.Engine.ServerRunEnv, string>, global::Microsoft.FSharp.Core.Unit,
                  string, string, Morph.Engine.ServerRunEnv>(StringLookup.LookupString(-1667707898))).Invoke(this);
      }

      /// <summary>
      /// Folds the field hashes from the last field to the first. Each step computes num =
      /// -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)). Field order matters, so
      /// swapping two lines changes every resulting hash.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
         if (this != null)
         {
            var num = 0;
            // num starts at 0, so this first step gives -1640531527 + the invocator hash, because
            // both shifts of 0 are 0.
            num = -1640531527 + (this.invocatorInfo.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, this.initiatorIdentity) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.runId) + ((num << 6) + (num >> 2)));
            // The nested record hashes its single flag with the same formula. The comparer is
            // passed along but does not change that result.
            num = -1640531527 + (this.permissionSet.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            // The seed is the same constant used on every other line; it is only held in a local
            // for the null branch below.
            var seed = -1640531527;
            var spaceName = this.spaceLabel;
            int spaceNameHash;
            // A null space name contributes 0, and a non-null one uses string.GetHashCode directly
            // rather than the supplied comparer.
            if (spaceName == null)
            {
               spaceNameHash = 0;
            }
            else
            {
               spaceNameHash = spaceName.GetHashCode();
            }
            num = seed + (spaceNameHash + ((num << 6) + (num >> 2)));
            // Interface-typed fields go through F# generic hashing with the comparer, which falls
            // back to each object's own GetHashCode.
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.CSContracts.MutableStates.ISharedMemoryShim>(comp, this.sharedState) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver>(comp, this.fileResolver) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.CSContracts.Boards.Issues.IIssuesServiceShim>(comp, this.issuesShim) + ((num << 6) + (num >> 2)));
            // catalogShim is mixed in last even though it is field 0, because the fold runs in
            // reverse declaration order.
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.Catalog.ICatalogServiceShim>(comp, this.catalogShim) + ((num << 6) + (num >> 2)));
            return num;
         }
         return 0;
      }

      /// <summary>
      /// Uses F#'s GenericEqualityComparer so the default hash agrees with structural equality for
      /// dictionary and set use.
      /// </summary>
      public sealed override int GetHashCode()
      {
         return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares the fields in declaration order and returns false at the first mismatch. The
      /// comparer is passed to the generic equality calls and to the nested records, so the whole
      /// comparison follows comp.
      /// </summary>
      public bool Equals(Morph.Engine.ServerRunEnv obj, global::System.Collections.IEqualityComparer comp)
      {
         if (this != null)
         {
            if (obj != null)
            {
               if (
                  global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                     global::Morph.FSContracts.Catalog.ICatalogServiceShim>(comp, this.catalogShim, obj.catalogShim))
               {
                  if (
                     global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                        global::Morph.CSContracts.Boards.Issues.IIssuesServiceShim>(comp, this.issuesShim, obj.issuesShim))
                  {
                     if (
                        global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                           global::Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver>(comp, this.fileResolver, obj.fileResolver))
                     {
                        if (
                           global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                              global::Morph.CSContracts.MutableStates.ISharedMemoryShim>(comp, this.sharedState, obj.sharedState))
                        {
                           // Static string.Equals is ordinal and case-sensitive, and it accepts
                           // nulls on either side.
                           if (string.Equals(this.spaceLabel, obj.spaceLabel))
                           {
                              var ownPermissions = this.permissionSet;
                              var otherPermissions = obj.permissionSet;
                              // Calls the nested record's comparer-aware Equals on this record's
                              // permissions value.
                              if (ownPermissions.Equals(otherPermissions, comp))
                              {
                                 if (
                                    global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                                       global::System.Guid>(comp, this.runId, obj.runId))
                                 {
                                    if (
                                       global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                                          global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, this.initiatorIdentity, obj.initiatorIdentity))
                                    {
                                       // The invocator comparison is the last check, so its result
                                       // becomes the overall result.
                                       var ownInvocator = this.invocatorInfo;
                                       var otherInvocator = obj.invocatorInfo;
                                       return ownInvocator.Equals(otherInvocator, comp);
                                    }
                                    return false;
                                 }
                                 return false;
                              }
                              return false;
                           }
                           return false;
                        }
                        return false;
                     }
                     return false;
                  }
                  return false;
               }
               return false;
            }
            return false;
         }
         return obj == null;
      }

      /// <summary>
      /// Any object that is not a ServerRunEnv, including null, gives false instead of throwing.
      /// Otherwise it defers to the typed comparer overload.
      /// </summary>
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
         var self = this;
         var v = obj as Morph.Engine.ServerRunEnv;
         if (v != null)
         {
            return self.Equals(v, comp);
         }
         return false;
      }

      /// <summary>
      /// IEquatable implementation that checks the same fields in the same order as the comparer
      /// overload. It uses F# ER equality and the nested records' plain Equals instead of a
      /// supplied comparer.
      /// </summary>
      public bool Equals(Morph.Engine.ServerRunEnv obj)
      {
         if (this != null)
         {
            if (obj != null)
            {
               if (
                  global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                     global::Morph.FSContracts.Catalog.ICatalogServiceShim>(this.catalogShim, obj.catalogShim))
               {
                  if (
                     global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                        global::Morph.CSContracts.Boards.Issues.IIssuesServiceShim>(this.issuesShim, obj.issuesShim))
                  {
                     if (
                        global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                           global::Morph.FSContracts.RunEnvironments.IServerSpaceFileResolver>(this.fileResolver, obj.fileResolver))
                     {
                        if (
                           global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                              global::Morph.CSContracts.MutableStates.ISharedMemoryShim>(this.sharedState, obj.sharedState))
                        {
                           if (string.Equals(this.spaceLabel, obj.spaceLabel))
                           {
                              // Plain Equals on the permissions record compares only its execution
                              // flag.
                              if (this.permissionSet.Equals(obj.permissionSet))
                              {
                                 if (
                                    global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.runId, obj.runId))
                                 {
                                    if (
                                       global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                                          global::Microsoft.FSharp.Core.FSharpOption<string>>(this.initiatorIdentity, obj.initiatorIdentity))
                                    {
                                       // Delegates the final check to the invocator details' own
                                       // typed Equals.
                                       return this.invocatorInfo.Equals(obj.invocatorInfo);
                                    }
                                    return false;
                                 }
                                 return false;
                              }
                              return false;
                           }
                           return false;
                        }
                        return false;
                     }
                     return false;
                  }
                  return false;
               }
               return false;
            }
            return false;
         }
         return obj == null;
      }

      /// <summary>
      /// Used by collections and object.Equals callers. A null argument or a non-matching type
      /// returns false; otherwise it goes through the IEquatable overload above.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
         var v = obj as Morph.Engine.ServerRunEnv;
         if (v != null)
         {
            return this.Equals(v);
         }
         return false;
      }
   }

   /// <summary>
   /// A one-field record holding the execution permission flag. Unlike ServerRunEnv, it implements
   /// both generic and non-generic comparison as well as structural comparison.
   /// </summary>
   [global::System.Serializable]
   [global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute]
   [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
   public sealed class ServerRunEnvPermissions : global::System.IEquatable<Morph.Engine.ServerRunEnvPermissions>, global::System.Collections.IStructuralEquatable, global::System.IComparable<Morph.Engine.ServerRunEnvPermissions>, global::System.IComparable, global::System.Collections.IStructuralComparable
   {
      /// <summary>
      /// When true, program execution is meant to be disabled for the run. It is the only value
      /// that affects this type's equality, hashing and ordering.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public bool DisableProgramsExecution
      {
         [global::System.Diagnostics.DebuggerNonUserCode]
         get
         {
            return this.disableExecutionFlag;
         }
      }

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal bool disableExecutionFlag;

      /// <summary>
      /// Stores the flag as given; there is no other state.
      /// </summary>
      public ServerRunEnvPermissions(bool disableProgramsExecution)
      {
         disableExecutionFlag = disableProgramsExecution;
      }

      /// <summary>
      /// Formats through the same StringLookup key as ServerRunEnv.ToString.
      /// </summary>
      public override string ToString()
      {
         return
            global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<Morph.Engine.ServerRunEnvPermissions, string>>(
               new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<Morph.Engine.ServerRunEnvPermissions, string>, global::Microsoft.FSharp.Core.Unit,
                  string, string, Morph.Engine.ServerRunEnvPermissions>(StringLookup.LookupString(-1667707898))).Invoke(this);
      }

      /// <summary>
      /// Orders false before true. A non-null instance sorts after null.
      /// </summary>
      public int CompareTo(Morph.Engine.ServerRunEnvPermissions obj)
      {
         if (this != null)
         {
            if (obj != null)
            {
               var ownFlag = this.disableExecutionFlag;
               var otherFlag = obj.disableExecutionFlag;
               // Bools become 0 or 1 before subtracting: true vs false gives 1 - 0 = 1, false vs
               // true gives 0 - 1 = -1, and equal flags give 0.
               return (ownFlag ? 1 : 0) - (otherFlag ? 1 : 0);
            }
            // A null argument compares as smaller, so any instance returns 1 against it.
            return 1;
         }
         if (obj != null)
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// The cast throws InvalidCastException for any other type. A null argument passes the cast
      /// and reaches the null branch, which returns 1.
      /// </summary>
      public int CompareTo(object obj)
      {
         return this.CompareTo((Morph.Engine.ServerRunEnvPermissions)obj);
      }

      /// <summary>
      /// The comparer argument is not used; this repeats the typed CompareTo logic after casting,
      /// with the same exception for foreign types.
      /// </summary>
      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
         var o = (Morph.Engine.ServerRunEnvPermissions)obj;
         if (this != null)
         {
            if (o != null)
            {
               var ownFlag = this.disableExecutionFlag;
               var otherFlag = o.disableExecutionFlag;
               return (ownFlag ? 1 : 0) - (otherFlag ? 1 : 0);
            }
            return 1;
         }
         if (o != null)
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// Example: with num starting at 0, a true flag gives -1640531527 + (1 + 0 + 0) =
      /// -1640531526, and a false flag gives -1640531527. Only two hash values exist.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
         if (this != null)
         {
            var num = 0;
            num = -1640531527 + ((this.disableExecutionFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
            return num;
         }
         return 0;
      }

      /// <summary>
      /// Delegates to the comparer overload with F#'s GenericEqualityComparer, which the
      /// single-flag hash ignores anyway.
      /// </summary>
      public sealed override int GetHashCode()
      {
         return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares only the flag, and the comparer argument is unused. A null argument gives false.
      /// </summary>
      public bool Equals(Morph.Engine.ServerRunEnvPermissions obj, global::System.Collections.IEqualityComparer comp)
      {
         if (this != null)
         {
            if (obj != null)
            {
               return this.disableExecutionFlag == obj.disableExecutionFlag;
            }
            return false;
         }
         return obj == null;
      }

      /// <summary>
      /// A null argument or a non-permissions object returns false; otherwise it calls the typed
      /// comparer overload.
      /// </summary>
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
         var self = this;
         var v = obj as Morph.Engine.ServerRunEnvPermissions;
         if (v != null)
         {
            return self.Equals(v, comp);
         }
         return false;
      }

      /// <summary>
      /// Same flag comparison as the comparer overload. ServerRunEnv's plain Equals calls this
      /// method for its permissions field.
      /// </summary>
      public bool Equals(Morph.Engine.ServerRunEnvPermissions obj)
      {
         if (this != null)
         {
            if (obj != null)
            {
               return this.disableExecutionFlag == obj.disableExecutionFlag;
            }
            return false;
         }
         return obj == null;
      }

      /// <summary>
      /// A null argument or a non-matching type returns false before the typed Equals is reached.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
         var v = obj as Morph.Engine.ServerRunEnvPermissions;
         if (v != null)
         {
            return this.Equals(v);
         }
         return false;
      }
   }
}
