/*
 * Builds a vertical strip of buttons inside a single-column grid: a data-connector button on top,
 * then one button each for the workflow editor, explorer and file manager modes, each in its own
 * row. Two drop overlays stay collapsed until shown. They sit in the same rows as the
 * workflow-editor and explorer buttons and take file drags aimed at those modes. Clicking a mode
 * button writes the mode to the main window and recomputes which button is checked; SetMainWindow
 * supplies that window, and until it is set UpdateModeSelection does nothing. Repository-manager
 * events all funnel into one refresh of the data-connector button's icon and tooltip.
 */
using System.Linq;

namespace Views {
    internal
    sealed
    class
    AppModeBar
    :
    System.Windows.Controls.Grid {
        /// <summary>
        /// Top-row button that opens the data-connectors dialog; its icon and tooltip follow the
        /// repository manager's error state.
        /// </summary>
        private DataConnectorButton _lwRepositories_btnAddDatabase;
        /// <summary>
        /// Holds the drop overlay placed in the workflow-editor button's row; it accepts
        /// file-system drops that are then opened in the workflow editor.
        /// </summary>
        private DropOverlayPanel _lwRepositories_elementControl_recentDatabaseConnections;
        /// <summary>
        /// Holds the drop overlay placed in the explorer button's row; it accepts dragged
        /// file-manager items.
        /// </summary>
        private DropOverlayPanel _lwRepositories_getDatabaseAction;
        /// <summary>
        /// Set only through SetMainWindow and null until then; every click and drop handler reads
        /// the window through GetMainWindow.
        /// </summary>
        private Morph.MainWindow _mainWindow;
        public AppModeBar() {
            // FindResource throws when the key cannot be found, so the brush resource must be
            // reachable from this element at construction time.
            this.Background = (System.Windows.Media.Brush)this.FindResource(LocalizedText.htr(-1438958880));
            // Loading, Loaded and Error are static events and all three go to the same handler, so
            // any repository state change re-runs UpdateGetDatabaseActionContent.
            Morph.DataConnectors.DataConnectorRepositoryManager.Loading += new System.EventHandler(this.OnRepositoryStateChanged);
            Morph.DataConnectors.DataConnectorRepositoryManager.Loaded += new System.EventHandler(this.OnRepositoryStateChanged);
            Morph.DataConnectors.DataConnectorRepositoryManager.Error += new System.EventHandler(this.OnRepositoryStateChanged);
            // Runs after the subscriptions; no main window is set yet, so the UpdateModeSelection
            // call at its end leaves the check state untouched.
            this.BuildModeButtons();
        }
        
        public
        void
        BuildModeButtons() {
            // Children and RowDefinitions are both cleared; each add appends its row again.
            this.Children.Clear();
            this.RowDefinitions.Clear();
            // Rows are created in order: data-connector button in row 0, workflow editor in row 1,
            // explorer in row 2, file manager in row 3. The button must be stored here before
            // UpdateGetDatabaseActionContent runs below, because that method dereferences it.
            this._lwRepositories_btnAddDatabase = this.AddByButton(Morph.CSContracts.Localization.Localizer.Localize(LocalizedText.htr(-1438955833)), ResourceImages.iss(LocalizedText.htr(-1438955811)), 17, new System.Windows.RoutedEventHandler(this.OnDataConnectorsClick));
            this.AddByMode(Morph.AppMode.WorkflowEditor, ResourceImages.iss(LocalizedText.htr(-1438955724)), 20);
            // RowDefinitions.Count - 1 is the row just added for the workflow-editor button (row
            // 1), so the overlay shares that row instead of adding its own; this call must come
            // directly after that AddByMode.
            this.AddRecentElementsControl(this.RowDefinitions.Count - 1);
            this.AddByMode(Morph.AppMode.Explorer, ResourceImages.iss(LocalizedText.htr(-1438955765)), 20);
            // Same pattern: the overlay lands in row 2, shared with the explorer button, so it
            // must follow the explorer AddByMode and precede the file-manager one.
            this.AddRecentFilesControl(this.RowDefinitions.Count - 1);
            this.AddByMode(Morph.AppMode.FileManager, ResourceImages.iss(LocalizedText.htr(-1438955752)), 20);
            this.UpdateGetDatabaseActionContent();
            // Applies the check state to the freshly created mode buttons, which start without it.
            this.UpdateModeSelection();
        }
        
        /// <summary>
        /// Creates the button through the factory with an image size of 85, the given top margin
        /// and left alignment. It then appends a new grid row and places the button in column 0 of
        /// that row, so each call grows the grid by one row.
        /// </summary>
        private
        DataConnectorButton
        AddByButton(
            string
            text,
            System.Windows.Media.ImageSource
            imageSource,
            double
            topMargin,
            System.Windows.RoutedEventHandler
            clickHandler) {
            string title = text;
            System.Windows.Media.ImageSource image = imageSource;
            System.Nullable<double> imageSize = new System.Nullable<double>(85);
            System.Nullable<System.Windows.Thickness> margin = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(0, topMargin, 0, 0));
            System.Windows.RoutedEventHandler onClick = clickHandler;
            DataConnectorButton button = ControlFactory.pqy(title, image, imageSize,
                    default(System.Nullable<double>), 28, 28, margin, default(System.Nullable<System.Windows.Thickness>), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null,
                    System.Windows.Controls.Orientation.Vertical, null, onClick);
            button.Template = (System.Windows.Controls.ControlTemplate)this.FindResource(LocalizedText.htr(-1438955662));
            button.FocusVisualStyle = (System.Windows.Style)this.FindResource(LocalizedText.htr(-1438955697));
            Morph.Wpf.Common.Utils.WpfUtil.AddGridRow(this, default(System.Nullable<System.Windows.GridLength>), default(System.Nullable<double>));
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(button, this, 0, this.RowDefinitions.Count - 1, 1, 1);
            return button;
        }
        
