/*
 * A WPF user control that passes fixed-width column definitions, the split position and apply,
 * revert and error actions to its ViewModel. After each change it refreshes the enabled state of
 * three buttons from three ViewModel flags. SetColumns hooks the column collection's change events
 * so that edits also refresh the buttons. LoadDataset hands a dataset to the Grid and sizes each
 * grid column from the matching column's width, scaled by 6.5 and clamped to 25..1000.
 */
namespace Editors {
    internal sealed partial class FixedWidthColumnsView : System.Windows.Controls.UserControl {
        public FixedWidthColumnsView() {
            InitializeComponent();
        }
        public Morph.CSContracts.Actions.FixedWidthColumnCollection GetColumns() {
            return this.ViewModel.quz();
        }
        public void SetColumns(Morph.CSContracts.Actions.FixedWidthColumnCollection e) {
            this.ViewModel.qva(e);
            ((System.Collections.ObjectModel.ObservableCollection<Morph.CSContracts.Actions.FixedWidthColumn>)this.ViewModel.quz()).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnColumnsCollectionChanged);
            this.ViewModel.quz().PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnColumnsPropertyChanged);
            // Refresh at once so the buttons match the newly set columns before any change event
            // fires.
            this.UpdateButtons();
        }
        public int GetSplitPosition() {
            return this.ViewModel.qvb();
        }
        public void SetSplitPosition(int e) {
            this.ViewModel.qvc(e);
        }
        private void OnColumnsCollectionChanged(object e, System.Collections.Specialized.NotifyCollectionChangedEventArgs s) {
            this.UpdateButtons();
        }
        private void OnColumnsPropertyChanged(object e, System.ComponentModel.PropertyChangedEventArgs s) {
            this.UpdateButtons();
        }
        private void OnStateChanged(object e, System.EventArgs s) {
            this.UpdateButtons();
        }
        public void ApplyChanges() {
            this.ViewModel.quv();
            this.Grid.qke();
            this.UpdateButtons();
        }
        public void RevertChanges() {
            this.ViewModel.quw();
            this.UpdateButtons();
        }
        private void UpdateButtons() {
            this.PrimaryButton.IsEnabled = this.ViewModel.qvh();
            this.SecondaryButton.IsEnabled = this.ViewModel.qvi();
            this.TertiaryButton.IsEnabled = this.ViewModel.qvj();
        }
        /// <summary>
        /// The click handlers do not call UpdateButtons themselves.
        /// </summary>
        private void OnPrimaryButtonClick(object e, System.Windows.RoutedEventArgs s) {
            this.ViewModel.qve();
        }
        private void OnSecondaryButtonClick(object e, System.Windows.RoutedEventArgs s) {
            this.ViewModel.qvf();
        }
        private void OnTertiaryButtonClick(object e, System.Windows.RoutedEventArgs s) {
            this.ViewModel.qvg();
        }
        public void LoadDataset(string e, Morph.FSContracts.Dataset s) {
            try {
                this.UpdateLayout();
                this.ViewModel.quu(e);
                this.Grid.qmu(s);
                // Walks every grid column, including ones beyond the defined column list.
                for (int v = 0; v <= this.Grid.qki().Count - 1; v++) {
                    if (v > ((System.Collections.ObjectModel.Collection<Morph.CSContracts.Actions.FixedWidthColumn>)this.GetColumns()).Count - 1) {
                        // For grid columns with no defined column, the width comes from the
                        // difference of two ViewModel values. If it is zero or negative, the
                        // grid's own width is kept but still clamped below.
                        int x = this.ViewModel.qux() - this.ViewModel.quy();
                        if (x > 0) {
                            // For example, a difference of 4 gives (int)(4 × 6.5) = 26.
                            this.Grid.qki()[v].Width = (int)((double)x * 6.50D);
                        }
                    }
                    else {
                        // For example, a column width of 10 becomes 65.
                        this.Grid.qki()[v].Width = (int)((double)((System.Collections.ObjectModel.Collection<Morph.CSContracts.Actions.FixedWidthColumn>)this.GetColumns())[v].Width * 6.50D);
                    }
                    // For example, a width of 3 scales to 19 and is raised to 25.
                    if (this.Grid.qki()[v].Width < 25) {
                        this.Grid.qki()[v].Width = 25;
                    }
                    if (this.Grid.qki()[v].Width > 1000) {
                        this.Grid.qki()[v].Width = 1000;
                    }
                }
                this.Grid.qkd();
                this.UpdateButtons();
            }
            catch (System.Exception v) {
                // Any exception from layout, the ViewModel or the grid is shown through ShowError
                // with a localized format string, so loading never throws to the caller.
                this.ShowError(System.String.Format(this.Localize(StringTable.bgw(1647283976)), v.Message));
            }
        }
        public void ShowError(string e) {
            this.ViewModel.qut(e);
            this.Grid.qke();
            this.UpdateButtons();
        }
        private string Localize(string e) {
            return Morph.CSContracts.Localization.Localizer.Localize(this, e);
        }
    }
}
