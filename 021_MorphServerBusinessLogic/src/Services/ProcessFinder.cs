/*
 * Finds operating-system processes by name, or returns the current process, and wraps each one in
 * a ProcessDetails that the caller owns and should dispose. When no process has the name, the
 * result is an empty array. The name is passed to GetProcessesByName, which matches it without a
 * file extension.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class ProcessFinder : IProcessFinder
    {
        public ProcessDetails[] GetByProcessName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            return Process
                .GetProcessesByName(name)
                .Select(MAP)
                .ToArray();
        }

        private ProcessDetails MAP(Process process)
        {
            return new ProcessDetails(process);
        }

        public ProcessDetails CurrentProcess()
        {
            return new ProcessDetails(Process.GetCurrentProcess());
        }
    }
}
