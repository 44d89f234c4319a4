/*
 * Turns an EnvironmentInfo into a value that keeps only MurMurHash3 hashes of its account strings,
 * plus a Version for the desktop case, and supports equality, ordering and hashing.
 * FromEnvironmentInfo picks the case. A desktop input goes through DesktopAccountHashes.Create,
 * which hashes ans and ant both as given and lower-cased. Any other input is cast to the server
 * case and goes through ServerAccountHashes.Create, which hashes only lower-cased ati and atj. The
 * resulting two-case EnvironmentInfoInternal compares, hashes and tests equality by delegating
 * field by field to the hash records and to Version. In the shown code, fields are set only by
 * constructors.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing {
  /// <summary>
  /// Module-level holder for the hash records and the union built from them; attributes from
  /// FSharp.Core label each type as a record or union.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class PrivateTypes {
    /// <summary>
    /// Immutable-by-use record of four hash strings for a desktop account; equality and ordering
    /// look at all four strings with ordinal semantics.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.NonPublicRepresentation | SourceConstructFlags.RecordType)]
    internal sealed class DesktopAccountHashes : IEquatable<DesktopAccountHashes>, IComparable<DesktopAccountHashes>, IStructuralComparable, IStructuralEquatable, IComparable {
      /// <summary>
      /// Hash of ans exactly as given; set by Create.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string firstHash;

      /// <summary>
      /// Hash of ans after ToLowerInvariant, so two inputs differing only in letter case match here
      /// even when firstHash differs.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string firstLowerHash;

      /// <summary>
      /// Hash of ant exactly as given.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string secondHash;

      /// <summary>
      /// Hash of ant after ToLowerInvariant.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string secondLowerHash;

      /// <summary>
      /// Stores the four values unchanged with no null checks; Create is the only caller in the
      /// shown code.
      /// </summary>
      internal DesktopAccountHashes(string firstHash, string firstLowerHash, string secondHash, string secondLowerHash) {
        this.firstHash = firstHash;
        this.firstLowerHash = firstLowerHash;
        this.secondHash = secondHash;
        this.secondLowerHash = secondLowerHash;
      }

      internal string FirstHash() { return firstHash; }

      internal string FirstLowerHash() { return firstLowerHash; }

      internal string SecondHash() { return secondHash; }

      internal string SecondLowerHash() { return secondLowerHash; }

      /// <summary>
      /// Formats the record by passing the result of y.ahm to PrintFormatToString and applying the
      /// resulting function to this instance.
      /// </summary>
      public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DesktopAccountHashes, string>, Unit, string, string>(y.ahm(190323719))).Invoke(this); }

      /// <summary>
      /// Lexicographic order over firstHash, firstLowerHash, secondHash, secondLowerHash, in that
      /// order, using ordinal character comparison. The first nonzero result is returned as is, not
      /// normalised to -1 or 1. For example, "a" against "b" in firstHash returns a negative value,
      /// and the later fields are never read. A null other sorts before this, so the method returns
      /// 1.
      /// </summary>
      public int CompareTo(DesktopAccountHashes other) {
       if (!(this == null)) {
        if (!(other == null)) {
         int firstResult = string.CompareOrdinal(firstHash, other.firstHash);
         if (firstResult < 0) { return firstResult; }
         else {
          if (firstResult > 0) { return firstResult; }
          else {
           int firstLowerResult = string.CompareOrdinal(firstLowerHash, other.firstLowerHash);
           if (firstLowerResult < 0) { return firstLowerResult; }
           else {
            if (firstLowerResult > 0) { return firstLowerResult; }
            else {
             int secondResult = string.CompareOrdinal(secondHash, other.secondHash);
             if (secondResult < 0) { return secondResult; }
             else {
              if (secondResult > 0) { return secondResult; }
              else { return string.CompareOrdinal(secondLowerHash, other.secondLowerHash); }
             }
            }
           }
          }
         }
        } else { return 1; }
       } else {
        if (!(other == null)) { return -1; } else { return 0; }
       }
      }

      /// <summary>
      /// An argument of another type throws InvalidCastException from the cast, while a null
      /// argument passes the cast and yields 1.
      /// </summary>
      public int CompareTo(object obj) { return CompareTo((DesktopAccountHashes)(obj)); }

      /// <summary>
      /// Same ordering as the typed CompareTo; the comparer argument is not used for the string
      /// fields.
      /// </summary>
      public int CompareTo(object obj, IComparer comparer) {
       DesktopAccountHashes other = (DesktopAccountHashes)(obj);
       if (!(this == null)) {
        if (!(other == null)) {
         int firstResult = string.CompareOrdinal(firstHash, other.firstHash);
         if (firstResult < 0) { return firstResult; }
         else {
          if (firstResult > 0) { return firstResult; }
          else {
           int firstLowerResult = string.CompareOrdinal(firstLowerHash, other.firstLowerHash);
           if (firstLowerResult < 0) { return firstLowerResult; }
           else {
            if (firstLowerResult > 0) { return firstLowerResult; }
            else {
             int secondResult = string.CompareOrdinal(secondHash, other.secondHash);
             if (secondResult < 0) { return secondResult; }
             else {
              if (secondResult > 0) { return secondResult; }
              else { return string.CompareOrdinal(secondLowerHash, other.secondLowerHash); }
             }
            }
           }
          }
         }
        } else { return 1; }
       } else {
        if (!(other == null)) { return -1; } else { return 0; }
       }
      }

      /// <summary>
      /// Folds the fields from last to first, mixing each field's string hash into the running
      /// value with shifts and a fixed constant. A null field contributes 0. The comparer is
      /// ignored, so the result matches GetHashCode(). Example: with all fields null, the first
      /// step gives the constant itself, because both shift terms of 0 are 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer) {
       if (!(this == null)) {
        int hash = 0;
        hash = -1640531527 + ((secondLowerHash != null ? secondLowerHash.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((secondHash != null ? secondHash.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((firstLowerHash != null ? firstLowerHash.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
        return -1640531527 + ((firstHash != null ? firstHash.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
       } else { return 0; }
      }

      /// <summary>
      /// Delegates to the comparer overload, which ignores the comparer, so plain hashing and
      /// structural hashing agree with Equals.
      /// </summary>
      public override int GetHashCode() {
        IEqualityComparer comparer = LanguagePrimitives.GenericEqualityComparer;
        return GetHashCode(comparer);
      }

      /// <summary>
      /// Returns false for null or for an object of any other type; otherwise it gives the same
      /// field-by-field ordinal test as Equals(DesktopAccountHashes).
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comparer) {
       if (!(this == null)) {
        DesktopAccountHashes other = obj as DesktopAccountHashes;
        if (other != null) {
         if (string.Equals(firstHash, other.firstHash)) {
          if (string.Equals(firstLowerHash, other.firstLowerHash)) {
           if (string.Equals(secondHash, other.secondHash)) { return string.Equals(secondLowerHash, other.secondLowerHash); }
           else { return false; }
          } else { return false; }
         } else { return false; }
        } else { return false; }
       } else { return !(obj != null); }
      }

      /// <summary>
      /// Hashes each account string once as given and once lower-cased, using a fresh MurMurHash3
      /// per call. info, info.ans and info.ant must be non-null, or ToLowerInvariant or the field
      /// access throws NullReferenceException.
      /// </summary>
      internal static DesktopAccountHashes Create(DesktopEnvironmentInfo info) {
        MurMurHash3 hasher = new MurMurHash3();
        return new DesktopAccountHashes(firstHash: hasher.ComputeHash(info.ans), firstLowerHash: hasher.ComputeHash(info.ans.ToLowerInvariant()), secondHash: hasher.ComputeHash(info.ant), secondLowerHash: hasher.ComputeHash(info.ant.ToLowerInvariant()));
      }

      /// <summary>
      /// All four strings must match under string.Equals, which is ordinal. This keeps equality
      /// consistent with CompareTo returning 0 and with GetHashCode.
      /// </summary>
      public bool Equals(DesktopAccountHashes other) {
       if (!(this == null)) {
        if (!(other == null)) {
         if (string.Equals(firstHash, other.firstHash)) {
          if (string.Equals(firstLowerHash, other.firstLowerHash)) {
           if (string.Equals(secondHash, other.secondHash)) { return string.Equals(secondLowerHash, other.secondLowerHash); }
           else { return false; }
          } else { return false; }
         } else { return false; }
        } else { return false; }
       } else { return !(other != null); }
      }

      /// <summary>
      /// Any non-DesktopAccountHashes argument, including null, gives false without reaching the
      /// typed overload.
      /// </summary>
      public override bool Equals(object obj) {
        DesktopAccountHashes other = obj as DesktopAccountHashes;
        if (other != null) { return Equals(other); } else { return false; }
      }

    }

    /// <summary>
    /// Two-case union: Desktop, with tag 0, carries account hashes and a Version; Server, with tag
    /// 1, carries server account hashes. Instances are built through NewDesktop, NewServer or
    /// FromEnvironmentInfo.
    /// </summary>
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.NonPublicRepresentation | SourceConstructFlags.SumType)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [Serializable]
    internal abstract class EnvironmentInfoInternal : IEquatable<EnvironmentInfoInternal>, IComparable<EnvironmentInfoInternal>, IStructuralComparable, IStructuralEquatable, IComparable {
      [DebuggerNonUserCode]
      internal EnvironmentInfoInternal() { }

      /// <summary>
      /// Builds the Desktop case; hashes and version are stored without checks, so either may be
      /// null.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      internal static EnvironmentInfoInternal NewDesktop(DesktopAccountHashes hashes, Version version) { return new Desktop(hashes: hashes, version: version); }

      [DebuggerNonUserCode]
      internal bool IsDesktop() { return this is Desktop; }

      /// <summary>
      /// Builds the Server case; hashes are stored as given.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      internal static EnvironmentInfoInternal NewServer(ServerAccountHashes hashes) { return new Server(hashes); }

      [DebuggerNonUserCode]
      internal bool IsServer() { return this is Server; }

      /// <summary>
      /// Returns 1 for Server and 0 for anything else. Comparison uses the tag difference, so every
      /// Desktop sorts before every Server.
      /// </summary>
      [DebuggerNonUserCode]
      internal int Tag() {
        int tag;
        if (this is Server) { tag = 1; } else { tag = 0; }
        return tag;
      }

      /// <summary>
      /// Text the debugger shows for union values, produced through PrintFormatToString with a
      /// format from y.ahm.
      /// </summary>
      [DebuggerNonUserCode]
      [SpecialName]
      internal object __DebugDisplay() { return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, string>, Unit, string, string>(y.ahm(190323722))).Invoke(this); }

      public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, string>, Unit, string, string>(y.ahm(190323719))).Invoke(this); }

      /// <summary>
      /// Orders values of different cases by tag difference: Desktop against Server gives 0 - 1 =
      /// -1. Within Desktop, the hash records decide first and the Versions only on a tie. Within
      /// Server, the server hash records decide. A null other gives 1.
      /// </summary>
      public int CompareTo(EnvironmentInfoInternal other) {
       if (!(this == null)) {
        if (!(other == null)) {
         int thisTag = Tag();
         int otherTag = other.Tag();
         if (thisTag == otherTag) {
          if (this is Desktop) {
           Desktop thisDesktop = (Desktop)this;
           Desktop otherDesktop = (Desktop)other;
           // The record's structural CompareTo ignores the comparer, so this is its ordinal
           // four-field order.
           int result = thisDesktop.item1.CompareTo((object)otherDesktop.item1, LanguagePrimitives.GenericComparer);
           if (result < 0) { return result; } else {
            if (result > 0) { return result; } else {
             // Only reached when all four desktop hashes are equal; Version is compared through
             // the FSharp.Core generic comparer.
             return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(LanguagePrimitives.GenericComparer, thisDesktop.item2, otherDesktop.item2);
            }
           }
          } else {
           Server thisServer = (Server)this;
           Server otherServer = (Server)other;
           return thisServer.item.CompareTo((object)otherServer.item, LanguagePrimitives.GenericComparer);
          }
         } else { return thisTag - otherTag; }
        } else { return 1; }
       } else {
        if (!(other == null)) { return -1; } else { return 0; }
       }
      }

      public int CompareTo(object obj) { return CompareTo((EnvironmentInfoInternal)(obj)); }

      /// <summary>
      /// Same ordering as the typed CompareTo, but the caller's comparer is passed on to the record
      /// and the Version comparison. A non-union argument throws InvalidCastException at the cast.
      /// </summary>
      public int CompareTo(object obj, IComparer comparer) {
       EnvironmentInfoInternal other = (EnvironmentInfoInternal)(obj);
       if (!(this == null)) {
        if (!(other == null)) {
         int thisTag = Tag();
         int otherTag = other.Tag();
         if (thisTag == otherTag) {
          if (this is Desktop) {
           Desktop thisDesktop = (Desktop)this;
           Desktop otherDesktop = (Desktop)other;
           int result = thisDesktop.item1.CompareTo((object)otherDesktop.item1, comparer);
           if (result < 0) { return result; }
           else {
            if (result > 0) { return result; }
            else { return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(comparer, thisDesktop.item2, otherDesktop.item2); }
           }
          } else {
           Server thisServer = (Server)this;
           Server otherServer = (Server)other;
           return thisServer.item.CompareTo((object)otherServer.item, comparer);
          }
         } else { return thisTag - otherTag; }
        } else { return 1; }
       } else {
        if (!(other == null)) { return -1; } else { return 0; }
       }
      }

      /// <summary>
      /// Seeds the fold with the case tag, so that the two cases tend to hash apart. For Desktop,
      /// the Version hash is mixed in first and then the record hash. For Server, with seed 1, the
      /// shift terms give (1&lt;&lt;6)+(1&gt;&gt;2) = 64, so the result is the constant plus the
      /// record hash plus 64.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer) {
       if (!(this == null)) {
        int hash = 0;
        if (this is Desktop) {
         Desktop desktop = (Desktop)this;
         hash = 0;
         hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comparer, desktop.item2) + ((hash << 6) + (hash >> 2)));
         hash = -1640531527 + (desktop.item1.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
         return hash;
        } else {
         Server server = (Server)this;
         hash = 1;
         return -1640531527 + (server.item.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
        }
       } else { return 0; }
      }

      /// <summary>
      /// Sealed so that the Desktop and Server cases cannot override hashing, which keeps it
      /// consistent with the sealed Equals.
      /// </summary>
      public sealed override int GetHashCode() {
        IEqualityComparer comparer = LanguagePrimitives.GenericEqualityComparer;
        return GetHashCode(comparer);
      }

      /// <summary>
      /// Cases are compared by tag before either side is cast, so a Desktop is never cast to
      /// Server. Records and Versions are then compared with the supplied comparer.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comparer) {
       if (!(this == null)) {
        EnvironmentInfoInternal other = obj as EnvironmentInfoInternal;
        if (other != null) {
         int thisTag = Tag();
         int otherTag = other.Tag();
         if (thisTag == otherTag) {
          if (this is Desktop) {
           Desktop thisDesktop = (Desktop)this;
           Desktop otherDesktop = (Desktop)other;
           if (thisDesktop.item1.Equals((object)otherDesktop.item1, comparer)) {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comparer, thisDesktop.item2, otherDesktop.item2);
           } else { return false; }
          } else {
           Server thisServer = (Server)this;
           Server otherServer = (Server)other;
           return thisServer.item.Equals((object)otherServer.item, comparer);
          }
         } else { return false; }
        } else { return false; }
       } else { return !(obj != null); }
      }

      /// <summary>
      /// Converts the public environment description into its hashed form. The input's account
      /// strings are not stored, only their hashes, and for desktop the anu version.
      /// </summary>
      internal static EnvironmentInfoInternal FromEnvironmentInfo(EnvironmentInfo info) {
       if ((object)info is EnvironmentInfo.Desktop) {
        EnvironmentInfo.Desktop desktopCase = (EnvironmentInfo.Desktop)(object)info;
        DesktopEnvironmentInfo desktopInfo = desktopCase.item;
        return NewDesktop(hashes: DesktopAccountHashes.Create(desktopInfo), version: desktopInfo.anu);
       } else {
        // Every input that is not EnvironmentInfo.Desktop is cast to EnvironmentInfo.Server. A
        // null info also lands here and throws NullReferenceException when item is read.
        EnvironmentInfo.Server serverCase = (EnvironmentInfo.Server)(object)info;
        ServerEnvironmentInfo serverInfo = serverCase.item;
        return NewServer(ServerAccountHashes.Create(serverInfo));
       }
      }

      /// <summary>
      /// Same case and same contents: the tag check precedes the casts. The record equality is
      /// ordinal, and Version equality uses FSharp.Core generic ER equality.
      /// </summary>
      public bool Equals(EnvironmentInfoInternal other) {
       if (!(this == null)) {
        if (!(other == null)) {
         int thisTag = Tag();
         int otherTag = other.Tag();
         if (thisTag == otherTag) {
          if (this is Desktop) {
           Desktop thisDesktop = (Desktop)this;
           Desktop otherDesktop = (Desktop)other;
           if (thisDesktop.item1.Equals(otherDesktop.item1)) {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Version>(thisDesktop.item2, otherDesktop.item2);
           } else { return false; }
          } else {
           Server thisServer = (Server)this;
           Server otherServer = (Server)other;
           return thisServer.item.Equals(otherServer.item);
          }
         } else { return false; }
        } else { return false; }
       } else { return !(other != null); }
      }

      /// <summary>
      /// Any non-union argument, including null, gives false; otherwise the typed overload is used.
      /// </summary>
      public sealed override bool Equals(object obj) {
        EnvironmentInfoInternal other = obj as EnvironmentInfoInternal;
        if (other != null) { return Equals(other); } else { return false; }
      }

      /// <summary>
      /// Desktop case: item1 holds the account hashes and item2 the version. Both are readonly and
      /// assigned only in the constructor.
      /// </summary>
      [Serializable]
      [DebuggerTypeProxy(typeof(DesktopDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [SpecialName]
      internal sealed class Desktop : EnvironmentInfoInternal {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly DesktopAccountHashes item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Version item2;

        [DebuggerNonUserCode]
        internal Desktop(DesktopAccountHashes hashes, Version version) {
         item1 = hashes;
         item2 = version;
        }

        [DebuggerNonUserCode]
        internal DesktopAccountHashes GetHashes() { return item1; }

        [DebuggerNonUserCode]
        internal Version GetVersion() { return item2; }

      }

      /// <summary>
      /// Server case holding only the server account hashes.
      /// </summary>
      [Serializable]
      [DebuggerTypeProxy(typeof(ServerDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [SpecialName]
      internal sealed class Server : EnvironmentInfoInternal {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ServerAccountHashes item;

        [DebuggerNonUserCode]
        internal Server(ServerAccountHashes hashes) { item = hashes; }

        [DebuggerNonUserCode]
        internal ServerAccountHashes GetHashes() { return item; }

      }

      /// <summary>
      /// Debugger proxy for Desktop; its field is hidden, so the proxy shows no members of its own.
      /// </summary>
      [SpecialName]
      internal sealed class DesktopDebugView {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Desktop desktop;

        [DebuggerNonUserCode]
        public DesktopDebugView(Desktop desktop) { this.desktop = desktop; }
      }

      /// <summary>
      /// Debugger proxy for Server, with its field hidden as in DesktopDebugView.
      /// </summary>
      [SpecialName]
      internal sealed class ServerDebugView {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Server server;

        [DebuggerNonUserCode]
        public ServerDebugView(Server server) { this.server = server; }
      }
    }

    /// <summary>
    /// Record of two hash strings for a server account; ordering, equality and hashing use both
    /// fields ordinally.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.NonPublicRepresentation | SourceConstructFlags.RecordType)]
    internal sealed class ServerAccountHashes : IEquatable<ServerAccountHashes>, IComparable<ServerAccountHashes>, IStructuralComparable, IStructuralEquatable, IComparable {
      /// <summary>
      /// Hash of lower-cased ati.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string firstHash;

      /// <summary>
      /// Hash of lower-cased atj.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string secondHash;

      internal ServerAccountHashes(string firstHash, string secondHash) {
        this.firstHash = firstHash;
        this.secondHash = secondHash;
      }

      internal string FirstHash() { return firstHash; }

      internal string SecondHash() { return secondHash; }

      public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ServerAccountHashes, string>, Unit, string, string>(y.ahm(190323719))).Invoke(this); }

      /// <summary>
      /// Lexicographic ordinal order on firstHash, then secondHash, with the raw CompareOrdinal
      /// result returned. A null other yields 1.
      /// </summary>
      public int CompareTo(ServerAccountHashes other) {
       if (!(this == null)) {
        if (!(other == null)) {
         int firstResult = string.CompareOrdinal(firstHash, other.firstHash);
         if (firstResult < 0) { return firstResult; }
         else {
          if (firstResult > 0) { return firstResult; }
          else { return string.CompareOrdinal(secondHash, other.secondHash); }
         }
        } else { return 1; }
       } else {
        if (!(other == null)) { return -1; } else { return 0; }
       }
      }

      /// <summary>
      /// A wrong argument type throws InvalidCastException; null yields 1.
      /// </summary>
      public int CompareTo(object obj) { return CompareTo((ServerAccountHashes)(obj)); }

      /// <summary>
      /// Same order as the typed CompareTo; the comparer is unused.
      /// </summary>
      public int CompareTo(object obj, IComparer comparer) {
       ServerAccountHashes other = (ServerAccountHashes)(obj);
       if (!(this == null)) {
        if (!(other == null)) {
         int firstResult = string.CompareOrdinal(firstHash, other.firstHash);
         if (firstResult < 0) { return firstResult; }
         else {
          if (firstResult > 0) { return firstResult; }
          else { return string.CompareOrdinal(secondHash, other.secondHash); }
         }
        } else { return 1; }
       } else {
        if (!(other == null)) { return -1; } else { return 0; }
       }
      }

      /// <summary>
      /// Mixes secondHash first, then firstHash, into a running value seeded with 0; null fields
      /// count as 0. The comparer is ignored.
      /// </summary>
      public int GetHashCode(IEqualityComparer comparer) {
       if (!(this == null)) {
        int hash = 0;
        hash = -1640531527 + ((secondHash != null ? secondHash.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
        return -1640531527 + ((firstHash != null ? firstHash.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
       } else { return 0; }
      }

      /// <summary>
      /// Hashing goes through the comparer overload, which ignores the comparer, so both entry
      /// points give the same value.
      /// </summary>
      public override int GetHashCode() {
        IEqualityComparer comparer = LanguagePrimitives.GenericEqualityComparer;
        return GetHashCode(comparer);
      }

      /// <summary>
      /// Null or another type gives false; otherwise both strings must match ordinally.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comparer) {
       if (!(this == null)) {
        ServerAccountHashes other = obj as ServerAccountHashes;
        if (other != null) {
         if (string.Equals(firstHash, other.firstHash)) { return string.Equals(secondHash, other.secondHash); }
         else { return false; }
        } else { return false; }
       } else { return !(obj != null); }
      }

      /// <summary>
      /// Unlike the desktop record, only lower-cased forms are hashed, so inputs differing only in
      /// letter case produce equal records. info.ati and info.atj must be non-null.
      /// </summary>
      internal static ServerAccountHashes Create(ServerEnvironmentInfo info) {
        MurMurHash3 hasher = new MurMurHash3();
        return new ServerAccountHashes(firstHash: hasher.ComputeHash(info.ati.ToLowerInvariant()), secondHash: hasher.ComputeHash(info.atj.ToLowerInvariant()));
      }

      /// <summary>
      /// Both strings must match under ordinal string.Equals, in line with CompareTo returning 0.
      /// </summary>
      public bool Equals(ServerAccountHashes other) {
       if (!(this == null)) {
        if (!(other == null)) {
         if (string.Equals(firstHash, other.firstHash)) { return string.Equals(secondHash, other.secondHash); }
         else { return false; }
        } else { return false; }
       } else { return !(other != null); }
      }

      /// <summary>
      /// Returns false for null or for a different type.
      /// </summary>
      public override bool Equals(object obj) {
        ServerAccountHashes other = obj as ServerAccountHashes;
        if (other != null) { return Equals(other); } else { return false; }
      }

    }
  }
}
