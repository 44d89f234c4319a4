/*
 * Builds the home screen's left navigation column as a one-column grid. Row 0 holds a data-sources
 * button whose badge and tooltip follow the static DataConnectorRepositoryManager events. Rows 1
 * to 3 hold app-mode toggle buttons, each carrying its AppMode in Tag, and UpdateCheckedStates
 * keeps exactly the toggle for the main window's current mode checked. Two drop areas start
 * collapsed and share the rows of the workflow-editor and explorer buttons. Outside callers show
 * them as drag hints; a drop either opens files in the workflow editor or adds file manager items
 * to the catalog. Clicks and drops read the main window through GetMainWindow, so SetMainWindow
 * must have been called first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileManager;
using Morph.Workflow;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Panel at the left part of the home screen.
    /// </summary>
    internal sealed class AppNavigationPanel : Grid
    {
        #region private properties

        /// <summary>
        /// Kept so SetDataConnectionButton can change its badge and tooltip each time a repository
        /// event fires.
        /// </summary>
        private IconLabel _dataConnectorButton;
        /// <summary>
        /// Shares the workflow-editor button's grid row and stays collapsed until
        /// ShowExplorerDropHint makes it visible.
        /// </summary>
        private DropDataControl _importDataButtonArea;
        /// <summary>
        /// Shares the explorer button's grid row and stays collapsed until ShowFileManagerDropHint
        /// makes it visible.
        /// </summary>
        private DropDataControl _catalogDataButtonArea;
        /// <summary>
        /// Null until SetMainWindow is called; while it is null, UpdateCheckedStates leaves every
        /// toggle unchanged.
        /// </summary>
        private MainWindow _mainWindow;

        #endregion

        #region constructor

        public AppNavigationPanel()
        {
            Background = (Brush)FindResource(ResourceStrings.ResolveString(548636952));

            // All three static events go to one handler, which reads the manager's current state,
            // so the badge matches whichever event came last.
            DataConnectorRepositoryManager.Loading += new EventHandler(DataConnectorRepositoryManager_Changed);
            DataConnectorRepositoryManager.Loaded += new EventHandler(DataConnectorRepositoryManager_Changed);
            DataConnectorRepositoryManager.Error += new EventHandler(DataConnectorRepositoryManager_Changed);

            // Buttons exist right after construction, but their checked states stay unset until
            // SetMainWindow supplies a main window.
            Rebuild();
        }
        #endregion

        #region public methods 

        public void Rebuild()
        {
            // Children and row definitions are both cleared; each rebuild adds its rows again
            // via AddGridRow.
            Children.Clear();
            RowDefinitions.Clear();

            // .1) data connectors
            _dataConnectorButton = CreateDataConnectorButton(Localizer.Localize("Data sources"), ResourceLoader.GetImage("IconRemoteDatabaseConnection"), 17, new RoutedEventHandler(ManageDataConnections_Handler));

            // .2) app mode buttons, each drop area lies over the button before it
            CreateAppModeButtonButton(AppMode.WorkflowEditor, ResourceLoader.GetImage("IconWorkflow"), 20);
            // RowDefinitions.Count - 1 is the row just added for the workflow-editor button. With
            // the data button on row 0, that is row 1. The drop area adds no row of its own, so it
            // lies over that button.
            CreateAndPositionImportDataButton(RowDefinitions.Count - 1);
            CreateAppModeButtonButton(AppMode.Explorer, ResourceLoader.GetImage("IconExplorer"), 20);
            // Same pattern as above: the explorer button was appended as row 2, so the catalog
            // area lands on row 2 and the file manager button later takes row 3.
            CreateAndPositionCatalogDataButton(RowDefinitions.Count - 1);
            CreateAppModeButtonButton(AppMode.FileManager, ResourceLoader.GetImage("IconFileManager"), 20);

            // .3) final state
            SetDataConnectionButton();

            // The toggles were just recreated, so their IsChecked must be set again from the main
            // window's mode.
            UpdateCheckedStates();
        }

        /// <summary>
        /// Appends a new grid row and places the button in column 0 of it. topText becomes the
        /// button's top margin.
        /// </summary>
        private IconLabel CreateDataConnectorButton(string text, ImageSource img, double topText, RoutedEventHandler callback)
        {
            IconLabel button = ControlFactory.CreateImageTextButton(text, img, 85, null, 28, 28, new Thickness(0, topText, 0, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, Orientation.Vertical, null, callback);

            // The lookup uses 'as', so a resource of another type leaves Template null instead of
            // throwing a cast error.
            button.Template = FindResource("BadgeAndIconInGrid") as ControlTemplate;

            button.FocusVisualStyle = FindResource("SimpleFocusVisual") as Style;

            WpfUtil.AddGridRow(this);
            WpfUtil.AddToGrid(button, this, 0, RowDefinitions.Count - 1, 1, 1);
            return button;
        }

        private ImageToggleButton2 CreateAppModeButtonButton(AppMode appMode, ImageSource img, double topText)
        {
            ImageToggleButton2 button1 = new ImageToggleButton2();
            // The label is the enum description of the mode, and the same image serves as both the
            // checked and the unchecked image.
            button1.Text = EnumUtil.GetEnumDescription(appMode);
            button1.SetCheckedImage(img);
            button1.UncheckedImage = img;
            button1.Width = 85;
            button1.IconWidth = 28;
            button1.IconHeight = 28;
            button1.Margin = new Thickness(0, topText, 0, 0);

            button1.LayoutOrientation = Orientation.Vertical;
            // The Tag holds the AppMode that ChangeAppModeButton_Handler and UpdateCheckedStates
            // compare against the main window's mode.
            button1.Tag = appMode;
            button1.Template = FindResource("ImageAbove") as ControlTemplate;

            button1.FocusVisualStyle = FindResource("SimpleFocusVisual") as Style;

            button1.Click += new RoutedEventHandler(ChangeAppModeButton_Handler);

            button1.Tag = appMode;

            WpfUtil.AddGridRow(this);
            WpfUtil.AddToGrid(button1, this, 0, RowDefinitions.Count - 1, 1, 1);


            return button1;
        }

        /// <summary>
        /// Reads the target mode back from the clicked button's Tag, so this single handler serves
        /// every app-mode toggle.
        /// </summary>
        private void ChangeAppModeButton_Handler(object sender, RoutedEventArgs e)
        {
            AppMode appMode = (AppMode)((FrameworkElement)sender).Tag;

            // The mode is assigned only when it differs, so clicking the active button does not
            // set the same mode again.
            if (appMode != GetMainWindow().AppMode)
            {
                GetMainWindow().AppMode = appMode;
            }

            // This runs even when the mode is unchanged, so a click on the already active toggle
            // leaves it checked.
            UpdateCheckedStates();
        }


        /// <summary>
        /// Only ImageToggleButton2 children are visited, which skips the data button and both drop
        /// areas. With mode Explorer, the explorer toggle is checked and the other two are
        /// unchecked. A mode matching no Tag unchecks them all.
        /// </summary>
        public void UpdateCheckedStates()
        {
            if (GetMainWindow() != null)
            {
                foreach (ImageToggleButton2 button in Children.OfType<ImageToggleButton2>())
                {
                    button.IsChecked = GetMainWindow().AppMode == (AppMode)button.Tag;
                }
            }
        }

        private void ManageDataConnections_Handler(object sender, RoutedEventArgs e)
        {
            DataConnectorsDialog.ShowDataConnectorsDialog(null);
        }

        /// <summary>
        /// Called once from Rebuild and again on every repository Loading, Loaded or Error event.
        /// </summary>
        private void SetDataConnectionButton()
        {
            if (DataConnectorRepositoryManager.IsError)
            {
                _dataConnectorButton.ShowBadge(ResourceLoader.GetImage("IconBadgeError"));
                // The tooltip joins a fixed retrieval-error message with the exception's message,
                // so it expects Exception to be set whenever IsError is true.
                _dataConnectorButton.ToolTip = DataConnectorComboBox.MsgRetrievalError + ": " + DataConnectorRepositoryManager.Exception.Message;
            }
            else
            {

                _dataConnectorButton.HideBadge();
                _dataConnectorButton.ToolTip = null;
            }
        }

        /// <summary>
        /// Shared handler for all three repository events.
        /// </summary>
        private void DataConnectorRepositoryManager_Changed(object sender, EventArgs e)
        {
            SetDataConnectionButton();
        }



        private void CreateAndPositionImportDataButton(int row)
        {
            _importDataButtonArea = new DropDataControl();

            _importDataButtonArea.Width = 85;
            // Width 85 matches the app-mode buttons it covers. The text is set later, per drag, by
            // ShowExplorerDropHint.
            _importDataButtonArea.Visibility = Visibility.Collapsed;

            _importDataButtonArea.DragEnter += new DragEventHandler(ImportDataButtonArea_DragEnter);
            _importDataButtonArea.DragLeave += new DragEventHandler(ImportDataButtonArea_DragLeave);
            _importDataButtonArea.DragOver += new DragEventHandler(ImportDataButtonArea_DragOver);
            _importDataButtonArea.Drop += new DragEventHandler(ImportDataButtonArea_Drop);

            // This places the area into an existing row without calling AddGridRow, so it overlaps
            // the button in that row.
            WpfUtil.AddToGrid(_importDataButtonArea, this, 0, row, 1, 1);
        }

        /// <summary>
        /// Chooses the hint text from the dragged items and then reveals the import area.
        /// </summary>
        public void ShowExplorerDropHint(ArrayList interfaceItemList)
        {
            string text = "Drop file here to import it";

            // Only a list of exactly one FileListItem changes the text. Empty lists, lists of two
            // or more, and other item types keep the import text.
            if (interfaceItemList.Count == 1)
            {
                FileListItem interfaceListBoxItem = interfaceItemList[0] as FileListItem;
                if (interfaceListBoxItem != null)
                {
                    // Folders get the catalog text. Otherwise the extension gets a resolved prefix
                    // prepended if it lacks one, and is compared case-insensitively with a
                    // resolved value to choose the workflow text.
                    if (interfaceListBoxItem.IsFolder)
                    {
                        text = "Drop folder here to add it in the catalog";
                    }
                    else if (StringUtil.AreStringsEqualCaseInsensitive(StringUtil.PrependIfNotStartsWith(interfaceListBoxItem.Extension, ResourceStrings.ResolveString(548617795)), ResourceStrings.ResolveString(548664351)))
                    {
                        text = "Drop workflow here to catalog it";
                    }
                }
            }

            _importDataButtonArea.Text = text;

            // Clears any highlight left from an earlier drag, so the area starts unhighlighted
            // each time it is shown.
            _importDataButtonArea.IsHighlighted = false;

            WpfUtil.SetVisibility(true, _importDataButtonArea);
            // Z-index 1 keeps the visible area drawn above the button sharing its grid row.
            Panel.SetZIndex(_importDataButtonArea, 1);
        }

        public void HideExplorerDropHint()
        {
            WpfUtil.SetVisibility(false, _importDataButtonArea);
        }

        private void SetIsHightLightedOnImportDataButtonArea(bool b)
        {
            _importDataButtonArea.IsHighlighted = b;
        }
        /// <summary>
        /// Shared validator for enter, over and drop on the import area. Effects is reset to None
        /// first, so every rejected path reports that no drop is possible.
        /// </summary>
        private bool Drop_DragEnterOverFalseOpenWorkflows(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);

                // Accepts only file-drop data whose paths FileSystemActionHelper says can be
                // opened; the effect is then Move.
                if (FileSystemActionHelper.CanFolderOrFilesBeOpened(filePaths))
                {
                    e.Effects = DragDropEffects.Move;
                    return true;
                }
            }
            return false;
        }
        private void ImportDataButtonArea_DragEnter(object sender, DragEventArgs e)
        {
            if (Drop_DragEnterOverFalseOpenWorkflows(sender, e))
            {
                SetIsHightLightedOnImportDataButtonArea(true);
            }
        }

        private void ImportDataButtonArea_DragLeave(object sender, DragEventArgs e)
        {
            SetIsHightLightedOnImportDataButtonArea(false);
        }

        /// <summary>
        /// Re-checks on every move so Effects stays set while the pointer hovers; the result itself
        /// is not used.
        /// </summary>
        private void ImportDataButtonArea_DragOver(object sender, DragEventArgs e)
        {
            Drop_DragEnterOverFalseOpenWorkflows(sender, e);
        }


        /// <summary>
        /// Validates again at drop time, and an invalid drop returns without setting Handled.
        /// </summary>
        private void ImportDataButtonArea_Drop(object sender, DragEventArgs e)
        {
            if (!Drop_DragEnterOverFalseOpenWorkflows(sender, e))
            {
                return;
            }

            // The hint is hidden before the files are handed on.
            HideExplorerDropHint();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);

                // Switches to the workflow editor and hides its home screen before passing the
                // dropped paths on, so the files are handled in that view.
                GetMainWindow().AppMode = AppMode.WorkflowEditor;
                GetMainWindow().WorkflowAppControl.HideHomeScreen(true);
                GetMainWindow().WorkflowAppControl.HandleFilesDrop(filePaths);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the import area but with fixed text. It sits in the row passed in, which Rebuild
        /// sets to the explorer button's row.
        /// </summary>
        private void CreateAndPositionCatalogDataButton(int row)
        {
            _catalogDataButtonArea = new DropDataControl();

            _catalogDataButtonArea.Text = "Drop file or folder here to move it to your catalog";
            _catalogDataButtonArea.Width = 85;
            _catalogDataButtonArea.Visibility = Visibility.Collapsed;

            _catalogDataButtonArea.DragEnter += new DragEventHandler(CatalogDataButtonArea_DragEnter);
            _catalogDataButtonArea.DragLeave += new DragEventHandler(CatalogDataButtonArea_DragLeave);
            _catalogDataButtonArea.DragOver += new DragEventHandler(CatalogDataButtonArea_DragOver);
            _catalogDataButtonArea.Drop += new DragEventHandler(CatalogDataButtonArea_Drop);

            WpfUtil.AddToGrid(_catalogDataButtonArea, this, 0, row, 1, 1);
        }

        public void ShowFileManagerDropHint()
        {
            _catalogDataButtonArea.IsHighlighted = false;

            WpfUtil.SetVisibility(true, _catalogDataButtonArea);
            Panel.SetZIndex(_catalogDataButtonArea, 1);
        }

        public void HideFileManagerDropHint()
        {
            WpfUtil.SetVisibility(false, _catalogDataButtonArea);
        }

        private void SetIsHightLightedOnCatalogDataButtonArea(bool b)
        {
            _catalogDataButtonArea.IsHighlighted = b;
        }

        /// <summary>
        /// Shared validator for the catalog area. It starts from Effects None and accepts only
        /// ArrayList data.
        /// </summary>
        private bool Catalog_DragEnterOverFalse(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(typeof(ArrayList)))
            {
                // Only the first element is checked for FileListItem; the list must be non-null
                // and non-empty.
                ArrayList interfaceItemList = (ArrayList)e.Data.GetData(typeof(ArrayList));

                // we can catalog only file manager interface items
                if (!CollectionUtil.IsListNullOrEmpty(interfaceItemList) && interfaceItemList[0] is FileListItem)
                {
                    e.Effects = DragDropEffects.Move;
                    return true;
                }
            }
            return false;
        }

        private void CatalogDataButtonArea_DragEnter(object sender, DragEventArgs e)
        {
            if (Catalog_DragEnterOverFalse(sender, e))
            {
                SetIsHightLightedOnCatalogDataButtonArea(true);
            }
        }

        private void CatalogDataButtonArea_DragLeave(object sender, DragEventArgs e)
        {
            SetIsHightLightedOnCatalogDataButtonArea(false);
        }

        private void CatalogDataButtonArea_DragOver(object sender, DragEventArgs e)
        {
            Catalog_DragEnterOverFalse(sender, e);
        }


        /// <summary>
        /// The dropped list is used only for validation; AddToCatalog is called without it.
        /// </summary>
        private void CatalogDataButtonArea_Drop(object sender, DragEventArgs e)
        {
            if (!Catalog_DragEnterOverFalse(sender, e))
            {
                return;
            }

            GetMainWindow().FileManagerAppControl.YamlFileManagerAppPanel.AddToCatalog();

            HideFileManagerDropHint();

            e.Handled = true;
        }

        public MainWindow GetMainWindow()
        {
            return _mainWindow;
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            // Syncs the toggles at once, since they could not be checked while no main window was
            // known.
            UpdateCheckedStates();
        }
        #endregion
    }
}
