/*
 * Edits the delimited-text export settings of an action: text encoding, whether to skip the byte
 * order mark, text wrap mode, whether to skip column headers, and whether to keep formatting.
 * LoadFromAction copies the action's values into the controls, and SaveToAction writes them back.
 * CollectChanges compares the controls with the action's stored values and records old and new
 * values, so it must run before SaveToAction or it finds no difference. Changes to the encoding
 * picker or the wrap combo box rerun UpdateVisibility, which shows the BOM check box only for
 * encodings that can hold a BOM and shows a warning only for the wrap-and-quote mode.
 */
namespace Editors {
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.ActionData;
    using Morph.CSContracts.Actions.Grids;
    using Morph.CSContracts.Options;
    using Morph.CSContracts.Resources;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Workspace;
    using Morph.Server.Sdk.ActionData;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    
    
    internal sealed partial class DelimitedExportEditor : ActionEditorBase {
        
        public DelimitedExportEditor() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Casts the action supplied by the base class; the explicit cast throws if that action is
        /// not an ExportDelimitedTextAction.
        /// </summary>
        public Morph.CSContracts.Actions.ExportDelimitedTextAction GetExportAction() {
            return ((Morph.CSContracts.Actions.ExportDelimitedTextAction)(this.GetEditedAction()));
        }
        
        public override void LoadFromAction() {
            // The handlers are detached while the controls are filled, so the programmatic changes
            // below don't each trigger UpdateVisibility. Detaching before reattaching also keeps
            // repeated loads from subscribing the handlers twice.
            encodingPicker.EncodingChanged -= new System.EventHandler(this.OnEncodingChanged);
            wrapModeComboBox.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.OnWrapModeChanged);
            // The picker receives a clone, so the action's own Encoding object stays the stored
            // value that CollectChanges and SaveToAction compare against.
            this.SetEncoding(this.GetExportAction().Encoding.Clone());
            // The BOM option is always read, so the check box shows the stored value; it is
            // written only for encodings that can carry one, otherwise the action's stored value
            // is left as it was.
            this.SetDontWriteBom(this.GetExportAction().DontWriteBom);
            this.SetWrapMode(this.GetExportAction().WrapTextMode);
            this.SetDontWriteColumnHeaders(this.GetExportAction().DontWriteColumnHeaders);
            this.SetPreserveFormatting(this.GetExportAction().PreserveFormatting);
            encodingPicker.EncodingChanged += this.OnEncodingChanged;
            wrapModeComboBox.SelectionChanged += this.OnWrapModeChanged;
            // One visibility pass runs after all controls hold their loaded values and the
            // handlers are back in place.
            this.UpdateVisibility();
        }
        
        public override bool IsResizable() {
            return true;
        }
        
        public override void SaveToAction() {
            this.GetExportAction().Encoding = this.GetEncoding();
            // For an encoding without a BOM the check box is hidden and its value is not written,
            // so the stored flag survives a round trip through such an encoding.
            if (this.GetEncoding().CanWriteBom) {
                this.GetExportAction().DontWriteBom = this.GetDontWriteBom();
            }
            this.GetExportAction().WrapTextMode = this.GetWrapMode();
            this.GetExportAction().DontWriteColumnHeaders = this.GetDontWriteColumnHeaders();
            this.GetExportAction().PreserveFormatting = this.GetPreserveFormatting();
        }
        
        public override void FocusFirstControl() {
            wrapModeComboBox.Focus();
        }
        
        public override void CollectChanges(ChangeLog changeLog) {
            // Each setting is compared with the action's stored value and, when they differ,
            // logged as the old value followed by the new value.
            if ((this.GetEncoding().Equals(this.GetExportAction().Encoding) == false)) {
                changeLog.AddChange("Text Encoding", (object)this.GetExportAction().Encoding, (object)this.GetEncoding());
            }
            // The BOM flag is compared only while the current encoding can carry a BOM, matching
            // SaveToAction, so a hidden check box never logs a change that would not be saved.
            if ((this.GetEncoding().CanWriteBom && (this.GetDontWriteBom() != this.GetExportAction().DontWriteBom))) {
                changeLog.AddChange("Write Bom", (object)this.GetExportAction().DontWriteBom, (object)this.GetDontWriteBom());
            }
            if ((this.GetWrapMode() != this.GetExportAction().WrapTextMode)) {
                changeLog.AddChange("Text Wrapping", (object)this.GetExportAction().WrapTextMode, (object)this.GetWrapMode());
            }
            if ((this.GetDontWriteColumnHeaders() != this.GetExportAction().DontWriteColumnHeaders)) {
                changeLog.AddChange("Write Column Headers", (object)this.GetExportAction().DontWriteColumnHeaders, (object)this.GetDontWriteColumnHeaders());
            }
            if ((this.GetPreserveFormatting() != this.GetExportAction().PreserveFormatting)) {
                changeLog.AddChange("PreserveFormatting", (object)this.GetExportAction().PreserveFormatting, (object)this.GetPreserveFormatting());
            }
        }
        
        public override System.Windows.Size GetDefaultSize() {
            return new System.Windows.Size(370d, 310d);
        }
        
        private void OnEncodingChanged(object sender, System.EventArgs e) {
            this.UpdateVisibility();
        }
        
        private void OnWrapModeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.UpdateVisibility();
        }
        
        /// <summary>
        /// Runs after each load and on every encoding or wrap mode change, so the shown controls
        /// always follow the current selections.
        /// </summary>
        private void UpdateVisibility() {
            WpfUtil.SetVisibility(this.GetEncoding().CanWriteBom, bomCheckBox);
            WpfUtil.SetVisibility((this.GetWrapMode() == Morph.CSContracts.WrapTextMode.WrapAndQuote), wrapWarningText);
        }
        
        private Morph.CSContracts.Actions.TextEncoding GetEncoding() {
            return encodingPicker.GetEncoding();
        }
        
        private void SetEncoding(Morph.CSContracts.Actions.TextEncoding encoding) {
            encodingPicker.SetEncoding(encoding);
        }
        
        private bool GetDontWriteBom() {
            return bomCheckBox.IsChecked.Value;
        }
        
        private void SetDontWriteBom(bool value) {
            bomCheckBox.IsChecked = value;
        }
        
        private Morph.CSContracts.WrapTextMode GetWrapMode() {
            return wrapModeComboBox.SelectedEnumValue<Morph.CSContracts.WrapTextMode>();
        }
        
        private void SetWrapMode(Morph.CSContracts.WrapTextMode mode) {
            // The combo box's Initialize helper receives the mode; during LoadFromAction this runs
            // while OnWrapModeChanged is detached.
            wrapModeComboBox.Initialize<Morph.CSContracts.WrapTextMode>(mode);
        }
        
        private bool GetDontWriteColumnHeaders() {
            return columnHeadersCheckBox.IsChecked.Value;
        }
        
        private void SetDontWriteColumnHeaders(bool value) {
            columnHeadersCheckBox.IsChecked = value;
        }
        
        private bool GetPreserveFormatting() {
            return preserveFormatCheckBox.IsChecked.Value;
        }
        
        private void SetPreserveFormatting(bool value) {
            preserveFormatCheckBox.IsChecked = value;
        }
    }
}
