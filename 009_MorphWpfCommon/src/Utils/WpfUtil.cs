namespace Morph.Wpf.Common.Utils
{
    /// <summary>
    /// The WPF utility under the name the WPF common files use; its members are those of
    /// <see cref="Morph.CSContracts.Util.WpfUtil"/>.
    /// </summary>
    public class WpfUtil : Morph.CSContracts.Util.WpfUtil
    {
        /// <summary>
        /// The value of the entry assembly's metadata entry of that name (AssemblyMetadataAttribute), or null
        /// where the assembly carries none.
        /// </summary>
        public static string GetMetadataValue(string key)
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly == null)
                return null;
            foreach (System.Reflection.AssemblyMetadataAttribute attribute in assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
            {
                if (attribute.Key == key)
                    return attribute.Value;
            }
            return null;
        }

        // The console of a GUI process (the desktop's headless project run, Program.RunAsync3): it attaches to the
        // console of the process that started it, finds the window in the foreground (a cmd prompt that waits)
        // and sends it a key. These are the Windows calls; elsewhere a GUI process has no console to attach to
        // and no foreground window, so the calls answer as Windows does without one.
        private const int AttachParentProcess = -1;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        private static extern bool NativeAttachConsole(int processId);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
        private static extern bool NativeFreeConsole();

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern System.IntPtr NativeGetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
        private static extern uint NativeGetWindowThreadProcessId(System.IntPtr window, out int processId);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool NativePostMessage(System.IntPtr window, uint message, int wParam, int lParam);

        /// <summary>Attaches the process to the console of its parent process; false where there is none.</summary>
        public static bool AttachConsole()
        {
            return System.OperatingSystem.IsWindows() && NativeAttachConsole(AttachParentProcess);
        }

        /// <summary>Detaches the process from its console; false where it had none.</summary>
        public static bool FreeConsole()
        {
            return System.OperatingSystem.IsWindows() && NativeFreeConsole();
        }

        /// <summary>The window in the foreground, or IntPtr.Zero where there is none.</summary>
        public static System.IntPtr GetForegroundWindow()
        {
            return System.OperatingSystem.IsWindows() ? NativeGetForegroundWindow() : System.IntPtr.Zero;
        }

        /// <summary>The id of the thread that created the window (0 where there is none) and the id of its process.</summary>
        public static uint GetWindowThreadProcessId(System.IntPtr window, out int processId)
        {
            processId = 0;
            return System.OperatingSystem.IsWindows() ? NativeGetWindowThreadProcessId(window, out processId) : 0u;
        }

        /// <summary>Posts a message to the window's queue; false where it could not be posted.</summary>
        public static bool PostMessage(System.IntPtr window, uint message, int wParam, int lParam)
        {
            return System.OperatingSystem.IsWindows() && NativePostMessage(window, message, wParam, lParam);
        }
    }
}
