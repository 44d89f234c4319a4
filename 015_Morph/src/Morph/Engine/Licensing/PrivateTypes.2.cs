/*
 * Turns licensing environment contracts into hashed records and into text. A desktop environment's
 * account and domain names, or a server's domain, machine name and GUID, are each encoded as
 * UTF-16 and hashed with MurMurHash3. The results go into DesktopAccountHashes or
 * ServerAccountHashes. SerializeEnvironment picks the case from the contract, builds the matching
 * record and joins selected hashes with separator and framing pieces read from LicenseStrings.bua.
 * EnvironmentInfoInternal pairs the same records, plus a desktop application version, as a
 * two-case union, and each of the three types defines structural equality, ordering and hashing
 * over its fields. No state is shared between calls: every record is built afresh from its
 * contract.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.DataServices;
namespace Morph.Engine.Licensing
{
  /// <summary>
  /// Static holder for the serializers and the internal licensing records; it declares no fields of
  /// its own.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class PrivateTypes
  {
    /// <summary>
    /// Builds the server text as opening piece, separator, machine hash, separator, GUID hash,
    /// separator, closing piece; ServerDomainHash is not written. For machine hash M, GUID hash G
    /// and separator S this gives open+S+M+S+G+S+close.
    /// </summary>
    internal static string SerializeServerHashes(ServerAccountHashes x)
    {
      return LicenseStrings.bua(744128454) + LicenseStrings.bua(744114300) + x.ServerMachineHash + LicenseStrings.bua(744114300) + x.ServerGuidHash + LicenseStrings.bua(744114300) + LicenseStrings.bua(744128489);
    }

    /// <summary>
    /// Builds the desktop text from the lower-cased domain and account hashes only, so names that
    /// differ just in case yield the same text; the exact-case hashes are left out. The optional
    /// value o is appended, with its own trailing separator, only when present.
    /// </summary>
    internal static string SerializeDesktopHashes(DesktopAccountHashes x, FSharpOption<string> o)
    {
      string arg;
      // A null option means none, so arg stays empty and the text runs straight from the account
      // hash's separator to the closing piece. With a value "x" the tail becomes S+"x"+S+close.
      if (o == null)
        arg = "";
      else
        arg = o.Value + LicenseStrings.bua(744114300);
      return LicenseStrings.bua(744128392) + LicenseStrings.bua(744114300) + x.DomainNameLowerHash + LicenseStrings.bua(744114300) + x.AccountNameLowerHash + LicenseStrings.bua(744114300) + arg + LicenseStrings.bua(744128427);
    }
    /// <summary>
    /// Chooses the serializer by the contract case. The desktop path passes Campaign as the
    /// optional tail, while FromContract keeps AppVersion instead.
    /// </summary>
    internal static string SerializeEnvironment(Morph.FSContracts.LicensingTypes.EnvironmentInfo x)
    {
      if (x is Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server) {
        Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server server = (Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server)(object)x;
        Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo item = server.Item;
        return PrivateTypes.SerializeServerHashes(PrivateTypes.ServerAccountHashes.FromServerEnvironment(item));
      }
      // Any value that is not the Server case is cast to Desktop here; a value of neither case
      // would throw InvalidCastException.
      Morph.FSContracts.LicensingTypes.EnvironmentInfo.Desktop desktop = (Morph.FSContracts.LicensingTypes.EnvironmentInfo.Desktop)(object)x;
      Morph.FSContracts.LicensingTypes.DesktopEnvironmentInfo item2 = desktop.Item;
      return PrivateTypes.SerializeDesktopHashes(PrivateTypes.DesktopAccountHashes.FromDesktopEnvironment(item2), item2.Campaign);
    }

    /// <summary>
    /// Two-case union: Desktop carries account hashes and an application version, Server carries
    /// server hashes. Tag numbers the cases Desktop 0 and Server 1, and that number decides the
    /// order between values of different cases.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal abstract class EnvironmentInfoInternal : IEquatable<EnvironmentInfoInternal>, IStructuralEquatable, IComparable<EnvironmentInfoInternal>, IComparable, IStructuralComparable
    {

      /// <summary>
      /// Has nothing to set; instances come from the nested Desktop and Server subclasses, built
      /// through CreateDesktop and CreateServer.
      /// </summary>
      [DebuggerNonUserCode]
      internal EnvironmentInfoInternal()
      {
      }
      /// <summary>
      /// Builds the Desktop case: item1 becomes Accounts and item2 becomes AppVersion. Arguments
      /// are stored as given, null included.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      internal static EnvironmentInfoInternal CreateDesktop(DesktopAccountHashes item1, Version item2)
      {
        return new EnvironmentInfoInternal.Desktop(item1, item2);
      }
      /// <summary>
      /// Builds the Server case, storing the given hashes unchanged.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      internal static EnvironmentInfoInternal CreateServer(ServerAccountHashes item)
      {
        return new EnvironmentInfoInternal.Server(item);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsDesktop
      {
        [DebuggerNonUserCode]
        get
        {
          return this is EnvironmentInfoInternal.Desktop;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsServer
      {
        [DebuggerNonUserCode]
        get
        {
          return this is EnvironmentInfoInternal.Server;
        }
      }
      /// <summary>
      /// Finds the case number by a type test: Server gives 1, and anything else, which is Desktop,
      /// gives 0. CompareTo, Equals and GetHashCode repeat this same numbering inline.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          int result;
          if (this is EnvironmentInfoInternal.Server)
          {
            result = 1;
          }
          else
          {
            result = 0;
          }
          return result;
        }
      }
      /// <summary>
      /// Debugger display text, produced by an F# printf format whose text is read from
      /// LicenseStrings.bua and applied to this value.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EnvironmentInfoInternal, string>>(new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, string>, Unit, string, string, string>(LicenseStrings.bua(744098719))).Invoke(this);
      }
      /// <summary>
      /// Follows the same formatting path as __DebugDisplay but with a different format text from
      /// LicenseStrings.bua.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EnvironmentInfoInternal, string>>(new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, string>, Unit, string, string, EnvironmentInfoInternal>(LicenseStrings.bua(744098730))).Invoke(this);
      }
      /// <summary>
      /// Orders first by case and then by fields. A non-null value sorts after null (returns 1),
      /// null sorts before a non-null obj (returns -1), and two nulls compare equal.
      /// </summary>
      public int CompareTo(EnvironmentInfoInternal obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            EnvironmentInfoInternal environmentInfoInternal = this;
            // These case numbers match Tag: Server 1, Desktop 0.
            int num = (environmentInfoInternal is EnvironmentInfoInternal.Server) ? 1 : 0;
            EnvironmentInfoInternal environmentInfoInternal2 = obj;
            int num2 = (environmentInfoInternal2 is EnvironmentInfoInternal.Server) ? 1 : 0;
            // Equal numbers mean both values are the same case, so the casts of obj below cannot
            // fail.
            if (num == num2)
            {
              if (this is EnvironmentInfoInternal.Desktop)
              {
                EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
                EnvironmentInfoInternal.Desktop desktop2 = (EnvironmentInfoInternal.Desktop)obj;
                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                // Desktop values compare by account hashes first and return any nonzero result at
                // once; only a tie falls through to comparing versions.
                int num3 = desktop.item1.CompareTo(desktop2.item1, genericComparer);
                if (num3 < 0)
                {
                  return num3;
                }
                if (num3 > 0)
                {
                  return num3;
                }
                IComparer genericComparer2 = LanguagePrimitives.GenericComparer;
                // Versions are compared through F# generic comparison with the generic comparer.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(genericComparer2, desktop.item2, desktop2.item2);
              }
              else
              {
                EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                EnvironmentInfoInternal.Server server2 = (EnvironmentInfoInternal.Server)obj;
                IComparer genericComparer3 = LanguagePrimitives.GenericComparer;
                return server.item.CompareTo(server2.item, genericComparer3);
              }
            }
            // Values of different cases: Desktop (0) minus Server (1) gives -1, so every Desktop
            // sorts before every Server, and the reverse gives 1.
            return num - num2;
          }
          return 1;
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          return 0;
        }
      }
      public int CompareTo(object obj)
      {
        // Casts obj first. A null obj becomes a null reference and yields 1, while an object of
        // another type throws InvalidCastException instead of returning a result.
        return CompareTo((EnvironmentInfoInternal)obj);
      }
      /// <summary>
      /// Same ordering as the typed CompareTo but hands comp down to the field comparisons. The
      /// cast on entry throws InvalidCastException for an obj of another type.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        EnvironmentInfoInternal environmentInfoInternal = (EnvironmentInfoInternal)obj;
        if (this != null)
        {
          if ((EnvironmentInfoInternal)obj != null)
          {
            EnvironmentInfoInternal environmentInfoInternal2 = this;
            int num = (environmentInfoInternal2 is EnvironmentInfoInternal.Server) ? 1 : 0;
            EnvironmentInfoInternal environmentInfoInternal3 = environmentInfoInternal;
            int num2 = (environmentInfoInternal3 is EnvironmentInfoInternal.Server) ? 1 : 0;
            if (num == num2)
            {
              if (this is EnvironmentInfoInternal.Desktop)
              {
                EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
                EnvironmentInfoInternal.Desktop desktop2 = (EnvironmentInfoInternal.Desktop)environmentInfoInternal;
                int num3 = desktop.item1.CompareTo(desktop2.item1, comp);
                if (num3 < 0)
                {
                  return num3;
                }
                if (num3 > 0)
                {
                  return num3;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(comp, desktop.item2, desktop2.item2);
              }
              else
              {
                EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                EnvironmentInfoInternal.Server server2 = (EnvironmentInfoInternal.Server)environmentInfoInternal;
                return server.item.CompareTo(server2.item, comp);
              }
            }
            return num - num2;
          }
          return 1;
        }
        else
        {
          if ((EnvironmentInfoInternal)obj != null)
          {
            return -1;
          }
          return 0;
        }
      }
      /// <summary>
      /// Mixes the case's fields into one int. It starts from a per-case seed, then for each field
      /// sets num = -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)) in int
      /// arithmetic, which wraps in C#'s default unchecked context. Equals compares the same
      /// fields, so values it calls equal hash alike.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          if (this is EnvironmentInfoInternal.Desktop)
          {
            EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
            // Desktop seeds with 0 and folds in the version hash before the account hashes, the
            // reverse of the field order.
            num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comp, desktop.item2) + (num << 6) + (num >> 2));
            num = -1640531527 + (desktop.item1.GetHashCode(comp) + (num << 6) + (num >> 2));
            return num;
          }
          else
          {
            EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
            // Server seeds with 1. Worked step: num << 6 is 64 and num >> 2 is 0, so with item
            // hash h the result is -1640531527 + h + 64.
            num = 1;
            num = -1640531527 + (server.item.GetHashCode(comp) + (num << 6) + (num >> 2));
            return num;
          }
        }
        return 0;
      }
      /// <summary>
      /// Sealed override, so Desktop and Server cannot replace it; passes the F# generic equality
      /// comparer as comp.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Structural equality with a comparer. The as cast turns a null or other-type obj into false
      /// rather than an exception, unlike CompareTo(object, IComparer).
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          EnvironmentInfoInternal environmentInfoInternal = obj as EnvironmentInfoInternal;
          if (environmentInfoInternal != null)
          {
            EnvironmentInfoInternal environmentInfoInternal2 = this;
            int num = (environmentInfoInternal2 is EnvironmentInfoInternal.Server) ? 1 : 0;
            EnvironmentInfoInternal environmentInfoInternal3 = environmentInfoInternal;
            int num2 = (environmentInfoInternal3 is EnvironmentInfoInternal.Server) ? 1 : 0;
            // Values of different cases are never equal.
            if (num == num2)
            {
              if (this is EnvironmentInfoInternal.Desktop)
              {
                EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
                EnvironmentInfoInternal.Desktop desktop2 = (EnvironmentInfoInternal.Desktop)environmentInfoInternal;
                // Desktop values are equal only when both the account hashes and the versions
                // match; && stops at the first mismatch.
                return desktop.item1.Equals(desktop2.item1, comp) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comp, desktop.item2, desktop2.item2);
              }
              else
              {
                EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                EnvironmentInfoInternal.Server server2 = (EnvironmentInfoInternal.Server)environmentInfoInternal;
                return server.item.Equals(server2.item, comp);
              }
            }
            return false;
          }
          return false;
        }
        else
        {
          if (obj != null)
          {
            return false;
          }
          return true;
        }
      }

      /// <summary>
      /// Converts a contract into the internal union: a server gets its hashed server fields, a
      /// desktop gets its hashed account fields plus AppVersion. As in SerializeEnvironment,
      /// anything that is not Server is cast to Desktop.
      /// </summary>
      internal static EnvironmentInfoInternal FromContract(Morph.FSContracts.LicensingTypes.EnvironmentInfo x)
      {
        if (x is Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server) {
          Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server server = (Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server)(object)x;
          Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo item = server.Item;
          return PrivateTypes.EnvironmentInfoInternal.CreateServer(PrivateTypes.ServerAccountHashes.FromServerEnvironment(item));
        }
        Morph.FSContracts.LicensingTypes.EnvironmentInfo.Desktop desktop = (Morph.FSContracts.LicensingTypes.EnvironmentInfo.Desktop)(object)x;
        Morph.FSContracts.LicensingTypes.DesktopEnvironmentInfo item2 = desktop.Item;
        return PrivateTypes.EnvironmentInfoInternal.CreateDesktop(PrivateTypes.DesktopAccountHashes.FromDesktopEnvironment(item2), item2.AppVersion);
      }

      /// <summary>
      /// Typed equality with the same case rules as Equals(object, IEqualityComparer), using each
      /// field's own Equals and F# ER equality for Version.
      /// </summary>
      public bool Equals(EnvironmentInfoInternal obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            EnvironmentInfoInternal environmentInfoInternal = this;
            int num = (environmentInfoInternal is EnvironmentInfoInternal.Server) ? 1 : 0;
            EnvironmentInfoInternal environmentInfoInternal2 = obj;
            int num2 = (environmentInfoInternal2 is EnvironmentInfoInternal.Server) ? 1 : 0;
            if (num == num2)
            {
              if (this is EnvironmentInfoInternal.Desktop)
              {
                EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
                EnvironmentInfoInternal.Desktop desktop2 = (EnvironmentInfoInternal.Desktop)obj;
                return desktop.item1.Equals(desktop2.item1) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Version>(desktop.item2, desktop2.item2);
              }
              else
              {
                EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                EnvironmentInfoInternal.Server server2 = (EnvironmentInfoInternal.Server)obj;
                return server.item.Equals(server2.item);
              }
            }
            return false;
          }
          return false;
        }
        else
        {
          if (obj != null)
          {
            return false;
          }
          return true;
        }
      }
      /// <summary>
      /// A null or other-type obj gives false; otherwise the check defers to the typed Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        EnvironmentInfoInternal environmentInfoInternal = obj as EnvironmentInfoInternal;
        if (environmentInfoInternal != null)
        {
          return Equals(environmentInfoInternal);
        }
        return false;
      }
      /// <summary>
      /// Debugger proxy for the Desktop case, named in Desktop's DebuggerTypeProxy attribute; it
      /// only stores the instance it receives.
      /// </summary>
      [SpecialName]
      internal sealed class DesktopDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal EnvironmentInfoInternal.Desktop DesktopItem;

        [DebuggerNonUserCode]
        public DesktopDebugView(EnvironmentInfoInternal.Desktop item)
        {
          this.DesktopItem = item;
        }
      }
      /// <summary>
      /// Same proxy arrangement for the Server case.
      /// </summary>
      [SpecialName]
      internal sealed class ServerDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal EnvironmentInfoInternal.Server ServerItem;

        [DebuggerNonUserCode]
        public ServerDebugView(EnvironmentInfoInternal.Server item)
        {
          this.ServerItem = item;
        }
      }
      /// <summary>
      /// Desktop case: an immutable pair of account hashes and version, read through Accounts and
      /// AppVersion.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(EnvironmentInfoInternal.DesktopDebugView))]
      internal sealed class Desktop : EnvironmentInfoInternal
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly DesktopAccountHashes item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Version item2;

        [DebuggerNonUserCode]
        internal Desktop(DesktopAccountHashes item1, Version item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        internal DesktopAccountHashes Accounts
        {
          [DebuggerNonUserCode]
          get
          {
            return this.item1;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        internal Version AppVersion
        {
          [DebuggerNonUserCode]
          get
          {
            return this.item2;
          }
        }
      }
      /// <summary>
      /// Server case: holds one ServerAccountHashes, read through Accounts.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(EnvironmentInfoInternal.ServerDebugView))]
      internal sealed class Server : EnvironmentInfoInternal
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ServerAccountHashes item;

        [DebuggerNonUserCode]
        internal Server(ServerAccountHashes item)
        {
          this.item = item;
        }
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        internal ServerAccountHashes Accounts
        {
          [DebuggerNonUserCode]
          get
          {
            return this.item;
          }
        }
      }
    }
    /// <summary>
    /// Record of four MurMurHash3 strings for a desktop user: account name and domain name, each in
    /// exact and lower-invariant form. Equality, ordering and hashing all work on these strings
    /// ordinally and case-sensitively.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class DesktopAccountHashes : IEquatable<DesktopAccountHashes>, IStructuralEquatable, IComparable<DesktopAccountHashes>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string AccountNameHash;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string AccountNameLowerHash;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string DomainNameHash;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string DomainNameLowerHash;

      /// <summary>
      /// The argument order is account, lower account, domain, lower domain. FromDesktopEnvironment
      /// passes its hashes in this same order, so reordering the parameters would put hashes into
      /// the wrong fields.
      /// </summary>
      internal DesktopAccountHashes(string AccountNameHash, string LowerAccountNameHash, string DomainNameHash, string LowerDomainNameHash)
      {
        this.AccountNameHash = AccountNameHash;
        this.AccountNameLowerHash = LowerAccountNameHash;
        this.DomainNameHash = DomainNameHash;
        this.DomainNameLowerHash = LowerDomainNameHash;
      }
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal string AccountHash
      {
        get
        {
          return this.AccountNameHash;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal string AccountLowerHash
      {
        get
        {
          return this.AccountNameLowerHash;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal string DomainHash
      {
        get
        {
          return this.DomainNameHash;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      internal string DomainLowerHash
      {
        get
        {
          return this.DomainNameLowerHash;
        }
      }

      /// <summary>
      /// The text comes from an F# printf format read from LicenseStrings.bua.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DesktopAccountHashes, string>>(new PrintfFormat<FSharpFunc<DesktopAccountHashes, string>, Unit, string, string, DesktopAccountHashes>(LicenseStrings.bua(744098730))).Invoke(this);
      }
      /// <summary>
      /// Compares the fields in declaration order with string.CompareOrdinal and returns the first
      /// nonzero result as it is. The result can therefore be any positive or negative int, not
      /// just -1 or 1. Nulls order as in EnvironmentInfoInternal: null before non-null.
      /// </summary>
      public int CompareTo(DesktopAccountHashes obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            int comparison = string.CompareOrdinal(AccountNameHash, obj.AccountNameHash);
            if (comparison < 0)
            {
              return comparison;
            }
            if (comparison > 0)
            {
              return comparison;
            }
            IComparer genericComparer2 = LanguagePrimitives.GenericComparer;
            int comparison2 = string.CompareOrdinal(AccountNameLowerHash, obj.AccountNameLowerHash);
            if (comparison2 < 0)
            {
              return comparison2;
            }
            if (comparison2 > 0)
            {
              return comparison2;
            }
            IComparer genericComparer3 = LanguagePrimitives.GenericComparer;
            int comparison3 = string.CompareOrdinal(DomainNameHash, obj.DomainNameHash);
            if (comparison3 < 0)
            {
              return comparison3;
            }
            if (comparison3 > 0)
            {
              return comparison3;
            }
            IComparer genericComparer4 = LanguagePrimitives.GenericComparer;
            return string.CompareOrdinal(DomainNameLowerHash, obj.DomainNameLowerHash);
          }
          return 1;
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          return 0;
        }
      }
      public int CompareTo(object obj)
      {
        // A null obj yields 1 through the typed overload, and an object of another type throws
        // InvalidCastException.
        return CompareTo((DesktopAccountHashes)obj);
      }
      /// <summary>
      /// Uses the same ordinal field-by-field order as the typed CompareTo. The cast on entry
      /// throws InvalidCastException for an obj of another type.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        DesktopAccountHashes desktopAccountHashes = (DesktopAccountHashes)obj;
        if (this != null)
        {
          if (obj != null)
          {
            int comparison = string.CompareOrdinal(AccountNameHash, desktopAccountHashes.AccountNameHash);
            if (comparison < 0)
            {
              return comparison;
            }
            if (comparison > 0)
            {
              return comparison;
            }
            int comparison2 = string.CompareOrdinal(AccountNameLowerHash, desktopAccountHashes.AccountNameLowerHash);
            if (comparison2 < 0)
            {
              return comparison2;
            }
            if (comparison2 > 0)
            {
              return comparison2;
            }
            int comparison3 = string.CompareOrdinal(DomainNameHash, desktopAccountHashes.DomainNameHash);
            if (comparison3 < 0)
            {
              return comparison3;
            }
            if (comparison3 > 0)
            {
              return comparison3;
            }
            return string.CompareOrdinal(DomainNameLowerHash, desktopAccountHashes.DomainNameLowerHash);
          }
          return 1;
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          return 0;
        }
      }
      /// <summary>
      /// Folds the field hashes in reverse declaration order, from DomainNameLowerHash to
      /// AccountNameHash, with the same step as EnvironmentInfoInternal; a null field contributes
      /// 0. Worked first step: num is 0, so both shifts add nothing and num becomes -1640531527
      /// plus the lower domain hash.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          int num2 = -1640531527;
          string text = DomainNameLowerHash;
          int num3;
          if (text != null)
          {
            num3 = text.GetHashCode();
          }
          else
          {
            num3 = 0;
          }
          num = num2 + (num3 + (num << 6) + (num >> 2));
          int num4 = -1640531527;
          string text2 = DomainNameHash;
          int num5;
          if (text2 != null)
          {
            num5 = text2.GetHashCode();
          }
          else
          {
            num5 = 0;
          }
          num = num4 + (num5 + (num << 6) + (num >> 2));
          int num6 = -1640531527;
          string text3 = AccountNameLowerHash;
          int num7;
          if (text3 != null)
          {
            num7 = text3.GetHashCode();
          }
          else
          {
            num7 = 0;
          }
          num = num6 + (num7 + (num << 6) + (num >> 2));
          int num8 = -1640531527;
          string text4 = AccountNameHash;
          int num9;
          if (text4 != null)
          {
            num9 = text4.GetHashCode();
          }
          else
          {
            num9 = 0;
          }
          num = num8 + (num9 + (num << 6) + (num >> 2));
          return num;
        }
        return 0;
      }
      /// <summary>
      /// Uses the F# generic equality comparer as comp.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Compares all four fields with ordinal string.Equals; a null or other-type obj gives false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          DesktopAccountHashes desktopAccountHashes = obj as DesktopAccountHashes;
          if (desktopAccountHashes != null)
          {
            return string.Equals(AccountNameHash, desktopAccountHashes.AccountNameHash) && string.Equals(AccountNameLowerHash, desktopAccountHashes.AccountNameLowerHash) && string.Equals(DomainNameHash, desktopAccountHashes.DomainNameHash) && string.Equals(DomainNameLowerHash, desktopAccountHashes.DomainNameLowerHash);
          }
          return false;
        }
        else
        {
          if (obj != null)
          {
            return false;
          }
          return true;
        }
      }

      /// <summary>
      /// Hashes four strings in order: the account name as given, the account name lower-invariant,
      /// the domain name as given and the domain name lower-invariant. Each is encoded with
      /// UnicodeEncoding and hashed by the one MurMurHash3 instance. Both forms are stored,
      /// although SerializeDesktopHashes writes only the lower ones. A null name makes GetBytes or
      /// ToLowerInvariant throw before any record is built.
      /// </summary>
      internal static DesktopAccountHashes FromDesktopEnvironment(Morph.FSContracts.LicensingTypes.DesktopEnvironmentInfo x)
      {
        UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
        MurMurHash3 murMurHash = new MurMurHash3();
        string accountName = x.AccountName;
        Encoding encoding = unicodeEncoding;
        // A default UnicodeEncoding is UTF-16 little-endian, and GetBytes adds no byte-order mark,
        // so "Ab" becomes four bytes: two per character.
        string text = murMurHash.ComputeHash(encoding.GetBytes(accountName));
        // ToLowerInvariant keeps the lowered hash the same under any current culture: "Admin" and
        // "ADMIN" both hash as "admin".
        accountName = x.AccountName.ToLowerInvariant();
        unicodeEncoding = new UnicodeEncoding();
        encoding = unicodeEncoding;
        string text2 = murMurHash.ComputeHash(encoding.GetBytes(accountName));
        accountName = x.DomainName;
        unicodeEncoding = new UnicodeEncoding();
        encoding = unicodeEncoding;
        string text3 = murMurHash.ComputeHash(encoding.GetBytes(accountName));
        accountName = x.DomainName.ToLowerInvariant();
        unicodeEncoding = new UnicodeEncoding();
        encoding = unicodeEncoding;
        string text4 = murMurHash.ComputeHash(encoding.GetBytes(accountName));
        return new DesktopAccountHashes(text, text2, text3, text4);
      }

      /// <summary>
      /// Typed equality, with each field compared ordinally; null equals only null.
      /// </summary>
      public bool Equals(DesktopAccountHashes obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            return string.Equals(AccountNameHash, obj.AccountNameHash) && string.Equals(AccountNameLowerHash, obj.AccountNameLowerHash) && string.Equals(DomainNameHash, obj.DomainNameHash) && string.Equals(DomainNameLowerHash, obj.DomainNameLowerHash);
          }
          return false;
        }
        else
        {
          if (obj != null)
          {
            return false;
          }
          return true;
        }
      }

      /// <summary>
      /// A null or other-type obj gives false; otherwise the check defers to the typed Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        DesktopAccountHashes desktopAccountHashes = obj as DesktopAccountHashes;
        if (desktopAccountHashes != null)
        {
          return Equals(desktopAccountHashes);
        }
        return false;
      }
    }

    /// <summary>
    /// Record of three MurMurHash3 strings for a server: domain, machine name and GUID, all hashed
    /// in lower-invariant form. Ordering and equality compare the fields one by one with ordinal
    /// string operations.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class ServerAccountHashes : IEquatable<ServerAccountHashes>, IStructuralEquatable, IComparable<ServerAccountHashes>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string ServerDomainHash;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string ServerMachineHash;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string ServerGuidHash;

      /// <summary>
      /// The parameter order domain, machine, GUID matches the call in FromServerEnvironment.
      /// </summary>
      internal ServerAccountHashes(string DomainNameHash, string MachineNameHash, string GuidHash)
      {
        this.ServerDomainHash = DomainNameHash;
        this.ServerMachineHash = MachineNameHash;
        this.ServerGuidHash = GuidHash;
      }
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      internal string DomainHash
      {
        get
        {
          return this.ServerDomainHash;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      internal string MachineHash
      {
        get
        {
          return this.ServerMachineHash;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      internal string GuidHash
      {
        get
        {
          return this.ServerGuidHash;
        }
      }


      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ServerAccountHashes, string>>(new PrintfFormat<FSharpFunc<ServerAccountHashes, string>, Unit, string, string, ServerAccountHashes>(LicenseStrings.bua(744098730))).Invoke(this);
      }
      /// <summary>
      /// Orders by domain hash, then machine hash, then GUID hash, each with CompareOrdinal,
      /// returning the first nonzero result. A null value sorts before a non-null one.
      /// </summary>
      public int CompareTo(ServerAccountHashes obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            int comparison = string.CompareOrdinal(ServerDomainHash, obj.ServerDomainHash);
            if (comparison < 0)
            {
              return comparison;
            }
            if (comparison > 0)
            {
              return comparison;
            }
            IComparer genericComparer2 = LanguagePrimitives.GenericComparer;
            int comparison2 = string.CompareOrdinal(ServerMachineHash, obj.ServerMachineHash);
            if (comparison2 < 0)
            {
              return comparison2;
            }
            if (comparison2 > 0)
            {
              return comparison2;
            }
            IComparer genericComparer3 = LanguagePrimitives.GenericComparer;
            return string.CompareOrdinal(ServerGuidHash, obj.ServerGuidHash);
          }
          return 1;
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          return 0;
        }
      }
      /// <summary>
      /// A null obj yields 1 through the typed overload, and an object of another type throws
      /// InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((ServerAccountHashes)obj);
      }
      /// <summary>
      /// Uses the same ordinal order as the typed CompareTo. The cast on entry throws
      /// InvalidCastException for an obj of another type.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        ServerAccountHashes serverAccountHashes = (ServerAccountHashes)obj;
        if (this != null)
        {
          if (obj != null)
          {
            int comparison = string.CompareOrdinal(ServerDomainHash, serverAccountHashes.ServerDomainHash);
            if (comparison < 0)
            {
              return comparison;
            }
            if (comparison > 0)
            {
              return comparison;
            }
            int comparison2 = string.CompareOrdinal(ServerMachineHash, serverAccountHashes.ServerMachineHash);
            if (comparison2 < 0)
            {
              return comparison2;
            }
            if (comparison2 > 0)
            {
              return comparison2;
            }
            return string.CompareOrdinal(ServerGuidHash, serverAccountHashes.ServerGuidHash);
          }
          return 1;
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          return 0;
        }
      }
      /// <summary>
      /// Folds the field hashes in reverse order, GUID then machine then domain, with the same step
      /// as the other records; a null field contributes 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          int num2 = -1640531527;
          string text = ServerGuidHash;
          int num3;
          if (text != null)
          {
            num3 = text.GetHashCode();
          }
          else
          {
            num3 = 0;
          }
          num = num2 + (num3 + (num << 6) + (num >> 2));
          int num4 = -1640531527;
          string text2 = ServerMachineHash;
          int num5;
          if (text2 != null)
          {
            num5 = text2.GetHashCode();
          }
          else
          {
            num5 = 0;
          }
          num = num4 + (num5 + (num << 6) + (num >> 2));
          int num6 = -1640531527;
          string text3 = ServerDomainHash;
          int num7;
          if (text3 != null)
          {
            num7 = text3.GetHashCode();
          }
          else
          {
            num7 = 0;
          }
          num = num6 + (num7 + (num << 6) + (num >> 2));
          return num;
        }
        return 0;
      }
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Compares all three fields with ordinal string.Equals; a null or other-type obj gives
      /// false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          ServerAccountHashes serverAccountHashes = obj as ServerAccountHashes;
          if (serverAccountHashes != null)
          {
            return string.Equals(ServerDomainHash, serverAccountHashes.ServerDomainHash) && string.Equals(ServerMachineHash, serverAccountHashes.ServerMachineHash) && string.Equals(ServerGuidHash, serverAccountHashes.ServerGuidHash);
          }
          return false;
        }
        else
        {
          if (obj != null)
          {
            return false;
          }
          return true;
        }
      }

      /// <summary>
      /// Lower-cases every input with ToLowerInvariant before UTF-16 encoding and hashing, so
      /// "HOST" and "host" give the same machine hash. Unlike the desktop record, no exact-case
      /// hash is kept. A null DomainName, MachineName or ServerGUID throws NullReferenceException
      /// at ToLowerInvariant.
      /// </summary>
      internal static ServerAccountHashes FromServerEnvironment(Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo x)
      {
        UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
        MurMurHash3 murMurHash = new MurMurHash3();
        string domainName = x.DomainName.ToLowerInvariant();
        Encoding encoding = unicodeEncoding;
        string text = murMurHash.ComputeHash(encoding.GetBytes(domainName));
        domainName = x.MachineName.ToLowerInvariant();
        unicodeEncoding = new UnicodeEncoding();
        encoding = unicodeEncoding;
        string text2 = murMurHash.ComputeHash(encoding.GetBytes(domainName));
        domainName = x.ServerGUID.ToLowerInvariant();
        unicodeEncoding = new UnicodeEncoding();
        encoding = unicodeEncoding;
        return new ServerAccountHashes(text, text2, murMurHash.ComputeHash(encoding.GetBytes(domainName)));
      }

      /// <summary>
      /// Typed equality, with each field compared ordinally; null equals only null.
      /// </summary>
      public bool Equals(ServerAccountHashes obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            return string.Equals(ServerDomainHash, obj.ServerDomainHash) && string.Equals(ServerMachineHash, obj.ServerMachineHash) && string.Equals(ServerGuidHash, obj.ServerGuidHash);
          }
          return false;
        }
        else
        {
          if (obj != null)
          {
            return false;
          }
          return true;
        }
      }
      /// <summary>
      /// A null or other-type obj gives false; otherwise the check defers to the typed Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        ServerAccountHashes serverAccountHashes = obj as ServerAccountHashes;
        if (serverAccountHashes != null)
        {
          return Equals(serverAccountHashes);
        }
        return false;
      }
    }
  }
}
