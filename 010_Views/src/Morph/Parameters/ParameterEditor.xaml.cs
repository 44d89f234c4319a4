/*
 * Edits one parameter in a tabbed form. Setting Parameter keeps a clone as the baseline, builds a
 * value control and an optional options control from the parameter's runtime type, and copies
 * name, label, note and a copy of the validation rules into the inputs. Validate checks the name
 * and label against Parameters, then asks the value, options and rule controls in turn, giving
 * each a callback that selects its tab. Apply writes the inputs back only after Validate succeeds,
 * and HasChanges compares the inputs with the baseline. Set Parameters before Parameter, because
 * the value control receives the collection present when it is created.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using static Morph.CSContracts.Util.ValidationUtil;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Parameters
{
    internal partial class ParameterEditor : UserControl
    {
        private ParameterEditor2 _ctlValue;
        private ParameterEditor3 _ctlOptions;
        private ParameterBase _parameter;
        private ParameterBase _savedParameter;
        private ParameterCollection _parameters;

        public ParameterEditor()
        {
            // With no parameter loaded, ShowProperties builds the fallback TextParameterEditor,
            // hides the options tab, clears the inputs and disables them.
            InitializeComponent();

            ShowProperties();
        }

        private void ShowProperties()
        {
            // The value control must be rebuilt first, because LoadOptionsControl passes the new
            // options control to it through OnContextChanged.
            LoadValueControl();
            LoadOptionsControl();

            if (_parameter != null)
            {
                this.ParameterName = _parameter.Name;
                this.Label = _parameter.Label;
                this.Note = _parameter.Note;
                // The rules are cloned so that edits in the rule control do not reach the
                // parameter until Apply assigns them.
                this.ValidationRules = _parameter.ValidationRules.Clone();

                _ctlValue.SetParameter(_parameter);
                _ctlOptions?.LoadParameter(_parameter);
            }
            else
            {
                this.ParameterName = string.Empty;
                this.Label = string.Empty;
                this.Note = string.Empty;
                this.ValidationRules = new RuleCollection();

                _ctlValue.SetParameter(null);
                _ctlOptions?.LoadParameter(null);
            }

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Gives the rule control a temporary collection in which the edited parameter appears
        /// under its unsaved name. For example, with parameters A and B and A renamed to C, the
        /// column names become B and C. If the name is empty, the parameter is left out entirely.
        /// The real collection and parameter stay untouched.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_parameter != null)
            {
                if (_parameter.Name != ParameterName)
                {
                    // rename validationRules if name has changed

                    var parameters = new ParameterCollection(_parameters.Except(new[] { _parameter }));
                    if (!string.IsNullOrEmpty(ParameterName))
                    {
                        var parameter = _parameter.Clone();
                        parameter.Name = ParameterName;
                        parameters.Add(parameter);
                    }

                    _ctlValue.CurrentParameterName = ParameterName;
                    ctlValidationRules.SetColumnNames(parameters.Names);
                    ctlValidationRules.SetParameterProvider(parameters.FindByName);
                }
            }
        }

        private void ctlValidationRules_CollectionChanged(object sender, EventArgs e)
        {
            SetValidationTabHeader(ctlValidationRules, tbiValidation);
        }

        private void SetAvailabilityOfControls()
        {
            // Nothing can be edited until a parameter is loaded.
            WpfUtil.EnableControls(_parameter != null,
                txtName, txtLabel, txtNote,
                _ctlValue, ctlValidationRules);

            if (_ctlOptions != null)
            {
                WpfUtil.EnableControls(_parameter != null, _ctlOptions);
            }

            // Calculated parameters get no label field, so Apply skips writing Label for them and
            // Validate skips the label uniqueness check.
            WpfUtil.SetVisibility(!(_parameter is CalculatedParameter), tbLabel, txtLabel);
        }

        /// <summary>
        /// Returns false and changes nothing when no parameter is loaded or validation fails.
        /// Otherwise the form fields are written first and the child controls apply their own parts
        /// afterwards.
        /// </summary>
        public bool Apply()
        {
            if (this.Parameter == null)
            {
                return false;
            }

            if (!Validate())
            {
                return false;
            }

            this.Parameter.Name = ParameterName;
            if (!this.Parameter.IsCalculated)
            {
                this.Parameter.Label = Label;
            }
            this.Parameter.Note = Note;
            this.Parameter.ValidationRules = ValidationRules;

            _ctlValue.Apply();
            _ctlOptions?.Apply();

            return true;
        }

        /// <summary>
        /// Stops at the first failure, after focusing the offending field or selecting the tab that
        /// shows it. It expects Parameter and Parameters to be set, and Apply checks the former
        /// before calling it.
        /// </summary>
        public bool Validate()
        {
            if (!txtName.ValidateInput(Localizer.Localize("Parameternaam"), false, null, false))
            {
                return false;
            }

            if (!IsValidParameterName(ParameterName))
            {
                txtName.Focus();
                MessageDialogs.ShowError("De parameter naam is ongeldig!", this);
                return false;
            }

            // The command-line check runs only when the name differs from the stored one, so an
            // unchanged name never prompts again. The user may confirm to keep the name anyway.
            if (ParameterName != _parameter.Name)
            {
                // parameter naam property is aangepast

                if (!IsParameterNameValidForCommandLine(ParameterName))
                {
                    if (!MessageDialogs.ConfirmYesNo(MsgInvalidParameterNameForCommandLine, this))
                    {
                        txtName.Focus();
                        return false;
                    }
                }
            }

            // FindByName can return the edited parameter itself only when the name is unchanged,
            // and that case is allowed.
            var parameter = Parameters.FindByName(ParameterName);
            if ((parameter != null) && (parameter != _parameter))
            {
                txtName.Focus();
                MessageDialogs.ShowError(Localizer.Localize("Onbruikbare parameter naam, de naam is reeds in gebruik."), this);
                return false;
            }

            // er is een Label ingevuld en er zijn nog andere parameters
            if (!(Parameter is CalculatedParameter) && !string.IsNullOrEmpty(Label) && Parameters.Except(new[] { _parameter }).FirstOrDefault(param => !string.IsNullOrEmpty(param.Label) && param.Label == Label) != null)
            {
                // reeds een andere parameter label gevonden met exact hetzelfde label
                // doorgaan is niet goed
                txtLabel.Focus();
                // The label check above ignores empty labels on both sides, so any number of
                // parameters may have no label.
                MessageDialogs.ShowError(Localizer.Localize("Dit label wordt gebruikt door een andere parameter."), this);
                return false;
            }

            // The value control is deactivated before it is asked whether focus may leave it.
            // CanNavigateAway gets SelectPropertiesTab so it can bring its tab forward on a
            // problem.
            _ctlValue.OnDeactivated();
            if (!_ctlValue.CanNavigateAway(SelectPropertiesTab))
            {
                return false;
            }

            if (_ctlOptions != null && !_ctlOptions.Validate(SelectOptionsTab))
            {
                return false;
            }

            if (!ctlValidationRules.Validate(SelectValidationTab))
            {
                return false;
            }

            return true;
        }

        void SelectPropertiesTab()
        {
            tabControl.SelectedItem = tbiProperties;
        }

        void SelectOptionsTab()
        {
            tabControl.SelectedItem = tbiOptions;
        }

        void SelectValidationTab()
        {
            tabControl.SelectedItem = tbiValidation;
        }

        /// <summary>
        /// These three properties trim on read but not on write. A stored name "Name " is read back
        /// as "Name", so HasChanges reports a change even though nothing was typed.
        /// </summary>
        private string ParameterName
        {
            get { return txtName.Text.Trim(); }
            set { txtName.Text = value; }
        }

        private string Label
        {
            get { return txtLabel.Text.Trim(); }
            set { txtLabel.Text = value; }
        }

        private string Note
        {
            get { return txtNote.Text.Trim(); }
            set { txtNote.Text = value; }
        }

        /// <summary>
        /// Every read builds the rule list again from the rule control. Assigning a list also
        /// refreshes the validation tab's rule count.
        /// </summary>
        private RuleCollection ValidationRules
        {
            get { return ctlValidationRules.GetRules(); }
            set
            {
                ctlValidationRules.SetRules(value);
                SetValidationTabHeader(ctlValidationRules, tbiValidation);
            }
        }

        /// <summary>
        /// The expression filter uses the name as it was when the parameter was loaded, and the
        /// baseline clone is taken before the form is filled. Assigning null drops the baseline,
        /// which makes HasChanges false.
        /// </summary>
        public ParameterBase Parameter
        {
            set
            {
                _parameter = value;
                if (_parameter != null)
                {
                    ctlValidationRules.SetExpressionFilter(_parameter.Name);
                    _savedParameter = _parameter.Clone();
                }
                else
                {
                    _savedParameter = null;
                }
                ShowProperties();
            }
            get
            {
                return _parameter;
            }
        }

        /// <summary>
        /// The lookup lambda reads the field at call time, so a later assignment changes what it
        /// finds. An existing value control keeps the collection it was created with until
        /// Parameter is set again.
        /// </summary>
        public ParameterCollection Parameters
        {
            get { return _parameters; }
            set
            {
                _parameters = value;
                if (_parameters != null)
                {
                    ctlValidationRules.SetColumnNames(_parameters.Names);
                    ctlValidationRules.SetParameterProvider(name => _parameters?.FindByName(name));
                }
            }
        }

        /// <summary>
        /// A new value control replaces the tab content each time. OnParameterNameChanged receives
        /// null when no project is loaded.
        /// </summary>
        private void LoadValueControl()
        {
            _ctlValue = CreateControlForParameter(_parameter, _parameters);
            _ctlValue.OnParameterNameChanged(Global.Project?.FilePath);
            _ctlValue.Margin = new Thickness(10.0);

            tbiProperties.Header = _ctlValue.Title;
            tbiProperties.Content = _ctlValue;
        }

        private void LoadOptionsControl()
        {
            // Only some parameter types yield an options control; for the rest the tab is emptied
            // and hidden.
            _ctlOptions = CreateOptionsControlForParameter(_parameter);
            if (_ctlOptions != null)
            {
                _ctlOptions.Margin = new Thickness(10.0);
                _ctlOptions.VerticalAlignment = VerticalAlignment.Top;
                tbiOptions.Header = _ctlOptions.Title;
                tbiOptions.Content = _ctlOptions;

                WpfUtil.SetVisibility(true, tbiOptions);
            }
            else
            {
                tbiOptions.Content = null;

                WpfUtil.SetVisibility(false, tbiOptions);
            }

            // The value control is told about the current options control, which may be null.
            _ctlValue.OnContextChanged(_ctlOptions);
        }

        /// <summary>
        /// Returns false when no parameter or baseline exists. The checks short-circuit from the
        /// cheap text comparisons to the child controls. Rules are compared pairwise in order with
        /// RuleComparer, so reordering rules alone counts as a change.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (_parameter != null && _savedParameter != null)
                {
                    if (this.ParameterName != _savedParameter.Name)
                    {
                        return true;
                    }
                    if (this.Label != _savedParameter.Label)
                    {
                        return true;
                    }
                    if (this.Note != _savedParameter.Note)
                    {
                        return true;
                    }
                    if (_ctlValue.HasChanges(_savedParameter))
                    {
                        return true;
                    }
                    if (_ctlOptions != null && _ctlOptions.HasChanges(_savedParameter))
                    {
                        return true;
                    }
                    if (!ValidationRules.SequenceEqual(_savedParameter.ValidationRules, new RuleComparer()))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        // Creates appropriate value control for parameter
        public static ParameterEditor2 CreateControlForParameter(ParameterBase parameter, ParameterCollection parameters)
        {
            // Type tests run top to bottom and the first match wins. Null and any unlisted type
            // fall through to TextParameterEditor, so a value control always exists.
            ParameterEditor2 valueEditor;
            if (parameter is TextParameter)
            {
                valueEditor = new TextParameterEditor();
            }
            else if (parameter is FilePathParameter)
            {
                valueEditor = new TextPropertyEditor2(true);
            }
            else if (parameter is FolderPathParameter)
            {
                valueEditor = new TextPropertyEditor(true);
            }
            else if (parameter is DateParameter)
            {
                valueEditor = new DateValueEditor(true);
            }
            else if (parameter is CalculatedParameter)
            {
                valueEditor = new CalculatedParameterControl(onlyValue: false);
            }
            else if (parameter is CheckBoxParameter)
            {
                valueEditor = new CheckBoxParameterControl();
            }
            else if (parameter is FixedListParameter)
            {
                valueEditor = new FixedListValuesEditor();
            }
            else if (parameter is MultipleChoiceParameter)
            {
                valueEditor = new MultipleChoiceParameterEditor();
            }
            else if (parameter is FileUploadsParameter)
            {
                valueEditor = new FileUploadsParameterControl();
            }
            else if (parameter is ColumnSelectorParameter)
            {
                valueEditor = new ColumnSelectorParameterControl();
            }
            else
            {
                valueEditor = new TextParameterEditor();
            }

            // Every value control gets the same collection, which may be null at this point.
            valueEditor.Parameters = parameters;

            return valueEditor;
        }

        // Creates appropriate options control for an input parameter
        public static ParameterEditor3 CreateOptionsControlForParameter(ParameterBase parameter)
        {
            // Only fixed-list, multiple-choice, file-upload and column-selector parameters get an
            // options control; every other type, including null, returns null.
            ParameterEditor3 optionsEditor = null;
            if (parameter is FixedListParameter)
            {
                optionsEditor = new FixedListParameterEditor();
            }
            else if (parameter is MultipleChoiceParameter)
            {
                optionsEditor = new MultipleChoiceParameterOptionsControl();
            }
            else if (parameter is FileUploadsParameter)
            {
                optionsEditor = new FileUploadsParameterOptionsControl();
            }
            else if (parameter is ColumnSelectorParameter)
            {
                optionsEditor = new ColumnSelectorParameterOptionsControl();
            }

            return optionsEditor;
        }

        // Sets Header property of the validation tab
        public static void SetValidationTabHeader(ColumnSelector ctlValidationRules, TabItem tbiValidation)
        {
            // With no rules the header is the plain localized title. Otherwise the rule count is
            // formatted with QuantityString into the localized pattern; for three rules, the count
            // 3 is passed along with the localized unit word.
            tbiValidation.Header = ctlValidationRules.GetRules().Count == 0 ?
                Localizer.Localize<ParameterEditor>("Validatie") :
                string.Format(Localizer.Localize<ParameterEditor>("Validatie {0}"), ContractsUtil.QuantityString(ctlValidationRules.GetRules().Count, Localizer.Localize<ParameterEditor>("regel")));
        }
    }

    /// <summary>
    /// Pairs a display name with a parameter Type, so a list item can show the name and still carry
    /// the type it stands for.
    /// </summary>
    internal class ParameterTypeComboBoxItem
    {
        public string Name { get; set; } = string.Empty;

        public ParameterTypeComboBoxItem(string name, Type parameterType)
        {
            this.Name = name;
            this.ParameterType = parameterType;
        }

        public Type ParameterType { get; set; }
    }
}
