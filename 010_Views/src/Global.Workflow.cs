using Morph.Workflow;
using Morph.Workflow.WorkArea;
using Morph.CSContracts;

namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// The desktop's main window; it holds the three app controls (workflow, explorer, file manager).
        /// </summary>
        public static MainWindow MainWindow { get; private set; }

        public static WorkflowAppControl WorkflowAppControl => MainWindow?.WorkflowAppControl;

        public static Views.MainTabsControl ExplorerAppControl => MainWindow?.ExplorerAppControl;

        public static Views.MainScreenHost FileManagerAppControl => MainWindow?.FileManagerAppControl;

        /// <summary>
        /// The work area of the workflow editor, its open project and that project's selected module.
        /// </summary>
        public static WorkAreaControl WorkArea => WorkflowAppControl?.WorkArea;

        public static Project Project => WorkflowAppControl?.Project;

        public static Module Module => WorkflowAppControl?.Module;

        public static Views.SidebarHost SideBar => WorkflowAppControl?.SideBar;

        /// <summary>
        /// The check for new versions that the main window runs when it is loaded (the daily automatic check) and from its
        /// update command (the manual check).
        /// </summary>
        public static UpdateChecker2 UpdateChecker { get; } = new UpdateChecker2();
    }
}
