/*
 * A page that lets the user pick an action type and adds a new instance of it to the selected
 * workspace. LoadActions fills the picker with display names. Confirming calls TryAddAction, which
 * reports an error when nothing is picked and otherwise delegates to AddActionToWorkArea. That
 * method creates the action by reflection. For file- and folder-list actions it first asks for a
 * path, which also supplies the table name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Morph.CSContracts.Actions;

namespace Views
{
    internal sealed partial class NewActionPage : ActionPageBase
    {
        public NewActionPage()
        {
            InitializeComponent();
        }

        public override void LoadActions()
        {
            ActionPicker.tet(ActionDisplayNames.kqc());
        }

        public override string GetPageTitle()
        {
            return LocalizedText.htr(-1438955125);
        }

        private void OnActionConfirmed(object sender, EventArgs e)
        {
            // The base-class event is raised only when an action was really added; an empty pick
            // or a cancelled dialog returns false.
            if (TryAddAction())
                __n3216cdad382f44f1fa61632e(EventArgs.Empty);
        }

        public bool TryAddAction()
        {
            if (ActionPicker.tfb() != null)
                return AddActionToWorkArea(ActionPicker.tfb());
            ErrorReporter.een(LocalizedText.htr(-1438955119), this);
            return false;
        }

        private static bool AddActionToWorkArea(ActionDescriptor descriptor)
        {
            // The descriptor's type needs a public parameterless constructor and must derive from
            // ActionBase, or the creation or the cast throws.
            ActionBase actionBase = (ActionBase)Activator.CreateInstance(descriptor.ibk());
            actionBase.AutoStatus = ActionDisplayNames.kqp(descriptor);
            string name = null;
            FileListAction listAction = actionBase as FileListAction;
            if (listAction != null)
            {
                string filePath = FileDialogs.qtr(LocalizedText.htr(-1438955011), string.Empty, Morph.Global.MainWindow);
                // A cancelled dialog abandons the whole add, and nothing reaches the workspace.
                if (string.IsNullOrEmpty(filePath))
                    return false;
                listAction.FolderPath.Value = filePath;
                // The last path segment becomes the name: for example, a path ending in
                // "\data\sales.csv" yields "sales.csv".
                name = Path.GetFileName(filePath);
            }
            else
            {
                FolderListAction folderListAction = actionBase as FolderListAction;
                if (folderListAction != null)
                {
                    string filePath = FileDialogs.qtr(LocalizedText.htr(-1438955011), string.Empty, Morph.Global.MainWindow);
                    if (string.IsNullOrEmpty(filePath))
                        return false;
                    folderListAction.FolderPath.Value = filePath;
                    name = Path.GetFileName(filePath);
                }
            }
            // The name stays pending for every action that got no name from a path, meaning all
            // types except the two list actions.
            bool namePending = string.IsNullOrEmpty(name);
            // Calendar actions are added in the non-edited state; every other type is added as
            // edited.
            actionBase.IsEdited = !(actionBase is CalendarAction);
            Morph.Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase> { actionBase }, (Point?)null, name, namePending, actionBase.IsEdited, null);
            return true;
        }
    }
}
