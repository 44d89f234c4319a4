/*
 * Edits a delete command's row-identifier column and its error-handling option. PopulateControls
 * fills the column combo from the action's first input and selects the stored values.
 * RecordChanges adds one entry per field that differs from the command, with old then new value;
 * ApplyChanges writes both fields back. The error option is mapped by combo index, so the combo's
 * item order must match the enum's numeric values starting at 0.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class ServiceNowDeleteEditor : CommandEditorBase3
    {
        public ServiceNowDeleteEditor(ServiceNowCommandBase command)
            : base(command)
        {
            this.InitializeComponent();

            // Options are filled once here; PopulateControls only selects among them.
            this.comboBoxErrorOption.SetEnumOptionsExcept<ServiceNowDeleteErrorHandlingOption>(null);
        }

        public new ServiceNowCommandDelete GetCommand()
        { return (ServiceNowCommandDelete)base.GetCommand(); }
       
        public override void PopulateControls()
        {
            // FirstInput is cast directly to MetaDataset, which throws InvalidCastException for
            // any other type. The command's current column name is passed in and also selected.
            this.comboBoxSysIdColumn.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames((MetaDataset)((ActionBase)this.Action).FirstInput, this.GetCommand().SysIdColumnName), this.GetCommand().SysIdColumnName, false); 

            this.SetSelectedErrorHandlingOption(this.GetCommand().ErrorHandlingOption);
        }

        public override void RecordChanges(PropertyChangeList changes)
        {
            if (this.GetSelectedSysIdColumnName() != this.GetCommand().SysIdColumnName)
            {
                // The label comes from the string table; the command's value is the old value, the
                // combo's the new one.
                changes.AddItem(this.GetCommand(), StringTable.ResolveString(548559218), this.GetCommand().SysIdColumnName, this.GetSelectedSysIdColumnName());
            }

            if (this.GetSelectedErrorHandlingOption() != this.GetCommand().ErrorHandlingOption)
            {
                changes.AddItem(this.GetCommand(), StringTable.ResolveString(548609151), this.GetCommand().ErrorHandlingOption, this.GetSelectedErrorHandlingOption());
            }
        }
        
        public override void ApplyChanges()
        {
            this.GetCommand().SysIdColumnName = this.GetSelectedSysIdColumnName();

            this.GetCommand().ErrorHandlingOption = this.GetSelectedErrorHandlingOption();
        }

        #region Private methods

        private string GetSelectedSysIdColumnName()
        {
            // No selection or a non-string value gives null, which differs from any non-null
            // stored name and is recorded as a change.
            return comboBoxSysIdColumn.SelectedValue as string;
        }

        private ServiceNowDeleteErrorHandlingOption GetSelectedErrorHandlingOption()
        {
            // With no selection SelectedIndex is -1, which casts to an enum value outside the
            // listed options.
            return (ServiceNowDeleteErrorHandlingOption)comboBoxErrorOption.SelectedIndex;
        }

        private void SetSelectedErrorHandlingOption(ServiceNowDeleteErrorHandlingOption serviceNowDeleteErrorHandlingOption)
        {
            comboBoxErrorOption.SelectedIndex = (int)serviceNowDeleteErrorHandlingOption;
        }

        #endregion

    }
}
