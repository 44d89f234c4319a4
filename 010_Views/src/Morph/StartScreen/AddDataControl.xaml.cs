/*
 * Provides the start-screen panel for bringing data into the workflow: file imports (single or
 * multiple), cloud sources, generators, database connector queries, catalog assets, server
 * datasets and clipboard paste. The constructor builds the import, cloud and generator dropdowns
 * once from ActionCatalog2 mappings. The query dropdown is rebuilt on every opening so recent
 * connectors stay current. Each menu item stores its ActionDescriptor or connector name in Tag,
 * and click handlers read it back to create an action through AddAction or to open the query
 * window. Button state is recomputed on Load and on clipboard changes. Dispose unsubscribes from
 * the shared ClipboardMonitor.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.DataConnectors;
using Morph.Interop;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace Morph.StartScreen
{
    internal partial class AddDataControl : UserControl
    {
        public AddDataControl()
        {
            // In the designer the control returns before InitializeComponent, so no catalog,
            // clipboard or global services are touched.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            InitializeComponent();

            InitializeActionsMenu(btnImport.GetMenu().Items, ActionCatalog2.GetFileConnectorMappings(), false);
            // Uses the same file mappings as the single import; the true flag is captured by each
            // item's click handler so AddAction takes the multi-file path.
            InitializeActionsMenu(btnImportMultiple.GetMenu().Items, ActionCatalog2.GetFileConnectorMappings(), true);
            InitializeCloudMenu(btnCloud.GetMenu().Items);
            InitializeActionsMenu(btnGenerate.GetMenu().Items, ActionCatalog2.GetGeneratorConnectorMappings(), false);

            Loaded += control_Loaded;
            // ClipboardMonitor.Instance is shared for the whole process, so this subscription
            // keeps the control referenced until Dispose removes it.
            ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
        }

        public void Dispose()
        {
            ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;
        }

        #region Event handling

        private void control_Loaded(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnQuery_MenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            InitializeDataConnectorsMenu(btnQuery.GetMenu().Items, Window.GetWindow(this));
        }

        private void btnRetrieveCatalogItem_Click(object sender, RoutedEventArgs e)
        {
            RetrieveCatalogAsset();
        }

        private void btnReceiveFromServer_Click(object sender, RoutedEventArgs e)
        {
            ReceiveFromServer();
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            PasteData();
        }

        private void clipboardMonitor_ClipboardChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }
        #endregion

        #region Public methods

        public void SetAvailabilityOfControls()
        {
            // The catalog and receive buttons are shown only while the server link reports
            // Connected; in any other state they are hidden.
            WpfUtil.SetVisibility(ServerLinkManager.GetConnectionState() == ConnectionState.Connected,
                new UIElement[] { btnRetrieveCatalogItem, btnReceiveFromServer });

            // Paste stays disabled unless the clipboard currently holds text.
            WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), new UIElement[] { btnPaste });
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns the connector only if it exists and is a DbDataConnectorBase. When it is missing
        /// or of another kind, it shows an error to the owner, drops the name from the recent list
        /// so it is not offered again, and returns null. It also returns null, with no message,
        /// when the repository cannot be obtained.
        /// </summary>
        public static DataConnectorBase FindAndValidateDataConnector(string name, Window? owner)
        {
            var repository = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
            if (repository != null)
            {
                var connector = repository.FindByKey(name);
                // An empty message after the checks means the connector passed both of them.
                string message = string.Empty;
                if (connector == null)
                {
                    message = string.Format(Localizer.Localize("Could not find connector \"{0}\"."), name);
                }
                else if (connector is not DbDataConnectorBase)
                {
                    message = string.Format(Localizer.Localize("\"{0}\" is not a database connector."), name);
                }

                if (!string.IsNullOrEmpty(message))
                {
                    ErrorDisplay.ShowMessage(message, owner);
                    Global.RecentDataConnectorsManager.Remove(name);

                    return null;
                }

                return connector;
            }

            return null;
        }

        /// <summary>
        /// Clears and refills the menu on each call: up to five recent connectors and a separator
        /// (only if any exist), then "Other", a separator and "New".
        /// </summary>
        public static void InitializeDataConnectorsMenu(ItemCollection menuItems, Window? owner)
        {
            menuItems.Clear();

            if (Global.RecentDataConnectorsManager.RecentItems.Count > 0)
            {
                // Take(5) keeps the first five entries in RecentItems order; with three entries
                // all three are shown.
                foreach (var item in Global.RecentDataConnectorsManager.RecentItems.Take(5))
                {
                    // The connector name serves as caption, help text and Tag, and
                    // QueryRecentDataConnector reads it back from Tag when the item is clicked.
                    menuItems.Add(ActionButtonFactory.CreateMenuItem(item, ImageLoader.GetImage("_DataConnector"), item, item,
                        (s, e) => QueryRecentDataConnector((ActionMenuItem)s, owner)));
                }

                menuItems.Add(new Separator());
            }

            var mnuOtherDataConnector = ActionButtonFactory.CreateMenuItem(Localizer.Localize("Other Data Connector..."), ImageLoader.GetImage("_DataConnector"),
                Localizer.Localize("Browse to find a data connector"), null, OnQueryOtherDataConnector);

            menuItems.Add(mnuOtherDataConnector);

            // The separator is kept in a variable so the deferred check below can hide it together
            // with the "Other" item.
            var separator = new Separator();
            menuItems.Add(separator);

            menuItems.Add(ActionButtonFactory.CreateMenuItem(Localizer.Localize("New Data Connector..."), ImageLoader.GetImage("CreateConnector"),
            Localizer.Localize("Create a new data connector"), null, OnAddDataConnector));

            // This runs later on the UI dispatcher. It hides "Other" and its separator unless the
            // repository holds at least one connector of class QueryDataConnector; "New" always
            // stays visible.
            UiDispatcher.Enqueue(() =>
            {
                var connectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
                WpfUtil.SetVisibility(connectors != null && connectors.OfClass("QueryDataConnector").Any(),
                     mnuOtherDataConnector, separator);
            }, false, Global.MainWindow);

            void OnQueryOtherDataConnector(object sender, RoutedEventArgs e)
            {
                QueryOtherDataConnector();
            }

            void OnAddDataConnector(object sender, RoutedEventArgs e)
            {
                AddDataConnector();
            }
        }

        /// <summary>
        /// Validation is deferred with the window opening, so an invalid recent entry shows its
        /// error and is pruned instead of opening the query window.
        /// </summary>
        private static void QueryRecentDataConnector(ActionMenuItem mnuRecentDataConnector, Window? owner)
        {
            var name = (string)mnuRecentDataConnector.Tag;

            UiDispatcher.Enqueue(() =>
            {
                if (FindAndValidateDataConnector(name, owner) != null)
                {
                    Queries.QueryWindow.ShowQueryWindow(name, true, false);
                }
            }, true, null);
        }

        /// <summary>
        /// An empty name opens the query window without a preselected connector.
        /// </summary>
        public static void QueryOtherDataConnector()
        {
            UiDispatcher.Enqueue(() => Queries.QueryWindow.ShowQueryWindow(string.Empty, false, false), true, null);
        }

        private static void AddDataConnector()
        {
            UiDispatcher.Enqueue(() => Queries.QueryWindow.ShowQueryWindowInAddConnectorMode(string.Empty, null), true, null);
        }

        /// <summary>
        /// Adds one item per descriptor in list order; an empty list leaves the menu empty.
        /// </summary>
        public static void InitializeActionsMenu(ItemCollection menuItems, List<ActionDescriptor> mappings, bool importMultipleFiles)
        {
            menuItems.Clear();

            foreach (var tdni in mappings)
            {
                var menuItem = ActionButtonFactory.CreateMenuItem(tdni.DisplayName, tdni.Image, tdni.MiniHelp, tdni,
                    (s, e) =>
                    {
                        AddAction((ActionMenuItem)s, importMultipleFiles);
                    }
                );

                menuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// Places the web API import first, then a separator, then one item for each cloud mapping;
        /// every item adds its action as a single-file import.
        /// </summary>
        public static void InitializeCloudMenu(ItemCollection menuItems)
        {
            menuItems.Clear();

            var tdniCloud = ActionCatalog2.GetCloudMapping(typeof(ImportWebApiAction));
            menuItems.Add(ActionButtonFactory.CreateMenuItem(tdniCloud.DisplayName, tdniCloud.Image, tdniCloud.MiniHelp, tdniCloud, OnAddAction));

            menuItems.Add(new Separator());

            foreach (var tdni in ActionCatalog2.GetCloudMappings())
            {
                var menuItem = ActionButtonFactory.CreateMenuItem(tdni.DisplayName, tdni.Image, tdni.MiniHelp, tdni, OnAddAction);
                menuItems.Add(menuItem);
            }

            void OnAddAction(object sender, RoutedEventArgs e)
            {
                AddAction((ActionMenuItem)sender, false);
            }
        }

        /// <summary>
        /// Hides the start screen, applies pending side-bar edits, then creates the action from the
        /// descriptor in the item's Tag. It asks for a file, files or folder as the action needs,
        /// and adds the action as a new table in the selected workspace.
        /// </summary>
        private static void AddAction(ActionMenuItem mnuAction, bool importMultipleFiles)
        {
            Global.WorkflowAppControl.HideStartScreen(true);

            // If pending edits cannot be applied, nothing is added, although the start screen has
            // already been hidden.
            if (Global.SideBar.TryApplyChanges(true) == false)
            {
                return;
            }

            var tdni = (ActionDescriptor)mnuAction.Tag;
            // Creates the action through the parameterless constructor of the descriptor's action
            // type.
            var action = (ActionBase)Activator.CreateInstance(tdni.GetActionType());
            action.AutoStatus = ActionCatalog2.GetAutoStatus(tdni);

            string? fileName = null;
            bool addLinkLabel = false;

            AnalysisView? analysisView = null;

            if (action is IActionWithInputFile actionWithInputFile)
            {
                // In multi-file mode the input definition switches to Search and the picker
                // collects files of the same type. fileName stays null, so the table is added to
                // history.
                if (importMultipleFiles)
                {
                    actionWithInputFile.InputFileDefinition.Mode = Morph.CSContracts.InputFileDefinitionMode.Search;

                    addLinkLabel = MultiFileImporter.ChooseInputFileAndAddFilesOfSameType(actionWithInputFile.InputFileDefinition, null,
                        actionWithInputFile.SearchExtensions, Global.MainWindow);
                }
                else
                {
                    var filePath = FileDialogHelper.ChooseFile(false, true, Global.Project.FilePath, actionWithInputFile.DefaultExtension,
                        actionWithInputFile.Filter, string.Empty, true, true, string.Empty, Global.MainWindow);
                    // Cancelling the file dialog ends here without adding anything.
                    if (string.IsNullOrEmpty(filePath))
                    {
                        return;
                    }

                    actionWithInputFile.InputFileDefinition.FileName.Value = filePath;
                    // For example, "C:\data\sales.csv" gives the table name "sales.csv".
                    fileName = Path.GetFileName(filePath);
                    addLinkLabel = true;
                }

                // Only file-input actions get an analysis view; for folder and other actions it
                // stays null.
                analysisView = FileSystemActionHelper.TryInitialize(action, Global.Project, Global.Module, Global.MainWindow);
            }
            else if (action is FileListAction fileListAction)
            {
                var folderPath = FolderPicker.ChooseFolder("Select a folder", string.Empty, Global.MainWindow);

                if (string.IsNullOrEmpty(folderPath))
                {
                    return;
                }

                fileListAction.FolderPath.Value = folderPath;
                // For "C:\data\reports" the name is "reports". A path ending in a separator yields
                // an empty name, which then counts as no name for history.
                fileName = Path.GetFileName(folderPath);
                addLinkLabel = true;
            }
            else if (action is FolderListAction folderListAction)
            {
                var folderPath = FolderPicker.ChooseFolder("Select a folder", string.Empty, Global.MainWindow);

                if (string.IsNullOrEmpty(folderPath))
                {
                    return;
                }

                folderListAction.FolderPath.Value = folderPath;
                fileName = Path.GetFileName(folderPath);
                addLinkLabel = true;
            }

            // History is recorded only when no file or folder name was taken, as in multi-file
            // imports, generators and other actions without input.
            var addToHistory = string.IsNullOrEmpty(fileName);
            if (addLinkLabel)
            {
                // A fixed-width text import never gets a link label, even after a file was chosen.
                addLinkLabel = action is not ImportFixedWidthTextAction;
            }

            // The action goes in as a one-element collection at a position computed for the
            // selected workspace.
            Global.WorkArea.AddTableToSelectedWorkspace([action], PointResolver.GetNewTablePosition(Global.WorkArea.SelectedWorkspace, null),
                fileName, addToHistory, addLinkLabel, analysisView);
        }

        public static void RetrieveCatalogAsset()
        {
            // The dialog returns null when cancelled, and then nothing changes.
            var assetAction = Catalog.RetrieveCatalogAssetDialog.ShowRetrieveCatalogAssetDialog(Global.MainWindow);

            if (assetAction != null)
            {
                Global.WorkflowAppControl.HideStartScreen(true);

                // Passing a null position leaves placement to AddTableToSelectedWorkspace; the
                // asset path becomes the table name and the table is added to history without a
                // link label.
                Global.WorkArea.AddTableToSelectedWorkspace([assetAction], null, assetAction.AssetPath, true, false, null);
            }
        }

        public static void ReceiveFromServer()
        {
            Global.WorkflowAppControl.ReceiveDatasetFromServer();
        }

        public static void PasteData()
        {
            Global.WorkflowAppControl.PasteData();
        }
        #endregion
    }
}