        private
        AppModeButton
        AddByMode(
            Morph.AppMode
            mode,
            System.Windows.Media.ImageSource
            image,
            double
            topMargin) {
            // The mode is stored in Tag, which both the click handler and UpdateModeSelection cast
            // back to AppMode, so Tag must always hold an AppMode value.
            AppModeButton control = new AppModeButton() {
                    Text = Morph.CSContracts.Util.EnumUtil.GetEnumDescription(mode)
                };
            control.xsf(image);
            control.dje_zVTR879DJ2X4HNQZ_ejd = image;
            control.Width = 85;
            control.dje_zHQ2BYQL9RK2M3WZ_ejd = 28;
            control.dje_zPFJZLHUY358ZRLQ_ejd = 28;
            control.Margin = new System.Windows.Thickness(0, topMargin, 0, 0);
            control.dje_zM4UA8QAB_ejd = System.Windows.Controls.Orientation.Vertical;
            control.Tag = (object)mode;
            control.Template = (System.Windows.Controls.ControlTemplate)this.FindResource(LocalizedText.htr(-1438955616));
            control.FocusVisualStyle = (System.Windows.Style)this.FindResource(LocalizedText.htr(-1438955697));
            control.Click += new System.Windows.RoutedEventHandler((object
                    sender,
                    System.Windows.RoutedEventArgs
                    args) => {
                Morph.AppMode appMode = (Morph.AppMode)((AppModeButton)sender).Tag;
                // Writes the mode only when it differs from the current one, so clicking the
                // active button does not set AppMode again.
                if (appMode != this.GetMainWindow().AppMode) {
                    this.GetMainWindow().AppMode = appMode;
                }
                
                // Runs on every click, including one on the already active button, so each mode
                // button's IsChecked is recomputed from the window's AppMode.
                this.UpdateModeSelection();
            });
            control.Tag = (object)mode;
            Morph.Wpf.Common.Utils.WpfUtil.AddGridRow(this, default(System.Nullable<System.Windows.GridLength>), default(System.Nullable<double>));
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(control, this, 0, this.RowDefinitions.Count - 1, 1, 1);
            return control;
        }
        
