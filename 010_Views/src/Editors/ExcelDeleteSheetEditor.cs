/*
 * Editor for a delete-sheet command. LoadFromCommand fills the sheet-name box from the command,
 * RecordChanges logs a modification when the box differs from the stored name, and ApplyToCommand
 * writes the box back. Sheet-name suggestions come from RefreshSheetNames, which runs after each
 * load.
 */
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    internal sealed partial class ExcelDeleteSheetEditor : ExcelCommandEditorBase
    {
        public ExcelDeleteSheetEditor(ExcelCommandDeleteSheet command) : base(command)
        {
            InitializeComponent();
            sheetNameBox.EnablePossibleValues();
        }

        public ExcelCommandDeleteSheet GetCommand()
        {
            return (ExcelCommandDeleteSheet)GetBaseCommand();
        }

        public override void LoadFromCommand()
        {
            SetSheetName(GetCommand().SheetName.Clone());
            RefreshSheetNames();
        }

        public override void RecordChanges(ButtonState changes)
        {
            // This compares against the command's current name, so it must run before
            // ApplyToCommand overwrites that name.
            if (!GetSheetName().Equals(GetCommand().SheetName))
            {
                changes.AddModification(GetCommand(), StringTable.Get(1647308325), GetCommand().SheetName, GetSheetName());
            }
        }

        public override void ApplyToCommand()
        {
            GetCommand().SheetName = GetSheetName();
        }

        public override bool ValidateInput()
        {
            if (!sheetNameBox.Validate(StringTable.Get(1647308371), null))
            {
                return false;
            }

            return true;
        }

        public override async void RefreshSheetNames()
        {
            // A constant name is offered on its own right away, so the box has a suggestion while
            // the sheet list is still being fetched.
            if (GetSheetName().HasValue && GetSheetName().Type == TypifiedTextType.Constant)
            {
                sheetNameBox.SetPossibleValues(new List<string> { GetSheetName().Value });
            }

            // If the callback getter returns null, nothing is awaited and the list is set to null.
            var sheetNamesTask = GetOutputSheetNamesCallback()?.Invoke();
            List<string> sheetNames = sheetNamesTask != null ? await sheetNamesTask : null;

            // This replaces any earlier list, including the single constant name set above.
            sheetNameBox.SetPossibleValues(sheetNames);
        }

        private TypifiedText GetSheetName()
        {
            return sheetNameBox.TypifiedText;
        }

        private void SetSheetName(TypifiedText sheetName)
        {
            sheetNameBox.SetTypifiedText(sheetName, GetColumnNames());
        }
    }
}
