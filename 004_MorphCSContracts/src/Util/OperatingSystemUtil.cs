using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Operating system services the desktop uses: keeping the machine awake while a run goes on (the run controller
    /// calls PreventSleep before and AllowSleep after it; Windows only, elsewhere nothing to do) and the process ids
    /// of the other running instances of this program (the auto-save leaves their shadow copies alone).
    /// </summary>
    public static class OperatingSystemUtil
    {
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void PreventSleep()
        {
            if (OperatingSystem.IsWindows())
                SetThreadExecutionState(EsContinuous | EsSystemRequired);
        }

        public static void AllowSleep()
        {
            if (OperatingSystem.IsWindows())
                SetThreadExecutionState(EsContinuous);
        }

        /// <summary>
        /// The ids of the running processes of the same program (same process name) other than this one.
        /// </summary>
        public static IEnumerable<int> GetOtherMorphProcessIDs()
        {
            using Process current = Process.GetCurrentProcess();
            int currentId = current.Id;
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            try
            {
                return processes.Select(p => p.Id).Where(id => id != currentId).ToList();
            }
            finally
            {
                foreach (Process process in processes)
                    process.Dispose();
            }
        }
    }
}
