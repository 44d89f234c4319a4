namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Transformations;

    /// <summary>Settings page for an Excel import transformation.</summary>
    internal sealed partial class ImportExcelSettingsPage : ContentView
    {
        /// <summary>Initializes a new instance of the <see cref="ImportExcelSettingsPage"/> class.</summary>
        public ImportExcelSettingsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>Gets the transformation.</summary>
        /// <returns>The transformation.</returns>
        public ImportExcelTransformation GetTransformation()
        {
            return (ImportExcelTransformation)this.GetEditedTransformation();
        }

        /// <summary>Loads the controls from the transformation.</summary>
        public override void ConsolidateTransformation()
        {
            // Loads the controls from the transformation, despite the method name.
            this.SetOffsetRange(this.GetTransformation().OffsetRange);
            this.SetConversionErrorOption(this.GetTransformation().FloatingPointConversionErrorOption);
        }

        /// <summary>Applies the control values to the transformation.</summary>
        public override void ApplyToTransformation()
        {
            this.GetTransformation().OffsetRange = this.GetOffsetRange();
            this.GetTransformation().FloatingPointConversionErrorOption = this.GetConversionErrorOption();
        }

        /// <summary>Refreshes the option list.</summary>
        public override void RefreshOptions()
        {
            this.ConversionErrorOptionBox.RefreshItems();
        }

        /// <summary>Records the changes made in the controls.</summary>
        /// <param name="report">The report.</param>
        public override void CollectChanges(DifferenceSink report)
        {
            // The change is reported under the check box caption, "Has Header Row?", which is the
            // label the user sees.
            if (this.GetOffsetRange() != this.GetTransformation().OffsetRange)
            {
                report.PropertyChanged("Has Header Row?", this.GetTransformation().OffsetRange, this.GetOffsetRange());
            }

            if (this.GetConversionErrorOption() != this.GetTransformation().FloatingPointConversionErrorOption)
            {
                report.PropertyChanged("FloatingPoint Conversion Error Option", this.GetTransformation().FloatingPointConversionErrorOption, this.GetConversionErrorOption());
            }
        }

        /// <summary>
        /// Gets the default size of the page.
        /// </summary>
        /// <returns>The size of the page.</returns>
        public override System.Windows.Size GetDefaultSize()
        {
            // Default page size is 450 wide by 220 high.
            return new System.Windows.Size(450, 220);
        }

        /// <summary>Gets whether the range is offset.</summary>
        /// <returns>True when the check box is not checked.</returns>
        public bool GetOffsetRange()
        {
            // The check box is inverted: checked means OffsetRange is false, unchecked means true.
            // IsChecked must hold a value, since .Value throws on null.
            return !this.OffsetRangeCheckBox.IsChecked.Value;
        }

        /// <summary>Sets whether the range is offset.</summary>
        /// <param name="offsetRange">if set to <c>true</c> the check box is cleared.</param>
        public void SetOffsetRange(bool offsetRange)
        {
            this.OffsetRangeCheckBox.IsChecked = !offsetRange;
        }

        /// <summary>
        /// Gets the floating point conversion error option.
        /// </summary>
        /// <returns>The floating point conversion error option.</returns>
        public FloatingPointConversionErrorOption GetConversionErrorOption()
        {
            // The list position maps directly to the enum, so the list items must keep the enum
            // order.
            return (FloatingPointConversionErrorOption)this.ConversionErrorOptionBox.SelectedIndex;
        }

        /// <summary>
        /// Sets the floating point conversion error option.
        /// </summary>
        /// <param name="floatingPointConversionErrorOption">The floating point conversion error option.</param>
        public void SetConversionErrorOption(
            FloatingPointConversionErrorOption floatingPointConversionErrorOption)
        {
            this.ConversionErrorOptionBox.SelectedIndex = (int)floatingPointConversionErrorOption;
        }
    }
}
