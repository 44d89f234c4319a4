/*
 * A WPF control that edits a single parameter by showing one of four ready-made input controls,
 * chosen by the parameter's type: free text, file path, number or date. A parameter arrives
 * through the two-way bindable Parameter dependency property or a direct AssignParameter call.
 * That call fills the matching control while the Loading flag blocks change handling. Each later
 * user edit writes the control's value back into the parameter through StoreValue and raises
 * ValueChanged, and CommitParameter does the same write on demand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class ParameterEditor2 : UserControl
    {
        private TextBox TextBox;
        private PathTextBox TextBoxPath;
        private NumericBox TextBoxNumbers;
        private DateSelector TextBoxDates;
        /// <summary>
        /// The parameter last passed to AssignParameter; because AssignParameter is public, this
        /// can differ from the Parameter dependency property when it is called directly.
        /// </summary>
        private Morph.CSContracts.Parameters.IParameter Param;
        /// <summary>
        /// True only while AssignParameter fills an editor, so the change events fired by
        /// programmatic setters are ignored by the four handlers.
        /// </summary>
        private bool Loading;

        /// <summary>
        /// All four editors are created once and keep their handlers for the control's lifetime;
        /// only the Content assignment decides which one is shown.
        /// </summary>
        public ParameterEditor2()
        {
            TextBox = new TextBox()
            {
                Height = 23,
                Margin = new Thickness(0),
                Style = (Style)FindResource("TextBoxMasterDetailGridStyle")
            };
            TextBox.TextChanged += this.OnTextChanged;

            TextBoxPath = new PathTextBox()
            {
                Height = 23,
                Margin = new Thickness(0)
            };
            // In the designer no project is looked up and null is passed instead.
            TextBoxPath.SetProject(!WpfUtil.IsDesignMode() ? AppContext.GetProject() : null);
            TextBoxPath.TextChanged += this.OnPathChanged;

            TextBoxNumbers = new NumericBox()
            {
                Height = 23,
                Margin = new Thickness(0)
            };
            TextBoxNumbers.TextChanged += this.OnNumberChanged;

            TextBoxDates = new DateSelector()
            {
                Height = 23
            };
            TextBoxDates.SelectedDateChanged += this.OnDateChanged;
        }

        /// <summary>
        /// Two-way by default, so a binding pushes the bound object in and the callback forwards
        /// each new value, null included, to AssignParameter.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(
                        name: "Parameter",
                        propertyType: typeof(Morph.CSContracts.Parameters.IParameter),
                        ownerType: typeof(ParameterEditor2),
                        typeMetadata: new FrameworkPropertyMetadata(
            defaultValue: null,
            flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            propertyChangedCallback: new PropertyChangedCallback(OnParameterPropertyChanged))
            );

        #region Value changed

        private void OnTextChanged(Object sender, EventArgs e)
        {
            if (Loading) return;
            StoreValue();
            RaiseValueChanged(e);
        }

        private void OnPathChanged(Object sender, EventArgs e)
        {
            if (Loading) return;
            StoreValue();
            RaiseValueChanged(e);
        }

        private void OnNumberChanged(Object sender, EventArgs e)
        {
            if (Loading) return;
            StoreValue();
            RaiseValueChanged(e);
        }

        private void OnDateChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (Loading) return;
            StoreValue();
            RaiseValueChanged(e);
        }


        /// <summary>
        /// Reads the editor matching Param.Type and writes its value into Param; with no parameter
        /// or a type outside the four handled ones, nothing is written. Numbers and dates go
        /// through the editors' own conversion rather than raw text.
        /// </summary>
        private void StoreValue()
        {
            if (Param != null)
            {
                if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_STRING)
                {
                    Param.Value = TextBox.Text;
                }
                else if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_FILEPATH)
                {
                    // The path is stored trimmed, unlike plain strings, which keep their text as
                    // typed.
                    Param.Value = TextBoxPath.GetTrimmedText();
                }
                else if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_NUMBER)
                {
                    Param.Value = TextBoxNumbers.Value();
                }
                else if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_DATE)
                {
                    // Formatted by the shared Parameter helper, the counterpart of GetDateValue
                    // used when loading.
                    Param.Value = Morph.CSContracts.Parameters.Parameter.FormatDateValue(TextBoxDates.SelectedDate);
                }
            }
        }

        #endregion

        /// <summary>
        /// Expects a non-null Param; AssignParameter calls it only after that check and inside the
        /// Loading guard. For an unhandled type the previous Content stays in place.
        /// </summary>
        private void RefreshParamState()
        {
            if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_STRING)
            {
                Content = TextBox;
                // Setting Text raises TextChanged; the handlers skip it while Loading is set, so
                // loading a parameter neither writes its value back nor notifies listeners.
                TextBox.Text = Param.Value;
            }
            else if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_FILEPATH)
            {
                Content = TextBoxPath;
                TextBoxPath.SetText(Param.Value);
            }
            else if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_NUMBER)
            {
                Content = TextBoxNumbers;
                TextBoxNumbers.Value(Param.Value);
            }
            else if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_DATE)
            {
                Content = TextBoxDates;
                TextBoxDates.SelectedDate = Morph.CSContracts.Parameters.Parameter.GetDateValue(Param);
            }
        }

        /// <summary>
        /// Only date parameters are checked; every other type counts as valid.
        /// </summary>
        public bool IsValid()
        {
            if (Param.Type == Morph.CSContracts.Parameters.ParameterType.DATA_DATE)
            {
                return TextBoxDates.ValidateTo(true);
            }
            return true;
        }


        #region Param state

        private static void OnParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterEditor2)d).AssignParameter((Morph.CSContracts.Parameters.IParameter)e.NewValue);
        }

        public Morph.CSContracts.Parameters.IParameter Parameter
        {
            get { return (Morph.CSContracts.Parameters.IParameter)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        /// <summary>
        /// Update the value of the control into this param.
        /// </summary>
        public Morph.CSContracts.Parameters.IParameter CommitParameter()
        {
            // Returns the same object that was assigned, now holding the editor's current value,
            // or null if none is assigned.
            StoreValue();
            return Param;
        }

        /// <summary>
        /// Set the param currently managed by this controller.
        /// </summary>
        public void AssignParameter(Morph.CSContracts.Parameters.IParameter p)
        {
            // Stored before the null check so that a null parameter clears both the reference and
            // the displayed editor.
            Param = p;
            if (Param != null)
            {
                Loading = true;
                try
                {
                    RefreshParamState();
                }
                finally
                {
                    // Reset in finally so an exception while filling an editor does not leave
                    // every later edit ignored.
                    Loading = false;
                }
            }
            else
            {
                Content = null;
            }
        }

        #endregion

        #region def

        /// <summary>
        /// Парам изменен.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Forwards the originating editor event's arguments, so listeners may receive TextChanged
        /// or SelectionChanged arguments rather than plain EventArgs.
        /// </summary>
        protected void RaiseValueChanged(EventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        #endregion
    }
}
