using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Morph.CSContracts.Util;

/// <summary>
/// Reads the physical memory of the computer the program runs on (the server's memory usage service, the engine's
/// system information step): on Windows through GlobalMemoryStatusEx, elsewhere from /proc/meminfo (MemTotal and
/// MemAvailable, in kB).
/// </summary>
public sealed class PlatformMemoryInfoRetriever : IMemoryInfoRetriever
{
    [StructLayout(LayoutKind.Sequential)]
    private struct MEMORYSTATUSEX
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
    private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

    public bool TryGetMemoryInfo(out MemoryInfo memoryInfo)
    {
        memoryInfo = default;
        if (OperatingSystem.IsWindows())
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
            if (!GlobalMemoryStatusEx(ref status))
            {
                return false;
            }
            memoryInfo = new MemoryInfo { TotalPhys = status.ullTotalPhys, AvailPhys = status.ullAvailPhys };
            return true;
        }

        ulong? total = null, available = null;
        try
        {
            foreach (var line in File.ReadLines("/proc/meminfo"))
            {
                var parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && ulong.TryParse(parts[1], out var kilobytes))
                {
                    if (parts[0] == "MemTotal") total = kilobytes * 1024;
                    else if (parts[0] == "MemAvailable") available = kilobytes * 1024;
                }
            }
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }

        if (total is null || available is null || total == 0)
        {
            return false;
        }
        memoryInfo = new MemoryInfo { TotalPhys = total.Value, AvailPhys = available.Value };
        return true;
    }
}
