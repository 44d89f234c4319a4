/*
 * Models the environment a license check runs in as a closed union of three cases: Desktop,
 * CommandLine and Server. FromEnvironmentInfo builds it from the public contract EnvironmentInfo.
 * Each case holds a tuple whose first item is a per-case account-hashes value and whose second is
 * an app Version, or for Server a Result of decimal physical memory or an Exception. Equality and
 * hashing first split on the case tag and then compare or combine both tuple items, so values of
 * different cases never compare equal.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
namespace Morph.Engine.Licensing.Types
{
  /// <summary>
  /// Only the nested Desktop, CommandLine and Server classes derive from this type, so a value that
  /// is neither Server nor CommandLine is treated as Desktop throughout.
  /// </summary>
  [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto),
  DebuggerDisplay("{__DebugDisplay(),nq}"),
  CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
  internal abstract class EnvironmentInfoInternal : IEquatable<EnvironmentInfoInternal>,
    IStructuralEquatable
  {
    /// <summary>
    /// Added as a fixed offset to every hash that GetHashCode(IEqualityComparer) returns.
    /// </summary>
    private const int HashSeed = -1640531527;

    [DebuggerNonUserCode]
    internal EnvironmentInfoInternal() { }

    /// <summary>
    /// The case index given here (0 for Desktop, 1 for CommandLine, 2 for Server) matches the
    /// number that Tag returns for the same case.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    internal static EnvironmentInfoInternal NewDesktop(Tuple<DesktopAccountHashes, Version> a)
    {
      return new EnvironmentInfoInternal.Desktop(a);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    internal bool
      IsDesktop
    {
      [DebuggerNonUserCode]
      get
      {
        return this is EnvironmentInfoInternal.Desktop;
      }
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    internal static EnvironmentInfoInternal NewCommandLine(Tuple<CommandLineAccountHashes, Version> a)
    {
      return new EnvironmentInfoInternal.CommandLine(a);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    internal bool
      IsCommandLine
    {
      [DebuggerNonUserCode]
      get
      {
        return this is EnvironmentInfoInternal.CommandLine;
      }
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    internal static EnvironmentInfoInternal NewServer(Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>> a)
    {
      return new EnvironmentInfoInternal.Server(a);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    internal bool
      IsServer
    {
      [DebuggerNonUserCode]
      get
      {
        return this is EnvironmentInfoInternal.Server;
      }
    }

    /// <summary>
    /// Anything that is not Server or CommandLine falls through to 0, the Desktop index; Equals
    /// compares Tag before casting the other value to the same case.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    internal int
      Tag
    {
      [DebuggerNonUserCode]
      get
      {
        int i;
        if (this is Server) { i = 2; }
        else if (this is CommandLine) { i = 1; }
        else { i = 0; }
        return i;
      }
    }

    [DebuggerNonUserCode, SpecialName]
    internal object __DebugDisplay()
    {
      // The "%+0A" format renders the value for the debugger display, while ToString below uses
      // "%+A".
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EnvironmentInfoInternal, String>>(
        new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, String>,
        Unit, String, String, String>("%+0A")).Invoke(this);
    }

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EnvironmentInfoInternal, String>>(
        new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, String>,
        Unit, String, String, EnvironmentInfoInternal>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Combines the item hash h1 and the version or memory hash h2 as HashSeed + ((h1*33) ^ h2) +
    /// (tag*64 + tag/4), where shifts stand in for the multiply and divide.
    /// </summary>
    public int GetHashCode(IEqualityComparer a)
    {
      if (this == null) { return 0; }

      int num;
      int num2;
      if (this is EnvironmentInfoInternal.CommandLine)
      {
        EnvironmentInfoInternal.CommandLine commandLine = (
          EnvironmentInfoInternal.CommandLine)this;
        // With tag 1 the tag term is (1<<6)+(1>>2) = 64+0 = 64, so CommandLine hashes are offset
        // by 64 beyond the seed.
        num = 1;
        Tuple<CommandLineAccountHashes, Version> tuple = commandLine.item;
        num2 = tuple.Item1.GetHashCode(a);
        // Because + binds tighter than ^, the item hash times 33 is XORed with the version hash,
        // and the tag term is added after that.
        return HashSeed + (((num2 << 5) + num2 ^ LanguagePrimitives
          .HashCompare.GenericHashWithComparerIntrinsic(a, tuple.Item2)) +
          ((num << 6) + (num >> 2)));
      }
      if (this is EnvironmentInfoInternal.Server)
      {
        EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)
          this;
        // With tag 2 the tag term is 128+0 = 128; the memory Result is hashed with its own
        // comparer-aware GetHashCode.
        num = 2;
        Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>> tuple =
          server.item;
        FSharpResult<Decimal, Exception> memory = tuple.Item2;
        num2 = tuple.Item1.GetHashCode(a);
        return HashSeed + (((num2 << 5) + num2 ^ memory.GetHashCode(a))
          + ((num << 6) + (num >> 2)));
      }

      // Desktop uses tag 0, so its tag term is 0 and the hash is just the seed plus the combined
      // item hashes.
      EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
      num = 0;
      Tuple<DesktopAccountHashes, Version> desktopTuple = desktop.item;
      num2 = desktopTuple.Item1.GetHashCode(a);
      return HashSeed + (((num2 << 5) + num2 ^ LanguagePrimitives
        .HashCompare.GenericHashWithComparerIntrinsic(a, desktopTuple.Item2)) +
        ((num << 6) + (num >> 2)));
    }

    /// <summary>
    /// Uses F#'s generic equality comparer, so hashing through GetHashCode() and through the
    /// comparer overload agree.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares the account hashes first and checks the second item only when they match, passing
    /// the supplied comparer down to both.
    /// </summary>
    public bool Equals(object a, IEqualityComparer b)
    {
      if (this == null) { return a == null; }

      EnvironmentInfoInternal other = a as EnvironmentInfoInternal;
      // A null, a value of another type, or a different case returns false before any cast, so the
      // casts below always match the case of this.
      if (other == null || Tag != other.Tag) { return false; }

      if (this is EnvironmentInfoInternal.CommandLine)
      {
        Tuple<CommandLineAccountHashes, Version> tuple =
          ((EnvironmentInfoInternal.CommandLine)this).item;
        Tuple<CommandLineAccountHashes, Version> tuple2 =
          ((EnvironmentInfoInternal.CommandLine)other).item;
        if (tuple.Item1.Equals((object)tuple2.Item1, b))
        {
          return LanguagePrimitives.HashCompare
            .GenericEqualityWithComparerIntrinsic(b, tuple.Item2, tuple2.Item2);
        }
        return false;
      }
      if (this is EnvironmentInfoInternal.Server)
      {
        Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>> tuple =
          ((EnvironmentInfoInternal.Server)this).item;
        Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>> tuple2 =
          ((EnvironmentInfoInternal.Server)other).item;
        FSharpResult<Decimal, Exception> memory = tuple.Item2;
        if (tuple.Item1.Equals((object)tuple2.Item1, b))
        {
          // For Server the second items are Results, which may hold an Exception; their comparison
          // goes through the Result's own Equals with the comparer.
          return memory.Equals((object)tuple2.Item2, b);
        }
        return false;
      }

      Tuple<DesktopAccountHashes, Version> desktopTuple =
        ((EnvironmentInfoInternal.Desktop)this).item;
      Tuple<DesktopAccountHashes, Version> desktopTuple2 =
        ((EnvironmentInfoInternal.Desktop)other).item;
      if (desktopTuple.Item1.Equals((object)desktopTuple2.Item1, b))
      {
        return LanguagePrimitives.HashCompare
          .GenericEqualityWithComparerIntrinsic(b, desktopTuple.Item2, desktopTuple2.Item2);
      }
      return false;
    }

    /// <summary>
    /// Converts the contract value case by case; any value that is neither the CommandLine nor the
    /// Server contract case is cast to the Desktop case, and one that is none of these fails that
    /// cast.
    /// </summary>
    internal static EnvironmentInfoInternal FromEnvironmentInfo(Morph.FSContracts.LicensingTypes.EnvironmentInfo a)
    {
      Version appVersion;
      if (a is Morph.FSContracts.LicensingTypes.EnvironmentInfo.CommandLine)
      {
        Morph.FSContracts.LicensingTypes.CommandLineEnvironmentInfo commandLineInfo =
          ((Morph.FSContracts.LicensingTypes.EnvironmentInfo.CommandLine)a).Item;
        // Only the machine name and worker GUID feed the CommandLine hashes, and the app version
        // is carried over as is.
        CommandLineAccountHashes commandLineHashes = CommandLineAccountHashes.djy(commandLineInfo.MachineName,
          commandLineInfo.WorkerGUID);
        appVersion = commandLineInfo.AppVersion;
        return NewCommandLine(new Tuple<CommandLineAccountHashes, Version>(commandLineHashes, appVersion));
      }
      if (a is Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server)
      {
        Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo serverInfo =
          ((Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server)a).Item;
        // The whole server info goes to ServerAccountHashes.dos, while physical memory is stored
        // beside it in its Result form, error case included.
        ServerAccountHashes serverHashes = ServerAccountHashes.dos(serverInfo);
        FSharpResult<Decimal, Exception> physicalMemoryInGb =
          serverInfo.PhysicalMemoryInGb;
        return NewServer(new Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>>(serverHashes, physicalMemoryInGb));
      }

      // Desktop hashes are built from the account name and domain name, paired with the desktop
      // app version.
      Morph.FSContracts.LicensingTypes.DesktopEnvironmentInfo desktopInfo =
        ((Morph.FSContracts.LicensingTypes.EnvironmentInfo.Desktop)a).Item;
      DesktopAccountHashes desktopHashes = DesktopAccountHashes.dkm(desktopInfo.AccountName, desktopInfo.DomainName);
      appVersion = desktopInfo.AppVersion;
      return NewDesktop(new Tuple<DesktopAccountHashes, Version>(desktopHashes, appVersion));
    }

    /// <summary>
    /// Unlike the comparer overload, this compares each case's whole tuple at once with F#'s
    /// structural equality.
    /// </summary>
    public bool Equals(EnvironmentInfoInternal a)
    {
      if (this == null) { return a == null; }
      if (a == null || Tag != a.Tag) { return false; }

      if (this is EnvironmentInfoInternal.CommandLine)
      {
        return LanguagePrimitives.HashCompare
          .GenericEqualityERIntrinsic(((EnvironmentInfoInternal.CommandLine)this).item,
            ((EnvironmentInfoInternal.CommandLine)a).item);
      }
      if (this is EnvironmentInfoInternal.Server)
      {
        return LanguagePrimitives.HashCompare
          .GenericEqualityERIntrinsic(((EnvironmentInfoInternal.Server)this).item,
            ((EnvironmentInfoInternal.Server)a).item);
      }
      return LanguagePrimitives.HashCompare
        .GenericEqualityERIntrinsic(((EnvironmentInfoInternal.Desktop)this).item,
          ((EnvironmentInfoInternal.Desktop)a).item);
    }

    /// <summary>
    /// A null or a value of another type returns false; every other value goes to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object a)
    {
      EnvironmentInfoInternal environmentInfoInternal = a as EnvironmentInfoInternal;
      if (environmentInfoInternal != null)
      {
        return Equals(environmentInfoInternal);
      }
      return false;
    }

    /// <summary>
    /// Each debug view class wraps one case instance for the debugger, and its field is hidden from
    /// browsing.
    /// </summary>
    [SpecialName]
    internal sealed class CommandLineDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal EnvironmentInfoInternal.CommandLine
        value;

      [DebuggerNonUserCode]
      public CommandLineDebugView(EnvironmentInfoInternal.CommandLine a) { value = a; }
    }

    [SpecialName]
    internal sealed class DesktopDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal EnvironmentInfoInternal.Desktop
        value;

      [DebuggerNonUserCode]
      public DesktopDebugView(EnvironmentInfoInternal.Desktop a) { value = a; }
    }

    [SpecialName]
    internal sealed class ServerDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal EnvironmentInfoInternal.Server
        value;

      [DebuggerNonUserCode]
      public ServerDebugView(EnvironmentInfoInternal.
        Server a)
      { value = a; }
    }

    /// <summary>
    /// The CommandLine case holds one tuple set at construction and exposed through Item.
    /// </summary>
    [Serializable, SpecialName,
    DebuggerTypeProxy(typeof(EnvironmentInfoInternal.CommandLineDebugView)),
    DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal sealed class CommandLine : EnvironmentInfoInternal
    {
      /// <summary>
      /// Readonly, so a case value cannot be changed once built, which keeps its hash stable.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Tuple<CommandLineAccountHashes, Version> item;

      [DebuggerNonUserCode]
      internal CommandLine(Tuple<CommandLineAccountHashes, Version> a)
      {
        item = a;
      }

      [DebuggerNonUserCode, CompilationMapping(
        SourceConstructFlags.Field, 1, 0)]
      internal Tuple<CommandLineAccountHashes, Version>
        Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }

    [Serializable, SpecialName,
    DebuggerTypeProxy(typeof(EnvironmentInfoInternal.DesktopDebugView)),
    DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal sealed class Desktop : EnvironmentInfoInternal
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Tuple<DesktopAccountHashes, Version> item;

      [DebuggerNonUserCode]
      internal Desktop(Tuple<DesktopAccountHashes, Version> a)
      {
        item = a;
      }

      [DebuggerNonUserCode, CompilationMapping(
        SourceConstructFlags.Field, 0, 0)]
      internal Tuple<DesktopAccountHashes, Version>
        Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }

    /// <summary>
    /// The Server case differs from the other two in that its second item is a Result of memory in
    /// gigabytes rather than a Version.
    /// </summary>
    [Serializable, SpecialName,
    DebuggerTypeProxy(typeof(EnvironmentInfoInternal.ServerDebugView)),
    DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal sealed class Server : EnvironmentInfoInternal
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>> item;

      [DebuggerNonUserCode]
      internal Server(Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>> a)
      {
        item = a;
      }

      [DebuggerNonUserCode, CompilationMapping(
        SourceConstructFlags.Field, 2, 0)]
      internal
      Tuple<ServerAccountHashes, FSharpResult<Decimal, Exception>>
        Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }
  }
}
