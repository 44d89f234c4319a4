/*
 * Edits a fixed-list parameter through a view model. RefreshValueList loads the parameter's values
 * and current value into the view model. SaveValue writes the edited list and the selected item's
 * value back to the parameter. HasChanges compares the view model's list with a parameter's list.
 * AttachOwner records the owner that TryApply consults for validation.
 */
using System;
using System.Linq;
using Morph.CSContracts;

namespace Editors
{
    internal sealed partial class FixedListParameterEditor : ParameterEditorBase
    {
        private NumericValuesTreatmentEditor numericValuesTreatmentEditor;
        
        public FixedListParameterEditor()
        {
            InitializeComponent();
        }

        public override void RefreshValueList()
        {
            // The list is set before selecting so the lookup runs over the view model's own items;
            // if no item's Value equals the parameter's Value, FirstOrDefault passes null to
            // SelectValue.
            this.SetValues(this.GetFixedListParameter().Values.Clone());
            this.SelectValue(this.GetValues().FirstOrDefault(e => e.Value == this.GetFixedListParameter().Value));
        }

        public override void TrimValues()
        {
            this.ViewModel.TrimEntries();            
        }
        
        public override bool TryApply(Action e = null)
        {
            // Numeric detection is on only when the owner is a NumericValuesTreatmentEditor set to
            // IntelligentlyDetect; with any other owner, numericValuesTreatmentEditor is null and
            // detection is off.
            return this.ViewModel.Validate(e, false, null, this.numericValuesTreatmentEditor?.GetSelectedOption() == NumericValuesTreatmentOption.IntelligentlyDetect);
        }

        public override void SaveValue()
        {
            // The list is saved even when nothing is selected; in that case the parameter's Value
            // keeps its previous content.
            this.GetFixedListParameter().Values = this.GetValues();
            var parameterValueListItem = this.GetSelectedValue();
            if (parameterValueListItem != null)
            {
                this.GetFixedListParameter().Value = parameterValueListItem.Value;
            }
        }

        public override bool HasChanges(Morph.CSContracts.Parameters.ParameterBase parameter)
        {
            // Base-class differences win first, so the list comparison only runs when those report
            // no change.
            if (base.HasChanges(parameter))
            {
                return true;
            }
            var fixedListParameter = parameter as Morph.CSContracts.Parameters.FixedListParameter;
            // SequenceEqual is order-sensitive: the lists [a, b] and [b, a] count as a change. A
            // parameter that is not a FixedListParameter reports no list change.
            var result = fixedListParameter != null && (!this.GetValues().SequenceEqual(fixedListParameter.Values, new Morph.CSContracts.Parameters.ParameterValueListItemComparer()));
            return result;
        }

        public override string Value
        {
            // With no selection, the value reads as an empty string rather than null.
            get { var parameterValueListItem = this.GetSelectedValue(); return parameterValueListItem == null ? string.Empty : parameterValueListItem.Value; }
        }

        public override string GetDisplayName() => this.Translate(StringTable.Get(1647299783));

        public override void AttachOwner(IEditorOwner sourceParameterMetaDataControl)
        {
            // Each call replaces the stored owner, so attaching any other owner type clears an
            // earlier one.
            this.numericValuesTreatmentEditor = sourceParameterMetaDataControl as NumericValuesTreatmentEditor;
        }

       private Morph.CSContracts.Parameters.FixedListParameter GetFixedListParameter()
       {
           // Null when the parameter is of another type.
           return this.GetParameter() as Morph.CSContracts.Parameters.FixedListParameter;
       }

        private Morph.CSContracts.Parameters.ParameterValueList GetValues()
        {
            return this.ViewModel.GetItems();
        }

        private void SetValues(Morph.CSContracts.Parameters.ParameterValueList value)
        {
            this.ViewModel.SetItems(value);
        }

        private Morph.CSContracts.Parameters.ParameterValueListItem GetSelectedValue()
        {
            return this.ViewModel.GetSelectedItem();
        }

        private void SelectValue(Morph.CSContracts.Parameters.ParameterValueListItem value)
        {
            this.ViewModel.SelectItem(value);
        }
    }
}
