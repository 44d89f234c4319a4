/*
 * Builds the main window's vertical navigation column, one grid row per button. It holds a
 * data-connector button that opens a dialog and three toggle buttons that switch the main window's
 * AppMode, and each toggle keeps its AppMode in Tag. Two collapsed file-drop targets share the
 * rows of the workflow editor and Explorer buttons, and callers show them during a drag. A drop
 * opens files in the workflow editor or adds items to the file manager catalog. The data-connector
 * button follows the repository manager's error state through three static events, and
 * SetMainWindow must be called before clicks or drops reach the window.
 */
using Morph;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileManager;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// The panel with nav buttons in the main window.
    /// </summary>
    internal sealed class ModeSidebar : Grid
    {
        /// <summary>
        /// Assigned on each RebuildButtons, and UpdateDataConnectorsButton changes its icon color
        /// and tooltip.
        /// </summary>
        ActionButton2 _dataConnectorBtn;
        /// <summary>
        /// Lies over the workflow editor button's row and accepts file-system paths.
        /// </summary>
        FileDropTarget _dropLegacyXPanelLegacy;
        /// <summary>
        /// Lies over the Explorer button's row and accepts lists of FileListItem for the catalog.
        /// </summary>
        FileDropTarget _dropLegacyXPanelMgr;
        /// <summary>
        /// Null until SetMainWindow is called, and UpdateCheckedStates returns early while it is
        /// null.
        /// </summary>
        MainWindow _mainWindow;

        public ModeSidebar()
        {
            // FindResource throws if the key is not found in the resource lookup chain.
            Background = (Brush)FindResource(ResourceStrings.Get(-1197648719));

            // All three repository events share one handler, because the button's state is read
            // again from IsError each time and not from the event arguments.
            Morph.DataConnectors.DataConnectorRepositoryManager.Loading += DataConnectorMgrLoading;
            Morph.DataConnectors.DataConnectorRepositoryManager.Loaded += DataConnectorMgrLoading;
            Morph.DataConnectors.DataConnectorRepositoryManager.Error += DataConnectorMgrLoading;

            RebuildButtons();
        }

        public void RebuildButtons()
        {
            Children.Clear();

            // This button gets a click handler and no AppMode, so it is an ActionButton2 without a
            // Tag, and UpdateCheckedStates never visits it.
            _dataConnectorBtn = CreateIconAndText(Localizer.Localize(ResourceStrings.Get(-1197669777)), ImageLoader.GetImage(ResourceStrings.Get(-1197669819)), 17, IconBtnOnClick);  // No AppMode.

            CreateIconAndText(AppMode.WorkflowEditor, ImageLoader.GetImage(ResourceStrings.Get(-1197669828)), 20);

            // Count - 1 is the row just added for the workflow editor button, so the drop target
            // covers that button. For example, after two buttons Count is 2 and the target goes
            // into row 1.
            CreateDropFilesControlLegacy(RowDefinitions.Count - 1);

            CreateIconAndText(AppMode.Explorer, ImageLoader.GetImage(ResourceStrings.Get(-1197669861)), 20);

            // The same rule applies here: the target covers the Explorer button's row.
            CreateDropFilesControlManager(RowDefinitions.Count - 1);

            CreateIconAndText(AppMode.FileManager, ImageLoader.GetImage(ResourceStrings.Get(-1197669880)), 20);

            // This must run after _dataConnectorBtn has been assigned above, because it
            // dereferences that field.
            UpdateDataConnectorsButton();   // Sets the image.
            UpdateCheckedStates();
        }

        /// <summary>
        /// Creates an icon and text for the user btn on the top.
        /// Creates then adds it to the grid.
        /// </summary>
        ActionButton2 CreateIconAndText(string name, ImageSource icon, double topMargin, RoutedEventHandler clickHandler)
        {
            // Width 85 and a 28 by 28 image match the toggle buttons from the other overload, so
            // the column stays uniform.
            var button = ControlFactory.MakeImageAndTextButton(name, icon, 85, null, 28, 28, new Thickness(0, topMargin, 0, 0), null,
                HorizontalAlignment.Left, VerticalAlignment.Center, null, Orientation.Vertical, null, clickHandler);

            button.Template = (ControlTemplate)FindResource("LogoIconTemplate");
            button.FocusVisualStyle = (Style)FindResource("ButtonFocusVisualStyle");

            // btn
            // ├ sp
            // │ ├ img
            // │ └ textblock
            WpfUtil.AddGridRow(this);
            // The button goes into column 0 of the row that AddGridRow has just appended.
            WpfUtil.AddToGrid(button, this, 0, RowDefinitions.Count - 1);

            return button;
        }

        /// <summary>
        /// The Tag set here must stay an AppMode, because OnAppModeClick and UpdateCheckedStates
        /// both cast it back.
        /// </summary>
        ImageToggleButton CreateIconAndText(AppMode appMode, ImageSource icon, double topMargin)
        {
            var btn = new ImageToggleButton
            {
                Text = EnumUtil.GetEnumDescription(appMode),   // Get the localized text
            };

            // The checked and unchecked images are the same icon, so a different image never shows
            // the checked state.
            btn.SetCheckedImage(icon);
            btn.UncheckedImage = icon;
            btn.Width = 85;
            btn.ImageWidth = 28;
            btn.ImageHeight = 28;
            btn.Margin = new Thickness(0, topMargin, 0, 0);
            btn.LayoutOrientation = Orientation.Vertical;
            btn.Tag = appMode;

            btn.Template = (ControlTemplate)FindResource("AppModeBtnTemplate");
            btn.FocusVisualStyle = (Style)FindResource("ButtonFocusVisualStyle");

            btn.Click += OnAppModeClick;
            btn.Tag = appMode;

            // btn
            // ├ sp
            // │ ├ img
            // │ └ textblock
            WpfUtil.AddGridRow(this);
            WpfUtil.AddToGrid(btn, this, 0, RowDefinitions.Count - 1);

            return btn;
        }

        private void IconBtnOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            DataConnectorsDialog.ShowDataConnectorsDialog(null);
        }

        void OnAppModeClick(object sender, RoutedEventArgs e)
        {
            // The cast holds because only buttons from the AppMode overload subscribe to this
            // handler.
            var btn = (ImageToggleButton)sender;
            var appMode = (AppMode)btn.Tag;

            // The setter is skipped when the mode does not change. UpdateCheckedStates still runs,
            // so if a click unchecks the active toggle, it is checked again.
            if (appMode != GetMainWindow().AppMode)
                GetMainWindow().AppMode = appMode;

            UpdateCheckedStates();
        }

        /// <summary>
        /// Uncheck the other two modes.
        /// </summary>
        public void UpdateCheckedStates()
        {
            if (GetMainWindow() == null)
                return;

            // Only ImageToggleButtons are visited, and the data-connector button and the drop
            // targets are other types. For example, in Explorer mode the Explorer toggle is
            // checked and the workflow editor and file manager toggles are cleared.
            foreach (var btn in Children.OfType<ImageToggleButton>())
                btn.IsChecked = GetMainWindow().AppMode == (AppMode)btn.Tag;
        }

        void UpdateDataConnectorsButton()
        {
            // The state is read fresh on each event, so Loading, Loaded and Error all leave the
            // button showing the current state.
            if (DataConnectorRepositoryManager.IsError)
            {
                _dataConnectorBtn.SetIconColor(ImageLoader.GetImage(ResourceStrings.Get(-1197669713)));
                // The tooltip puts the combo box's retrieval-error text before the stored
                // exception's message, and Exception is read only in this error branch.
                _dataConnectorBtn.ToolTip = $"{DataConnectorComboBox.MsgRetrievalError} {DataConnectorRepositoryManager.Exception.Message}";
            }
            else
            {
                _dataConnectorBtn.ClearIconColor();
                _dataConnectorBtn.ToolTip = null;
            }
        }

        void DataConnectorMgrLoading(object sender, EventArgs e)
        {
            UpdateDataConnectorsButton();
        }

        /// <summary>
        /// The DragEnter event handler.
        /// </summary>
        void OnDragEnter(object sender, DragEventArgs e)
        {
            // The target is highlighted only for acceptable data, while DragLeave clears the
            // highlight every time.
            if (CanDrop(sender, e))
                SetMouseDragOverLegacy(true);
        }

        /// <summary>
        /// The DragLeave event handler.
        /// </summary>
        void OnDragLeave(object sender, DragEventArgs e)
        {
            SetMouseDragOverLegacy(false);
        }

        /// <summary>
        /// The DragOver event handler.
        /// </summary>
        void OnDragOver(object sender, DragEventArgs e)
        {
            // This call is made for its side effect: it sets e.Effects again on every move, so the
            // cursor shows Move or None.
            CanDrop(sender, e);
        }

        /// <summary>
        /// The Drop event handler.
        /// </summary>
        void OnDrop(object sender, DragEventArgs e)
        {
            // The data is checked again at drop time, and an invalid drop leaves the event
            // unhandled.
            bool canDrop = CanDrop(sender, e);
            if (!canDrop)
                return;

            // The target is hidden before the mode switches and before the workflow editor takes
            // the files.
            HideWorkflowDropTarget();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                GetMainWindow().AppMode = AppMode.WorkflowEditor;        // switch to the workflow editor first.
                GetMainWindow().WorkflowAppControl.HideStartScreen(true);
                GetMainWindow().WorkflowAppControl.HandleFilesDrop(fileNames, null);
            }

            // Marking the event handled stops the routed Drop from reaching parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Creates the label for quick file open in the workflow editor.
        /// </summary>
        void CreateDropFilesControlLegacy(int rowIndex)
        {
            // The target starts collapsed, and ShowWorkflowDropTarget makes it visible.
            _dropLegacyXPanelLegacy = new FileDropTarget
            {
                Width = 85,
                Visibility = Visibility.Collapsed,
            };

            _dropLegacyXPanelLegacy.DragEnter += OnDragEnter;
            _dropLegacyXPanelLegacy.DragLeave += OnDragLeave;
            _dropLegacyXPanelLegacy.DragOver += OnDragOver;
            _dropLegacyXPanelLegacy.Drop += OnDrop;

            WpfUtil.AddToGrid(_dropLegacyXPanelLegacy, this, 0, rowIndex);
        }

        /// <summary>
        /// Shows the Legacy drag label based on the what the target is (file or folder).
        /// </summary>
        public void ShowWorkflowDropTarget(ArrayList itemsToOpen)
        {
            // This default text changes only when exactly one FileListItem is offered. A folder
            // gets the folder text, and so does an N-Crunch file. Two items, or one item that is
            // not a FileListItem, keep the default.
            var text = Morph.CSContracts.Localization.Resources.MainWindowNavPanel_Open;

            if (itemsToOpen.Count == 1)
            {
                if (itemsToOpen[0] is FileListItem fileListItem)
                {
                    if (fileListItem.IsFolder)
                        text = Morph.CSContracts.Localization.Resources.MainWindowNavPanel_Open_Folder;
                    else
                    {
                        // A leading dot is added when missing, so "x" and ".x" both compare the
                        // same. The comparison ignores case.
                        if (StringUtil.AreStringsEqualCaseInsensitive(StringUtil.PrependIfNotStartsWith(fileListItem.Extension, "."), StringUtil.Extension_NCrunch))
                            text = Morph.CSContracts.Localization.Resources.MainWindowNavPanel_Open_N_Crunch;
                    }
                }
            }

            _dropLegacyXPanelLegacy.Text = text;
            // The hover highlight is reset so a previous drag does not carry over. A ZIndex of 1
            // puts the target above the button that shares its row.
            _dropLegacyXPanelLegacy.MouseDragOver = false;
            WpfUtil.SetVisibility(true, _dropLegacyXPanelLegacy);
            Panel.SetZIndex(_dropLegacyXPanelLegacy, 1);
        }

        /// <summary>
        /// Hides the Legacy drag label.
        /// </summary>
        public void HideWorkflowDropTarget()
        {
            WpfUtil.SetVisibility(false, _dropLegacyXPanelLegacy);
        }

        void SetMouseDragOverLegacy(bool mouseDragOver)
        {
            _dropLegacyXPanelLegacy.MouseDragOver = mouseDragOver;
        }

        /// <summary>
        /// Checks the drop event args and the file format for a file drop to Legacy.
        /// </summary>
        bool CanDrop(object sender, DragEventArgs e)
        {
            // Effects start at None, so any data that fails the test shows the no-drop cursor.
            e.Effects = DragDropEffects.None;

            // The FileDrop data is cast to an array of paths, and FileSystemActionHelper decides
            // whether those paths can be opened.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && Morph.Workflow.FileSystemActionHelper.CanFolderOrFilesBeOpened((string[])e.Data.GetData(DataFormats.FileDrop)))
            {
                e.Effects = DragDropEffects.Move;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The drag and drop support for the File Manager nav panel
        /// </summary>
        void CreateDropFilesControlManager(int rowIndex)
        {
            // This text is fixed when the target is created, while the workflow target's text is
            // set on each show.
            _dropLegacyXPanelMgr = new FileDropTarget
            {
                Text = Morph.CSContracts.Localization.Resources.MainWindowNavPanel_AddToCatalog,
                Width = 85,
                Visibility = Visibility.Collapsed,
            };

            _dropLegacyXPanelMgr.DragEnter += OnDragEnterManager;
            _dropLegacyXPanelMgr.DragLeave += OnDragLeaveManager;
            _dropLegacyXPanelMgr.DragOver += OnDragOverManager;
            _dropLegacyXPanelMgr.Drop += OnDropManager;

            WpfUtil.AddToGrid(_dropLegacyXPanelMgr, this, 0, rowIndex);
        }

        /// <summary>
        /// Shows the File Manager drag label.
        /// </summary>
        public void ShowFileManagerDropTarget()
        {
            // The hover highlight is reset, and a ZIndex of 1 raises the target above the Explorer
            // button in the same row.
            _dropLegacyXPanelMgr.MouseDragOver = false;
            WpfUtil.SetVisibility(true, _dropLegacyXPanelMgr);
            Panel.SetZIndex(_dropLegacyXPanelMgr, 1);
        }

        /// <summary>
        /// Hides the Mgr drag label.
        /// </summary>
        public void HideFileManagerDropTarget()
        {
            WpfUtil.SetVisibility(false, _dropLegacyXPanelMgr);
        }

        void SetMouseDragOverManager(bool mouseDragOver)
        {
            _dropLegacyXPanelMgr.MouseDragOver = mouseDragOver;
        }

        /// <summary>
        /// Checks the drop event args and the data format for a file item drop to Mgr.
        /// </summary>
        bool CanDropManager(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            // Only the first element's type is checked. For example, an empty list or a list
            // starting with a string is rejected, but a list whose first element is a FileListItem
            // is accepted.
            if (e.Data.GetDataPresent(typeof(ArrayList)))
            {
                var files = (ArrayList)e.Data.GetData(typeof(ArrayList));
                if (!CollectionUtil.IsListNullOrEmpty(files))
                {
                    if (files[0] is FileListItem)
                    {
                        e.Effects = DragDropEffects.Move;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The DragEnter event handler.
        /// </summary>
        void OnDragEnterManager(object sender, DragEventArgs e)
        {
            if (CanDropManager(sender, e))
                this.SetMouseDragOverManager(true);
        }

        /// <summary>
        /// The DragLeave event handler.
        /// </summary>
        void OnDragLeaveManager(object sender, DragEventArgs e)
        {
            this.SetMouseDragOverManager(false);
        }

        /// <summary>
        /// The DragOver event handler.
        /// </summary>
        void OnDragOverManager(object sender, DragEventArgs e)
        {
            CanDropManager(sender, e);
        }

        /// <summary>
        /// The Drop event handler.
        /// </summary>
        void OnDropManager(object sender, DragEventArgs e)
        {
            bool validData = CanDropManager(sender, e);
            if (!validData)
                return;

            // The dropped list is used only for the check above, and AddToCatalog is called
            // without it.
            GetMainWindow().FileManagerAppControl.ViewModel.AddToCatalog();

            // The target is hidden after the add, and Handled stops further routing of the drop.
            HideFileManagerDropTarget();
            e.Handled = true;
        }

        public MainWindow GetMainWindow()
        {
            return _mainWindow;
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            // The mode toggles are synced at once, because any earlier UpdateCheckedStates call
            // returned early while no window was set.
            _mainWindow = mainWindow;
            UpdateCheckedStates();
        }
    }
}
