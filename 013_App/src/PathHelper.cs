using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The path checks and the file opening the launcher window calls (App.Controls.MainWindow): a dropped file is a
/// Python job when it is a .py script, and a Python job opens its script in the program the system gives it.
/// </summary>
internal static class PathHelper
{
    public static bool IsPythonFile(string fileName)
    {
        return string.Equals(Path.GetExtension(fileName), ".py", StringComparison.OrdinalIgnoreCase);
    }

    public static void OpenFile(string fileName)
    {
        Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
    }
}
