using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The physical memory of this computer: on Windows from GlobalMemoryStatusEx (whose fields MemoryInfo names), elsewhere
    /// from /proc/meminfo (MemTotal and MemAvailable, given in kB).
    /// </summary>
    public class MemoryInfoRetriever : IMemoryInfoRetriever
    {
        public bool TryGetMemoryInfo(out MemoryInfo memoryInfo)
        {
            memoryInfo = default;
            if (OperatingSystem.IsWindows())
            {
                var status = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf<MemoryStatusEx>() };
                if (!GlobalMemoryStatusEx(ref status))
                    return false;
                memoryInfo = new MemoryInfo { TotalPhys = status.ullTotalPhys, AvailPhys = status.ullAvailPhys };
                return true;
            }
            if (!File.Exists("/proc/meminfo"))
                return false;
            ulong total = 0, available = 0;
            foreach (var line in File.ReadLines("/proc/meminfo"))
            {
                var parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "MemTotal")
                    total = ulong.Parse(parts[1]) * 1024;
                else if (parts[0] == "MemAvailable")
                    available = ulong.Parse(parts[1]) * 1024;
            }
            memoryInfo = new MemoryInfo { TotalPhys = total, AvailPhys = available };
            return total > 0;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);
    }
}
