/*
 * Edits a multiple-choice parameter's required flag, text separator and numeric-value treatment.
 * GetParameter uses an as-cast, so for any other parameter type it returns null and LoadFromModel
 * or SaveToModel would throw. IsModified instead answers false for other types. Validate depends
 * only on the separator editor.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class MultipleChoiceParameterEditor : ParameterEditorControl
    {

        #region Properties

        public MultipleChoiceParameter GetParameter()
        {
            return ezm() as MultipleChoiceParameter;
        }

        #endregion

        public override void LoadFromModel()
        {
            SetIsRequired(GetParameter().IsRequired);
            // The editor is given a clone, not the parameter's own separator instance.
            Separator = GetParameter().Separator.Clone();
            SetNumericValuesTreatment(GetParameter().NumericValuesTreatmentOption);
        }

        public override void SaveToModel()
        {
            GetParameter().IsRequired = GetIsRequired();
            GetParameter().Separator = Separator;
            GetParameter().NumericValuesTreatmentOption = GetNumericValuesTreatment();
        }

        /// <summary>
        /// The optional argument is ignored; the result depends only on pws.
        /// </summary>
        public override bool Validate(Action e = null)
        {
            if (!separatorEditor.pws()) return false;
            return true;
        }

        public override bool IsModified(ParameterBase e)
        {
            var multipleChoiceParameter = e as MultipleChoiceParameter;
            // Any one difference is enough: the required flag, the separator by Equals, or the
            // numeric treatment.
            return multipleChoiceParameter != null && (GetIsRequired() != multipleChoiceParameter.IsRequired || !Separator.Equals(multipleChoiceParameter.Separator) || !(GetNumericValuesTreatment() == multipleChoiceParameter.NumericValuesTreatmentOption));
        }

        public bool GetIsRequired()
        {
            return requiredCheckBox.IsChecked.Value;
        }

        public void SetIsRequired(bool e)
        {
            requiredCheckBox.IsChecked = e;
        }

        /// <summary>
        /// Reads and writes go straight through pwy and pwz on the separator editor, with no copy
        /// of its own.
        /// </summary>
        public TextSeparator Separator
        {
            get
            {
                return separatorEditor.pwy();
            }
            set
            {
                separatorEditor.pwz(value);
            }
        }

        public NumericValuesTreatmentOption GetNumericValuesTreatment()
        {
            return numericValuesComboBox.SelectedEnumValue<NumericValuesTreatmentOption>();
        }

        public void SetNumericValuesTreatment(NumericValuesTreatmentOption e)
        {
            // Initialize receives the current value together with a one-element array holding
            // NoMerge.
            numericValuesComboBox.Initialize(e, new NumericValuesTreatmentOption[]
            {
                NumericValuesTreatmentOption.NoMerge
            });
        }
    }
}
