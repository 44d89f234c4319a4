/*
 * Builds the main menu page: four action submenus filled when the page is created, a
 * recent-connections menu rebuilt each time it opens, and buttons that start a new workspace or a
 * run. Each action menu item carries its ActionItem in Tag, and AddAction creates that action,
 * asks the user for a file or folder where the type needs one, and places it in the workspace. A
 * recent entry is opened only after FindConnector confirms the key still names a database
 * connector, and a failed key is removed from the recent list. Loading the page subscribes to the
 * main window's clipboard monitor, which keeps the action buttons in step with whether a paste is
 * possible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for MainMenuPage.xaml
    /// </summary>
    internal sealed partial class MainMenuPage : UserControl
    {
        #region Constructor

        public MainMenuPage()
        {
            InitializeComponent();

            // initialize sub menus
            PopulateMenu(InputFileMenu.GetMenu().Items, ActionImages.GetFileActions(), false);
            // Only the output-file menu passes true, so its actions open the input-file definition
            // dialog instead of a file browser.
            PopulateMenu(OutputFileMenu.GetMenu().Items, ActionImages.GetFileActions(), true);
            PopulateMenu(ConnectorMenu.GetMenu().Items, ActionImages.GetConnectorActions(), false);
            PopulateMenu(TransformMenu.GetMenu().Items, ActionImages.GetTransformActions(), false);

            Loaded += OnLoaded;
        }

        #endregion


        #region Internal Methods

        public void DetachClipboardWatcher()
        {
            // Removes the handler that OnLoaded attaches.
            AppServices.GetMainWindow().GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            AppServices.GetMainWindow().GetClipboardMonitor().ClipboardChanged += OnClipboardChanged;
            UpdateActionButtons();
        }

        #endregion


        #region Event Handlers

        private void OnRecentFilesMenuOpening(object sender, CancelEventArgs e)
        {
            PopulateRecentFiles(RecentFilesMenu.GetMenu().Items);
        }

        private void OnNewClick(object sender, RoutedEventArgs e)
        {
            ResetWorkspace();
        }

        private void OnRunClick(object sender, RoutedEventArgs e)
        {
            RunWorkflow();
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            UpdateActionButtons();
        }

        private void UpdateActionButtons()
        {
            // ActionButtonField is enabled exactly when the workspace reports that it can paste.
            WpfUtil.EnableControls(AppServices.GetWorkspace().CanPaste(), new UIElement[] { ActionButtonField });
        }
        #endregion //Event Handlers

        #region Private Methods
        /// <summary>
        /// Returns the connector only if the key resolves to a DbDataConnectorBase. A missing key
        /// and a non-database connector each get their own message, and in both cases the key is
        /// dropped from the recent connectors before null is returned.
        /// </summary>
        public static DataConnectorBase FindConnector(string key)
        {
            DataConnectorBase connector = AppServices.GetConnectorManager().GetDataConnectorCollection().FindByKey(key);

            // validate the connection
            string error = string.Empty;
            if (connector == null)
            {
                error = ResourceStrings.Lookup(1419714145) + key + ResourceStrings.Lookup(1419714167);
            }
            else if (!(connector is DbDataConnectorBase))
            {
                error = ResourceStrings.Lookup(1419714145) + key + ResourceStrings.Lookup(1419714098);
            }

            if (!string.IsNullOrEmpty(error))
            {
                MessageService.ShowError(error);
                AppServices.GetRecentConnectors().RemoveRecent(key);
                return null;
            }

            return connector;
        }

        public static void PopulateRecentFiles(ItemCollection items)
        {
            // Rebuilt on each opening, so the menu reflects the current recent list.
            items.Clear();

            // add the recent databases
            if (CollectionChecks.HasItems<string>(AppServices.GetRecentConnectors().GetRecent()))
            {
                // Shows at most five recent names. Each name is both the tooltip and the Tag that
                // OpenRecent reads back.
                foreach (string name in AppServices.GetRecentConnectors().GetRecent().Take(5))
                {
                    items.Add(ControlFactory.CreateMenuItem(name.RemoveMnemonic(), AppServices.GetImage(ResourceStrings.Lookup(1419714283)), name, name, (sender, args) => OpenRecent((IconMenuItem)sender)));
                }

                items.Add(new Separator());
                items.Add(ControlFactory.CreateMenuItem(ResourceStrings.Lookup(1419714190), AppServices.GetImage(ResourceStrings.Lookup(1419714208)), ResourceStrings.Lookup(1419714369), null, (sender, args) => OpenBlank()));
                items.Add(new Separator());
            }

            // This item is always added. With no recent names it is the only item in the menu.
            items.Add(ControlFactory.CreateMenuItem(ResourceStrings.Lookup(1419714402), AppServices.GetImage(ResourceStrings.Lookup(1419714422)), ResourceStrings.Lookup(1419714324), null, (sender, args) => ShowDefault()));
        }

        private static void OpenRecent(IconMenuItem item)
        {
            string key = (string)item.Tag;

            // FindConnector shows the error itself, so a missing or invalid key just opens
            // nothing.
            if (FindConnector(key) != null)
            {
                QueryEditorWindow.OpenEditorWithQuery(key, true, null);
            }
        }

        private static void OpenBlank()
        {
            QueryEditorWindow.OpenEditorWithQuery(string.Empty, false, null);
        }

        private static void ShowDefault()
        {
            QueryEditorWindow.OpenNewEditor(null);
        }

        public static void PopulateMenu(ItemCollection items, List<ActionItem> actions, bool editDefinition)
        {
            items.Clear();

            foreach (var action in actions)
            {
                // Tag holds the ActionItem, and each handler captures its menu's editDefinition
                // flag.
                items.Add(ControlFactory.CreateMenuItem(action.DisplayName, action.Image, action.GetTooltip(), action, (sender, args) =>
                {
                    AddAction((IconMenuItem)sender, editDefinition);
                }));
            }
        }

        private static void AddAction(IconMenuItem item, bool editDefinition)
        {
            // Open overlays are closed before any dialog appears. ResetWorkspace and RunWorkflow
            // start the same way.
            AppServices.GetMainWindow().CloseOverlays(true);

            // create the action
            Morph.CSContracts.Transformations.ActionBase action = (Morph.CSContracts.Transformations.ActionBase)Activator.CreateInstance(((ActionItem)item.Tag).GetActionType());

            string fileName = null;
            bool configured = false;

            // Three kinds of action need a file or folder. For any other type, fileName stays null
            // and configured stays false, so the action is added unconfigured under a default
            // name.
            if (action is Morph.CSContracts.Transformations.IActionWithInputFile)
            {
                Morph.CSContracts.Transformations.IActionWithInputFile inputAction = (Morph.CSContracts.Transformations.IActionWithInputFile)action;

                // try to find the input file
                if (editDefinition)
                {
                    inputAction.InputFileDefinition.Mode = Morph.CSContracts.InputFileDefinitionMode.FileInTransformationFolder;
                    // In this branch configured comes from the dialog's result and fileName stays
                    // null, so the action keeps its default name.
                    configured = InputFileDialog.Edit(inputAction.InputFileDefinition, inputAction.SearchExtensions, AppServices.GetMainWindow());
                }
                else
                {
                    string path = FileDialogs.BrowseFile(false, true, AppServices.GetDefault().FilePath, inputAction.DefaultExtension, inputAction.Filter);

                    if (!string.IsNullOrEmpty(path))
                    {
                        inputAction.InputFileDefinition.FileName.Value = path;
                        fileName = Path.GetFileName(path);
                        configured = true;
                    }
                }

                // Runs whether or not a file was chosen, against the default settings object.
                DropFileHelper.ConfigureAction(action, AppServices.GetDefault());
            }
            else if (action is Morph.CSContracts.Transformations.FileListTransformation)
            {
                Morph.CSContracts.Transformations.FileListTransformation fileList = (Morph.CSContracts.Transformations.FileListTransformation)action;

                // browse for the folder
                string path = BusyGuard.BrowseFolder(ResourceStrings.Lookup(1419655265), true);

                if (!string.IsNullOrEmpty(path))
                {
                    fileList.FolderPath.Value = path;

                    // Path.GetFileName gives the last folder segment, so C:\data\in becomes in. A
                    // path ending in a separator gives an empty string, which falls back to the
                    // default name.
                    fileName = Path.GetFileName(path);
                    configured = true;
                }
            }
            else if (action is Morph.CSContracts.Transformations.FolderListTransformation)
            {
                Morph.CSContracts.Transformations.FolderListTransformation folderList = (Morph.CSContracts.Transformations.FolderListTransformation)action;

                // browse for the folder
                string folder = BusyGuard.BrowseFolder(ResourceStrings.Lookup(1419655265), true);

                if (!string.IsNullOrEmpty(folder))
                {
                    folderList.FolderPath.Value = folder;
                    fileName = Path.GetFileName(folder);
                    configured = true;
                }
            }

            // add the new item to the map
            var useDefaultName = string.IsNullOrEmpty(fileName);
            // The action goes to the paste position on the canvas, and useDefaultName is true
            // whenever no name came from a file or folder.
            AppServices.GetWorkspace().AddAction(action, ClipboardHelper.GetPastePosition(AppServices.GetWorkspace().GetCanvas()), fileName, useDefaultName, configured);
        }

        public static void ResetWorkspace()
        {
            AppServices.GetMainWindow().CloseOverlays(true);

            // create the new map
            AppServices.GetWorkspace().NewDocument();
        }

        public static void RunWorkflow()
        {
            AppServices.GetMainWindow().CloseOverlays(true);

            // open the dataset dialog
            DatasetDialog.OpenDialog();
        }
        #endregion //Private Methods
    }
}
