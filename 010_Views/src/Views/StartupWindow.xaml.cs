/*
 * Lets the user pick one of the registry's list and sequence action types and adds a new instance
 * of it to the selected workspace. A click goes through TryAddAction, which reports an error when
 * nothing is selected. Only a successful add raises OnContentChanged. For file and folder list
 * actions a folder must be chosen first, and cancelling that choice adds nothing.
 */
using System.IO;
using Morph;
using Morph.CSContracts.Actions;

namespace Views
{
	sealed partial class ActionCreator : NotifyingUserControl
	{
		#region constructors

		public ActionCreator()
		{
			InitializeComponent();
		}

		#endregion constructors

        #region methods

        public override void OnLoaded()
        {
            actionList.SetActionTypes(ActionRegistry.GetListAndSequenceActions());
        }

        public override string GetDescription()
        {
            return ResourceStrings.ResolveString(548665971);
        }

        private void ActionClick(object b, EventArgs d)
        {
            if (TryAddAction())
            {
                OnContentChanged(EventArgs.Empty);
            }
        }

        public bool TryAddAction()
        {
            if (actionList.GetSelectedActionType() != null)
            {
                return AddActionToWorkArea(actionList.GetSelectedActionType());
            }
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548665961), this);
            return false;
        }

        private static bool AddActionToWorkArea(ActionInfo a_Action)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the registered
            // type, and the cast requires that type to derive from ActionBase.
            ActionBase w_ActionBase = (ActionBase)Activator.CreateInstance(a_Action.GetItemType());
            w_ActionBase.AutoStatus = ActionRegistry.IsInSpecialGroup(a_Action);
            string w_Name = null;

            if (w_ActionBase is FileListAction w_FileListAction)
            {
                string w_FilePath = FileDialogService.ShowFolderBrowser(ResourceStrings.ResolveString(548665861), string.Empty, Global.MainWindow);
                if (string.IsNullOrEmpty(w_FilePath))
                {
                    return false;
                }
                w_FileListAction.FolderPath.Value = w_FilePath;
                // The table name is the last path segment, so C:\Data\Reports gives Reports. A
                // drive root such as C:\ gives an empty name, which then counts as no name below.
                w_Name = Path.GetFileName(w_FilePath);
            }
            else if (w_ActionBase is FolderListAction w_FolderListAction)
            {
                string w_FolderPath = FileDialogService.ShowFolderBrowser(ResourceStrings.ResolveString(548665861), string.Empty, Global.MainWindow);
                if (string.IsNullOrEmpty(w_FolderPath))
                {
                    return false;
                }
                w_FolderListAction.FolderPath.Value = w_FolderPath;
                w_Name = Path.GetFileName(w_FolderPath);
            }

            bool w_NameIsNull = string.IsNullOrEmpty(w_Name);
            // Every new action except a CalendarAction starts marked as edited, and that same flag
            // is handed to the workspace call.
            w_ActionBase.IsEdited = w_ActionBase is not CalendarAction;
            Global.WorkArea.AddTableToSelectedWorkspace([w_ActionBase], null, w_Name, w_NameIsNull, w_ActionBase.IsEdited, null);
            return true;
        }

        #endregion methods
    }
}
