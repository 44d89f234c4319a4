/*
 * Dialog for the offset-range and floating-point error options of an import action. ShowProperties
 * loads the action's values into a toggle and a selector. GetPropertyChanges reports any control
 * value that differs from the action. Apply writes both values back without comparing. Both
 * controls store their values in converted form: the toggle is inverted, and the selector index is
 * the enum's integer value.
 */
namespace Views
{
    internal sealed partial class ImportGoogleSheetsEditor : global::ActionDialogBase
    {
        public ImportGoogleSheetsEditor()
        {
            this.InitializeComponent();
        }
        
        public global::Morph.CSContracts.Actions.ImportGoogleSheetsAction GetAction()
        {
            return ((global::Morph.CSContracts.Actions.ImportGoogleSheetsAction)(this.Action));
        }
        
        public override void ShowProperties()
        {
            this.SetOffsetRangeDisplay(GetAction().OffsetRange);
            this.SetErrorOptionDisplay(GetAction().FloatingPointConversionErrorOption);
        }
        
        public override void Apply()
        {
            GetAction().OffsetRange = this.GetOffsetRange();
            GetAction().FloatingPointConversionErrorOption = this.GetErrorOption();
        }
        
        public override void SetInitialFocus()
        {
            this.errorOptionSelector.FocusInput();
        }
        
        public override void GetPropertyChanges(global::Views.ChangeCollector changes)
        {
            // With no action attached nothing is reported, though GetAction itself would return
            // null rather than fail.
            if ((this.Action == null))
            {
                return;
            }
            if ((this.GetOffsetRange() != GetAction().OffsetRange))
            {
                changes.AddChange("OffsetRange", GetAction().OffsetRange, this.GetOffsetRange());
            }
            if ((this.GetErrorOption() != GetAction().FloatingPointConversionErrorOption))
            {
                changes.AddChange("FloatingPointConversionErrorOption", GetAction().FloatingPointConversionErrorOption, this.GetErrorOption());
            }
        }
        
        public override global::System.Windows.Size DialogSize
        {
            get
            {
                // Fixed dialog size of 450 by 220, independent of content.
                return new System.Windows.Size(450D, 220D);
            }
        }
        
        public bool GetOffsetRange()
        {
            // Inverted: an unchecked toggle means OffsetRange is true. IsChecked.Value fails if
            // the toggle is ever left indeterminate (null).
            return (this.offsetToggle.IsChecked.Value == false);
        }
        
        public void SetOffsetRangeDisplay(bool value)
        {
            // Mirror of GetOffsetRange, so OffsetRange true shows as unchecked and false as
            // checked.
            this.offsetToggle.IsChecked = new System.Nullable<bool>((value == false));
        }
        
        public global::Morph.CSContracts.FloatingPointConversionErrorOption GetErrorOption()
        {
            // The selector's item order must match the enum's numeric values, since the index is
            // cast directly.
            return ((global::Morph.CSContracts.FloatingPointConversionErrorOption)(this.errorOptionSelector.SelectedIndex));
        }
        
        public void SetErrorOptionDisplay(global::Morph.CSContracts.FloatingPointConversionErrorOption value)
        {
            // Casting the enum to int selects the item at that position, so a value with no
            // matching index would not select a valid item.
            this.errorOptionSelector.SelectedIndex = ((int)(value));
        }
    }
}
