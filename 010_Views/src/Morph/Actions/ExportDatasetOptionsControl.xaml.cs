/*
 * Binds an export-dataset action's options to a WPF form with an encryption tab and a
 * custom-properties tab. ShowProperties copies the action's values into the controls, Apply writes
 * the control values back, and GetPropertyChanges compares the two sides and records each
 * difference without changing the action. The checkbox and radio-button handlers all call
 * SetAvailabilityOfControls, so which controls are visible follows the current encryption choices.
 * The private properties read and write the controls directly, so the form itself holds the edited
 * state.
 */
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ExportDatasetOptionsControl.xaml
    /// </summary>
    internal partial class ExportDatasetOptionsControl
    {
        public ExportDatasetOptionsControl()
        {
            InitializeComponent();
        }

        public ExportDatasetAction CastedAction => (ExportDatasetAction)Action;

        public override void ShowProperties()
        {
            EncryptColumns = CastedAction.EncryptColumns;
            Password = CastedAction.Password;
            EncryptAllColumns = CastedAction.EncryptAllColumns;
            // When the first input is not calculated, no field names are known, so the column
            // picker gets null names and limited mode. Otherwise it is offered the dataset's field
            // names. In both cases it receives a clone of the action's selected names.
            if (!Action.IsFirstInputCalculated)
            {
                ctlEncryptedColumnNames.LimitedMode = true;
                ctlEncryptedColumnNames.Initialize(null, CastedAction.EncryptedColumnNames.Clone(), true);
            }
            else
            {
                ctlEncryptedColumnNames.LimitedMode = false;
                ctlEncryptedColumnNames.Initialize(CastedAction.FirstInput.Dataset.FieldNames, CastedAction.EncryptedColumnNames.Clone(), true);
            }
            ctlCustomProperties.MetaDataset = CastedAction.FirstInput;
            CustomProperties = CastedAction.CustomProperties.Clone();
            // Runs last because visibility depends on EncryptColumns and EncryptAllColumns, which
            // are only correct once the values above are set.
            SetAvailabilityOfControls();
        }

        public override void Apply()
        {
            CastedAction.EncryptColumns = EncryptColumns;
            CastedAction.Password = Password;
            CastedAction.EncryptAllColumns = EncryptAllColumns;
            CastedAction.EncryptedColumnNames = EncryptedColumnNames;
            CastedAction.CustomProperties = CustomProperties;
        }

        public override void SetInitialFocus()
        {
            SelectEncryptionTab();
            ctlPassword.Focus();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (CastedAction == null) return;
            if (EncryptColumns != CastedAction.EncryptColumns)
            {
                propertyChanges.AddItem(nameof(CastedAction.EncryptColumns), CastedAction.EncryptColumns, EncryptColumns);
            }
            // Password, mode and column differences are reported only while encryption is on.
            // Column names are compared as sets, so order is ignored, and only in selected-columns
            // mode.
            if (EncryptColumns)
            {
                if (Password != CastedAction.Password)
                {
                    propertyChanges.AddItem(nameof(CastedAction.Password), CastedAction.Password, Password);
                }
                if (EncryptAllColumns != CastedAction.EncryptAllColumns)
                {
                    propertyChanges.AddItem(nameof(CastedAction.EncryptAllColumns), CastedAction.EncryptAllColumns, EncryptAllColumns);
                }
                if (!EncryptAllColumns && !CollectionUtil.AreSetsEqual<string>(CastedAction.EncryptedColumnNames, EncryptedColumnNames, null))
                {
                    propertyChanges.AddItem(nameof(CastedAction.EncryptedColumnNames), CastedAction.EncryptedColumnNames, EncryptedColumnNames);
                }
            }
            // Custom properties are compared in sequence with NameTextPairComparer, so a
            // reordering alone counts as a change.
            if (!CustomProperties.SequenceEqual(CastedAction.CustomProperties, new NameTextPairComparer()))
            {
                propertyChanges.AddItem(nameof(CastedAction.CustomProperties), CastedAction.CustomProperties, CustomProperties);
            }
        }

        private void chkEncryptColumns_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbEncryptAll_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbEncryptSelected_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            Wpf.Common.Utils.WpfUtil.SetVisibility(EncryptColumns, tbPassword, ctlPassword, rbEncryptAll, rbEncryptSelected);
            // The prevalidation label appears only when columns must be picked from an
            // uncalculated input, which is when the picker runs in limited mode. Example:
            // encryption on, selected-columns mode, uncalculated input, so both the label and the
            // picker are shown.
            Wpf.Common.Utils.WpfUtil.SetVisibility(EncryptColumns && !EncryptAllColumns && !Action.IsFirstInputCalculated, lblPrevalidation);
            Wpf.Common.Utils.WpfUtil.SetVisibility(EncryptColumns && !EncryptAllColumns, ctlEncryptedColumnNames);
        }

        private void SelectEncryptionTab()
        {
            tabControl.SelectedItem = tbiEncryption;
        }

        private void SelectCustomPropertiesTab()
        {
            tabControl.SelectedItem = tbiCustomProperties;
        }

        #region IActionOptionsControl methods

        public override Size DialogSize => new Size(500, 450);

        #endregion

        #region Private properties

        private bool EncryptColumns
        {
            // Reading Value requires IsChecked to be non-null.
            get => chkEncryptColumns.IsChecked.Value;
            set => chkEncryptColumns.IsChecked = value;
        }

        private string Password
        {
            get => ctlPassword.Password;
            set => ctlPassword.Password = value;
        }

        public bool EncryptAllColumns
        {
            get => rbEncryptAll.IsChecked.Value;
            set
            {
                // False is expressed by checking rbEncryptSelected rather than by unchecking
                // rbEncryptAll, so setting false selects the selected-columns option.
                if (value)
                {
                    rbEncryptAll.IsChecked = true;
                }
                else
                {
                    rbEncryptSelected.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// A new collection is built from the picker's current selection on each read, so Apply and
        /// GetPropertyChanges each get their own instance.
        /// </summary>
        private StringCollection EncryptedColumnNames => new(ctlEncryptedColumnNames.SelectedItems);

        private NameTextPairCollection CustomProperties
        {
            get => ctlCustomProperties.Items;
            set => ctlCustomProperties.Items = value;
        }

        #endregion
    }
}
