/*
 * Edits a multiple-choice parameter. ShowProperties loads the parameter's value list into
 * ValueListControl and selects the items named in its stored value. The user then edits the list
 * and the selection, and Apply writes the list back along with a value built by joining the
 * selected items with the options control's separator. SetOptionsControl must receive a
 * MultipleChoiceParameterOptionsControl before Validate or Value is used, because both read the
 * separator and options from it.
 */
namespace Editors
{
    using System.Collections.Generic;
    using System.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.Parameters;

    using Container=Morph.CSContracts.Parameters.MultipleChoiceParameter;

    /// <summary>
    /// MultipleChoiceParameterEditor.xaml の相互作用ロジック
    /// </summary>
    internal sealed partial class MultipleChoiceParameterEditor : ParameterEditorBase
    {
        /// <summary>
        /// Set by SetOptionsControl, and null when that method is given a control of another type.
        /// </summary>
        private MultipleChoiceParameterOptionsControl _optionsUI;

        public MultipleChoiceParameterEditor()
        {
            InitializeComponent();
        }

        public override void ShowProperties()
        {
            // The list is set first because the stored value is matched against the control's
            // current list to find the selected items.
            this.SetValues(this.GetParameter().Values.Clone());

            this.SetSelectedValues(Container.GetSelectedItemsFromValue(this.GetParameter().Value, this.GetParameter().Separator, this.GetValues()));
        }

        public override void TrimValues()
        {
            this.ValueListControl.TrimAll();
        }

        public override bool Validate(System.Action focusAction = null)
        {
            // The last argument is true only when numeric values are treated as Indirect.
            return this.ValueListControl.Validate(focusAction, this._optionsUI.IsRequired, this._optionsUI.Separator, this._optionsUI.NumericValuesTreatmentOption == NumericValuesTreatmentOption.Indirect);
        }

        public override void Apply()
        {
            this.GetParameter().Values = this.ValueListControl.Values;

            this.GetParameter().Value = this.Value;
        }

        public override bool HasChanges(ParameterBase p)
        {
            if (base.HasChanges(p))
            {
                return true;
            }

            var mcp = p as MultipleChoiceParameter;
            if (mcp != null)
            {
                // The list counts as changed when its items differ in count, order or content from
                // the given parameter's, as judged by ParameterValueListItemComparer. A parameter
                // of another type adds nothing to the base check.
                return !this.ValueListControl.Values.SequenceEqual(mcp.Values, new ParameterValueListItemComparer());
            }

            return false;
        }

        public override string Value
        {
            get
            {
                var itemList = this.GetSelectedValues();

                // A null or empty selection gives an empty string, not a joined value.
                if (!CollectionUtil.IsListNullOrEmpty(itemList))
                {
                    return Container.GetValueFromSelectedItems(itemList, this._optionsUI.Separator);
                }

                return string.Empty;
            }
        }

        public override string Title => Localizer.Localize("Parameter.MultipleChoice.DialogTitle");

        public override void SetOptionsControl(ParameterControlBase o)
        {
            this._optionsUI = o as MultipleChoiceParameterOptionsControl;
        }

        private Container GetParameter()
        {
            // Returns null when the backing object is not a MultipleChoiceParameter.
            return this.GetBack() as MultipleChoiceParameter;
        }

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
            this.ValueListControl.SelectedValues =
                selectedValues;
        }
    }
}
