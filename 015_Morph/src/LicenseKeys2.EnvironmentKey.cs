// The environment key (the licence signature: the identity text of the account, domain and machine hashes) that stood
// in Morph.Engine.cs, moved here unchanged (Signature.Generate reads it; the signature parsing and checking beside it
// in Morph.Engine.cs stays out of the build with the rest of that file).
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class LicenseKeys2
{
    internal static string BuildIdentityKey(global::AccountId account, global::Microsoft.FSharp.Core.FSharpOption<string> campaignName)
    {
        // An absent campaign adds nothing, so the closing marker follows the domain's separator
        // directly. A present campaign brings its own trailing separator, giving prefix, sep,
        // account, sep, domain, sep, campaign, sep, suffix.
        string campaign = campaignName == null ? string.Empty : campaignName.Value + global::StringLookup.LookupString(-1667723669);

        return global::StringLookup.LookupString(-1667717018) + global::StringLookup.LookupString(-1667723669) + account.HashedAccount + global::StringLookup.LookupString(-1667723669) + account.HashedDomain + global::StringLookup.LookupString(-1667723669) + campaign + global::StringLookup.LookupString(-1667716729);
    }

    internal static string BuildIdentityKey(global::MachineIdentity machine)
    {
        // Machine and command-line identities use the same markers and field layout, so equal
        // hashes give identical keys whichever type produced them.
        return global::StringLookup.LookupString(-1667716700) + global::StringLookup.LookupString(-1667723669) + machine.HashedMachine + global::StringLookup.LookupString(-1667723669) + machine.HashedGuid + global::StringLookup.LookupString(-1667723669) + global::StringLookup.LookupString(-1667716667);
    }

    internal static string BuildIdentityKey(global::CommandLineIdentity identity)
    {
        return global::StringLookup.LookupString(-1667716700) + global::StringLookup.LookupString(-1667723669) + identity.HashedMachine + global::StringLookup.LookupString(-1667723669) + identity.HashedGuid + global::StringLookup.LookupString(-1667723669) + global::StringLookup.LookupString(-1667716667);
    }

    internal static string BuildEnvironmentKey(global::Morph.FSContracts.LicensingTypes.EnvironmentInfo environment)
    {
        // Command-line environments are keyed by machine name and worker GUID, and server
        // environments through CommandLineIdentity. Every other case is cast as Desktop, so a new
        // EnvironmentInfo case would fail at that cast instead of falling through.
        if (environment is global::Morph.FSContracts.LicensingTypes.EnvironmentInfo.CommandLine) { global::Morph.FSContracts.LicensingTypes.CommandLineEnvironmentInfo user_cl_environment = ((global::Morph.FSContracts.LicensingTypes.EnvironmentInfo.CommandLine)environment).Item; return BuildIdentityKey(global::MachineIdentity.Create(user_cl_environment.MachineName, user_cl_environment.WorkerGUID)); }
        else if (environment is global::Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server) { global::Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo user_c_environment = ((global::Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server)environment).Item; return BuildIdentityKey(global::CommandLineIdentity.FromServerEnvironment(user_c_environment)); }
        else { global::Morph.FSContracts.LicensingTypes.DesktopEnvironmentInfo user_d_environment = ((global::Morph.FSContracts.LicensingTypes.EnvironmentInfo.Desktop)environment).Item; return BuildIdentityKey(global::AccountId.Create(user_d_environment.AccountName, user_d_environment.DomainName), user_d_environment.Campaign); }
    }
}
