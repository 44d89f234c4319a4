using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.LicensingTypes
{
    /// <summary>
    /// Who runs a desktop program: the account and domain the license is bound to, the program
    /// version, where tokens are cached, the campaign it was installed from, and the machine.
    /// Ordering and hashing follow DesktopEnvironmentInfoComparer.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DesktopEnvironmentInfo : IEquatable<DesktopEnvironmentInfo>, IStructuralEquatable, IComparable<DesktopEnvironmentInfo>, IComparable, IStructuralComparable
    {
        internal readonly string vg;
        internal readonly string vh;
        internal readonly Version vi;
        internal readonly string vj;
        internal readonly FSharpOption<string> vk;
        internal readonly string vl;

        public DesktopEnvironmentInfo(string accountName, string domainName, Version appVersion, string tokenCachePath, FSharpOption<string> campaign, string machineName)
        {
            vg = accountName;
            vh = domainName;
            vi = appVersion;
            vj = tokenCachePath;
            vk = campaign;
            vl = machineName;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string AccountName => vg;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string DomainName => vh;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Version AppVersion => vi;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string TokenCachePath => vj;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<string> Campaign => vk;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string MachineName => vl;

        public bool Equals(DesktopEnvironmentInfo obj)
            => obj is not null && string.Equals(vg, obj.vg) && string.Equals(vh, obj.vh) && Equals(vi, obj.vi)
               && string.Equals(vj, obj.vj) && Equals(vk, obj.vk) && string.Equals(vl, obj.vl);

        public override bool Equals(object obj) => Equals(obj as DesktopEnvironmentInfo);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as DesktopEnvironmentInfo);

        public override int GetHashCode() => DesktopEnvironmentInfoComparer.GetHash(LanguagePrimitives.GenericEqualityComparer, this, null);

        public int GetHashCode(IEqualityComparer comp) => DesktopEnvironmentInfoComparer.GetHash(comp, this, null);

        public int CompareTo(DesktopEnvironmentInfo obj) => obj is null ? 1 : DesktopEnvironmentInfoComparer.Compare(this, obj, null);

        public int CompareTo(object obj) => CompareTo((DesktopEnvironmentInfo)obj);

        public int CompareTo(object obj, IComparer comp) => obj is null ? 1 : DesktopEnvironmentInfoComparer.CompareWith(comp, this, (DesktopEnvironmentInfo)obj, null);
    }

    /// <summary>
    /// The server a server license is bound to: its domain, machine, installation GUID and the
    /// memory it has (or why that could not be read).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ServerEnvironmentInfo : IEquatable<ServerEnvironmentInfo>, IStructuralEquatable
    {
        public ServerEnvironmentInfo(string domainName, string machineName, string serverGUID, FSharpResult<decimal, Exception> physicalMemoryInGb)
        {
            DomainName = domainName;
            MachineName = machineName;
            ServerGUID = serverGUID;
            PhysicalMemoryInGb = physicalMemoryInGb;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string DomainName { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string MachineName { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string ServerGUID { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpResult<decimal, Exception> PhysicalMemoryInGb { get; }

        public bool Equals(ServerEnvironmentInfo obj)
            => obj is not null && string.Equals(DomainName, obj.DomainName) && string.Equals(MachineName, obj.MachineName)
               && string.Equals(ServerGUID, obj.ServerGUID) && PhysicalMemoryInGb.Equals(obj.PhysicalMemoryInGb);

        public override bool Equals(object obj) => Equals(obj as ServerEnvironmentInfo);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ServerEnvironmentInfo);

        public override int GetHashCode() => HashCode.Combine(DomainName, MachineName, ServerGUID);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>The machine and worker a command-line run is bound to, and the program version.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CommandLineEnvironmentInfo : IEquatable<CommandLineEnvironmentInfo>, IStructuralEquatable
    {
        public CommandLineEnvironmentInfo(string machineName, string workerGUID, Version appVersion)
        {
            MachineName = machineName;
            WorkerGUID = workerGUID;
            AppVersion = appVersion;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string MachineName { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string WorkerGUID { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Version AppVersion { get; }

        public bool Equals(CommandLineEnvironmentInfo obj)
            => obj is not null && string.Equals(MachineName, obj.MachineName) && string.Equals(WorkerGUID, obj.WorkerGUID) && Equals(AppVersion, obj.AppVersion);

        public override bool Equals(object obj) => Equals(obj as CommandLineEnvironmentInfo);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as CommandLineEnvironmentInfo);

        public override int GetHashCode() => HashCode.Combine(MachineName, WorkerGUID, AppVersion);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>Where a program runs: a desktop, a server or a command-line worker.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class EnvironmentInfo : IEquatable<EnvironmentInfo>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Desktop = 0;
            public const int Server = 1;
            public const int CommandLine = 2;
        }

        internal EnvironmentInfo()
        {
        }

        public abstract int Tag { get; }

        internal abstract object ItemObject { get; }

        public bool IsDesktop => Tag == Tags.Desktop;
        public bool IsServer => Tag == Tags.Server;
        public bool IsCommandLine => Tag == Tags.CommandLine;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static EnvironmentInfo NewDesktop(DesktopEnvironmentInfo item) => new Desktop(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static EnvironmentInfo NewServer(ServerEnvironmentInfo item) => new Server(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static EnvironmentInfo NewCommandLine(CommandLineEnvironmentInfo item) => new CommandLine(item);

        public bool Equals(EnvironmentInfo obj) => obj is not null && obj.Tag == Tag && Equals(ItemObject, obj.ItemObject);

        public override bool Equals(object obj) => Equals(obj as EnvironmentInfo);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as EnvironmentInfo);

        public override int GetHashCode() => -1640531527 + ((ItemObject?.GetHashCode() ?? 0) + ((Tag << 6) + (Tag >> 2)));

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class Desktop : EnvironmentInfo
        {
            internal readonly DesktopEnvironmentInfo item;
            internal Desktop(DesktopEnvironmentInfo item) { this.item = item; }
            public override int Tag => Tags.Desktop;
            internal override object ItemObject => item;
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public DesktopEnvironmentInfo Item => item;
        }

        [Serializable]
        public sealed class Server : EnvironmentInfo
        {
            internal readonly ServerEnvironmentInfo item;
            internal Server(ServerEnvironmentInfo item) { this.item = item; }
            public override int Tag => Tags.Server;
            internal override object ItemObject => item;
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public ServerEnvironmentInfo Item => item;
        }

        [Serializable]
        public sealed class CommandLine : EnvironmentInfo
        {
            internal readonly CommandLineEnvironmentInfo item;
            internal CommandLine(CommandLineEnvironmentInfo item) { this.item = item; }
            public override int Tag => Tags.CommandLine;
            internal override object ItemObject => item;
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public CommandLineEnvironmentInfo Item => item;
        }
    }
}
