/*
 * Builds the start panel's menus and routes their clicks into the current project. At construction
 * it fills four galleries with action types from ActionQuery, and each entry carries its
 * ActionItem as Tag. Clicking an entry creates that action, lets the user pick a file or folder
 * where the action needs one, and hands the action to the main view for placement on the flow. The
 * recent-items menu is rebuilt from the project's recent list each time it closes. Once the panel
 * is loaded, clipboard changes from the shell keep the ActionToolbar's enabled state current until
 * DetachClipboardWatcher is called.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for StartPanel.xaml
    /// </summary>
    internal sealed partial class StartPanel : UserControl
    {
        public StartPanel()
        {
            // In the designer the constructor stops before InitializeComponent, so no gallery is
            // filled and no Loaded handler is attached.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }
            
            InitializeComponent();

            // Only the folder gallery passes forOutput true, even though it draws on the same
            // input action list as the file gallery. That flag sends IActionWithInputFile actions
            // through the workspace input dialog instead of a file browser.
            FillConnectorList(FileSourceList.GetList().Items, ActionQuery.GetInputActionDetails(), false);
            FillConnectorList(FolderSourceList.GetList().Items, ActionQuery.GetInputActionDetails(), true);
            FillConnectorList(DatabaseList.GetList().Items, ActionQuery.GetDataServiceReaderActionDetails(), false);
            FillConnectorList(ServiceList.GetList().Items, ActionQuery.GetDataServiceWriterActionDetails(), false);

            // The clipboard subscription waits for Loaded, when the shell is reachable;
            // DetachClipboardWatcher is the matching unsubscribe.
            Loaded += StartPanel_Loaded;
        }

        #region INITIALIZE

        private void StartPanel_Loaded(object sender, RoutedEventArgs e)
        {
            AppContext2.GetShell().ClipboardChanged += WindowMain_ClipboardChanged;
            // Sets the toolbar state once on load, since ClipboardChanged only fires on later
            // changes.
            SetTheRibbonPasteSpecialMenuItemIsEnabled();
        }

        public void DetachClipboardWatcher()
        {
            AppContext2.GetShell().ClipboardChanged -= WindowMain_ClipboardChanged;
        }

        #endregion

        #region EVENT HANDLERS

        private void WindowMain_ClipboardChanged(Object sender, EventArgs e)
        {
            SetTheRibbonPasteSpecialMenuItemIsEnabled();
        }

        private void RecentFileList_Closing(Object sender, CancelEventArgs e)
        {
            // Rebuilding on close means the next opening shows the current recent list, including
            // a clear done from this menu.
            PopulateRecentItems(RecentFileList.GetList().Items);
        }

        private void PrimaryCommand_Click(Object sender, RoutedEventArgs e)
        {
            StartPrimaryCommand();
        }

        private void SecondaryCommand_Click(Object sender, RoutedEventArgs e)
        {
            StartSecondaryCommand();
        }

        #endregion

        #region HELPER METHODS

        /// <summary>
        /// Returns a connector only when the key exists and is a DbDataConnectorBase. If the
        /// registry has no collection, it returns null silently; otherwise a failed lookup shows an
        /// error and calls PrepareToConnectToRdbms with the same key before returning null.
        /// </summary>
        public static DataConnectorBase FindConnectorByKey(String keyOfDataConnectorInConfigBox)
        {
            DataConnectorCollection dataConnectorCollection = ConnectorRegistry.GetDataConnectorCollection();

            if (dataConnectorCollection == null) { return null; }

            DataConnectorBase dataConnectorBase = dataConnectorCollection.FindByKey(keyOfDataConnectorInConfigBox);

            string message = String.Empty;

            if (dataConnectorBase == null)
            {
                message = "The data connection " + keyOfDataConnectorInConfigBox + " has not been defined.";
            }
            else if (dataConnectorBase as DbDataConnectorBase == null)
            {
                message = "The data connection " + keyOfDataConnectorInConfigBox + " exists, but it does not look like a database connection.";
            }

            // An empty message means both checks passed. For an unknown key "Sales", the message
            // reads "The data connection Sales has not been defined."
            if (String.IsNullOrEmpty(message) == false)
            {
                MessageDialogs.ShowError(message);

                AppContext2.GetProject().PrepareToConnectToRdbms(keyOfDataConnectorInConfigBox);

                return null;
            }

            return dataConnectorBase;
        }

        /// <summary>
        /// Clears the given collection and rebuilds it as up to five recent entries plus a
        /// separator, then Open / Close, a separator, and Clear. With seven recent paths, the menu
        /// ends up with 9 items: 5 + 1 + 1 + 1 + 1.
        /// </summary>
        public static void PopulateRecentItems(ItemCollection recentFilesCollection)
        {
            recentFilesCollection.Clear();

            // The recent entries and their separator are added only when the list has items, so an
            // empty list leaves just Open / Close, the separator and Clear.
            if (CollectionChecks.HasItems<string>(AppContext2.GetProject().GetRecentProjectList()))
            {
                foreach (var mfloPath in AppContext2.GetProject().GetRecentProjectList().Take(5))
                {
                    // The path serves as the visible name, the tooltip and the Tag; the click
                    // handler reads it back from Tag.
                    recentFilesCollection.Add(ControlFactory.CreateMenuItem(name: mfloPath, imagePath: ImageResources.GetImage("Transformation_File.png"), miniHelp: mfloPath, tag: mfloPath, correspondsToClickOnGalleryMenuItem: OnOpenRecentFilesList_Click));
                }


                recentFilesCollection.Add(new Separator());
            }

            ConnectorMenuItem ribbonButtonOpen = ControlFactory.CreateMenuItem(name: "Open / Close", imagePath: ImageResources.GetImage("Projects_Open.png"), miniHelp: "Open an mflo file to work on it, or close the one you have open", tag: null, correspondsToClickOnGalleryMenuItem: OnOpenButtonClicked);
            recentFilesCollection.Add(ribbonButtonOpen);

            Separator separator2 = new Separator();
            recentFilesCollection.Add(separator2);

            recentFilesCollection.Add(ControlFactory.CreateMenuItem(name: "Clear", imagePath: ImageResources.GetImage("Clear.png"), miniHelp: "Clear the recent projects list", tag: null, correspondsToClickOnGalleryMenuItem: OnClearMruListClick));
            
            // Open / Close and the separator under it stay visible only while a connector of class
            // "Database" exists; the check runs through the dispatcher on the main window.
            Action action = delegate()
            {
                DataConnectorCollection dataConnectorCollection = ConnectorRegistry.GetDataConnectorCollection();
                WpfUtil.SetVisibility(dataConnectorCollection != null && dataConnectorCollection.OfClass("Database").Any(), ribbonButtonOpen, separator2);
            };
            UiDispatcher.Run(action, false, AppContext2.GetMainWindow());
        }

        #endregion

        #region OPEN RECENT FILES LIST

        private static void OnOpenRecentFilesList_Click(Object sender, RoutedEventArgs e)
        {
            // The Tag set by PopulateRecentItems, a recent-list entry, is used as the connector
            // key. The query window opens only if FindConnectorByKey accepts that key.
            String key = (String)((ConnectorMenuItem)sender).Tag;
            Action action = () =>
            {
                if (FindConnectorByKey(key) != null)
                {
                    QueryWindow.OpenQueryWindow(key, true, null);
                }
            };
            UiDispatcher.Run(action, true, null);
        }

        #endregion

        #region OPEN BUTTON

        private static void OnOpenButtonClicked(Object sender, RoutedEventArgs e)
        {
            OpenNewItem();
        }

        public static void OpenNewItem()
        {
            // An empty key with false opens the query window without a connection chosen.
            Action action = delegate { QueryWindow.OpenQueryWindow(String.Empty, false, null); };
            UiDispatcher.Run(action, true, null);
        }

        #endregion

        #region MRU LIST CLEAR

        private static void OnClearMruListClick(Object sender, RoutedEventArgs e)
        {
            // Only the project's list is cleared; this menu shows the change the next time
            // PopulateRecentItems runs.
            Action action = delegate { AppContext2.GetProject().GetRecentProjectList().Clear(); };
            UiDispatcher.Run(action, true, null);
        }

        #endregion

        #region ACTION GALLERY

        /// <summary>
        /// Replaces the gallery contents with one menu item per ActionItem. Each lambda captures
        /// forOutput, so every item remembers which gallery it was built for.
        /// </summary>
        public static void FillConnectorList(ItemCollection itemCollection, List<ActionItem> actionDetailList, Boolean forOutput)
        {
            itemCollection.Clear();

            foreach (ActionItem ad in actionDetailList)
            {
                itemCollection.Add(ControlFactory.CreateMenuItem(name: ad.DisplayName, imagePath: ad.Image, miniHelp: ad.MiniHelp, tag: ad, correspondsToClickOnGalleryMenuItem: (sender, e) => PopulateActionGallery_OnClick(sender, forOutput)));
            }
        }

        private static void PopulateActionGallery_OnClick(Object sender, Boolean forOutput)
        {
            ConnectorMenuItem clickedButton = (ConnectorMenuItem)sender;

            ShowFileChooserAndCreateActionIfNotCancelled(clickedButton, forOutput);
        }

        private static void ShowFileChooserAndCreateActionIfNotCancelled(ConnectorMenuItem clickedButton, Boolean forOutput)
        {
            // The workspace enters editing mode first, ahead of the unsaved-changes confirmation.
            AppContext2.GetWorkspace().SetEditing(true);

            Boolean? canContinue = AppContext2.GetProjectDocument().ConfirmContinue(true);
            // Only an explicit false stops here; true or null continues.
            if (canContinue == false)
            {
                return;
            }

            // The Tag holds the ActionItem set in FillConnectorList. Its action type needs a
            // parameterless constructor, and the cast throws if the instance is not an ActionBase.
            ActionBase selectedAction = (ActionBase)Activator.CreateInstance(((ActionItem)clickedButton.Tag).GetActionType());

            String fileOrFolderForNextStage = null;
            Boolean isInputFileActionSpecificConfigurationRequired = false;

            IActionWithInputFile actionWithFileConfiguration = selectedAction as IActionWithInputFile; 
            if (actionWithFileConfiguration != null)
            {
                if (forOutput)
                {
                    // In this path no file name is recorded, so fileOrFolderForNextStage stays
                    // null and fileOrFolderNameIsEmpty ends up true. The dialog's result alone
                    // sets the configuration flag.
                    actionWithFileConfiguration.InputFileDefinition.Mode = InputFileDefinitionMode.Workspace;

                    isInputFileActionSpecificConfigurationRequired = InputFileDialogs.Execute(actionWithFileConfiguration.InputFileDefinition, null, actionWithFileConfiguration.SearchExtensions, AppContext2.GetMainWindow());
                }
                else
                {
                    String fileNamePlusPath = PathTextBox.BrowseForPath(createNotChoose: false, isForFileNotFolder: true, lastFoldersOrFilesPath: AppContext2.GetProjectSettings().FilePath, defaultExt: actionWithFileConfiguration.DefaultExtension, filter: actionWithFileConfiguration.Filter, message: String.Empty, displayReadOnly: true, fileNameDefault: String.Empty, owner: (Window)AppContext2.GetMainWindow());
                    if (String.IsNullOrEmpty(fileNamePlusPath))
                    {
                        return; // Meaning cancel/escape has been pressed
                    }
                    actionWithFileConfiguration.InputFileDefinition.FileName.Value = fileNamePlusPath;
                    // Only the last segment is passed on: "C:\data\sales.csv" gives "sales.csv".
                    fileOrFolderForNextStage = Path.GetFileName(fileNamePlusPath);
                    
                    isInputFileActionSpecificConfigurationRequired = true;
                }

                // Runs for both IActionWithInputFile paths, after the file details are set.
                ImageDropHelper.AssessForFirstRuneErrors(selectedAction, AppContext2.GetProjectSettings(), AppContext2.GetEnvironment());
            }
            else
            {
                FileListAction fileListAction = selectedAction as FileListAction;
                if (fileListAction != null)
                {
                    // FileListAction lists the files of a folder, so a folder is chosen and stored
                    // in FolderPath.
                    String filePath = PathTextBox.BrowseForPath(createNotChoose: false, isForFileNotFolder: false, lastFoldersOrFilesPath: AppContext2.GetProjectSettings().FilePath, defaultExt: String.Empty, filter: String.Empty, message: String.Empty, displayReadOnly: false, fileNameDefault: String.Empty, owner: (Window)AppContext2.GetMainWindow());
                    if (String.IsNullOrEmpty(filePath))
                    {
                        return;
                    }
                    fileListAction.FolderPath.Value = filePath;
                    // For "C:\data\in" this gives "in". A path ending in a separator gives "",
                    // which makes fileOrFolderNameIsEmpty true.
                    fileOrFolderForNextStage = Path.GetFileName(filePath);
                    
                    isInputFileActionSpecificConfigurationRequired = true;
                }
                else
                {
                    FolderListAction fileListAction2 = selectedAction as FolderListAction;
                    if (fileListAction2 != null)
                    {
                        String folderPath = PathTextBox.BrowseForPath(createNotChoose: false, isForFileNotFolder: false, lastFoldersOrFilesPath: AppContext2.GetProjectSettings().FilePath, defaultExt: String.Empty, filter: String.Empty, message: String.Empty, displayReadOnly: false, fileNameDefault: String.Empty, owner: (Window)AppContext2.GetMainWindow());
                        if (String.IsNullOrEmpty(folderPath))
                        {
                            return;
                        }
                        fileListAction2.FolderPath.Value = folderPath;
                        fileOrFolderForNextStage = Path.GetFileName(folderPath);
                        
                        isInputFileActionSpecificConfigurationRequired = true;
                    }
                }
            }

            Boolean fileOrFolderNameIsEmpty = String.IsNullOrEmpty(fileOrFolderForNextStage);

            // ImportFixedWidthTextAction never gets the extra configuration step, even after a
            // file was chosen.
            if (isInputFileActionSpecificConfigurationRequired)
            {
                isInputFileActionSpecificConfigurationRequired = !(selectedAction is ImportFixedWidthTextAction);
            }
            
            // The action is placed at the position GridMath picks for the current flow. The short
            // name and flags decide what the main view does next.
            AppContext2.GetMainView().HandleNewActionAdditionToProject(action: selectedAction, mouseDropPosition: GridMath.GetPositionOfNewAction(AppContext2.GetMainView().GetFlow(), null), fileOrFolderPath: fileOrFolderForNextStage, fileOrFolderNameIsEmpty: fileOrFolderNameIsEmpty, isInputFileActionSpecificConfigurationRequired: isInputFileActionSpecificConfigurationRequired, analysisView: null);
        }

        #endregion

        #region COMMANDS

        public static void StartPrimaryCommand()
        {
            // Both commands delegate directly to the workspace, with no state of their own.
            AppContext2.GetWorkspace().RunPrimaryCommand();
        }

        public static void StartSecondaryCommand()
        {
            AppContext2.GetWorkspace().RunSecondaryCommand();
        }

        #endregion
        

        #region PASTE SPECIAL IS ENABLED

        private void SetTheRibbonPasteSpecialMenuItemIsEnabled()
        {
            // Runs on load and on each clipboard change, and enables or disables the whole
            // ActionToolbar from CanPasteSpecial.
            WpfUtil.EnableControls(AppContext2.GetMainView().CanPasteSpecial(), ActionToolbar);
        }

        #endregion
    }
}
