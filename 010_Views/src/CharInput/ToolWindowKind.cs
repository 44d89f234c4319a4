using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util.Json;
using System.Windows.Threading;
using Morph.CSContracts.ObjectModel;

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
