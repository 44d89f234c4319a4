using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for TabbedEditorWindow.xaml
    /// </summary>
    internal sealed partial class TabbedEditorWindow
    {
        /// <summary>
        /// Static, so every instance shares the last selected tab and a new window opens on the tab
        /// used most recently.
        /// </summary>
        private static int _selectedTab;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabbedEditorWindow"/> class.
        /// </summary>
        public TabbedEditorWindow() {
            InitializeComponent();

            // Selected before the CurrentChanging handler is attached, so restoring the saved tab
            // never prompts for unsaved changes.
            MainTabs.SelectedIndex = GetLastSelectedTab();

            MainTabs.Items.CurrentChanging += OnTabControl_SelectionChanged;
        }

        /// <summary>
        /// Gets the last selected tab.
        /// </summary>
        /// <returns>The index of the last selected tab.</returns>
        public static int GetLastSelectedTab() => _selectedTab;

        /// <summary>
        /// Sets the last selected tab.
        /// </summary>
        /// <param name="value">The index of the selected tab.</param>
        public static void SetLastSelectedTab( int value ) => _selectedTab = value;

        private void OnTabControl_SelectionChanged( object sender, CurrentChangingEventArgs e ) {
            // A change that cannot be cancelled cannot be held back, so no validation is done for
            // it.
            if ( !e.IsCancelable )
                return;

            var check = ValidateTabs( false );
            var changing = ( ICollectionView ) sender;

            // Only an explicit false vetoes the switch; true and null both let the change go
            // ahead.
            if ( check == false ) {
                var curItem = changing.CurrentItem;
                e.Cancel = true;
                // The current item is read before cancelling and selected again so the tab header
                // matches the tab that stays visible.
                MainTabs.SelectedItem = curItem;
            }

            changing.Refresh();

            // Focus is set on a later dispatcher pass, once the selection change has finished.
            MainTabs.Dispatcher.BeginInvoke( new Action( SetTabFocus ) );
        }

        private void SetTabFocus() => ( ( TabItem ) MainTabs.SelectedItem ).Focus();

        /// <summary>
        /// Saves the select tab setting.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnSelectionChanged( object sender, SelectionChangedEventArgs e ) => SetLastSelectedTab( MainTabs.SelectedIndex );

        public override void RefreshAllTabs() {
            NoteView.Note = AppContext.GetProject().Note;
            DatasetView.RefreshView();
            ColumnsView.RefreshConnectors();
            ValidationView.RefreshObjects();
            ExportView.RefreshViews();
        }

        /// <summary>
        /// Selects the columns tab.
        /// </summary>
        public void SelectColumnsTab() => MainTabs.SelectedItem = ColumnsTabItem;

        /// <summary>
        ///  Determines if the current tab is the note tab.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the current tab is the note tab; otherwise <see langword="false"/>.
        /// </returns>
        public bool IsNoteTabSelected() => MainTabs.SelectedItem == NoteTabItem;

        /// <summary>
        ///  Determines if the current tab is the columns tab.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the current tab is the columns tab; otherwise <see langword="false"/>.
        /// </returns>
        public bool IsColumnsTabSelected() => MainTabs.SelectedItem == ColumnsTabItem;

        /// <summary>
        ///  Determines if the current tab is the dataset tab.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the current tab is the dataset tab; otherwise <see langword="false"/>.
        /// </returns>
        public bool IsDatasetTabSelected() => MainTabs.SelectedItem == DatasetTabItem;

        public override bool? ValidateTabs( bool promptOnTrue ) {
            // Indexes 0 and 3 are the first and fourth tabs in markup order, holding the
            // DatasetView and ExportView panels; they are compared with the stored index, not the
            // live selection.
            if ( ( GetLastSelectedTab() == 0 && DatasetView.HasPendingChanges() ) || ( GetLastSelectedTab() == 3 && ExportView.HasPendingChanges() ) )
                return SaveConfirmation.Confirm( this, promptOnTrue );

            // default for bool? is null, meaning no pending changes and no prompt.
            return default;
        }

        public override bool CanSave() {
            if ( GetLastSelectedTab() == 0 )
                return DatasetView.ApplyChanges();

            // Tabs other than 0 and 3 have nothing to apply and always count as savable.
            return GetLastSelectedTab() != 3 || ExportView.ApplyChanges();
        }

        public override void SaveTabs( bool confirm = true ) {
            if ( GetLastSelectedTab() == 0 )
                DatasetView.SaveChanges( confirm );
            else if ( GetLastSelectedTab() == 3 )
                ExportView.ResetViews();
        }

        private void OnNoteChanged( object sender, SaveRequestedEventArgs e ) {
            // The history record keeps the old and new note before the model is overwritten, so
            // the old value is still present to record.
            AppContext.GetHistory().AddRecord( new NoteChangeRecord( GetDocument(), GetModel(), GetModel().Note, NoteView.Note ) );
            GetModel().Note = NoteView.Note;
            AppContext.GetHistory().MarkDirty();
        }
    }
}
