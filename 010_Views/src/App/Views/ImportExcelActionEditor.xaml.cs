/*
 * Edits two options of an Excel import: whether the range is offset, and how floating-point
 * conversion errors are handled. It follows the same load, record and save cycle as other action
 * editors, where RecordChanges must see the action's old values before SaveToModel replaces them.
 * The editor asks for a default size of 450 by 220.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Helpers;
using Morph.CSContracts.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class ImportExcelActionEditor : ActionEditorControl
    {

        public ImportExcelActionEditor()
        {
            InitializeComponent();
        }

        #region Properties

        public ImportExcelAction GetAction()
        {
            return (ImportExcelAction)Action;
        }

        #endregion

        public override void LoadFromModel()
        {
            SetOffsetRange(GetAction().OffsetRange);
            SetFloatingPointErrorOption(GetAction().FloatingPointConversionErrorOption);
        }

        public override void SaveToModel()
        {
            GetAction().OffsetRange = GetOffsetRange();
            GetAction().FloatingPointConversionErrorOption = GetFloatingPointErrorOption();
        }

        /// <summary>
        /// Refresh only touches the error-option combo, through ahqh.
        /// </summary>
        public override void Refresh()
        {
            floatingPointErrorComboBox.ahqh();
        }

        public override void RecordChanges(ChangeRecorder e)
        {
            if (GetOffsetRange() != GetAction().OffsetRange)
            {
                e.bzm("c_RangeOptions", GetAction().OffsetRange, GetOffsetRange());
            }
            if (GetFloatingPointErrorOption() != GetAction().FloatingPointConversionErrorOption)
            {
                e.bzm("c_FloatingPointErrors", GetAction().FloatingPointConversionErrorOption, GetFloatingPointErrorOption());
            }
        }

        public override Size GetDefaultSize()
        {
            return new Size(450.0, 220.0);
        }

        /// <summary>
        /// The check box is inverted: OffsetRange true shows it unchecked, and checking it stores
        /// false. IsChecked.Value throws if the box is ever indeterminate.
        /// </summary>
        public bool GetOffsetRange()
        {
            return !offsetRangeCheckBox.IsChecked.Value;
        }

        public void SetOffsetRange(bool e)
        {
            offsetRangeCheckBox.IsChecked = new bool?(!e);
        }

        public FloatingPointConversionErrorOption GetFloatingPointErrorOption()
        {
            // Combo item order must match the enum's numeric values.
            return (FloatingPointConversionErrorOption)floatingPointErrorComboBox.SelectedIndex;
        }

        public void SetFloatingPointErrorOption(FloatingPointConversionErrorOption e)
        {
            floatingPointErrorComboBox.SelectedIndex = (int)e;
        }
    }
}
