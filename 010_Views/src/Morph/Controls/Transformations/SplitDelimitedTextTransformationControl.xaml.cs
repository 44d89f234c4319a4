/*
 * Edits a split-delimited-text transformation, which splits one input column's text into several
 * named output columns. ShowPropertiesOverride loads the transformation's values into the
 * controls, with copies of the separator and the split-column-name list. Control events then edit
 * those copies and refresh a preview. GetPropertyChangesOverride compares the control values with
 * the transformation and records each difference. Apply writes every value back. The preview
 * control is created once and reused; it is refreshed only while the extender is expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class SplitDelimitedTextTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// Created once in the constructor. ShowExtender hands it to the extender when that opens,
        /// and ShowPreview only updates it while the extender is expanded.
        /// </summary>
        private DelimitedTextPreviewControl _ctlPreview;

        public SplitDelimitedTextTransformationControl()
        {
            InitializeComponent();
            _ctlPreview = new DelimitedTextPreviewControl();
        }
    
        #region Public Interface
    
        /// <summary>
        /// Each access calls GetAction and casts the result, so a different action type here throws
        /// InvalidCastException.
        /// </summary>
        public SplitDelimitedTextTransformation CastedTransformation
        {
            get { return (SplitDelimitedTextTransformation)GetAction(); }
        }
    
        public string ColumnName
        {
            get
            {
                return cboColumnName.SelectedValue;
            }
        }       
    
        private TextSeparator Separator
        {
            get
            {
                return ctlSeparator.GetSeparator();
            }
            set
            {
                ctlSeparator.SetSeparator(value);
            }
        }        
    
        private DecimalSeparator DecimalSeparator
        {
            get
            {
                return cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>();
            }
        }
    
        private bool KeepOriginalColumn
        {
            get
            {
                return chkKeepOriginalColumn.IsChecked.Value;
            }
            set
            {
                chkKeepOriginalColumn.IsChecked = value;
            }
        }
    
        /// <summary>
        /// The getter casts the list's ItemsSource back to StringCollection. The add, remove and
        /// text-changed handlers edit that same instance in place, and Apply assigns that instance
        /// to the transformation.
        /// </summary>
        private StringCollection SplitColumnNames
        {
            get
            {
                return (StringCollection)ctlSplitColumnNames.ItemsSource;
            }
            set
            {
                ctlSplitColumnNames.ItemsSource = value;
            }
        }
    
        /// <summary>
        /// The setter only checks one radio button: true checks the put-into-column option and
        /// false checks the ignore option. The getter reads only the put-into-column button.
        /// </summary>
        private bool PutRemainingSymbolsIntoColumn
        {
            get
            {
                return rbPutRemainingSymbolsIntoColumn.IsChecked.Value;
            }
            set
            {
                if (value)
                {
                    rbPutRemainingSymbolsIntoColumn.IsChecked = true;
                }
                else
                {
                    rbIgnoreRemainingSymbols.IsChecked = true;
                }
            }
        }
    
        private string RemainingSymbolsColumnName
        {
            get
            {
                return txtRemainingSymbolsColumnName.Text;
            }
            set
            {
                txtRemainingSymbolsColumnName.Text = value;
            }
        }
    
        /// <summary>
        /// Each event handler is detached before its control is loaded and reattached afterwards.
        /// Filling the controls in code therefore does not run SetAvailabilityOfControls or
        /// ShowPreview once per field. Both run once at the end, after every value is in place.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            WpfUtil.SetVisibility(!CastedTransformation.IsFirstInputCalculated, lblPrevalidation);
    
            cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
            cboColumnName.Initialize(GetInputValues(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
            cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;
    
            ctlSeparator.RemoveChangedListener(ctlSeparator_PropertyChanged);
            // Restricts the separator control to the given separator-type array, which has one
            // entry.
            ctlSeparator.SetSeparatorTypes(new[] { TextSeparatorType.RegularExpression });
            // Copies are edited rather than the transformation's own objects, so changes reach the
            // transformation only through Apply.
            Separator = CastedTransformation.Separator.Clone();
            ctlSeparator.AddChangedListener(ctlSeparator_PropertyChanged);
    
            cboDecimalSeparator.SelectionChanged -= cboDecimalSeparator_SelectionChanged;
            cboDecimalSeparator.Initialize(CastedTransformation.DecimalSeparator);
            cboDecimalSeparator.SelectionChanged += cboDecimalSeparator_SelectionChanged;
    
            KeepOriginalColumn = CastedTransformation.KeepOriginalColumn;
            SplitColumnNames = CastedTransformation.SplitColumnNames.Clone();
    
            // Both radio handlers are removed here, so that setting the option does not fire
            // rbIgnoreRemainingSymbols_Checked. That handler would clear the stored
            // remaining-symbols column name before it is loaded.
            rbIgnoreRemainingSymbols.Checked -= rbIgnoreRemainingSymbols_Checked;
            rbPutRemainingSymbolsIntoColumn.Checked -= rbPutRemainingSymbolsIntoColumn_Checked;
            PutRemainingSymbolsIntoColumn = CastedTransformation.PutRemainingSymbolsIntoColumn;
            RemainingSymbolsColumnName = CastedTransformation.RemainingSymbolsColumnName;
            rbIgnoreRemainingSymbols.Checked += rbIgnoreRemainingSymbols_Checked;
            rbPutRemainingSymbolsIntoColumn.Checked += rbPutRemainingSymbolsIntoColumn_Checked;
    
            UpdateSplitColumnNamesRelatedControls();
    
            SetAvailabilityOfControls();
    
            ShowPreview();
        }
    
        /// <summary>
        /// Records one change per field whose control value differs from the transformation. Each
        /// change keeps the old and new values; an unchanged field adds nothing.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (ColumnName != CastedTransformation.ColumnName)
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.ColumnName, CastedTransformation.ColumnName, ColumnName);
            }
    
            if (!Separator.Equals(CastedTransformation.Separator))
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.Separator, CastedTransformation.Separator, Separator);
            }
    
            if (DecimalSeparator != CastedTransformation.DecimalSeparator)
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.DecimalSeparator, CastedTransformation.DecimalSeparator, DecimalSeparator);
            }
    
            if (KeepOriginalColumn != CastedTransformation.KeepOriginalColumn)
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.KeepOriginalColumn, CastedTransformation.KeepOriginalColumn, KeepOriginalColumn);
            }
    
            // Compared in order with an invariant-culture comparer. For example, ["A","B"] against
            // ["B","A"] counts as a change, and so does a difference in case.
            if (!SplitColumnNames.SequenceEqual(CastedTransformation.SplitColumnNames, StringComparer.InvariantCulture))
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.SplitColumnNames, CastedTransformation.SplitColumnNames, SplitColumnNames);
            }
    
            if (PutRemainingSymbolsIntoColumn != CastedTransformation.PutRemainingSymbolsIntoColumn)
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.PutRemainingSymbolsIntoColumn, CastedTransformation.PutRemainingSymbolsIntoColumn, PutRemainingSymbolsIntoColumn);
            }
    
            if (RemainingSymbolsColumnName != CastedTransformation.RemainingSymbolsColumnName)
            {
                propertyChanges.AddStringPropertyChange(PropertyNames.RemainingSymbolsColumnName, CastedTransformation.RemainingSymbolsColumnName, RemainingSymbolsColumnName);
            }
        }
    
        public override void Apply()
        {
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.Separator = Separator;
            CastedTransformation.DecimalSeparator = DecimalSeparator;
            CastedTransformation.KeepOriginalColumn = KeepOriginalColumn;
            CastedTransformation.SplitColumnNames = SplitColumnNames;
            CastedTransformation.PutRemainingSymbolsIntoColumn = PutRemainingSymbolsIntoColumn;
            CastedTransformation.RemainingSymbolsColumnName = RemainingSymbolsColumnName;
        }
    
        /// <summary>
        /// Runs the checks in order and stops at the first failure. A missing column selection is
        /// checked first, then an invalid separator, then an empty output-name list. In the last
        /// case, focus moves to the add button before the error is shown.
        /// </summary>
        public override bool Validate()
        {
            if (!cboColumnName.ValidateSelection(PropertyNames.ColumnName, null))
            {
                return false;
            }
            if (!ctlSeparator.Validate())
            {
                return false;
            }
            if (CollectionUtil.IsListNullOrEmpty(SplitColumnNames))
            {
                btnAddSplitColumnName.Focus();
                MessageService.ShowError("At least one column name must be defined as the output.", null);
                return false;
            }
    
            return true;
        }
    
        #endregion Public Interface
    
        #region Control Events
    
        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowPreview();
        }
    
        private void ctlSeparator_PropertyChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
            ShowPreview();
        }
    
        private void cboDecimalSeparator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
            ShowPreview();
        }
    
        private void btnAddSplitColumnName_Click(object sender, RoutedEventArgs e)
        {
            // The new entry starts as an empty string, which the user fills in through the row's
            // text box.
            SplitColumnNames.Add(string.Empty);
            UpdateSplitColumnNamesRelatedControls();
            GetContext().HideInfo();
            ShowPreview();
        }
    
        private void btnRemoveSplitColumnName_Click(object sender, RoutedEventArgs e)
        {
            var btn = (ImageButton)sender;
            // The button's Tag holds the name text, so the entry is found by value and not by row
            // position.
            SplitColumnNames.Remove((string)btn.Tag);
    
            UpdateSplitColumnNamesRelatedControls();
            GetContext().HideInfo();
            ShowPreview();
        }
    
        /// <summary>
        /// The row's index is found from its ContentPresenter container in the items control. The
        /// typed text is written to that position in the list. The list is written only when the
        /// text differs from the stored value. The preview is not refreshed on every keystroke;
        /// that waits for LostFocus or Return.
        /// </summary>
        private void txtSplitColumnName_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnChildChanged(EventArgs.Empty);
    
            var txt = (TextBox) sender;
            var parent = WpfUtil.FindParentByType<ContentPresenter>(txt);
            int splitColumnNumber = ctlSplitColumnNames.ItemContainerGenerator.IndexFromContainer(parent);
            var newValue = txt.Text;
            if (SplitColumnNames[splitColumnNumber] != newValue)
            {
                SplitColumnNames[splitColumnNumber] = newValue;
            }
        }
    
        private void txtSplitColumnName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowPreview();
        }
    
        private void txtSplitColumnName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ShowPreview();
            }
        }
    
        private void txtRemainingSymbolsColumnName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowPreview();
        }
    
        private void txtRemainingSymbolsColumnName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ShowPreview();
            }
        }
    
        /// <summary>
        /// Clears the column name when the user chooses to ignore the remaining symbols, so the
        /// ignore choice does not keep a leftover name. ShowPropertiesOverride detaches this
        /// handler while it loads values.
        /// </summary>
        private void rbIgnoreRemainingSymbols_Checked(object sender, RoutedEventArgs e)
        {
            RemainingSymbolsColumnName = string.Empty;
            SetAvailabilityOfControls();
            ShowPreview();
        }
    
        private void rbPutRemainingSymbolsIntoColumn_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            ShowPreview();
        }
    
        #endregion Control Events
        #region Extender
    
        public override bool HasExtender
        {
            get
            {
                return true;
            }
        }
    
        /// <summary>
        /// Expanding places the shared preview control in the extender and fills it. Collapsing
        /// only sets an empty message on it.
        /// </summary>
        public override void ShowExtender(bool isExpanded)
        {
            if (isExpanded)
            {
                GetContext().GetExtender().SetPreviewControl(_ctlPreview);
                ShowPreview();
            }
            else
            {
                _ctlPreview.ShowMessage(string.Empty);
            }
        }
    
        public override string ShowExtenderText
        {
            get
            {
                return "Show preview";
            }
        }
    
        public override string HideExtenderText
        {
            get
            {
                return "Hide preview";
            }
        }

        public override int ExtenderButtonWidth
        {
            get
            {
                return 110;
            }
        }
    
        #endregion
        #region Private Methods
    
        /// <summary>
        /// The explanatory text names the ordinal of the current list count. With three names,
        /// ToOrdinal is called with 3; with an empty list, the fixed word "second" is used instead.
        /// The no-names label is shown only while the list is empty.
        /// </summary>
        private void UpdateSplitColumnNamesRelatedControls()
        {
            tbRemainingSymbols.Text = "If the column content contains any additional splitted columns, put remaining symbols into the " + (SplitColumnNames.Any() ? ContractsUtil.ToOrdinal(SplitColumnNames.Count) : "second") + " split column. If the column content contains less splitted columns, any empty split column that cannot be filled from source data will be put to end of line.";
            WpfUtil.SetVisibility(!SplitColumnNames.Any(), lblNoSplitColumnNames);
        }
    
        /// <summary>
        /// Shows the same-separator warning when the text separator's string equals the decimal
        /// separator's string. The remaining-symbols name box is shown only while the
        /// put-into-column option is checked.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(Separator.ToString() == TextUtil.DecimalSeparatorToString(DecimalSeparator), lblSameSeparator);
            WpfUtil.SetVisibility(PutRemainingSymbolsIntoColumn, txtRemainingSymbolsColumnName);
            GetContext().HideInfo();
        }
    
        /// <summary>
        /// Skips all preview work while the extender is collapsed. The preview receives the current
        /// control values, not the transformation's stored ones, plus the transformation's first
        /// input.
        /// </summary>
        private void ShowPreview()
        {
            var expanded = GetContext().GetExtender().IsExpanded();
            if (expanded)
            {
                _ctlPreview.UpdatePreview(ColumnName, GetColumnFormat(), Separator, DecimalSeparator, KeepOriginalColumn, SplitColumnNames, PutRemainingSymbolsIntoColumn, RemainingSymbolsColumnName, CastedTransformation.FirstInput);
            }
        }
    
        /// <summary>
        /// Falls back to String when no column is selected or no table column has that exact name.
        /// If more than one column matched, SingleOrDefault would throw.
        /// </summary>
        private ColumnFormat GetColumnFormat()
        {
            var result = ColumnFormat.String;
    
            if (!String.IsNullOrEmpty(ColumnName))
            {
                var column = CastedTransformation.Table.Columns.SingleOrDefault(col => col.Name == ColumnName);
                if (column != null)
                {
                    return column.Format;
                }
            }
    
            return result;
        }   
    
        #endregion
    }
}
