/*
 * Edits the rebuild-all-relationships flag of an ExcelCommandRecalculateWorkbook through one
 * checkbox. ShowPropertiesOverride copies the command's value into the checkbox,
 * GetPropertyChanges reports a change only when the checkbox differs, and Apply writes the
 * checkbox state back to the command.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for ExcelCommandRecalculateWorkbookUserControl.xaml
    /// </summary>
    internal sealed partial class ExcelCommandRecalculateWorkbookUserControl : ExcelCommandEditor
    {   
        
        public ExcelCommandRecalculateWorkbookUserControl(ExcelCommandRecalculateWorkbook command) : base(command)
        {
            InitializeComponent();
        }

        public new ExcelCommandRecalculateWorkbook GetCommand()
        {
            return (ExcelCommandRecalculateWorkbook)base.GetCommand();
        }             

        public override void ShowPropertiesOverride()
        {
            SetRebuildAllCheckbox(GetCommand().RebuildingAllRelationships);
        }
                
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Nothing is recorded when the values match, so an untouched editor adds no entry; an
            // entry carries the old value and then the new one.
            if (RebuildAllRelationships != GetCommand().RebuildingAllRelationships)
            {
                changes.AddItem(GetCommand(), LanguageResources.CommandRecalculateWorkbook_RebuildAllRelationships, GetCommand().RebuildingAllRelationships, RebuildAllRelationships);
            }

        }

        public override void Apply()
        {
            GetCommand().RebuildingAllRelationships = RebuildAllRelationships;
        }

        private bool RebuildAllRelationships
        {
            get
            {
                // The null-forgiving Value expects the checkbox to hold true or false, not null.
                return RebuildignAllRelationshipsCheckBox.IsChecked!.Value;
            }
        }

        private void SetRebuildAllCheckbox(bool isChecked)
        {
            RebuildignAllRelationshipsCheckBox.IsChecked = isChecked;
        }

    }
}
