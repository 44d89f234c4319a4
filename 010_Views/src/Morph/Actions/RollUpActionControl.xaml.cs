using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Morph.DataDrivers;
using Views;

namespace Morph.Actions {
    /// <summary>
    /// Interaction logic for <see cref="RollUpAction"/>.
    /// </summary>
    internal partial class RollUpActionControl : ActionEditorBase {
        public RollUpActionControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the casted action.
        /// </summary>
        /// <value>The casted action.</value>
        public RollUpAction CastedAction => (RollUpAction)Action;

        /// <summary>
        /// Shows the properties of the Action in the UI.
        /// </summary>
        public override void ShowPropertiesOverride() {
            if (!this.Action.IsFirstInputCalculated) {
                // The warning is appended to any text the tile already holds. Its visibility is
                // decided later from whether that text is empty.
                this.lblPrevalidation.Text += this.Localize("The action was not prevalidated. Use 'the binoculars' to avoid " +
                                              "validation errors after the successful import.");
            }

            this.cboPrimaryKeyColumnName.LoadItemsFromStrings(
                this.GetKnownColumns(this.CastedAction.PrimaryKeyColumnName),
                this.CastedAction.PrimaryKeyColumnName, false);

            this.cboParentKeyColumnName.LoadItemsFromStrings(
                this.GetKnownColumns(this.CastedAction.ParentKeyColumnName),
                this.CastedAction.ParentKeyColumnName, false);

            this.cboAmountsColumnName.LoadItemsFromStrings(
                this.GetKnownColumns(this.CastedAction.AmountsColumnName),
                this.CastedAction.AmountsColumnName, false);

            this.ResultType = this.CastedAction.ResultType;
            // The text box is filled only in new-column mode. In update mode it keeps whatever
            // text it had, and that text is ignored until new-column mode is chosen.
            if (this.ResultType == RollUpResultType.NewColumn) {
                this.NewColumnName = this.CastedAction.NewColumnName;
            }
           
            // This must run after ResultType is set. The Checked handlers return early while
            // loading, so this call is what shows or hides the name box and the warning tile.
            this.SetAvailabilityOfControls();
            this.Container.Resize();
        }

        public override void SetInitialFocus() {
            this.cboPrimaryKeyColumnName.Focus();
        }

        /// <summary>
        /// Records the changes in edit-friendly controls of the Action that were made in the UI.
        /// </summary>
        /// <param name="propertyChanges">The property-changes to record with.</param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges) {
            // A change is recorded as name, old value and new value, and only when the value
            // actually differs from the action's.
            if (this.PrimaryKeyColumnName != this.CastedAction.PrimaryKeyColumnName)
                propertyChanges.AddItem(nameof(this.PrimaryKeyColumnName),
                                    this.CastedAction.PrimaryKeyColumnName,
                                    this.PrimaryKeyColumnName);
            if (this.ParentKeyColumnName != this.CastedAction.ParentKeyColumnName)
                propertyChanges.AddItem(nameof(this.ParentKeyColumnName),
                                    this.CastedAction.ParentKeyColumnName,
                                    this.ParentKeyColumnName);
            if (this.AmountsColumnName != this.CastedAction.AmountsColumnName)
                propertyChanges.AddItem(nameof(this.AmountsColumnName),
                                    this.CastedAction.AmountsColumnName,
                                    this.AmountsColumnName);
            if (this.ResultType != this.CastedAction.ResultType)
                propertyChanges.AddItem(nameof(this.ResultType),
                                    this.CastedAction.ResultType,
                                    this.ResultType);
            // The new column name is recorded only in new-column mode. After switching to update
            // mode, the stored name is left alone rather than logged as cleared.
            if (this.ResultType == RollUpResultType.NewColumn 
                    && this.NewColumnName != this.CastedAction.NewColumnName) {
                propertyChanges.AddItem(nameof(this.NewColumnName), this.CastedAction.NewColumnName, this.NewColumnName);
            }
        }

        /// <summary>
        /// Applies the changed properties to the Action.
        /// </summary>
        public override void Apply() {
            this.CastedAction.PrimaryKeyColumnName = this.PrimaryKeyColumnName;
            this.CastedAction.ParentKeyColumnName = this.ParentKeyColumnName;
            this.CastedAction.AmountsColumnName = this.AmountsColumnName;
            this.CastedAction.ResultType = this.ResultType;
            // Apply also writes the name only in new-column mode, so the action keeps its earlier
            // name if the user switches back later.
            if (this.ResultType == RollUpResultType.NewColumn) {
                this.CastedAction.NewColumnName = this.NewColumnName;
            }
        }

        /// <summary>
        /// Sets the availability of some of the UI controls based on the user reality. 
        /// </summary>
        private void SetAvailabilityOfControls() {
            // The warning tile is shown only when it has text, which here happens only when the
            // first input was not calculated.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation.Text), this.lblPrevalidation);
            WpfUtil.SetVisibility(this.ResultType == RollUpResultType.NewColumn, this.txtNewColumnName);
        }

        private string PrimaryKeyColumnName => cboPrimaryKeyColumnName.SelectedValue;

        private string ParentKeyColumnName => cboParentKeyColumnName.SelectedValue;

        private string AmountsColumnName => cboAmountsColumnName.SelectedValue;

        private RollUpResultType ResultType {
            // Only the update radio button is tested, so any state where it is not checked,
            // including neither button checked, reads as NewColumn.
            get => this.rbUpdateColumn.IsChecked.Value
                   ? RollUpResultType.UpdateColumn : RollUpResultType.NewColumn;
            set {
                // Any value other than UpdateColumn checks the new-column button. Both
                // buttons share the ResultType group, so checking one unchecks the other.
                if (value == RollUpResultType.UpdateColumn) {
                    this.rbUpdateColumn.IsChecked = true;
                } else {
                    this.rbNewColumn.IsChecked = true;
                }
            }
        }

        private string NewColumnName {
            // The name is trimmed, so a name made only of spaces reads as empty. This trimmed
            // value is what gets compared and applied.
            get => this.txtNewColumnName.Text.Trim();
            set => this.txtNewColumnName.Text = value;
        }

        /// <summary>
        /// Handles the Checked event of the rbUpdateColumn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void rbUpdateColumn_Checked(object sender, RoutedEventArgs e) {
            // While properties are being loaded, programmatic checks are ignored.
            // ShowPropertiesOverride refreshes the controls once at the end.
            if (this.isRefreshing) {
                return;
            }
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// Handles the Checked event of the rbNewColumn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void rbNewColumn_Checked(object sender, RoutedEventArgs e) {
            if (this.isRefreshing) {
                return;
            }
            this.SetAvailabilityOfControls();
        }
    }
}
