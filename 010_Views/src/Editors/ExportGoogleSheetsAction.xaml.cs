/*
 * Edits a NewGoogleSheetDefinition's sheet name and sheet-exists option. The expected sequence is
 * SetSheetDefinition, with SetExportControl if there is one, then LoadFromDefinition.
 * LoadFromDefinition copies the definition into the controls. ReportChanges records every field
 * whose control value differs from the definition, and ApplyToDefinition then writes the control
 * values back. The export control only supplies the first input used when the sheet name is shown.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Windows.Controls;

namespace Editors
{
    internal sealed partial class NewGoogleSheetEditor : UserControl
    {
        private NewGoogleSheetDefinition _Action;
        private Morph.Actions.ExportGoogleSheetsActionControl _Control;

        public NewGoogleSheetEditor()
        {
            this.InitializeComponent();

            sheetNameBox.InitializeEditor();
            existsOptionBox.SetItemsSource<NewGoogleSheetExistsOption>();
        }

        public NewGoogleSheetDefinition GetSheetDefinition()
        {
            return this._Action;
        }

        public void SetSheetDefinition(NewGoogleSheetDefinition value)
        {
            this._Action = value;
        }

        public Morph.Actions.ExportGoogleSheetsActionControl GetExportControl()
        {
            return this._Control;
        }

        public void SetExportControl(Morph.Actions.ExportGoogleSheetsActionControl value)
        {
            this._Control = value;
        }

        public void LoadFromDefinition()
        {
            // The box receives a clone of the definition's SheetName, not the definition's own
            // instance.
            this.SetSheetName(this.GetSheetDefinition().SheetName.Clone());
            this.SetExistsOption(this.GetSheetDefinition().SheetExistsOption);
        }

        public void ReportChanges(ChangeRecorder differ)
        {
            TypifiedText sheetName1 = this.GetSheetName();
            TypifiedText sheetName2 = this.GetSheetDefinition().SheetName;
            // Each changed field is recorded with the definition's value as the old value and the
            // control's value as the new one. Unchanged fields record nothing.
            if (!sheetName1.Equals(sheetName2))
                differ.Changed(this.GetSheetDefinition(), Foster.ExportGoogleSheet_SheetName, sheetName2, sheetName1);
            NewGoogleSheetExistsOption existsOption1 = this.GetExistsOption();
            NewGoogleSheetExistsOption existsOption2 = this.GetSheetDefinition().SheetExistsOption;
            if (existsOption1 != existsOption2)
                differ.Changed(this.GetSheetDefinition(), Foster.ExportGoogleSheet_SheetExistsOption, existsOption2, existsOption1);
        }

        public void ApplyToDefinition()
        {
            // Call ReportChanges first. Once this runs, the definition matches the controls and
            // ReportChanges would find no difference.
            this.GetSheetDefinition().SheetName = this.GetSheetName();
            this.GetSheetDefinition().SheetExistsOption = this.GetExistsOption();
        }

        public bool ValidateSheetName()
        {
            // The localized sheet-name label is passed along with the sheet name to the box's
            // validation.
            if (!this.sheetNameBox.Validate(this.Localize(Foster.ExportGoogleSheet_SheetName), null))
                return false;
            return true;
        }

        private TypifiedText GetSheetName()
        {
            return this.sheetNameBox.TypifiedText;
        }

        private void SetSheetName(TypifiedText value)
        {
            // With no export control, or no action on it, null is passed as the first input.
            this.sheetNameBox.SetTypifiedText(value, this.GetExportControl()?.Action?.FirstInput);
        }

        private NewGoogleSheetExistsOption GetExistsOption()
        {
            // The option is the combo index cast to the enum, so item order must follow the enum
            // numbering. Index -1 becomes (NewGoogleSheetExistsOption)-1.
            return (NewGoogleSheetExistsOption)this.existsOptionBox.SelectedIndex;
        }

        private void SetExistsOption(NewGoogleSheetExistsOption value)
        {
            this.existsOptionBox.SelectedIndex = (int)value;
        }

        private string Localize(string key)
        {
            return Localizer.Localize((object)this, key);
        }
    }
}
