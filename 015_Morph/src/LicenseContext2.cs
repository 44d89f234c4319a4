// What a licence key's rules are matched against, by the kind of environment the program runs in
// (LicenseMapper, LicenseResolver): a desktop account, a command-line worker's machine, or a server
// with its physical memory.
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;

[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
internal abstract class LicenseContext2
{
    internal LicenseContext2()
    {
    }

    internal static LicenseContext2 FromEnvironment(EnvironmentInfo environment)
    {
        switch (environment)
        {
            case EnvironmentInfo.CommandLine commandLine:
                return new CommandLineTarget(Tuple.Create(MachineIdentity.Create(commandLine.Item.MachineName, commandLine.Item.WorkerGUID), commandLine.Item.AppVersion));
            case EnvironmentInfo.Server server:
                return new AmountRule(LicenseMapper.ServerInfoWithMemory(server.Item));
            default:
                var desktop = ((EnvironmentInfo.Desktop)environment).Item;
                return new ActivationContext(Tuple.Create(AccountId.Create(desktop.AccountName, desktop.DomainName), desktop.AppVersion));
        }
    }

    /// <summary>A command-line worker: its machine and the application version.</summary>
    [Serializable]
    internal sealed class CommandLineTarget : LicenseContext2
    {
        internal readonly Tuple<MachineIdentity, Version> ebj;

        internal CommandLineTarget(Tuple<MachineIdentity, Version> machineAndVersion)
        {
            ebj = machineAndVersion;
        }

        internal Tuple<MachineIdentity, Version> MachineVersion => ebj;
    }

    /// <summary>A server: its identity and its physical memory in GB (or why it could not be read).</summary>
    [Serializable]
    internal sealed class AmountRule : LicenseContext2
    {
        internal readonly Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> ebf;

        internal AmountRule(Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> serverAndMemory)
        {
            ebf = serverAndMemory;
        }

        internal Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> ServerSpecs => ebf;
    }

    /// <summary>A desktop: the account and the application version.</summary>
    [Serializable]
    internal sealed class ActivationContext : LicenseContext2
    {
        internal readonly Tuple<AccountId, Version> ebl;

        internal ActivationContext(Tuple<AccountId, Version> accountAndVersion)
        {
            ebl = accountAndVersion;
        }

        internal Tuple<AccountId, Version> AccountVersion => ebl;
    }
}
