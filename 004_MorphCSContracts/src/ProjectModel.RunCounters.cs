using System.IO;
using System.Linq;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts
{
    /// <summary>
    /// What the desktop's run controller counts while the project runs, for its status bar and errors dialog: the
    /// errors and warnings of the run, the errors that stopped it, and the actions still to calculate.
    /// </summary>
    public partial class Project
    {
        public Error[] RunErrors { get; set; }

        public int ErrorCount { get; set; }

        public int WarningCount { get; set; }

        public int UncalculatedActionCount { get; set; }

        /// <summary>A new run starts with no errors and no warnings.</summary>
        public void ClearRuntimeEventCounters()
        {
            RunErrors = null;
            ErrorCount = 0;
            WarningCount = 0;
        }

        /// <summary>The actions of the module's tables not yet calculated: the run lowers the count as each completes.</summary>
        public void UpdateUncalculatedActionCounter(Module module)
        {
            UncalculatedActionCount = module?.Tables.Sum(t => t.Actions.Count(a => a.State != ActionState.Calculated)) ?? 0;
        }

        /// <summary>The trace log of a run, beside the project file; none for a project never saved.</summary>
        public string GetTraceLogFilePath()
            => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.ChangeExtension(FilePath, ".log");
    }
}
