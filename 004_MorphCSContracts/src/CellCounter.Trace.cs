using System.Diagnostics;

static partial class CellCounter
{
    /// <summary>
    /// CountCells writes a trace line for the watched values only while the trace switch is on.
    /// </summary>
    static readonly bool traceEnabled = new BooleanSwitch("CellCounter", "Trace the cell counting").Enabled;
}
