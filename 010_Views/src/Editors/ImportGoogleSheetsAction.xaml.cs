/*
 * Binds an import action's two settings to this editor's controls. LoadFromAction copies the
 * action's values into a checkbox and a combobox, SaveToAction writes the control values back, and
 * ReportChanges logs each control value that differs from the action before saving. Every member
 * reaches the action through GetImportAction, which casts the inherited Action and throws
 * InvalidCastException if it holds another action type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ImportGoogleSheetsAction.xaml
    /// </summary>
    internal sealed partial class ImportGoogleSheetsEditor
    {
        public ImportGoogleSheetsEditor()
        {
            this.InitializeComponent();
        }
        public Morph.CSContracts.Actions.ImportGoogleSheetsAction GetImportAction() { return (Morph.CSContracts.Actions.ImportGoogleSheetsAction)this.Action; }
        public override void LoadFromAction()
        {
            SetOffsetRange(GetImportAction().OffsetRange);
            SetFloatingPointErrorOption(GetImportAction().FloatingPointConversionErrorOption);
        }
        public override void SaveToAction()
        {
            GetImportAction().OffsetRange = GetOffsetRange();
            GetImportAction().FloatingPointConversionErrorOption = GetFloatingPointErrorOption();
        }
        public override void ResetOptionList()
        {
            XmlFloatingPointCombobox.RefreshItemsSource();
        }
        public override Size RecommendedMinimumWindowSize()
        {
            return new Size(450, 220);
        }
        public override void ReportChanges(ButtonState changes)
        {
            // The comparison uses the inverted checkbox value, so a checked box compares as false
            // against OffsetRange.
            if (GetOffsetRange() != GetImportAction().OffsetRange) { changes.LogChange("OffsetRange", GetImportAction().OffsetRange, GetOffsetRange()); }
            if (GetFloatingPointErrorOption() != GetImportAction().FloatingPointConversionErrorOption) { changes.LogChange("FloatingPointConversionErrorOption", GetImportAction().FloatingPointConversionErrorOption, GetFloatingPointErrorOption()); }
        }
        public Boolean GetOffsetRange()
        {
            // The checkbox means the opposite of OffsetRange, so checked gives false and unchecked
            // gives true; a null IsChecked would make Value throw InvalidOperationException.
            return !(ProcessExceedingRangeOfOffsetCalendarsCheckbox.IsChecked.Value);
        }
        public void SetOffsetRange(Boolean value)
        {
            ProcessExceedingRangeOfOffsetCalendarsCheckbox.IsChecked = !value;
        }
        public Morph.CSContracts.FloatingPointConversionErrorOption GetFloatingPointErrorOption()
        {
            // The selected index is cast straight to the enum, so the combobox items must follow
            // the enum's numeric order; with no selection, index -1 becomes an undefined enum
            // value.
            return (Morph.CSContracts.FloatingPointConversionErrorOption)XmlFloatingPointCombobox.SelectedIndex;
        }
        public void SetFloatingPointErrorOption(Morph.CSContracts.FloatingPointConversionErrorOption value)
        {
            XmlFloatingPointCombobox.SelectedIndex = (int)value;
        }
    }
}
