/*
 * Edits two settings of a Google Sheets import action: the offset-range flag, which a check box
 * shows inverted, and the option for floating-point conversion errors, chosen by position in a
 * combo box. Load, save and change collection read the controls and compare them with the action's
 * stored values. CollectChanges must run before SaveToAction to see any difference.
 */
namespace Editors {
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.ActionData;
    using Morph.CSContracts.Actions.GoogleAPIs;
    using Morph.CSContracts.Actions.Grids;
    using Morph.CSContracts.Actions.SpreadsheetGear;
    using Morph.CSContracts.Credentials;
    using Morph.CSContracts.Options;
    using Morph.CSContracts.Resources;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Workspace;
    using Morph.Engine;
    using Morph.Server.Sdk.ActionData;
    using Morph.Server.Sdk.Model;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Threading;
    
    
    internal sealed partial class GoogleSheetsImportEditor : ActionEditorBase {
        
        public GoogleSheetsImportEditor() {
            this.InitializeComponent();
        }
        
        public Morph.CSContracts.Actions.ImportGoogleSheetsAction GetAction() {
            return ((Morph.CSContracts.Actions.ImportGoogleSheetsAction)(this.GetEditedAction()));
        }
        
        public override void LoadFromAction() {
            // OffsetRange goes through SetUseFullRange, which stores its negation in the check
            // box.
            this.SetUseFullRange(this.GetAction().OffsetRange);
            this.SetConversionErrorOption(this.GetAction().FloatingPointConversionErrorOption);
        }
        
        public override void SaveToAction() {
            this.GetAction().OffsetRange = this.GetUseFullRange();
            this.GetAction().FloatingPointConversionErrorOption = this.GetConversionErrorOption();
        }
        
        public override void FocusFirstControl() {
            conversionErrorComboBox.SetFocus();
        }
        
        public override void CollectChanges(ChangeLog changeLog) {
            if ((this.GetUseFullRange() != this.GetAction().OffsetRange)) {
                changeLog.AddChange("OffsetRange", (object)this.GetAction().OffsetRange, (object)this.GetUseFullRange());
            }
            if ((this.GetConversionErrorOption() != this.GetAction().FloatingPointConversionErrorOption)) {
                changeLog.AddChange("FloatingPointConversionErrorOption", (object)this.GetAction().FloatingPointConversionErrorOption, (object)this.GetConversionErrorOption());
            }
        }
        
        public override System.Windows.Size GetDefaultSize() {
            return new System.Windows.Size(450d, 220d);
        }
        
        public bool GetUseFullRange() {
            // Negates the check box, so checked gives false and unchecked gives true. Together
            // with SetUseFullRange, this returns the action's OffsetRange value unchanged.
            return !offsetRangeCheckBox.IsChecked.Value;
        }
        
        public void SetUseFullRange(bool v) {
            offsetRangeCheckBox.IsChecked = !v;
        }
        
        public Morph.CSContracts.FloatingPointConversionErrorOption GetConversionErrorOption() {
            // Maps the selected position straight to the enum value, so the combo box items must
            // be in the order of the enum's numeric values; index 2 gives the enum value 2. With
            // nothing selected, SelectedIndex is -1 and that number is cast to the enum.
            return ((Morph.CSContracts.FloatingPointConversionErrorOption)(conversionErrorComboBox.SelectedIndex));
        }
        
        public void SetConversionErrorOption(Morph.CSContracts.FloatingPointConversionErrorOption option) {
            // The enum's numeric value becomes the selected index, the inverse of
            // GetConversionErrorOption.
            conversionErrorComboBox.SelectedIndex = ((int)(option));
        }
    }
}
