/*
 * Provides a WPF control for editing a TypifiedNumber whose value is either a decimal number or
 * text, picked with a small type picker beside two editors. Both editors sit in the same grid
 * cell, and UpdateEditors shows the one matching the current type. numberValue and textValue keep
 * the last value of each kind, so switching type puts back what was last entered for that kind.
 * Setting the TypifiedNumber property calls SetTypifiedNumber; after that, edits are written into
 * the held object by StoreValue and announced through ValueChanged, while a type switch raises
 * TypeChanged.
 */
namespace Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Parameters;

    internal sealed class TypifiedNumberEditor : UserControl
    {

        #region Dependency properties

        /// <summary>
        /// Binds two-way by default, and every new value is handed to SetTypifiedNumber through the
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty TypifiedNumberProperty = DependencyProperty.Register(ResourceStrings.Lookup(1419689615),
            typeof(TypifiedNumber), typeof(TypifiedNumberEditor), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnTypifiedNumberChanged)));

        public TypifiedNumber TypifiedNumber
        {
            get => (TypifiedNumber)GetValue(TypifiedNumberProperty);
            set => SetValue(TypifiedNumberProperty, value);
        }

        private static void OnTypifiedNumberChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TypifiedNumberEditor)sender).SetTypifiedNumber((TypifiedNumber)args.NewValue);
        }
        #endregion

        #region Private fields

        private ComboPicker typePicker;
        private DatasetSearch numberInput;
        private ParameterComboBox parameterComboBox;

        /// <summary>
        /// Last decimal from the number editor; null when it has no value.
        /// </summary>
        private decimal? numberValue;
        /// <summary>
        /// Last text value; starts empty so switching to text before any text is known shows an
        /// empty selection.
        /// </summary>
        private string textValue = string.Empty;

        /// <summary>
        /// The object being edited: edits change this object's members rather than assigning a new
        /// property value.
        /// </summary>
        private TypifiedNumber currentNumber;

        #endregion  // Private fields

        #region Public methods

        public TypifiedNumberEditor()
        {
            // Create the Grid.

            Grid grid = new Grid();

            // Create Grid columns left (main) and right (shortcuts).

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // Auto-width right column for the type picker; the star column on the left takes the
            // remaining width for the editors.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });

            // Create the number / text switcher.

            this.typePicker = new ComboPicker()
            {
                Width = 24,
                Height = 24,
                Margin = new Thickness(0),
                ToolTip = ResourceStrings.Lookup(1419689695),
                SelectedValue = ResourceStrings.Lookup(1419689718)
            };
            this.typePicker.DropDownClosed
                += new EventHandler(TypePicker_DropDownClosed);
            WpfUtil.AddToGrid(this.typePicker, grid, 1, 0);

            // Create the numeric editing control.

            this.numberInput = new DatasetSearch
            {
                Height = 24
            };
            this.numberInput.TextChanged += new TextChangedEventHandler(NumberInput_TextChanged);
            // Both editors are added with the same grid indices, so they overlap in one cell and
            // only visibility decides which is seen.
            WpfUtil.AddToGrid(this.numberInput, grid, 0, 0);

            // Create the parameter control.

            this.parameterComboBox = new ParameterComboBox()
            {
                Height = 24,
                Margin = new Thickness(0)
            };
            // The selection handler is attached here once; UpdateEditors passes it through fju and
            // fjt again around Initialize.
            this.parameterComboBox.fjt(new EventHandler(ParameterComboBox_SelectionChanged));
            WpfUtil.AddToGrid(this.parameterComboBox, grid, 0, 0);

            // Build the dynamic content.

            Content = grid;
        }

        #endregion // Public methods

        #region Properties

        /// <summary>
        /// These properties keep no state of their own and forward straight to the number editor,
        /// or, for ParameterName, to the parameter combo box.
        /// </summary>
        public decimal? MinimumValue
        {
            get => numberInput.MinValue;

            set => numberInput.MinValue = value;
        }


        public decimal? MaximumValue
        {
            get => numberInput.MaxValue;

            set => numberInput.MaxValue = value;
        }


        public bool IsRequired
        {
            get => numberInput.AllowDecimals;

            set => numberInput.AllowDecimals = value;
        }


        public decimal StepValue
        {
            get => numberInput.Increment;

            set => numberInput.Increment = value;
        }


        public bool KeepExponent
        {
            get => numberInput.dje_qHZ8C3TC7FW365NAJJ9TP9RLUD3_ejd;

            set => numberInput.dje_qHZ8C3TC7FW365NAJJ9TP9RLUD3_ejd = value;
        }


        public string ParameterName
        {
            get => parameterComboBox.NewParameterName;

            set => parameterComboBox.NewParameterName = value;
        }


        public TypifiedNumber GetTypifiedNumber()
        {
            // The picker's integer is cast straight to the enum; SetTypifiedNumber writes
            // (int)Type into it, so the two stay in step. A number must have been set first, since
            // a null currentNumber is dereferenced here.
            currentNumber.Type = (TypifiedNumberType)typePicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd;
            StoreValue();

            return currentNumber;
        }

        public void SetTypifiedNumber(TypifiedNumber number)
        {
            currentNumber = number;

            if (currentNumber != null)
            {
                // Only the cache for the number's own type is refreshed; the other cache keeps its
                // earlier value.
                if (currentNumber.Type == TypifiedNumberType.NUMBER)
                {
                    numberValue = currentNumber.DecimalNumberValue;
                }
                else
                {
                    textValue = currentNumber.Value;
                }

                typePicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd = (int)currentNumber.Type;
                UpdateEditors();
            }
            else
            {
                // With no number, the picker is reset to 0 and both editors are hidden, leaving
                // just the picker.
                typePicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd = 0;
                WpfUtil.SetVisibility(false, numberInput, parameterComboBox);
            }
        }

        /// <summary>
        /// Validates whichever editor matches the current type, falling back to a default message
        /// when none is given. With no number set, the number editor is validated.
        /// </summary>
        public bool BindAction(string message, Action action)
        {
            if (currentNumber == null || currentNumber.Type == TypifiedNumberType.NUMBER)
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = ResourceStrings.Lookup(1419665414);
                }

                return numberInput.Validate(message, action);
            }
            else
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = ResourceStrings.Lookup(1419666279);
                }

                return parameterComboBox.fjr(message, action);
            }
        }

        public void FocusInput()
        {
            // With no number both editors are hidden, so there is nothing to focus.
            if (currentNumber == null)
            {
                return;
            }

            if (currentNumber.Type == TypifiedNumberType.NUMBER)
            {
                numberInput.Focus();
            }
            else
            {
                parameterComboBox.fjs();
            }
        }

        #endregion Methods

        #region Control logic


        /// <summary>
        /// Switch type.
        /// </summary>
        /// 
        private void TypePicker_DropDownClosed(object sender, EventArgs args)
        {
            // With no number set, a picker change is ignored, and TypeChanged is not raised.
            if (currentNumber == null)
            {
                return;
            }

            if (typePicker == null)
            {
                return;
            }

            // This runs on every close of the drop-down, even when the selection is unchanged.
            // Example: a number holding 3.5 switched to TEXT gets Value set to the cached
            // textValue, the combo box replaces the number editor, and numberValue still holds 3.5
            // for a later switch back.
            currentNumber.Type = (TypifiedNumberType)typePicker.dje_qUTC2D877VR8LBJDE49ATD87N3Z_ejd;
            if (currentNumber.Type == TypifiedNumberType.NUMBER)
            {
                currentNumber.DecimalNumberValue = numberValue;
            }
            else
            {
                currentNumber.Value = textValue;
            }

            UpdateEditors();

            RaiseTypeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Store the decimal input.
        /// </summary>
        /// 
        private void NumberInput_TextChanged(object sender, TextChangedEventArgs args)
        {
            // The parsed value is also copied as a string into the combo box's NewParameterValue,
            // e.g. 2.5 becomes its decimal ToString form, or an empty string when there is no
            // value.
            numberValue = numberInput.Value;

            if (numberValue.HasValue)
            {
                parameterComboBox.NewParameterValue = numberValue.ToString();
            }
            else
            {
                parameterComboBox.NewParameterValue = string.Empty;
            }

            // StoreValue writes the held object by its current type, so under TEXT this keystroke
            // stores the combo box selection rather than the number.
            StoreValue();

            RaiseValueChanged(args);
        }

        /// <summary>
        /// New selection made.
        /// </summary>
        /// 
        private void ParameterComboBox_SelectionChanged(object sender, EventArgs args)
        {
            // textValue is refreshed first so a later switch to text and back restores this
            // selection.
            textValue = parameterComboBox.SelectedValue;
            StoreValue();
            RaiseValueChanged(args);
        }
        #endregion


        #region Private methods

        private void StoreValue()
        {
            if (currentNumber == null)
            {
                return;
            }

            // Types other than NUMBER and TEXT leave the held object unchanged.
            if (currentNumber.Type == TypifiedNumberType.NUMBER)
            {
                currentNumber.DecimalNumberValue = numberValue;
            }
            else if (currentNumber.Type == TypifiedNumberType.TEXT)
            {
                // Text is read from the combo box's current selection rather than from the
                // textValue cache.
                currentNumber.Value = parameterComboBox.SelectedValue;
            }
        }

        private void UpdateEditors()
        {
            // Callers check currentNumber for null first; for a type other than NUMBER or TEXT,
            // visibility stays as it was.
            if (currentNumber.Type == TypifiedNumberType.NUMBER)
            {
                WpfUtil.SetVisibility(true, numberInput);
                WpfUtil.SetVisibility(false, parameterComboBox);

                // Putting the cached value back into the number editor restores what was shown
                // before the last switch away.
                numberInput.Value = numberValue;
            }
            else if (currentNumber.Type == TypifiedNumberType.TEXT)
            {
                WpfUtil.SetVisibility(true, parameterComboBox);
                WpfUtil.SetVisibility(false, numberInput);

                // The selection handler is passed to fju before Initialize loads textValue and to
                // fjt after, the same call that attached it in the constructor.
                parameterComboBox.fju(new EventHandler(ParameterComboBox_SelectionChanged));
                parameterComboBox.Initialize(textValue);
                parameterComboBox.fjt(new EventHandler(ParameterComboBox_SelectionChanged));
            }
        }

        #endregion // Methods


        #region Events

        public event EventHandler ValueChanged;
        protected void RaiseValueChanged(EventArgs e)
        {
            // Raised by both editors, passing their own event arguments through unchanged.
            ValueChanged?.Invoke(this, e);
        }

        public event EventHandler TypeChanged;
        protected void RaiseTypeChanged(EventArgs e)
        {
            TypeChanged?.Invoke(this, e);
        }

        #endregion // Events
    }
}
