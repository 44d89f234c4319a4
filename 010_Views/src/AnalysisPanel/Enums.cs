/*
 * Declares four small enumerations with no behaviour of their own: panel kinds, a left or right
 * side, an up or down direction, and three PipeTheatreKind modes; DockSide and Direction are
 * internal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.Controls;
using Morph.Workflow.WorkArea;

namespace AnalysisPanel
{
    public enum PanelKind
    {
        ErrorsDialog,
        Sidebar,
        Launcher,
    }

    internal enum DockSide
    {
        Left,
        Right,
    }

    internal enum Direction
    {
        Up,
        Down,
    }

    public enum PipeTheatreKind
    {
        Normal,
        ParametersOnly,
        ParametersExceptCurrent,
    }
}
