using System;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// The run-as account of a space and whether its projects may run programs or be unsigned.
    /// Callers clone it, change the clone and set it back on the space.
    /// </summary>
    [Serializable]
    public sealed class ServerSpaceSecurity
    {
        private RunAsAccountRef runAsAccountRef = RunAsAccountRef.Default;
        private bool allowUnsignedProjects;

        public RunAsAccountRef RunAsAccountRef => runAsAccountRef;

        public bool AllowUnsignedProjects => allowUnsignedProjects;

        public bool DisableProgramsExecution { get; set; }

        public void SetRunAsAccountRef(RunAsAccountRef value)
        {
            runAsAccountRef = value ?? throw new ArgumentNullException(nameof(value));
        }

        public void SetUnsignedProjectsAllowance(bool allow)
        {
            allowUnsignedProjects = allow;
        }

        public ServerSpaceSecurity Clone()
        {
            return new ServerSpaceSecurity
            {
                runAsAccountRef = runAsAccountRef,
                allowUnsignedProjects = allowUnsignedProjects,
                DisableProgramsExecution = DisableProgramsExecution
            };
        }
    }
}
