/*
 * Edits an Excel "rename sheet" command with two name fields. The current name is chosen from a
 * list of worksheet names, and the new name is entered without a list. ShowPropertiesOverride
 * loads both names and then refreshes the worksheet list, Apply writes both back, and
 * GetPropertyChanges reports each name that differs from the command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for ExcelCommandRenameSheetControl.xaml
    /// </summary>
    internal partial class ExcelCommandRenameSheetControl : ExcelCommandEditor
    {
        public ExcelCommandRenameSheetControl(ExcelCommandRenameSheet command) : base(command)
        {
            InitializeComponent();
            // The current name is limited to the list choice, while the new name is limited to the
            // non-list input.
            ctlCurrentName.HideTextOption();
            ctlNewName.HideListOption();
        }

        public ExcelCommandRenameSheet CastedCommand => (ExcelCommandRenameSheet)GetCommand();

        public override void ShowPropertiesOverride()
        {
            CurrentName = CastedCommand.CurrentName.Clone();
            NewName = CastedCommand.NewName.Clone();
            // The refresh runs after CurrentName is set because it seeds the list from that value.
            RefreshWorksheetNames();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!CurrentName.Equals(CastedCommand.CurrentName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.CurrentName), CastedCommand.CurrentName, CurrentName);
            }
            if (!NewName.Equals(CastedCommand.NewName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.NewName), CastedCommand.NewName, NewName);
            }
        }

        public override void Apply()
        {
            CastedCommand.CurrentName = CurrentName;
            CastedCommand.NewName = NewName;
        }

        private TypifiedText CurrentName
        {
            get => ctlCurrentName.TypifiedText;
            set => ctlCurrentName.SetValueWithColumns(value, GetFirstInput());
        }

        private TypifiedText NewName
        {
            get => ctlNewName.TypifiedText;
            set => ctlNewName.SetValueWithColumns(value, GetFirstInput());
        }

        public override async void RefreshWorksheetNames()
        {
            // A plain-text current name is listed first, so the list holds it even when no loader
            // is available; for example, "Sheet1" gives a one-item list.
            if (CurrentName.HasValue && CurrentName.Type == TypifiedTextType.Text)
            {
                ctlCurrentName.SetListValues(new List<string> { CurrentName.Value });
            }
            // When there is no loader, or the loader returns no task, only that seeded entry
            // remains.
            var worksheetNamesTask = GetWorksheetNamesLoader()?.Invoke();
            if (worksheetNamesTask == null)
            {
                return;
            }
            List<string> worksheetNames = await worksheetNamesTask;
            // The loaded names replace the seeded list entirely.
            ctlCurrentName.SetListValues(worksheetNames);
        }
    }
}
