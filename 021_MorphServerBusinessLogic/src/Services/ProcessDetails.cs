using System;
using System.Diagnostics;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Wraps a Process to expose its handle and main-module file path, and disposes the process
    /// along with the wrapper. A null process is accepted, and Dispose tolerates it.
    /// </summary>
    public class ProcessDetails : IDisposable
    {
        private readonly Process _process;

        public virtual IntPtr ProcessHandle
        {
            get
            {
                return _process.Handle;
            }
        }

        public virtual string FilePath
        {
            get
            {
                // Reading MainModule can throw when the process is not accessible to the current
                // user.
                return _process.MainModule.FileName;
            }
        }

        public ProcessDetails(Process process)
        {
            if (process != null)
            {
                _process = process;
            }
        }

        public void Dispose()
        {
            _process?.Dispose();
        }
    }
}
