/*
 * Edits the settings of an export-delimited-text action through WPF controls. ShowProperties
 * copies the action's encoding, BOM flag, wrap mode, header flag and formatting flag into the
 * controls. Apply writes them back, and GetPropertyChanges reports each control value that differs
 * from the action as a key with old and new values. Both read whatever the controls hold, so they
 * reflect the action only after ShowProperties has filled them. The encoding and wrap-mode change
 * handlers rerun SetAvailabilityOfControls to keep visibility in step with the current choices.
 */
using System.Windows;
using Morph.Server.Sdk.Model.ActionProperties;
using Morph.Wpf.Common.Utils;
using CSContracts = Morph.CSContracts.Actions;

namespace Morph.Actions
{
    /// <summary>
    /// User interface for the 'export delimited text' task.
    /// </summary>
    internal partial class ExportDelimitedTextOptionsControl : ActionItemBase
    {
        public ExportDelimitedTextOptionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base property with a typed view. The cast throws if Action holds another
        /// action type, and yields null when Action is null.
        /// </summary>
        public new CSContracts.ExportDelimitedTextAction CastedAction
        {
            get { return (CSContracts.ExportDelimitedTextAction) Action; }
        }

        public override void ShowProperties()
        {
            // The control receives a clone of the stored encoding; the action's encoding is
            // replaced only when Apply assigns the control's value back.
            Encoding = CastedAction.Encoding.Clone();
            // BOM flag is always loaded, so the checkbox shows the stored value even when the
            // encoding cannot carry a BOM; SetAvailabilityOfControls then hides it.
            DontWriteBom = CastedAction.DontWriteBom;
            WrapTextMode = CastedAction.WrapTextMode;
            DontWriteColumnHeaders = CastedAction.DontWriteColumnHeaders;
            PreserveFormatting = CastedAction.PreserveFormatting;

            SetAvailabilityOfControls();
        }

        public override void Apply()
        {
            CastedAction.Encoding = Encoding;
            // When the chosen encoding cannot carry a BOM, the checkbox is hidden, and the stored
            // flag is left untouched rather than overwritten by the hidden checkbox.
            if (Encoding.CanWriteBom)
                CastedAction.DontWriteBom = DontWriteBom;
            CastedAction.WrapTextMode = WrapTextMode;
            CastedAction.DontWriteColumnHeaders = DontWriteColumnHeaders;
            CastedAction.PreserveFormatting = PreserveFormatting;
        }

        public override void SetInitialFocus()
        {
            ctlEncoding.Focus();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (CastedAction == null)
                return;
            // Each entry records the property key, the value stored in the action, and the value
            // now in the controls.
            if (!Encoding.Equals(CastedAction.Encoding))
                propertyChanges.AddItem(ActionPropertyKeys.Encoding, CastedAction.Encoding, Encoding);
            // Uses the same guard as Apply, so a BOM change is reported only when Apply would
            // actually write it.
            if ((Encoding.CanWriteBom) && DontWriteBom != CastedAction.DontWriteBom)
                propertyChanges.AddItem(ActionPropertyKeys.DontWriteBom, CastedAction.DontWriteBom, DontWriteBom);
            if (WrapTextMode != CastedAction.WrapTextMode)
                propertyChanges.AddItem(ActionPropertyKeys.WrapTextMode, CastedAction.WrapTextMode, WrapTextMode);
            if (DontWriteColumnHeaders != CastedAction.DontWriteColumnHeaders)
                propertyChanges.AddItem(ActionPropertyKeys.DontWriteColumnHeaders, CastedAction.DontWriteColumnHeaders, DontWriteColumnHeaders);
            if (PreserveFormatting != CastedAction.PreserveFormatting)
                propertyChanges.AddItem(ActionPropertyKeys.PreserveFormatting, CastedAction.PreserveFormatting, PreserveFormatting);
        }

        public override Size DialogSize
        {
            get { return new Size(370, 310); }
        }

        private void ctlEncoding_PropertyChanged(object sender, System.EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #region Private Auxiliary Methods

        private void SetAvailabilityOfControls()
        {
            // The BOM checkbox is shown only when the current encoding can carry a BOM.
            WpfUtil.SetVisibility(Encoding.CanWriteBom, chkDontWriteBom);
            // The wrap-nothing label is visible only while WrapNothing is selected.
            WpfUtil.SetVisibility(WrapTextMode == Morph.CSContracts.WrapTextMode.WrapNothing, lblWrapNothing);
        }

        private CSContracts.TextEncoding Encoding
        {
            get { return ctlEncoding.TextEncoding; }
            set { ctlEncoding.TextEncoding = value; }
        }

        private bool DontWriteBom
        {
            // Nullable Value throws if the checkbox is ever left in the indeterminate null state.
            get { return chkDontWriteBom.IsChecked.Value; }
            set { chkDontWriteBom.IsChecked = value; }
        }

        #endregion

        private void cboWrapTextMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private Morph.CSContracts.WrapTextMode WrapTextMode
        {
            get { return cboWrapTextMode.SelectedEnumValue<Morph.CSContracts.WrapTextMode>(); }
            // The cast of null selects the Initialize overload that takes an array of enum values.
            set { cboWrapTextMode.Initialize(value, (Morph.CSContracts.WrapTextMode[])null); }
        }

        private bool DontWriteColumnHeaders
        {
            get { return chkDontWriteColumnHeaders.IsChecked.Value; }
            set { chkDontWriteColumnHeaders.IsChecked = value; }
        }

        private bool PreserveFormatting
        {
            get { return chkPreserveFormatting.IsChecked.Value; }
            set { chkPreserveFormatting.IsChecked = value; }
        }
    }
}
