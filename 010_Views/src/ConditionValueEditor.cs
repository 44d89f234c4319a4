/*
 * Edits one ConditionValue, held in the ConditionValue dependency property. A small option
 * selector picks the kind of value: a literal value, a parameter, a list item, or Now when the
 * constructor is asked to include it. One input control that fits the kind and the data type is
 * shown; all inputs share one grid cell and ShowControl switches their visibility. User input
 * first goes into one text buffer per kind. CommitValue then copies the buffer of the current type
 * into the ConditionValue between the ValueChanging and ValueChanged events. Changing the type
 * raises TypeChanging and TypeChanged. Loading a new ConditionValue detaches the control handlers
 * while it sets the controls, so loading raises no events; several input handlers report
 * exceptions through ErrorRaised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// The Content is a two-column grid. Column 0 stacks every value input in one cell, and column 1
/// holds the type selector.
/// </summary>
internal sealed class ConditionValueEditor : UserControl
{
    #region Private Static Fields

    /// <summary>
    /// These labels are localized once for the type and also act as identities.
    /// On_TypeSelector_SelectionChanged maps the selected option text back to a type by comparing
    /// it with them, and SelectTypeOption picks from them.
    /// </summary>
    private static readonly String mValue = Localizer.Localize("Value");
    private static readonly String mParameter = Localizer.Localize("Parameter");
    /// <summary>
    /// This label joins the selector's options only when the constructor receives includeNow.
    /// </summary>
    private static readonly String mNow = ResourceStrings.ResolveString(548578489);
    private static readonly String mList = Localizer.Localize("List");

    #endregion

    #region Public Static Readonly Fields

    /// <summary>
    /// Binds two-way by default, and each new value reaches UpdateConditionValue through
    /// OnConditionValueChanged. CommitValue and the type handler write into the object they were
    /// given instead of setting the property again.
    /// </summary>
    public static readonly DependencyProperty ConditionValueProperty =
        DependencyProperty.Register("ConditionValue",
            typeof(ConditionValue),
            typeof(ConditionValueEditor),
            new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnConditionValueChanged)));

    #endregion

    #region Private Fields

    /// <summary>
    /// GetValidationError is the only reader, and only for the Value type's empty checks. The
    /// parameter and list choices are checked for emptiness whatever this flag says.
    /// </summary>
    private bool mIsRequired;
    private readonly SelectionOptionControl mTypeSelector;
    private readonly ActionTextBox mValueTextBox;
    private readonly ValidatedDatePicker mValueDatePicker;
    private readonly DateTimePicker mValueDateTimePicker;
    private readonly ParameterComboBox mParameterComboBox;
    private readonly TextBlock mNowTextBlock;
    private readonly MissableItemComboBox mListComboBox;
    /// <summary>
    /// Names offered by the list combo box. The field stays null until SetOptionValues is called.
    /// </summary>
    private IEnumerable<String> mItemSourceNames = null;
    /// <summary>
    /// Read only by GetValidationError, which reports no error at all while this is null.
    /// </summary>
    private readonly ConditionToken mConditionToken;
    /// <summary>
    /// While true, ShowControl shows a read-only text box in place of the normal input and disables
    /// the type selector.
    /// </summary>
    private bool mIsEditing;
    /// <summary>
    /// Set only by UpdateConditionValue, so it always holds the current property value.
    /// </summary>
    private ConditionValue mConditionValue;
    /// <summary>
    /// One buffer per kind of value, kept across type switches. For example, enter "abc" as a
    /// value, switch to Parameter and back to Value, and the type handler writes "abc" into the
    /// ConditionValue again.
    /// </summary>
    private String mValueText = String.Empty;
    private String mParameterText = String.Empty;
    private String mListText = String.Empty;
    /// <summary>
    /// Event backing fields. The Add and Remove methods change them with a compare-and-swap loop.
    /// </summary>
    private EventHandler mValueChanging;
    private EventHandler mValueChanged;
    private EventHandler mTypeChanging;
    private EventHandler mTypeChanged;
    private ErrorEventHandler mErrorRaised;

    #endregion

    #region Public Constructors

    /// <summary>
    /// The item is dereferenced for its token and builder, so it must not be null. Every control is
    /// built once here; later code only changes visibility and content.
    /// </summary>
    public ConditionValueEditor(ConditionItemControl item, Boolean includeNow = false)
    {
        mConditionToken = item.GetToken();
        Grid lOuterGrid = new Grid();
        WpfUtil.AddGridColumns(lOuterGrid, new GridLength[] { new GridLength(1, GridUnitType.Star), GridLength.Auto });

        // ItemsText gives all options as one string joined by this separator.
        String separator = ResourceStrings.ResolveString(548617661);
        mTypeSelector = new SelectionOptionControl
        {
            Width = 24,
            Height = 24,
            Margin = new Thickness(0),
            ToolTip = Localizer.Localize(ResourceStrings.ResolveString(548552401)),
            ItemsText = $"{mValue}{separator}{mParameter}{separator}{mList}"
        };
        // Appending keeps the option order Value, Parameter, List, Now. SelectTypeOption and
        // SyncConditionValue map options to and from ConditionValueType through OptionTypes, in that order.
        if (includeNow)
        {
            mTypeSelector.ItemsText = mTypeSelector.ItemsText + separator + mNow;
        }
        mTypeSelector.SelectionChanged += On_TypeSelector_SelectionChanged;
        WpfUtil.AddToGrid(mTypeSelector, lOuterGrid, 1, 0, 1, 1);

        // Serves the Text, Number, Boolean and Any data types and the read-only editing display.
        // Typing only fills the buffer; Enter or losing focus commits it.
        mValueTextBox = new ActionTextBox { Height = 24 };
        mValueTextBox.TextChanged += On_ValueTextBox_TextChanged;
        mValueTextBox.KeyDown += On_ValueTextBox_KeyDown;
        mValueTextBox.LostFocus += On_ValueTextBox_LostFocus;
        WpfUtil.AddToGrid(mValueTextBox, lOuterGrid, 0, 0, 1, 1);

        mValueDatePicker = new ValidatedDatePicker { Height = 24 };
        mValueDatePicker.MakeTextBoxEditable();
        mValueDatePicker.SelectedDateChanged += On_ValueDatePicker_SelectedDateChanged;
        WpfUtil.AddToGrid(mValueDatePicker, lOuterGrid, 0, 0, 1, 1);

        // Shares the text box's KeyDown and LostFocus handlers, so Enter or leaving this control
        // also commits. TextChanged only fills the buffer, while ValueChanged fills it and
        // commits.
        mValueDateTimePicker = new DateTimePicker { Height = 24 };
        mValueDateTimePicker.TextChanged += On_ValueDateTimePicker_TextChanged;
        mValueDateTimePicker.KeyDown += On_ValueTextBox_KeyDown;
        mValueDateTimePicker.AddValueChangedHandler(On_ValueDateTimePicker_ValueChanged);
        mValueDateTimePicker.LostFocus += On_ValueTextBox_LostFocus;
        WpfUtil.AddToGrid(mValueDateTimePicker, lOuterGrid, 0, 0, 1, 1);

        // The parameter list comes from the item's builder.
        mParameterComboBox = new ParameterComboBox
        {
            Height = 24,
            Margin = new Thickness(0),
            ParametersProvider = item.GetBuilder().ParametersProvider
        };
        mParameterComboBox.SelectionChanged += On_ParameterComboBox_SelectionChanged;
        WpfUtil.AddToGrid(mParameterComboBox, lOuterGrid, 0, 0, 1, 1);

        mNowTextBlock = ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548578436),
            new Thickness(5),
            HorizontalAlignment.Center,
            VerticalAlignment.Center,
            false, false, false, null, null);
        WpfUtil.AddToGrid(mNowTextBlock, lOuterGrid, 0, 0, 1, 1);

        mListComboBox = new MissableItemComboBox { Height = 24 };
        mListComboBox.SelectionChanged += On_ListComboBox_SelectionChanged;
        WpfUtil.AddToGrid(mListComboBox, lOuterGrid, 0, 0, 1, 1);
        // All value inputs overlap in cell (0,0), so ShowControl must leave at most one of them
        // visible.
        Content = lOuterGrid;
    }

    #endregion

    #region Public Methods

    public bool IsRequired()
    {
        return mIsRequired;
    }

    /// <summary>
    /// Affects only later GetValidationError calls; it neither redraws nor revalidates.
    /// </summary>
    public void SetRequired(bool isRequired)
    {
        mIsRequired = isRequired;
    }

    /// <summary>
    /// Runs the same object through UpdateConditionValue again. That reloads the buffer of its
    /// current type from Value, reselects the option and refreshes the visible control, picking up
    /// changes made to the object directly.
    /// </summary>
    public void ReloadValue()
    {
        UpdateConditionValue(mConditionValue);
    }

    /// <summary>
    /// Returns an empty string when the input is valid or no token exists. Otherwise it returns a
    /// message, mostly prefixed with the label or with a default label for the type. The literal
    /// checks read the live controls, not the buffers.
    /// </summary>
    public String GetValidationError(String label)
    {
        if (mConditionToken == null)
        {
            return String.Empty;
        }
        // Types other than Value, Parameter and FirstValue, such as Now, have no checks and yield
        // an empty string.
        if (mConditionValue.Type == ConditionValueType.Value)
        {
            if (String.IsNullOrEmpty(label))
            {
                label = "Value";
            }
            if (mConditionValue.DataType == ConditionValueDataType.Text)
            {
                // Text is checked only for emptiness. The Boolean and Any data types match no
                // branch and always pass.
                if (IsRequired() && String.IsNullOrEmpty(mValueTextBox.Text))
                {
                    return label + ResourceStrings.ResolveString(548578393);
                }
            }
            else if (mConditionValue.DataType == ConditionValueDataType.Number)
            {
                if (IsRequired() && String.IsNullOrEmpty(mValueTextBox.Text))
                {
                    return label + ResourceStrings.ResolveString(548578393);
                }
                // Whitespace-only text passes both checks: "   " is not empty but is whitespace,
                // so the numeric test is skipped. By contrast "12a" fails IsTextNumeric and
                // returns the numeric message, which unlike the others has no label prefix.
                if (!String.IsNullOrWhiteSpace(mValueTextBox.Text) &&
                    !NumberUtil.IsTextNumeric(mValueTextBox.Text, true))
                {
                    return ResourceStrings.ResolveString(548578368);
                }
            }
            else if (mConditionValue.DataType == ConditionValueDataType.Date)
            {
                if (IsRequired() && !mValueDatePicker.SelectedDate.HasValue)
                {
                    return label + ResourceStrings.ResolveString(548578393);
                }
                // The date must pass ContractsUtil.IsDateTimeOADate because the value is stored as
                // the OA-date text that FormatDateTimeAsOADate produces.
                if (mValueDatePicker.SelectedDate.HasValue &&
                    !ContractsUtil.IsDateTimeOADate(mValueDatePicker.SelectedDate.Value))
                {
                    return label + ResourceStrings.ResolveString(548578325);
                }
            }
            else if (mConditionValue.DataType == ConditionValueDataType.DateTime)
            {
                // Unparseable text is reported first, so its message wins even when the required
                // check would also fail.
                if (mValueDateTimePicker.HasInvalidText())
                {
                    return label + ResourceStrings.ResolveString(548584402);
                }
                if (IsRequired() && !mValueDateTimePicker.ParsedValue().HasValue)
                {
                    return label + ResourceStrings.ResolveString(548578393);
                }
                if (mValueDateTimePicker.ParsedValue().HasValue &&
                    !ContractsUtil.IsDateTimeOADate(mValueDateTimePicker.ParsedValue().Value))
                {
                    return label + ResourceStrings.ResolveString(548578325);
                }
            }
        }
        else if (mConditionValue.Type == ConditionValueType.Parameter)
        {
            if (String.IsNullOrEmpty(label))
            {
                label = "Parameter";
            }
            // A parameter is always required: no selection, a null value and an empty value are
            // all rejected.
            if (mParameterComboBox.SelectedIndex == -1 || mParameterComboBox.SelectedValue == null ||
                mParameterComboBox.SelectedValue.ToString() == String.Empty)
            {
                return label + ResourceStrings.ResolveString(548578393);
            }
        }
        else if (mConditionValue.Type == ConditionValueType.FirstValue)
        {
            if (String.IsNullOrEmpty(label))
            {
                label = ResourceStrings.ResolveString(548617553);
            }
            // The list choice follows the same always-required rule as the parameter.
            if (mListComboBox.SelectedIndex == -1 || mListComboBox.SelectedValue == null ||
                mListComboBox.SelectedValue.ToString() == String.Empty)
            {
                return label + ResourceStrings.ResolveString(548578393);
            }
        }
        return String.Empty;
    }

    /// <summary>
    /// Sends focus to the control that matches the type and data type. It does nothing when no
    /// ConditionValue is set.
    /// </summary>
    public void FocusEditor()
    {
        if (mConditionValue == null)
        {
            return;
        }
        if (mConditionValue.Type == ConditionValueType.Value)
        {
            if (HelperUtil.IsOneOf(mConditionValue.DataType,
                ConditionValueDataType.Text,
                ConditionValueDataType.Number))
            {
                mValueTextBox.Focus();
                return;
            }
            // DateTime sends focus to the date-time picker, and Date to the date picker.
            if (mConditionValue.DataType == ConditionValueDataType.DateTime)
            {
                mValueDateTimePicker.Focus();
                return;
            }
            mValueDatePicker.Focus();
            return;
        }
        if (mConditionValue.Type == ConditionValueType.Parameter)
        {
            mParameterComboBox.Focus();
            return;
        }
        if (mConditionValue.Type == ConditionValueType.FirstValue)
        {
            mListComboBox.Focus();
            return;
        }
        // Now has no input of its own, so the type selector receives focus.
        if (mConditionValue.Type == ConditionValueType.Now)
        {
            mTypeSelector.Focus();
        }
    }

    public bool IsEditing()
    {
        return mIsEditing;
    }

    /// <summary>
    /// Acts only when the flag actually changes. ShowControl reads the type of the current
    /// ConditionValue, so a ConditionValue must be set before the flag changes.
    /// </summary>
    public void SetEditing(bool isEditing)
    {
        if (mIsEditing == isEditing)
        {
            return;
        }
        mIsEditing = isEditing;
        ShowControl();
    }

    public IEnumerable<String> GetOptionValues()
    {
        return mItemSourceNames;
    }

    /// <summary>
    /// Repopulates the list right away only while the type is FirstValue. Otherwise ShowControl
    /// loads the new names the next time it shows the list.
    /// </summary>
    public void SetOptionValues(IEnumerable<String> itemSourceNames)
    {
        mItemSourceNames = itemSourceNames;
        if (mConditionValue != null && mConditionValue.Type == ConditionValueType.FirstValue)
        {
            PopulateListComboBox();
        }
    }

    /// <summary>
    /// The types of the options, in option order (ConditionValueType holds Null before Now).
    /// </summary>
    private static readonly ConditionValueType[] OptionTypes =
        { ConditionValueType.Value, ConditionValueType.Parameter, ConditionValueType.FirstValue, ConditionValueType.Now };

    /// <summary>
    /// The type is read from the option index through OptionTypes. This throws if ConditionValue
    /// is null.
    /// </summary>
    public ConditionValue SyncConditionValue()
    {
        mConditionValue.Type = OptionTypes[mTypeSelector.SelectedOptionIndex];
        // CommitValue then writes the buffer of the type just read. It raises the value events
        // only if that buffer differs from the stored Value.
        CommitValue();
        return mConditionValue;
    }

    /// <summary>
    /// Always includes the Now option and gives the editor a fixed 200 by 24 size with a margin of
    /// 5. Null handlers are simply not attached.
    /// </summary>
    public static ConditionValueEditor CreateEditor(ConditionItemControl item,
                                                    bool isRequired,
                                                    bool reserved,
                                                    EventHandler valueChanging,
                                                    EventHandler valueChanged,
                                                    EventHandler typeChanging,
                                                    EventHandler typeChanged,
                                                    ErrorEventHandler errorRaised)
    {
        ConditionValueEditor editor = new ConditionValueEditor(item, true);
        editor.SetRequired(isRequired);
        editor.VerticalAlignment = VerticalAlignment.Center;
        editor.Margin = new Thickness(5);
        editor.Width = 200;
        editor.Height = 24;
        if (valueChanging != null)
        {
            editor.AddValueChangingHandler(valueChanging);
        }
        if (valueChanged != null)
        {
            editor.AddValueChangedHandler(valueChanged);
        }
        if (typeChanging != null)
        {
            editor.AddTypeChangingHandler(typeChanging);
        }
        if (typeChanged != null)
        {
            editor.AddTypeChangedHandler(typeChanged);
        }
        if (errorRaised != null)
        {
            editor.AddErrorRaisedHandler(errorRaised);
        }
        return editor;
    }

    #endregion

    #region Private Event Handlers

    /// <summary>
    /// Does nothing without a ConditionValue. TypeChanging fires before anything changes. The new
    /// type and that type's buffered text are written directly, not through CommitValue, so no
    /// value events fire. For example, with buffers "5" and "P1", choosing Parameter sets Value to
    /// "P1".
    /// </summary>
    private void On_TypeSelector_SelectionChanged(Object sender, EventArgs e)
    {
        try
        {
            if (mConditionValue != null && mTypeSelector != null)
            {
                OnTypeChanging(EventArgs.Empty);
                if (mTypeSelector.SelectedOptionText == mValue)
                {
                    mConditionValue.Type = ConditionValueType.Value;
                    mConditionValue.Value = mValueText;
                }
                else if (mTypeSelector.SelectedOptionText == mParameter)
                {
                    mConditionValue.Type = ConditionValueType.Parameter;
                    mConditionValue.Value = mParameterText;
                }
                else if (mTypeSelector.SelectedOptionText == mList)
                {
                    mConditionValue.Type = ConditionValueType.FirstValue;
                    mConditionValue.Value = mListText;
                }
                else if (mTypeSelector.SelectedOptionText == mNow)
                {
                    mConditionValue.Type = ConditionValueType.Now;
                    mConditionValue.Value = String.Empty;
                }
                // This also runs when the text matches none of the labels, in which case the type
                // stays unchanged but TypeChanged still fires.
                ShowControl();
                OnTypeChanged(EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    /// <summary>
    /// Only fills the buffer, so typing raises no value events keystroke by keystroke.
    /// </summary>
    private void On_ValueTextBox_TextChanged(Object sender, TextChangedEventArgs e)
    {
        mValueText = mValueTextBox.Text;
    }

    private void On_ValueTextBox_KeyDown(Object sender, KeyEventArgs e)
    {
        // Commits on Enter and marks the key handled so it is not processed further.
        if (e.Key == Key.Enter)
        {
            CommitValue();
            e.Handled = true;
        }
    }

    private void On_ValueTextBox_LostFocus(Object sender, RoutedEventArgs e)
    {
        CommitValue();
    }

    /// <summary>
    /// Stores the picked date as OA-date text and commits at once. A cleared date stores empty
    /// text.
    /// </summary>
    private void On_ValueDatePicker_SelectedDateChanged(Object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (mValueDatePicker.SelectedDate.HasValue)
            {
                mValueText = ContractsUtil.FormatDateTimeAsOADate(mValueDatePicker.SelectedDate.Value);
            }
            else
            {
                mValueText = String.Empty;
            }
            CommitValue();
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    private void On_ValueDateTimePicker_ValueChanged(Object sender, EventArgs e)
    {
        try
        {
            if (mValueDateTimePicker.ParsedValue().HasValue)
            {
                mValueText = ContractsUtil.FormatDateTimeAsOADate(mValueDateTimePicker.ParsedValue().Value);
            }
            else
            {
                mValueText = String.Empty;
            }
            CommitValue();
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    /// <summary>
    /// Fills the buffer only while the text parses to a valid OA date; otherwise the buffer becomes
    /// empty. Nothing is committed here, so a later commit after invalid text writes an empty
    /// Value.
    /// </summary>
    private void On_ValueDateTimePicker_TextChanged(Object sender, TextChangedEventArgs e)
    {
        try
        {
            if (mValueDateTimePicker.ParsedValue().HasValue &&
                ContractsUtil.IsDateTimeOADate(mValueDateTimePicker.ParsedValue().Value))
            {
                mValueText = ContractsUtil.FormatDateTimeAsOADate(mValueDateTimePicker.ParsedValue().Value);
            }
            else
            {
                mValueText = String.Empty;
            }
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    /// <summary>
    /// The buffer is filled only when a ConditionValue exists; CommitValue does nothing without one
    /// either.
    /// </summary>
    private void On_ParameterComboBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (mConditionValue != null)
            {
                mParameterText = mParameterComboBox.SelectedValue;
            }
            CommitValue();
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    private void On_ListComboBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (mConditionValue != null)
            {
                mListText = mListComboBox.SelectedValue;
            }
            CommitValue();
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Writes the buffer of the current type only when it differs from Value. For example, with
    /// Value "10" and buffer "10" nothing happens, while buffer "11" raises ValueChanging, stores
    /// "11" and raises ValueChanged. For Now, none of the equality shortcuts match, so both value
    /// events fire without any write.
    /// </summary>
    private void CommitValue()
    {
        if (mConditionValue != null)
        {
            if (mConditionValue.Type == ConditionValueType.Value && mConditionValue.Value == mValueText)
            {
                return;
            }
            if (mConditionValue.Type == ConditionValueType.Parameter && mConditionValue.Value == mParameterText)
            {
                return;
            }
            if (mConditionValue.Type == ConditionValueType.FirstValue && mConditionValue.Value == mListText)
            {
                return;
            }
            OnValueChanging(EventArgs.Empty);
            if (mConditionValue.Type == ConditionValueType.Value)
            {
                mConditionValue.Value = mValueText;
            }
            else if (mConditionValue.Type == ConditionValueType.Parameter)
            {
                mConditionValue.Value = mParameterText;
            }
            else if (mConditionValue.Type == ConditionValueType.FirstValue)
            {
                mConditionValue.Value = mListText;
            }
            OnValueChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Has two modes. In editing mode it shows Now's text block or the read-only text box holding
    /// mValueText. Otherwise it shows the input for the type and loads it from the matching buffer.
    /// </summary>
    private void ShowControl()
    {
        if (IsEditing())
        {
            if (mConditionValue.Type == ConditionValueType.Now)
            {
                WpfUtil.SetVisibility(true, mNowTextBlock);
                WpfUtil.SetVisibility(false,
                    mValueTextBox,
                    mValueDatePicker,
                    mValueDateTimePicker,
                    mParameterComboBox,
                    mListComboBox);
            }
            else
            {
                WpfUtil.SetVisibility(true, mValueTextBox);
                WpfUtil.SetVisibility(false,
                    mParameterComboBox,
                    mValueDatePicker,
                    mValueDateTimePicker,
                    mNowTextBlock,
                    mListComboBox);
                mValueTextBox.IsReadOnly = true;
                mValueTextBox.Text = mValueText;
            }
            mTypeSelector.SetIsEnabled(false);
            return;
        }
        // Leaving editing mode makes the text box editable again.
        mValueTextBox.IsReadOnly = false;
        if (mConditionValue.Type == ConditionValueType.Value)
        {
            WpfUtil.SetVisibility(HelperUtil.IsOneOf(mConditionValue.DataType,
                    ConditionValueDataType.Text,
                    ConditionValueDataType.Number,
                    ConditionValueDataType.Boolean,
                    ConditionValueDataType.Any),
                mValueTextBox);
            WpfUtil.SetVisibility(mConditionValue.DataType == ConditionValueDataType.Date, mValueDatePicker);
            WpfUtil.SetVisibility(mConditionValue.DataType == ConditionValueDataType.DateTime, mValueDateTimePicker);
            WpfUtil.SetVisibility(false,
                mParameterComboBox,
                mNowTextBlock,
                mListComboBox);
            if (mConditionValue.DataType == ConditionValueDataType.Date)
            {
                // The buffer holds an OA-date number as text, which is turned back into a DateTime
                // with DateTime.FromOADate. Empty or unparseable text leaves the picker unchanged.
                // The handler is detached so setting the date does not commit.
                decimal? number = NumberUtil.ParseTextToNumber(mValueText, true);
                if (number.HasValue)
                {
                    mValueDatePicker.SelectedDateChanged -= On_ValueDatePicker_SelectedDateChanged;
                    mValueDatePicker.SelectedDate = DateTime.FromOADate(Convert.ToDouble(number.Value));
                    mValueDatePicker.SelectedDateChanged += On_ValueDatePicker_SelectedDateChanged;
                }
            }
            else if (mConditionValue.DataType == ConditionValueDataType.DateTime)
            {
                decimal? number = NumberUtil.ParseTextToNumber(mValueText, true);
                if (number.HasValue)
                {
                    // Detaching here keeps loading the stored value from rewriting the buffer and
                    // raising value events.
                    mValueDateTimePicker.RemoveValueChangedHandler(On_ValueDateTimePicker_ValueChanged);
                    mValueDateTimePicker.SetValue(DateTime.FromOADate(Convert.ToDouble(number.Value)));
                    mValueDateTimePicker.AddValueChangedHandler(On_ValueDateTimePicker_ValueChanged);
                }
            }
            else
            {
                mValueTextBox.Text = mValueText;
            }
        }
        else if (mConditionValue.Type == ConditionValueType.Parameter)
        {
            WpfUtil.SetVisibility(true, mParameterComboBox);
            WpfUtil.SetVisibility(false,
                mValueTextBox,
                mValueDatePicker,
                mValueDateTimePicker,
                mNowTextBlock,
                mListComboBox);
            // Loads the buffered parameter name with the handler detached, so the load neither
            // overwrites mParameterText nor commits.
            mParameterComboBox.SelectionChanged -= On_ParameterComboBox_SelectionChanged;
            mParameterComboBox.Initialize(mParameterText);
            mParameterComboBox.SelectionChanged += On_ParameterComboBox_SelectionChanged;
        }
        else if (mConditionValue.Type == ConditionValueType.FirstValue)
        {
            WpfUtil.SetVisibility(true, mListComboBox);
            WpfUtil.SetVisibility(false,
                mValueTextBox,
                mValueDatePicker,
                mValueDateTimePicker,
                mNowTextBlock,
                mParameterComboBox);
            PopulateListComboBox();
        }
        else if (mConditionValue.Type == ConditionValueType.Now)
        {
            WpfUtil.SetVisibility(true, mNowTextBlock);
            WpfUtil.SetVisibility(false,
                mValueTextBox,
                mValueDatePicker,
                mValueDateTimePicker,
                mParameterComboBox,
                mListComboBox);
        }
        mTypeSelector.SetIsEnabled(true);
    }

    /// <summary>
    /// Loads the names with mListText as the selection while the handler is detached, so the load
    /// raises no commit.
    /// </summary>
    private void PopulateListComboBox()
    {
        mListComboBox.SelectionChanged -= On_ListComboBox_SelectionChanged;
        mListComboBox.LoadItemsFromStrings(mItemSourceNames, mListText, false);
        mListComboBox.SelectionChanged += On_ListComboBox_SelectionChanged;
    }

    private void SelectTypeOption()
    {
        if (mConditionValue == null)
        {
            return;
        }
        mTypeSelector.SelectionChanged -= On_TypeSelector_SelectionChanged;
        // Selects the option of the type (OptionTypes) while the handler is detached, so showing a
        // stored value does not raise type events. A type that is no option (Null, which
        // ConditionEqualsEditor sets on its own) keeps its enum position.
        int option = Array.IndexOf(OptionTypes, mConditionValue.Type);
        mTypeSelector.SelectedOptionText = HelperUtil.Choose(option >= 0 ? option : (int)mConditionValue.Type,
            new String[] { mValue, mParameter, mList, mNow });
        mTypeSelector.SelectionChanged += On_TypeSelector_SelectionChanged;
    }

    /// <summary>
    /// Only the buffer of the incoming type is overwritten; the other buffers keep their earlier
    /// text.
    /// </summary>
    private void UpdateConditionValue(ConditionValue value)
    {
        mConditionValue = value;
        if (mConditionValue != null)
        {
            if (mConditionValue.Type == ConditionValueType.Value)
            {
                mValueText = mConditionValue.Value;
            }
            else if (mConditionValue.Type == ConditionValueType.Parameter)
            {
                mParameterText = mConditionValue.Value;
            }
            else if (mConditionValue.Type == ConditionValueType.FirstValue)
            {
                mListText = mConditionValue.Value;
            }
            SelectTypeOption();
            ShowControl();
            return;
        }
        // The selection handler stays attached here, but it returns early because mConditionValue
        // is null, so no type events fire.
        mTypeSelector.SelectedOptionIndex = 0;
        WpfUtil.SetVisibility(false,
            mValueTextBox,
            mValueDatePicker,
            mValueDateTimePicker,
            mParameterComboBox,
            mListComboBox,
            mNowTextBlock);
    }

    #endregion

    #region Static Helpers

    /// <summary>
    /// Property-changed callbacks are static, so this one forwards the new value to the instance.
    /// </summary>
    private static void OnConditionValueChanged(DependencyObject b, DependencyPropertyChangedEventArgs e)
    {
        ((ConditionValueEditor)b).UpdateConditionValue((ConditionValue)e.NewValue);
    }

    #endregion

    #region Public Properties

    public ConditionValue ConditionValue
    {
        get
        {
            return (ConditionValue)GetValue(ConditionValueProperty);
        }
        set
        {
            SetValue(ConditionValueProperty, value);
        }
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Lock-free add: it combines the handler with a snapshot and stores the result only if the
    /// field still equals that snapshot. Otherwise it retries with the newer list, so concurrent
    /// adds are not lost.
    /// </summary>
    public void AddValueChangingHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mValueChanging;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Combine(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mValueChanging, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    /// <summary>
    /// Same loop for removal. Removing an absent handler leaves the list unchanged, and removing
    /// the last one sets the field to null.
    /// </summary>
    public void RemoveValueChangingHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mValueChanging;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Remove(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mValueChanging, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void AddValueChangedHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mValueChanged;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Combine(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mValueChanged, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void RemoveValueChangedHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mValueChanged;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Remove(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mValueChanged, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void AddTypeChangingHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mTypeChanging;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Combine(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mTypeChanging, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void RemoveTypeChangingHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mTypeChanging;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Remove(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mTypeChanging, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void AddTypeChangedHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mTypeChanged;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Combine(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mTypeChanged, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void RemoveTypeChangedHandler(EventHandler handler)
    {
        EventHandler originalHandler;
        EventHandler currentHandler = mTypeChanged;
        do
        {
            originalHandler = currentHandler;
            EventHandler newHandler = (EventHandler)Delegate.Remove(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mTypeChanged, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void AddErrorRaisedHandler(ErrorEventHandler handler)
    {
        ErrorEventHandler originalHandler;
        ErrorEventHandler currentHandler = mErrorRaised;
        do
        {
            originalHandler = currentHandler;
            ErrorEventHandler newHandler = (ErrorEventHandler)Delegate.Combine(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mErrorRaised, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    public void RemoveErrorRaisedHandler(ErrorEventHandler handler)
    {
        ErrorEventHandler originalHandler;
        ErrorEventHandler currentHandler = mErrorRaised;
        do
        {
            originalHandler = currentHandler;
            ErrorEventHandler newHandler = (ErrorEventHandler)Delegate.Remove(originalHandler, handler);
            currentHandler = System.Threading.Interlocked.CompareExchange(ref mErrorRaised, newHandler, originalHandler);
        } while (currentHandler != originalHandler);
    }

    #endregion

    #region Protected Event Raisers

    /// <summary>
    /// With no handlers attached, the null-conditional invoke does nothing.
    /// </summary>
    protected void OnValueChanging(EventArgs e)
    {
        mValueChanging?.Invoke(this, e);
    }

    protected void OnValueChanged(EventArgs e)
    {
        mValueChanged?.Invoke(this, e);
    }

    protected void OnTypeChanging(EventArgs e)
    {
        mTypeChanging?.Invoke(this, e);
    }

    protected void OnTypeChanged(EventArgs e)
    {
        mTypeChanged?.Invoke(this, e);
    }

    protected void OnErrorRaised(ExceptionEventArgs2 e)
    {
        mErrorRaised?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps the exception and an optional message, which the handlers in this class pass as null.
    /// </summary>
    protected void OnErrorRaised(Exception ex, String message)
    {
        OnErrorRaised(new ExceptionEventArgs2(ex, message));
    }

    #endregion
}
