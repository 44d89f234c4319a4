/*
 * Edits a SharePoint delete-rows command with two radio buttons for the mode and a column selector
 * that is visible only in RowIds mode. ApplyCommand loads the command into the controls, and
 * ReportErrors records each control value that differs from the command into a ButtonState.
 * HasValidInput checks the selector, and SaveToCommand writes the control values back to the
 * command.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for SetElementInto.xaml
    /// </summary>
    internal sealed partial class SharePointDeleteRowsEditor : CommandEditorBase2
    {
        public SharePointDeleteRowsEditor(Morph.CSContracts.Commands.SharePointListCommandBase e)
            : base(e)
        {
            InitializeComponent();
        }

        public Morph.CSContracts.Commands.SharePointListCommandDeleteRows GetCommand()
        {
            // Throws InvalidCastException if the command passed to the constructor is another
            // SharePointListCommandBase type.
            return (Morph.CSContracts.Commands.SharePointListCommandDeleteRows)jtq();
        }

        public override void ApplyCommand()
        {
            // The mode is set first so that UpdateVisibility, run at the end, sees the loaded
            // radio state.
            SetDeleteMode(GetCommand().DeleteMode);
            columnSelector.aath(ColumnValues.kkb(((Morph.CSContracts.Actions.ActionBase)Action).FirstInput, GetCommand().RowIdsColumnName), GetCommand().RowIdsColumnName, false);
            UpdateVisibility();
        }

        public override void ReportErrors(ButtonState e)
        {
            if (GetDeleteMode() != GetCommand().DeleteMode)
            {
                e.cxn(GetCommand(), "DeleteMode", GetCommand().DeleteMode, GetDeleteMode());
            }

            // The column name counts as a change only in RowIds mode and is ignored in AllRows
            // mode.
            if (GetDeleteMode() == Morph.CSContracts.SharePointListDeleteMode.RowIds && GetRowIdsColumnName() != GetCommand().RowIdsColumnName)
            {
                e.cxn(GetCommand(), "RowIdsColumnName", GetCommand().RowIdsColumnName, GetRowIdsColumnName());
            }
        }

        public override void SaveToCommand()
        {
            GetCommand().DeleteMode = GetDeleteMode();
            // In AllRows mode the stored RowIdsColumnName is kept as it is rather than cleared.
            if (GetCommand().DeleteMode == Morph.CSContracts.SharePointListDeleteMode.RowIds)
            {
                GetCommand().RowIdsColumnName = GetRowIdsColumnName();
            }
        }

        public override bool HasValidInput()
        {
            // The column selector is checked only when it is in use, so AllRows mode is always
            // valid.
            if (GetDeleteMode() == Morph.CSContracts.SharePointListDeleteMode.RowIds && !columnSelector.bql("IDColumn", null))
            {
                return false;
            }

            return true;
        }

        private void UpdateVisibility()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(GetDeleteMode() == Morph.CSContracts.SharePointListDeleteMode.RowIds, new UIElement[1] { columnSelector });
        }

        private void ColumnSelectorValueChanged(object e, Morph.CSContracts.StringEventArgs s)
        {
            UpdateVisibility();
        }

        private Morph.CSContracts.SharePointListDeleteMode GetDeleteMode()
        {
            // Any state other than rowIdsRadio being checked, including neither radio being
            // checked, reads as AllRows.
            if (rowIdsRadio.IsChecked.Value)
            {
                return Morph.CSContracts.SharePointListDeleteMode.RowIds;
            }

            return Morph.CSContracts.SharePointListDeleteMode.AllRows;
        }

        private void SetDeleteMode(Morph.CSContracts.SharePointListDeleteMode e)
        {
            if (e == Morph.CSContracts.SharePointListDeleteMode.RowIds)
            {
                rowIdsRadio.IsChecked = true;
            }
            else
            {
                allRowsRadio.IsChecked = true;
            }
        }

        private string GetRowIdsColumnName()
        {
            return columnSelector.SelectedValue;
        }

        /// <summary>
        /// Both radio handlers re-run UpdateVisibility so the selector hides or shows as the mode
        /// changes.
        /// </summary>
        private void RowIdsChecked(object e, RoutedEventArgs s)
        {
            UpdateVisibility();
        }

        private void AllRowsChecked(object e, RoutedEventArgs s)
        {
            UpdateVisibility();
        }
    }
}
