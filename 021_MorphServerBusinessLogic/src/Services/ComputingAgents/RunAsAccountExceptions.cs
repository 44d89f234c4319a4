using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    /// <summary>The Windows identity of a run-as account can't be resolved (the worker could not start as it).</summary>
    public sealed class RunAsAccountWrongWindowsIdentity : Exception
    {
        public RunAsAccountWrongWindowsIdentity(string message) : base(message)
        {
        }
    }

    /// <summary>The worker could not log on as the run-as account: a wrong password or missing logon rights.</summary>
    public sealed class RunAsAccountWrongPasswordOrMisconfigured : Exception
    {
        public RunAsAccountWrongPasswordOrMisconfigured(string message) : base(message)
        {
        }
    }
}
