namespace Views
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Project settings panel with notes and several tabs.
    /// </summary>
    internal sealed partial class ProjectSettingsPanel : ProjectPanelBase
    {
        #region Fields

        /// <summary>
        /// The tab selected last, shared by all instances.
        /// </summary>
        private static int selectedTab;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSettingsPanel"/> class.
        /// </summary>
        public ProjectSettingsPanel()
        {
            // Restoring the shared index before subscribing to CurrentChanging means this initial
            // selection never triggers the apply-changes prompt.
            this.InitializeComponent();
            this.tabControl.SelectedIndex = GetSelectedTab();
            this.tabControl.Items.CurrentChanging += this.OnTabChanging;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the index of the selected tab.
        /// </summary>
        public static int GetSelectedTab()
        {
            return selectedTab;
        }

        /// <summary>
        /// Sets the index of the selected tab.
        /// </summary>
        public static void SetSelectedTab(int index)
        {
            selectedTab = index;
        }

        /// <summary>
        /// Refreshes all tabs when the panel is loaded.
        /// </summary>
        public override void OnLoaded()
        {
            // The note is loaded from the default project, and the tabs are refreshed each time
            // the panel loads.
            this.notesEditor.Note = AppServices.GetDefault().Note;
            this.connectionTab.Refresh();
            this.connectorList.RebuildConnectorList();
            this.summaryTab.Refresh();
            this.remoteTab.RefreshAll();
        }

        /// <summary>
        /// Selects the remote tab.
        /// </summary>
        public void SelectRemoteTab()
        {
            this.tabControl.SelectedItem = this.remoteTabItem;
        }

        /// <summary>
        /// Gets whether the connection tab is selected.
        /// </summary>
        public bool IsConnectionTabSelected()
        {
            return this.tabControl.SelectedItem == this.connectionTabItem;
        }

        /// <summary>
        /// Gets whether the remote tab is selected.
        /// </summary>
        public bool IsRemoteTabSelected()
        {
            return this.tabControl.SelectedItem == this.remoteTabItem;
        }

        /// <summary>
        /// Gets whether the summary tab is selected.
        /// </summary>
        public bool IsSummaryTabSelected()
        {
            return this.tabControl.SelectedItem == this.summaryTabItem;
        }

        /// <summary>
        /// Asks whether pending changes of the current tab shall be applied.
        /// </summary>
        public override bool? ValidateOptions(bool closing)
        {
            // Indices follow the XAML order. 0 is connectionTabItem, and 3 is the tab holding
            // remoteTab. Reordering the tabs changes which checks run.
            if ((GetSelectedTab() == 0 && this.connectionTab.HasValidChanges())
                || (GetSelectedTab() == 3 && this.remoteTab.HasPendingChanges()))
            {
                return ChartDialogHelper.ConfirmApplyChanges(this, closing);
            }

            // Null means nothing is pending, so no prompt is shown.
            return null;
        }

        /// <summary>
        /// Applies the changes of the current tab.
        /// </summary>
        public override bool IsValid()
        {
            if (GetSelectedTab() == 0)
            {
                return this.connectionTab.TryApplyChanges();
            }

            // Tabs other than 0 and 3 have nothing to apply and are always valid.
            return GetSelectedTab() != 3 || this.remoteTab.ApplyAll();
        }

        /// <summary>
        /// Refreshes or resets the current tab.
        /// </summary>
        public override void OnActiveChanged(bool refresh = true)
        {
            if (GetSelectedTab() == 0)
            {
                this.connectionTab.RefreshOnRequest(refresh);
                return;
            }

            if (GetSelectedTab() == 3)
            {
                this.remoteTab.ResetAllPages();
            }
        }

        /// <summary>
        /// Gets whether there are unsaved changes.
        /// </summary>
        public override bool HasUnsavedChanges()
        {
            // The panel always reports unsaved changes.
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the current tab when its changes were rejected.
        /// </summary>
        private void OnTabChanging(object sender, CurrentChangingEventArgs e)
        {
            // Non-cancelable changes cannot be blocked, so no prompt is shown for them.
            if (!e.IsCancelable)
            {
                return;
            }

            // The selected index still points at the old tab here, so the prompt covers the tab
            // being left.
            bool? result = this.ValidateOptions(false);
            ICollectionView view = (ICollectionView)sender;
            // Only an explicit false keeps the current tab. True or null lets the switch go ahead.
            if (result == false)
            {
                object current = view.CurrentItem;
                e.Cancel = true;
                this.tabControl.SelectedItem = current;
            }

            view.Refresh();
            // Focus is deferred until the tab control has finished changing its selection.
            this.tabControl.Dispatcher.BeginInvoke(new Action(() => ((TabItem)this.tabControl.SelectedItem).Focus()));
        }

        /// <summary>
        /// Remembers the selected tab.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stored statically so that the next panel instance reopens on the same tab.
            SetSelectedTab(this.tabControl.SelectedIndex);
        }

        /// <summary>
        /// Stores the edited note in the project with undo support.
        /// </summary>
        private void OnNoteEdited(object sender, EditingEventArgs e)
        {
            // The undo entry captures the old note before the project is overwritten, then the
            // entry is committed.
            AppServices.GetUndoService().AddEntry(new NoteChangeEntry(this.GetProjectHost(), this.GetProject(), this.GetProject().Note, this.notesEditor.Note));
            this.GetProject().Note = this.notesEditor.Note;
            AppServices.GetUndoService().Commit();
        }

        #endregion
    }
}
