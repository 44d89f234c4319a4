/*
 * Edits a custom condition's free-text value with a text box and an "Edit expression" button
 * placed side by side in a two-column grid. Every text change copies the trimmed text into _value.
 * That value is committed to the condition only on Enter, on losing focus, or when the dialog
 * returns a different text, and each commit raises ConditionChanged, stores the value and then
 * raises Validated. ShowProperties copies the pending value into the text box.
 */
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using System;
using System.Windows.Controls;
using System.Windows;
using Morph.CSContracts.Localization;
using Morph.Parameters;
using System.Windows.Input;
using Views;

namespace Morph.Conditions
{
    internal class ConditionCustomControl: ConditionEditorBase
    {
        private readonly Grid _grid;
        private readonly ActionTextBox _txtValue;
        /// <summary>
        /// Pending value; it starts as the condition's stored value and then follows the trimmed
        /// text box contents.
        /// </summary>
        private string _value;
        private readonly IconLabel _btnPopUp;

        public ConditionCustomControl(ConditionItemControl conditionTokenControl): base(conditionTokenControl)
        {
            _grid = new Grid();
            _grid.AddGridColumns(GridLength.Auto, GridLength.Auto);

            _txtValue = new ActionTextBox() { Height = 24, Width = 300, Margin = new Thickness(5) };
            _txtValue.TextChanged += new TextChangedEventHandler(txtValue_TextChanged);
            _txtValue.KeyDown += new KeyEventHandler(txtValue_KeyDown);
            _txtValue.LostFocus += new RoutedEventHandler(txtValue_LostFocus);
            _txtValue.AddToGrid(_grid, 0, 0);

            _btnPopUp = ControlFactory.CreateImageTextButton(Localizer.Localize("Edit expression"), ResourceLoader.GetImage("expr"), null, 24, 
                16, 16, new Thickness(0, 0, 10, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, null,
                Orientation.Horizontal, null, btnPopUp_Click);
            _btnPopUp.IconSpacing = 3;
            _btnPopUp.AddToGrid(_grid, 1, 0);

            Content = _grid;

            // The text box stays empty until ShowProperties copies this value into it.
            _value = CastedCondition.Value;
        }

        private void txtValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the value and is marked handled so the key goes no further.
            if (e.Key == Key.Enter)
            {
                SetConditionValue();
                e.Handled = true;
            }
        }

        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            _value = Value;
        }

        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            SetConditionValue();
        }

        /// <summary>
        /// ConditionChanged is raised before the new value is assigned, and Validated after it.
        /// </summary>
        private void SetConditionValue()
        {
            OnConditionChanged(EventArgs.Empty);
            CastedCondition.Value = _value;
            OnValidated(EventArgs.Empty);
        }

        public ConditionCustom CastedCondition
        {
            get { return (ConditionCustom)GetCondition(); }
        }

        private string InsertParameters(string text)
        {
            // Passed to the dialog as its insertion function; it reaches the parameters through
            // the builder's ParametersProvider.
            return GetContext().GetBuilder().ParametersProvider.GetParameters().InsertInText(text, true, null);
        }

        public override void ShowProperties()
        {
            Value = _value;
        }

        private void btnPopUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //parameterized text dialog
                string newValue = ParameterizedTextDialog.ShowParameterizedTextDialog(Value,
                    GetContext().GetBuilder().ParametersProvider,
                    InsertParameters,
                    Window.GetWindow(this));

                // A null result or an unchanged text leaves the condition alone. Otherwise the box
                // is updated, which also updates _value through TextChanged, and the value is then
                // committed. Because Value is trimmed, a dialog result of "x " against a box
                // holding "x" counts as a change.
                if (newValue != null && Value != newValue)
                {
                    Value = newValue;
                    SetConditionValue();
                }
            }
            catch (Exception ex)
            {
                OnErrorRaised(ex, null);
            }
        }

        #region Overriden
        public override void MakeReadOnly(bool isReadOnly)
        {
            _txtValue.IsReadOnly = isReadOnly;
        }

        public override void ValidateOverride(StringListEx errors)
        {
            // Text made only of whitespace also fails, because Value is trimmed: "   " becomes "".
            if (String.IsNullOrEmpty(Value))
            {
                errors.AddIfNotNullOrEmpty(Localizer.Localize("Cannot be empty."));
            }
        }
        #endregion

        private string Value
        {
            // Trimming means that "  a = 1 " reads as "a = 1".
            get { return _txtValue.Text.Trim(); }
            set { _txtValue.Text = value; }
        }
    }
}
