/*
 * Builds the export toolbar's drop-down menus and routes the user's choices to application
 * services. The constructor fills the file, folder, database and other action menus from
 * ActionCatalog lists. The connector menu is rebuilt each time it opens, from the recent-connector
 * list plus fixed entries. Choosing an action creates it by type, asks for an input file or folder
 * when it needs one, and passes it to hek().mjd. The paste button follows the clipboard through a
 * subscription made on Loaded and removed only by UnsubscribeClipboard.
 */
namespace Workbench {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;

    internal sealed class ExportActionsPanel : UserControl, IComponentConnector {
        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ConnectorDropdown connectorMenuButton;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ConnectorDropdown fileActionsButton;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ConnectorDropdown folderActionsButton;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ToolbarButton historyButton;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ConnectorDropdown databaseActionsButton;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ConnectorDropdown otherActionsButton;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ToolbarButton pasteButton;

        private bool contentLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportActionsPanel" /> class.
        /// </summary>
        public ExportActionsPanel() {
            // In the designer nothing is loaded or populated, so the named fields stay null.
            if (WpfUtil.IsDesignMode()) {
                return;
            }
            this.InitializeComponent();
            // The file and folder menus list the same cky() actions. Only reuseInputFile differs,
            // and it decides whether an action gets its input through mvf or through an open-file
            // dialog.
            PopulateActionItems(this.fileActionsButton.qke().Items, ActionCatalog.cky(), false);
            PopulateActionItems(this.folderActionsButton.qke().Items, ActionCatalog.cky(), true);
            PopulateActionItems(this.databaseActionsButton.qke().Items, ActionCatalog.cla(), false);
            PopulateActionItems(this.otherActionsButton.qke().Items, ActionCatalog.cle(), false);
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        /// <summary>
        /// This is the only place the clipboard handler is removed; the panel has no Unloaded
        /// handler.
        /// </summary>
        public void UnsubscribeClipboard() {
            global::AppContext.hdy().ClipboardChanged -= new EventHandler(this.OnClipboardChanged);
        }

        /// <summary>
        /// Each Loaded event adds one handler. The paste button is synced immediately instead of
        /// waiting for the next clipboard change.
        /// </summary>
        private void OnLoaded(object sender, EventArgs args) {
            global::AppContext.hdy().ClipboardChanged += new EventHandler(this.OnClipboardChanged);
            this.UpdatePasteButton();
        }

        /// <summary>
        /// Runs before the connector drop-down opens, so the recent list is rebuilt each time.
        /// </summary>
        private void dje_z65NPRRRAQ2BYL4ZDVMB33_ejd(object e, CancelEventArgs s) {
            ExportActionsPanel.PopulateRecentMenu(this.connectorMenuButton.qke().Items);
        }

        private void dje_z22TZQLFHCNUKDWEYK43YZ_ejd(object e, RoutedEventArgs s) {
            ExportActionsPanel.StepBack();
        }

        private void dje_z7XDDS8NC4EDNL5Z_ejd(object e, RoutedEventArgs s) {
            ExportActionsPanel.StepForward();
        }

        private void OnClipboardChanged(object sender, EventArgs args) {
            this.UpdatePasteButton();
        }

        private void UpdatePasteButton() {
            WpfUtil.EnableControls(global::AppContext.hek().mjl(), this.pasteButton);
        }

        /// <summary>
        /// Accepts a connector only when it exists and is a DbDataConnectorBase. A missing or
        /// non-database connector shows a message built around the name, passes the name to
        /// hds().boe, and returns null. A null registry also returns null, but without a message.
        /// </summary>
        public static DataConnectorBase FindConnectorOrReport(string connectorName) {
            DataConnectorCollection connectors = ConnectorRegistry.gfd();
            if (connectors != null) {
                DataConnectorBase connector = connectors.FindByKey(connectorName);
                string message = string.Empty;
                if (connector == null) {
                    message = (Strings.apm(155920855) + connectorName) + Strings.apm(155920841);
                } else if (!(connector is DbDataConnectorBase)) {
                    message = (Strings.apm(155920855) + connectorName) + Strings.apm(155920772);
                }
                if (!string.IsNullOrEmpty(message)) {
                    AccessGuard.axv(message);
                    global::AppContext.hds().boe(connectorName);
                    return null;
                }
                return connector;
            }
            return null;
        }

        /// <summary>
        /// Clears and rebuilds the menu. When aow accepts the recent list, its first five names
        /// each become an item tagged with the name, followed by a separator. The manage item, a
        /// separator and the editor item always follow. The manage item and its separator are shown
        /// later through UiDispatcher.dvt, and only if the registry holds a connector of the class
        /// named in the check.
        /// </summary>
        public static void PopulateRecentMenu(ItemCollection items) {
            items.Clear();
            if (CollectionChecks.aow<string>(global::AppContext.hds().boa())) {
                foreach (string recent in global::AppContext.hds().boa().Take<string>(5)) {
                    items.Add(MenuItemFactory.gkb(recent, global::AppContext.hff(Strings.apm(155920477)), recent, recent, (sender, args) => ExportActionsPanel.OpenRecentConnector((ActionMenuItem) sender)));
                }
                items.Add(new Separator());
            }
            ActionMenuItem manageItem = MenuItemFactory.gkb(Strings.apm(155920480), global::AppContext.hff(Strings.apm(155920406)), Strings.apm(155920439), null, (sender, args) => ExportActionsPanel.OpenConnectorManager());
            items.Add(manageItem);
            Separator separator = new Separator();
            items.Add(separator);
            items.Add(MenuItemFactory.gkb(Strings.apm(155920596), global::AppContext.hff(Strings.apm(155920584)), Strings.apm(155920618), null, (sender, args) => ExportActionsPanel.OpenConnectorEditor()));
            UiDispatcher.dvt(delegate {
                DataConnectorCollection connectors = ConnectorRegistry.gfd();
                WpfUtil.SetVisibility((connectors != null) && connectors.OfClass(Strings.apm(155885131)).Any<DataConnectorBase>(), manageItem, separator);
            }, false, global::AppContext.hdw());
        }

        /// <summary>
        /// The connector name is checked again when the dispatched work runs, so a connector that
        /// no longer resolves is reported instead of opened.
        /// </summary>
        private static void OpenRecentConnector(ActionMenuItem item) {
            string connectorName = (string) item.Tag;
            UiDispatcher.dvt(delegate {
                if (ExportActionsPanel.FindConnectorOrReport(connectorName) != null) {
                    dje_zN8JZE8DAMCLA45RK6B4LF_ejd.tlo(connectorName, true, null);
                }
            }, true, null);
        }

        public static void OpenConnectorManager() {
            UiDispatcher.dvt(delegate { dje_zN8JZE8DAMCLA45RK6B4LF_ejd.tlo(string.Empty, false, null); }, true, null);
        }

        private static void OpenConnectorEditor() {
            UiDispatcher.dvt(delegate {
                dje_zN8JZE8DAMCLA45RK6B4LF_ejd.tlp(string.Empty, null);
            }, true, null);
        }

        /// <summary>
        /// Each item holds its ActionDescriptor in Tag, and the lambda captures reuseInputFile, so
        /// every item in a menu passes the same flag.
        /// </summary>
        public static void PopulateActionItems(ItemCollection items, List<ActionDescriptor> actions, bool reuseInputFile) {
            items.Clear();
            foreach (ActionDescriptor descriptor in actions) {
                items.Add(MenuItemFactory.gkb(descriptor.DisplayName, descriptor.Image, descriptor.ity(), descriptor, (sender, args) => ExportActionsPanel.AddActionFromMenu((ActionMenuItem) sender, reuseInputFile)));
            }
        }

        /// <summary>
        /// pho(true) runs first, then wxq(true). Only an explicit false stops here; true or null
        /// continue. The action is created from the descriptor's its() type, which needs a public
        /// parameterless constructor. Input-file actions are tested before the folder actions, so a
        /// type that is both takes the file path.
        /// </summary>
        private static void AddActionFromMenu(ActionMenuItem item, bool reuseInputFile) {
            global::AppContext.hdw().pho(true);
            bool? dialogResultOrNull = global::AppContext.hdw().peo().wxq(true);
            if (dialogResultOrNull != false) {
                ActionBase action = (ActionBase) Activator.CreateInstance(((ActionDescriptor) item.Tag).its());
                string sourceName = null;
                bool hasSource = false;
                if (action is IActionWithInputFile) {
                    IActionWithInputFile actionWithInputFile = (IActionWithInputFile) action;
                    // In this branch mvf fills the definition, its result becomes hasSource, and
                    // sourceName stays null.
                    if (reuseInputFile) {
                        actionWithInputFile.InputFileDefinition.Mode = InputFileDefinitionMode.SpecificFile;
                        hasSource = dje_z8WDG3H4YGGU9F6BNJNW94UTLGCLZ4HAPD7SD9MQH_ejd.mvf(actionWithInputFile.InputFileDefinition, actionWithInputFile.SearchExtensions, global::AppContext.hdw());
                    } else {
                        string filePath = FileDialogs.vqp(false, true, global::AppContext.hem().FilePath, actionWithInputFile.DefaultExtension, actionWithInputFile.Filter, string.Empty, true, string.Empty);
                        // Cancelling the dialog returns without adding anything.
                        if (string.IsNullOrEmpty(filePath)) {
                            return;
                        }
                        actionWithInputFile.InputFileDefinition.FileName.Value = filePath;
                        // Only the last path segment is kept: C:\data\sales.csv gives sales.csv.
                        sourceName = System.IO.Path.GetFileName(filePath);
                        hasSource = true;
                    }
                    ActionBinder.bhg(action, global::AppContext.hem(), global::AppContext.hen());
                } else if (action is FileListAction) {
                    FileListAction fileListAction = (FileListAction) action;
                    string folderPath = FolderPicker.ckp(Strings.apm(155867514), true, string.Empty);
                    if (string.IsNullOrEmpty(folderPath)) {
                        return;
                    }
                    fileListAction.FolderPath.Value = folderPath;
                    // C:\data\in gives in. A path ending in a separator gives an empty string,
                    // which counts as no source name below.
                    sourceName = System.IO.Path.GetFileName(folderPath);
                    hasSource = true;
                } else if (action is FolderListAction) {
                    FolderListAction folderListAction = (FolderListAction) action;
                    string selectedPath = FolderPicker.ckp(Strings.apm(155867514), true, string.Empty);
                    if (string.IsNullOrEmpty(selectedPath)) {
                        return;
                    }
                    folderListAction.FolderPath.Value = selectedPath;
                    sourceName = System.IO.Path.GetFileName(selectedPath);
                    hasSource = true;
                }
                // Actions with no input step arrive here with sourceName null and hasSource false.
                bool noSourceName = string.IsNullOrEmpty(sourceName);
                global::AppContext.hek().mjd(action, new Point?(GridMath.fqv(global::AppContext.hek().mhq(), null)), sourceName, noSourceName, hasSource);
            }
        }

        public static void StepBack() {
            global::AppContext.hdw().pgf();
        }

        public static void StepForward() {
            global::AppContext.hdw().pgg();
        }

        /// <summary>
        /// Loads the XAML once; contentLoaded makes repeat calls return immediately.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            Uri uriResource = new Uri(Strings.apm(155920554), UriKind.Relative);
            Application.LoadComponent(this, uriResource);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Stores each named element in its field by connection ID. Unknown IDs set contentLoaded.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.connectorMenuButton = (ConnectorDropdown) target;
                    return;

                case 2:
                    this.fileActionsButton = (ConnectorDropdown) target;
                    return;

                case 3:
                    this.folderActionsButton = (ConnectorDropdown) target;
                    return;

                case 4:
                    this.historyButton = (ToolbarButton) target;
                    return;

                case 5:
                    this.databaseActionsButton = (ConnectorDropdown) target;
                    return;

                case 6:
                    this.otherActionsButton = (ConnectorDropdown) target;
                    return;

                case 7:
                    this.pasteButton = (ToolbarButton) target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