        private
        void
        OnDataConnectorsClick(
            object
            sender,
            System.Windows.RoutedEventArgs
            e) {
            // Passes a null owner window to the dialog.
            Morph.DataConnectors.DataConnectorsDialog.ShowDataConnectorsDialog(default(System.Windows.Window));
        }
        
        /// <summary>
        /// Does nothing until a main window is set. Otherwise each AppModeButton child is checked
        /// exactly when its Tag equals the window's AppMode; with AppMode set to Explorer, only the
        /// explorer button ends up checked and the other two are unchecked. Children of any other
        /// type are skipped by OfType.
        /// </summary>
        public
        void
        UpdateModeSelection() {
            if (this.GetMainWindow() != default(Morph.MainWindow)) {
                foreach (AppModeButton item in this.Children.OfType<AppModeButton>()) {
                    item.IsChecked = new System.Nullable<bool>(this.GetMainWindow().AppMode == (Morph.AppMode)item.Tag);
                }
            }
        }
        
        private
        void
        UpdateGetDatabaseActionContent() {
            // Chooses between the error appearance and the normal one solely from the repository
            // manager's IsError flag.
            if (Morph.DataConnectors.DataConnectorRepositoryManager.IsError) {
                this._lwRepositories_btnAddDatabase.rup(ResourceImages.iss(LocalizedText.htr(-1438955641)));
                // The tooltip joins the retrieval-error message, a localized string and the
                // exception's message; since it reads Exception.Message, it expects Exception to
                // be set whenever IsError is true.
                this._lwRepositories_btnAddDatabase.ToolTip = (Morph.DataConnectors.DataConnectorComboBox.MsgRetrievalError + LocalizedText.htr(-1438925991) + Morph.DataConnectors.DataConnectorRepositoryManager.Exception.Message);
            }
            else {
                this._lwRepositories_btnAddDatabase.ruq();
                // Clearing the tooltip on recovery stops an old error message from showing after a
                // successful load.
                this._lwRepositories_btnAddDatabase.ToolTip = default(string);
            }
        }
        
        private
        void
        OnRepositoryStateChanged(
            object
            sender,
            System.EventArgs
            e) {
            this.UpdateGetDatabaseActionContent();
        }
        
