namespace Morph.DataDrivers.Python
{
    /// <summary>
    /// How a Python script is started: the folder it runs in (Cwd, which must exist), the interpreter, the arguments
    /// after the script's path, whether its standard output is status messages rather than its result, and whether a
    /// failing script's errors are its result (CaptureErrors) rather than the failure of the run.
    /// </summary>
    public class CallPythonOptions
    {
        public string Cwd { get; set; } = string.Empty;

        public string Interpreter { get; set; } = string.Empty;

        public string Arguments { get; set; } = string.Empty;

        public bool StdoutIsStatus { get; set; }

        public bool CaptureErrors { get; set; }
    }
}
