using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for gs.xaml
    /// </summary>
    internal sealed partial class ColumnPickerDialog : DialogWindowBase
    {
        #region Fields

        private IEnumerable<string> _values;
        private string _initialNewValue = string.Empty;
        private string _selectedValue = string.Empty;
        private string _objectNoun = string.Empty;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnPickerDialog"/> class.
        /// </summary>
        public ColumnPickerDialog()
        {
            InitializeComponent();
        }

        #region Property Setters/Getters

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetChoices()
        {
            return _values;
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="values">The values.</param>
        public void SetChoices(IEnumerable<string> values)
        {
            _values = values;
        }

        /// <summary>
        /// Gets the initial value of the new value box.
        /// </summary>
        /// <returns></returns>
        public string GetInitialNewValue()
        {
            return _initialNewValue;
        }

        /// <summary>
        /// Sets the initial value of the new value box.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetInitialNewValue(string value)
        {
            _initialNewValue = value;
        }

        /// <summary>
        /// Gets the selected value.
        /// </summary>
        /// <returns></returns>
        public string GetResultValue()
        {
            return _selectedValue;
        }

        /// <summary>
        /// Sets the selected value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetResultValue(string value)
        {
            _selectedValue = value;
        }

        /// <summary>
        /// Gets the noun used for the picked object.
        /// </summary>
        /// <returns></returns>
        public string GetObjectNoun()
        {
            return _objectNoun;
        }

        /// <summary>
        /// Sets the noun used for the picked object.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetObjectNoun(string value)
        {
            _objectNoun = value;
        }
        #endregion Property Setters/Getters

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Initialized" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing lets the 400 by 450 size from the XAML apply, and the grip lets the
            // user resize the window.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.FindElementByName<Button>(this, "btnOK");

            newValueBox.SetPlaceholder(string.Format(Localizer.LocalizeString("gs_L2"), GetObjectNoun()));
            // The radio captions hold a {0} placeholder filled with the lower-cased noun, e.g.
            // "Select an existing column" for "Column". The noun must not be null, since ToLower
            // is called on it.
            listRadio.Content = string.Format(listRadio.Content.ToString(), GetObjectNoun().ToLower());
            newValueRadio.Content = string.Format(newValueRadio.Content.ToString(), GetObjectNoun().ToLower());

            newValueBox.Text = GetInitialNewValue();
            RefreshList();
        }

        /// <summary>
        /// Fills the list with the choices that match the filter.
        /// </summary>
        private void RefreshList()
        {
            string selected = choiceList.SelectedItem as string ?? GetResultValue();
            choiceList.ItemsSource = FilterChoices(GetChoices(), filterBox.Text);
            // ShowPicker may pass a null selected value. If the value is filtered out of the list,
            // nothing ends up selected.
            if (selected != null)
            {
                choiceList.SelectedItem = selected;
            }
            UpdateControls();
        }

        /// <summary>
        /// Returns the values that contain the filter text.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="filter">The filter text.</param>
        /// <returns></returns>
        private IEnumerable<string> FilterChoices(IEnumerable<string> values, string filter)
        {
            // An empty filter returns the given sequence itself; otherwise a new list holds the
            // case-insensitive substring matches in their original order. Choices must be set
            // before a filter is typed, as a null sequence is only tolerated while the filter is
            // empty.
            if (string.IsNullOrEmpty(filterBox.Text))
            {
                return values;
            }
            List<string> result = new List<string>();
            foreach (string value in values)
            {
                if (StringUtil.StringContainsCaseInsensitive(value, filter))
                {
                    result.Add(value);
                }
            }
            return result;
        }

        #region Event Raisers

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshList();
        }

        private void ChoiceList_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            AssignDataToUI();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Handles the Click event of the ButtonOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            AssignDataToUI();
        }
        #endregion Event Raisers

        /// <summary>
        /// Enables the list or the new value box depending on the chosen option.
        /// </summary>
        private void UpdateControls()
        {
            // Radio Checked events can be raised before initialization has finished, when
            // filterBox, choiceList and newValueBox may not be built yet.
            if (IsInitialized)
            {
                WpfUtil.EnableControls(!IsNewValueChosen(), filterBox, choiceList);
                WpfUtil.SetVisibility(IsNewValueChosen(), newValueBox);
            }
        }

        /// <summary>
        /// Determines whether the user chose to enter a new value.
        /// </summary>
        /// <returns></returns>
        public bool IsNewValueChosen()
        {
            // IsChecked is a nullable bool; it only holds null for a three-state button, which
            // these radios are not.
            return newValueRadio.IsChecked.Value;
        }

        /// <summary>
        /// Checks the new value option or the list option.
        /// </summary>
        /// <param name="isNewValue">if set to <c>true</c> the new value option is checked.</param>
        public void SelectRadio(bool isNewValue)
        {
            if (isNewValue)
            {
                newValueRadio.IsChecked = true;
                return;
            }
            listRadio.IsChecked = true;
        }

        /// <summary>
        /// Assigns the data to UI.
        /// </summary>
        private void AssignDataToUI()
        {
            if (IsNewValueChosen())
            {
                // A typed value is trimmed. In list mode with nothing selected, the earlier result
                // value is kept and the dialog still closes as accepted.
                SetResultValue(newValueBox.Text.Trim());
            }
            else if (choiceList.SelectedItem != null)
            {
                SetResultValue(choiceList.SelectedItem as string);
            }
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        #region Static Methods
        /// <summary>
        /// Shows the picker.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="initialNewValue">The initial text of the new value box.</param>
        /// <param name="selectedValue">The selected value.</param>
        /// <param name="isNewValue">Whether the user entered a new value.</param>
        /// <param name="title">The window title.</param>
        /// <param name="objectNoun">The noun used for the picked object.</param>
        /// <param name="owner">The owner.</param>
        /// <returns></returns>
        public static bool ShowPicker(IEnumerable<string> values, string initialNewValue, ref string selectedValue, out bool isNewValue, string title, string objectNoun, Window owner)
        {
            ColumnPickerDialog f = new ColumnPickerDialog();
            f.SetChoices(values);
            f.SetInitialNewValue(initialNewValue);
            f.SetResultValue(selectedValue);
            f.Title = title;
            f.SetObjectNoun(objectNoun);
            f.Owner = owner;
            ColumnPickerDialog form = f;
            // ShowDialog returns false when the window is closed by Cancel or otherwise; then
            // selectedValue is left unchanged and isNewValue is false.
            bool result = form.ShowDialog().Value;
            isNewValue = false;
            if (result)
            {
                selectedValue = form.GetResultValue();
                isNewValue = form.IsNewValueChosen();
            }
            return result;
        }
        #endregion Static Methods
    }
}
