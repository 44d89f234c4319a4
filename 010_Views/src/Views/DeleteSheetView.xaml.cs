/*
 * Edits a delete-sheet command, with SheetNameBox as both the input and the list of worksheet
 * names. ShowPropertiesOverride copies the command's name into the box and then refreshes the
 * list. GetPropertyChanges reports a differing name with its old and new value, and Apply writes
 * the name back.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common;


namespace Views
{
    /// <summary>
    /// Interaction logic for DeleteSheetView.xaml
    /// </summary>
    internal sealed partial class DeleteSheetView : ExcelCommandEditor
    {
        public DeleteSheetView(ExcelCommandDeleteSheet element) : base(element)
        {
            InitializeComponent();
            SheetNameBox.HideTextOption();
        }

        /// <summary>
        /// Hides the base GetCommand and returns the command as ExcelCommandDeleteSheet.
        /// </summary>
        public new ExcelCommandDeleteSheet GetCommand() => (ExcelCommandDeleteSheet)base.GetCommand();

        public override void ShowPropertiesOverride()
        {
            SheetName = GetCommand().SheetName.Clone();
            RefreshWorksheetNames();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!SheetName.Equals(GetCommand().SheetName))
                propertyChanges.AddItem(GetCommand(), nameof(ExcelCommandDeleteSheet.SheetName), GetCommand().SheetName, SheetName);
        }

        public override void Apply()
        {
            GetCommand().SheetName = SheetName;
        }

        public override async void RefreshWorksheetNames()
        {
            // A literal sheet name goes into the list first, so it is offered before any loaded
            // names arrive.
            if (SheetName.HasValue && SheetName.Type == TypifiedTextType.Text)
            {
                SheetNameBox.SetListValues(new List<string> { SheetName.Value });
            }

            // If there is no loader, or the loader gives no task, only that seed list remains.
            var namesTask = GetWorksheetNamesLoader()?.Invoke();
            if (namesTask == null)
            {
                return;
            }
            // The method returns to its caller here, and the list is replaced with the loaded
            // names when the task completes.
            var names = await namesTask;
            SheetNameBox.SetListValues(names);
        }

        private TypifiedText SheetName
        {
            get => SheetNameBox.TypifiedText;
            set => SheetNameBox.SetValueWithColumns(value, GetFirstInput());
        }
    }
}