        /// <summary>
        /// Places a collapsed, 85-wide drop overlay in the given row on top of the mode button
        /// already there, and wires its drag events; it adds no row of its own, so the row must
        /// already exist.
        /// </summary>
        private
        void
        AddRecentElementsControl(
            int
            row) {
            this._lwRepositories_elementControl_recentDatabaseConnections = new DropOverlayPanel() {
                        Width = 85,
                        Visibility = System.Windows.Visibility.Collapsed
                    };
            this._lwRepositories_elementControl_recentDatabaseConnections.DragEnter += new System.Windows.DragEventHandler(this.OnWorkflowDragEnter);
            this._lwRepositories_elementControl_recentDatabaseConnections.DragLeave += new System.Windows.DragEventHandler(this.OnWorkflowDragLeave);
            this._lwRepositories_elementControl_recentDatabaseConnections.DragOver += new System.Windows.DragEventHandler((object
                    sender,
                    System.Windows.DragEventArgs
                    e) => {
                // The bool result is ignored; the call runs for its side effect of setting
                // e.Effects on every drag-over, which keeps the cursor in step with the dragged
                // data.
                this.IsDatabasesDropAllowedForData(sender, e);
            });
            this._lwRepositories_elementControl_recentDatabaseConnections.Drop += new System.Windows.DragEventHandler(this.OnWorkflowDrop);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this._lwRepositories_elementControl_recentDatabaseConnections, this, 0, row, 1, 1);
        }
        
        public
        void
        ShowWorkflowDropHint(
            System.Collections.ArrayList
            items) {
            // Starts from a default text that is replaced only when exactly one item is dragged
            // and it is a FileListItem. A folder gets one text and a file whose extension matches
            // a fixed value gets another; anything else, including two or more items, keeps the
            // default.
            string localizedString = LocalizedText.htr(-1438934899);
            if (items.Count == 1) {
                if (items[0] is Morph.FileManager.FileListItem fileListItem) {
                    if (fileListItem.IsFolder) {
                        localizedString = LocalizedText.htr(-1438955639);
                    }
                    else if (Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(Morph.CSContracts.Util.StringUtil.PrependIfNotStartsWith(fileListItem.Extension, LocalizedText.htr(-1438937669)), LocalizedText.htr(-1438955545))) {
                        localizedString = LocalizedText.htr(-1438955542);
                    }
                }
            }
            
            this._lwRepositories_elementControl_recentDatabaseConnections.Text = localizedString;
            // Resets the same flag that UpdateDatabasesDragInfo sets, so each showing starts as
            // not-dropping until a valid DragEnter turns it on.
            this._lwRepositories_elementControl_recentDatabaseConnections.dje_zZKX92KZ7_ejd = false;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, this._lwRepositories_elementControl_recentDatabaseConnections);
            // ZIndex 1 lifts the overlay above the mode button that shares its row, so the overlay
            // is the element the drag lands on.
            System.Windows.Controls.Panel.SetZIndex(this._lwRepositories_elementControl_recentDatabaseConnections, 1);
        }
        
        public
        void
        HideWorkflowDropHint() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this._lwRepositories_elementControl_recentDatabaseConnections);
        }
        
        private
        void
        UpdateDatabasesDragInfo(
            bool
            isDropping) {
            this._lwRepositories_elementControl_recentDatabaseConnections.dje_zZKX92KZ7_ejd = isDropping;
        }
        
        /// <summary>
        /// Accepts only FileDrop data whose paths CanFolderOrFilesBeOpened approves, and reports
        /// Move for it; anything else returns false.
        /// </summary>
        private
        bool
        IsDatabasesDropAllowedForData(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            // Setting None first means a rejected drag never keeps an effect left from an earlier
            // event.
            e.Effects = System.Windows.DragDropEffects.None;
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
                if (Morph.Workflow.FileSystemActionHelper.CanFolderOrFilesBeOpened((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop))) {
                    e.Effects = System.Windows.DragDropEffects.Move;
                    return true;
                }
            }
            
            return false;
        }
        
        private
        void
        OnWorkflowDragEnter(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            // Only an acceptable drag turns the flag on, while DragLeave clears it without
            // checking the data.
            if (this.IsDatabasesDropAllowedForData(sender, e)) {
                this.UpdateDatabasesDragInfo(true);
            }
            
        }
        
        private
        void
        OnWorkflowDragLeave(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            this.UpdateDatabasesDragInfo(false);
        }
        
        private
        void
        OnWorkflowDrop(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            // Re-validates, because Drop can still arrive for data that DragOver rejected; on
            // rejection the event is left unhandled.
            if (!this.IsDatabasesDropAllowedForData(sender, e)) {
                return;
            }
            
            this.HideWorkflowDropHint();
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
                string[] dragFolderOrFiles = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                // Switches to the workflow editor and hides its home screen before handing the
                // paths to HandleFilesDrop, with no drop point.
                this.GetMainWindow().AppMode = Morph.AppMode.WorkflowEditor;
                this.GetMainWindow().WorkflowAppControl.HideHomeScreen(true);
                this.GetMainWindow().WorkflowAppControl.HandleFilesDrop(dragFolderOrFiles, default(System.Nullable<System.Windows.Point>));
            }
            
            e.Handled = true;
        }
        
        /// <summary>
        /// Same layout as the workflow overlay, but with a fixed text set at creation and the
        /// explorer drag handlers; DragLeave is a lambda that clears the flag.
        /// </summary>
        private
        void
        AddRecentFilesControl(
            int
            row) {
            this._lwRepositories_getDatabaseAction = new DropOverlayPanel() {
                            Text = LocalizedText.htr(-1438955521),
                            Width = 85,
                            Visibility = System.Windows.Visibility.Collapsed
                        };
            this._lwRepositories_getDatabaseAction.DragEnter += new System.Windows.DragEventHandler(this.OnExplorerDragEnter);
            this._lwRepositories_getDatabaseAction.DragLeave += new System.Windows.DragEventHandler((object
                    sender,
                    System.Windows.DragEventArgs
                    e) => {
                this.UpdateFilesDragInfo(false);
            });
            this._lwRepositories_getDatabaseAction.DragOver += new System.Windows.DragEventHandler(this.OnExplorerDragOver);
            this._lwRepositories_getDatabaseAction.Drop += new System.Windows.DragEventHandler(this.OnExplorerDrop);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this._lwRepositories_getDatabaseAction, this, 0, row, 1, 1);
        }
        
        /// <summary>
        /// The text is fixed at creation, unlike in ShowWorkflowDropHint, so this only resets the
        /// flag, shows the overlay and raises it to ZIndex 1.
        /// </summary>
        public
        void
        ShowExplorerDropHint() {
            this._lwRepositories_getDatabaseAction.dje_zZKX92KZ7_ejd = false;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, this._lwRepositories_getDatabaseAction);
            System.Windows.Controls.Panel.SetZIndex(this._lwRepositories_getDatabaseAction, 1);
        }
        
        public
        void
        HideExplorerDropHint() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this._lwRepositories_getDatabaseAction);
        }
        
        private
        void
        UpdateFilesDragInfo(
            bool
            isDropping) {
            this._lwRepositories_getDatabaseAction.dje_zZKX92KZ7_ejd = isDropping;
        }
        
        /// <summary>
        /// Accepts an ArrayList payload that is non-empty and whose first element is a
        /// FileListItem, reporting Move. Only that first element is checked, so a list starting
        /// with a FileListItem is accepted whatever follows it.
        /// </summary>
        private
        bool
        IsFilesDropAllowedForData(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            e.Effects = System.Windows.DragDropEffects.None;
            if (e.Data.GetDataPresent(typeof(System.Collections.ArrayList))) {
                System.Collections.ArrayList collection = (System.Collections.ArrayList)e.Data.GetData(typeof(System.Collections.ArrayList));
                if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(collection) && collection[0] is Morph.FileManager.FileListItem) {
                    e.Effects = System.Windows.DragDropEffects.Move;
                    return true;
                }
            }
            
            return false;
        }
        
        private
        void
        OnExplorerDragEnter(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            if (this.IsFilesDropAllowedForData(sender, e)) {
                this.UpdateFilesDragInfo(true);
            }
            
        }
        
        private
        void
        OnExplorerDragOver(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            this.IsFilesDropAllowedForData(sender, e);
        }
        
        private
        void
        OnExplorerDrop(
            object
            sender,
            System.Windows.DragEventArgs
            e) {
            if (!this.IsFilesDropAllowedForData(sender, e)) {
                return;
            }
            
            // The dropped list is not passed along; AddToCatalog is called with no arguments on
            // the file manager control's ydw member.
            this.GetMainWindow().FileManagerAppControl.ydw.AddToCatalog();
            this.HideExplorerDropHint();
            e.Handled = true;
        }
        
        public
        Morph.MainWindow
        GetMainWindow() {
            return this._mainWindow;
        }
        
        public
        void
        SetMainWindow(
            Morph.MainWindow
            mainWindow) {
            // Storing the window and then re-running UpdateModeSelection checks the button for the
            // window's current mode straight away.
            this._mainWindow = mainWindow;
            this.UpdateModeSelection();
        }
    }
}
