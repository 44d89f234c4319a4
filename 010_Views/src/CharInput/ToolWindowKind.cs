using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using System.Windows.Threading;

namespace CharInput
{
    /// <summary>
    /// The kind of window.
    /// </summary>
    public enum ToolWindowKind
    {
        /// <summary>
        /// The errors dialog.
        /// </summary>
        ErrorsDialog,

        /// <summary>
        /// The sidebar.
        /// </summary>
        Sidebar,

        /// <summary>
        /// The launcher.
        /// </summary>
        Launcher
    }
}
