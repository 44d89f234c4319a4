/*
 * Lets the user give a TypifiedDate either as a concrete date or as a string parameter, with a
 * small type picker beside the editor that chooses between the two. Both editors share one grid
 * cell, and UpdateEditorVisibility shows whichever one matches the current type. The bound
 * TypifiedDate object is stored in a field and edited in place: each editor's change handler
 * caches its value, writes it into that object through UpdateTypifiedDate and raises ValueChanged.
 * A new object reaches the control through the dependency property or ApplyTypifiedDate, and
 * BuildTypifiedDate copies the picker's current type back into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace Views
{
    /// <summary>
    /// A control that shows either a date picker or a parameter combobox
    /// </summary>
    internal sealed class TypifiedDatePicker : UserControl
    {
        #region Fields

        private ComboPicker typeComboPicker;
        private DateValuePicker datePicker;
        private ParameterComboBox parameterComboBox;

        /// <summary>
        /// Last values from each editor, kept apart so that switching the type back restores what
        /// that editor held before.
        /// </summary>
        private DateTime? selectedDate;
        private string selectedParameterValue = string.Empty;

        /// <summary>
        /// The object being edited; it is modified in place rather than replaced, and the
        /// dependency property is not set again when it changes.
        /// </summary>
        private TypifiedDate typifiedDate;

        #endregion Fields

        #region Events

        public event EventHandler ValueChanged;
        public event EventHandler TypeChanged;

        #endregion Events

        #region Dependency Behaviours

        /// <summary>
        /// Two-way binding by default; every new value is routed to ApplyTypifiedDate through
        /// OnTypifiedDatePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TypifiedDateProperty = DependencyProperty.Register(
    StringTable.ake(1419689554), typeof(TypifiedDate), typeof(TypifiedDatePicker),
             new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnTypifiedDatePropertyChanged, null));

        #endregion Dependency Behaviours

        #region Constructor

        public TypifiedDatePicker()
        {
            var grid = new Grid();

            WpfUtil.AddGridColumns(grid,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto);

            typeComboPicker = new ComboPicker
            {
                Width = 24,
                Height = 24,
                Margin = new Thickness(0),
                ToolTip = StringTable.ake(1419689382),
                SelectedValue = StringTable.ake(1419689407)
            };

            // The type is committed only when the dropdown closes. The picker's value is cast
            // straight to TypifiedDateType, so picker values must match the enum's numbers.
            // Nothing happens while no TypifiedDate is set.
            typeComboPicker.DropDownClosed += (sender, args) =>
            {
                if (typifiedDate != null && typeComboPicker != null)
                {
                    typifiedDate.Type = (TypifiedDateType) typeComboPicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd;
                    UpdateEditorVisibility();

                    OnTypeChanged(EventArgs.Empty);
                }
            };
            // Column 1 is the Auto column, so the picker sits to the right of the editor, which
            // fills the star column.
            WpfUtil.AddToGrid(typeComboPicker, grid, 1, 0);

            datePicker = new DateValuePicker
            {
                Height = 23
            };

            datePicker.SelectedDateChanged += (sender, args) =>
            {
                selectedDate = datePicker.SelectedDate;

                if (selectedDate != null)
                {
                    // The chosen date, formatted, is also given to the combobox as
                    // NewParameterValue; clearing the date sets it to an empty string.
                    parameterComboBox.NewParameterValue = selectedDate.Value.ToString(StringTable.ake(1419668372));
                }
                else
                {
                    parameterComboBox.NewParameterValue = string.Empty;
                }

                UpdateTypifiedDate();
                OnValueChanged(args);
            };
            // The date picker and the parameter combobox are both placed in cell 0,0; only
            // visibility decides which one is seen.
            WpfUtil.AddToGrid(datePicker, grid, 0, 0);

            parameterComboBox = new ParameterComboBox
            {
                Height = 23,
                Margin = new Thickness(0),
                NewParameterType = ParameterType.String
            };
            parameterComboBox.fjt(OnParameterSelectionChanged);
            WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0);

            Content = grid;
        }

        private void OnParameterSelectionChanged(object sender, EventArgs args)
        {
            selectedParameterValue = parameterComboBox.SelectedValue;
            UpdateTypifiedDate();
            OnValueChanged(args);
        }

        #endregion Constructor

        #region Supporting Functions

        /// <summary>
        /// Writes only the field that matches the current type, so the value for the other type
        /// stays on the object unchanged. If no TypifiedDate is set, nothing is written.
        /// </summary>
        private void UpdateTypifiedDate()
        {
            if (typifiedDate != null)
            {
                if (typifiedDate.Type == TypifiedDateType.DateTime)
                {
                    typifiedDate.DateValue = selectedDate;
                }
                else if (typifiedDate.Type == TypifiedDateType.String)
                {
                    // Reads the combobox directly rather than the cached selectedParameterValue.
                    typifiedDate.Value = parameterComboBox.SelectedValue;
                }
            }
        }

        /// <summary>
        /// Expects typifiedDate to be non-null; both callers check for this first. For a type other
        /// than DateTime or String, the visibility is left as it was.
        /// </summary>
        private void UpdateEditorVisibility()
        {
            if (typifiedDate.Type == TypifiedDateType.DateTime)
            {
                WpfUtil.SetVisibility(true, datePicker);
                WpfUtil.SetVisibility(false, parameterComboBox);
                datePicker.SelectedDate = selectedDate;
            }
            else
            {
                if (typifiedDate.Type == TypifiedDateType.String)
                {
                    WpfUtil.SetVisibility(true, parameterComboBox);
                    WpfUtil.SetVisibility(false, datePicker);
                    // Initialize is bracketed by fju and fjt, both called with the same handler
                    // the constructor passed to fjt.
                    parameterComboBox.fju(OnParameterSelectionChanged);
                    parameterComboBox.Initialize(selectedParameterValue);
                    parameterComboBox.fjt(OnParameterSelectionChanged);
                }
            }
        }

        private void OnValueChanged(EventArgs args)
        {
            ValueChanged?.Invoke(this, args);
        }

        private void OnTypeChanged(EventArgs args)
        {
            TypeChanged?.Invoke(this, args);
        }

        #endregion Supporting Functions

        #region Public Functions

        /// <summary>
        /// Any type other than DateTime is validated through the combobox. typifiedDate must
        /// already be set.
        /// </summary>
        public bool Validate()
        {
            if (typifiedDate.Type == TypifiedDateType.DateTime)
            {
                return datePicker.bys();
            }

            return parameterComboBox.fjr(StringTable.ake(1419666279));
        }

        public void FocusEditor()
        {
            if (typifiedDate == null)
            {
                return;
            }

            if (typifiedDate.Type == TypifiedDateType.DateTime)
            {
                datePicker.Focus();
            }
            else
            {
                parameterComboBox.fjs();
            }
        }

        public string ParameterName
        {
            get { return parameterComboBox.NewParameterName; }
            set { parameterComboBox.NewParameterName = value; }
        }

        #endregion Public Functions

        #region Dependency Functions

        private static void OnTypifiedDatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TypifiedDatePicker) sender).ApplyTypifiedDate((TypifiedDate) args.NewValue);
        }

        #endregion Dependency Functions

        #region Dependency Properties

        public TypifiedDate TypifiedDate
        {
            get { return (TypifiedDate) GetValue(TypifiedDateProperty); }
            set { SetValue(TypifiedDateProperty, value); }
        }

        #endregion Dependency Properties

        #region Local Properties

        /// <summary>
        /// Needs a TypifiedDate to have been applied first. It returns that same instance after
        /// updating it, not a copy.
        /// </summary>
        public TypifiedDate BuildTypifiedDate()
        {
            typifiedDate.Type = (TypifiedDateType) typeComboPicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd;
            UpdateTypifiedDate();

            return typifiedDate;
        }

        /// <summary>
        /// It is public, so calling it directly changes the edited object without touching the
        /// TypifiedDate dependency property. Only the cache for the active type is refreshed; the
        /// other one keeps its earlier value.
        /// </summary>
        public void ApplyTypifiedDate(TypifiedDate value)
        {
            typifiedDate = value;

            if (typifiedDate != null)
            {
                if (typifiedDate.Type == TypifiedDateType.DateTime)
                {
                    selectedDate = typifiedDate.DateValue;
                }
                else
                {
                    selectedParameterValue = typifiedDate.Value;
                }

                typeComboPicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd = (int) typifiedDate.Type;
                UpdateEditorVisibility();
            }
            else
            {
                // With no object, the type picker is reset to 0 and both editors are hidden, but
                // the type picker itself stays visible.
                typeComboPicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd = 0;
                WpfUtil.SetVisibility(false, datePicker, parameterComboBox);
            }
        }

        #endregion Local Properties
    }
}
