/*
 * Edits a multiple-choice parameter: a list control holds the candidate values and which of them
 * are selected, and the parameter is updated only on Apply. ShowProperties fills the list from the
 * parameter, then selects the items named in the parameter's Value string, split with the
 * parameter's separator. In the other direction, the Value property joins the selected items using
 * the separator from the options control that OnContextChanged stores. CanNavigateAway and Value
 * both read that options control, so the context must be set before either runs.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Morph.Parameters
{
    internal sealed partial class MultipleChoiceParameterEditor : ParameterEditor2
    { 
        /// <summary>
        /// Set by OnContextChanged; Value and CanNavigateAway dereference it, so the host must be attached
        /// before either is called.
        /// </summary>
        private MultipleChoiceParameterOptionsControl myOptionsControl;

        public MultipleChoiceParameterEditor()
        {
#pragma warning disable 612
            InitializeComponent();
#pragma warning restore 612
        }

        #region Public methods
         
        public override void ShowProperties()
        {
            // Values must be loaded first, because the next line resolves the selected items
            // against the list that GetValues() returns from the control.
            SetValues(MyParameter.Values.Clone());

            // The stored Value is split with the parameter's own separator here, while the Value
            // getter joins with the options control's separator.
            SetSelectedValues(MultipleChoiceParameter.GetSelectedItemsFromValue(MyParameter.Value, MyParameter.Separator, GetValues()));
        }

        public override void OnDeactivated()
        {
            this.ValueListControl.TrimAll();
        }

        public override bool CanNavigateAway(Action clickAction = null)
        {
            // Numeric values are checked as numbers only when the options say AlwaysAsNumbers.
            return this.ValueListControl.Validate(clickAction, myOptionsControl.IsRequired, myOptionsControl.Separator, (myOptionsControl.NumericValuesTreatmentOption == NumericValuesTreatmentOption.AlwaysAsNumbers));
        }

        public override void Apply()
        {
             
            // The Value assigned next is built from the control's current selection and the
            // options' separator, not from the list just assigned.
            this.MyParameter.Values = this.GetValues();

            this.MyParameter.Value = this.Value;
        }

        public override bool HasChanges(ParameterBase parameter)
        {
            // Base changes win first; only when the base finds none is the value list compared.
            if (base.HasChanges(parameter))
            { return true; }

            MultipleChoiceParameter multipleChoiceParameter = parameter as MultipleChoiceParameter;

            // A parameter of another type yields false here. SequenceEqual is ordered and item by
            // item, so reordering values alone counts as a change.
            return multipleChoiceParameter != null && !this.GetValues().SequenceEqual(multipleChoiceParameter.Values, new ParameterValueListItemComparer());

        }
        #endregion
         
        #region Properties

        public override string Value
        {
            get
            { 
                List<ParameterValueListItem> temp = GetSelectedValues();

                // A null or empty selection gives string.Empty rather than a joined string.
                if (!CollectionUtil.IsListNullOrEmpty(temp))
                {
                    return MultipleChoiceParameter.GetValueFromSelectedItems(temp, this.myOptionsControl.Separator);
                }

                return string.Empty;
            }
        }

        public override string Title
        { 
            get
            {
                return Localizer.Localize("Values");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Uses an as-cast, so this is null when the editor's parameter is not a
        /// MultipleChoiceParameter.
        /// </summary>
        private MultipleChoiceParameter MyParameter
        { get { return (this.GetParameter() as MultipleChoiceParameter); } }


        private ParameterValueList GetValues()
        {
            return this.ValueListControl.Values;
        }

        private void SetValues(ParameterValueList values)
        {
            this.ValueListControl.Values = values;
        }

        private List<ParameterValueListItem> GetSelectedValues()
        {
            return this.ValueListControl.SelectedValues;
        }

        private void SetSelectedValues(List<ParameterValueListItem> selectedValues)
        {
            this.ValueListControl.SelectedValues = selectedValues;
        }

        #endregion

        public override void OnContextChanged(ParameterEditor3 optionsControl)
        { 
            // Any other options control type is stored as null by the as-cast.
            this.myOptionsControl = optionsControl as MultipleChoiceParameterOptionsControl;
        }
    }
}
