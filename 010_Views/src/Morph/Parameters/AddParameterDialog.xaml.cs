/*
 * A dialog for defining a new parameter: name, label, note, type, value, type-specific options and
 * validation rules. ShowAddParameterDialog creates a uniquely named parameter of the requested
 * type and hands it, with the provider, to the constructor, which keeps its own working collection
 * from the provider. ShowProperties fills the controls from Parameter and builds the value and
 * options editors. Changing the type replaces Parameter with a new instance and rebuilds
 * everything. On Add, Validate checks the name, the label and each editor. Accept then writes the
 * fields back, adds the parameter to the working collection and asks the provider to validate it,
 * removing the parameter again if that fails or throws.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using static Morph.Global;

namespace Morph.Parameters
{
    internal partial class AddParameterDialog
    {
        private ParameterEditorBase _parametersProvider;
        private readonly ParameterCollection _parameters;
        /// <summary>
        /// _ctlValue is the per-type value editor built by LoadValueControl. _ctlOptions stays null
        /// for types that have no options editor.
        /// </summary>
        private ParameterEditor2 _ctlValue = null;
        private ParameterEditor3? _ctlOptions = null;

        public AddParameterDialog(ParameterBase parameter, ParameterEditorBase parametersProvider)
        {
            InitializeComponent();

            Parameter = parameter;

            _parametersProvider = parametersProvider;

            // This working collection serves the duplicate-name and duplicate-label checks and the
            // provider validation. Accept adds the new parameter to it and removes it again on
            // failure.
            _parameters = _parametersProvider.GetParameters().Clone();
        }

        public ParameterBase Parameter { get; private set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            QuickTutorialManager.TryShowTip(ActionItem.AddParameter, this);

            ApplyStyles<Button>(transparentResources.AddParameterDialog_Title);

            ShowProperties();

            txtName.Focus();
        }

        private void ShowProperties()
        {
            // The handler is detached while the combo box is re-initialized. Otherwise that
            // selection change would call cboType_SelectionChanged, recreate Parameter and
            // re-enter ShowProperties.
            cboType.SelectionChanged -= new SelectionChangedEventHandler(cboType_SelectionChanged);
            cboType.Initialize(Parameter.GetType());
            cboType.SelectionChanged += new SelectionChangedEventHandler(cboType_SelectionChanged);

            ParameterName = Parameter.Name;
            Label = Parameter.Label;
            Note = Parameter.Note;

            // The value editor must exist before LoadOptionsControl, which passes the options
            // editor to it through OnContextChanged, and before SetParameter below.
            LoadValueControl();
            LoadOptionsControl();

            // Calculated parameters have no label field, and Validate and Accept also skip the
            // label for them.
            WpfUtil.SetVisibility(!Parameter.IsCalculated, tbLabel, txtLabel);

            // Accept assigns the control's rules back to Parameter.ValidationRules, so edited
            // rules reach the parameter only on a successful add.
            ValidationRules = Parameter.ValidationRules.Clone();

            SetParametersForValidationRules();
            _ctlValue.SetParameter(Parameter);
            _ctlOptions?.LoadParameter(Parameter);
        }

        private bool Accept()
        {
            if (!Validate())
            {
                return false;
            }

            try
            {
                // The fields are written before Apply because the provider validates the parameter
                // through the working collection.
                Parameter.Name = ParameterName;

                if (!Parameter.IsCalculated)
                {
                    Parameter.Label = Label;
                }

                Parameter.Note = Note;
                Parameter.ValidationRules = ValidationRules;
                _ctlValue.Apply();
                _ctlOptions?.Apply();

                // Both failure paths, a false Apply and an exception, remove the parameter again.
                // This keeps a later retry from finding the same parameter already in the
                // collection.
                _parameters.Add(Parameter);

                if (!Apply())
                {
                    _parameters.Remove(Parameter);

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _parameters.Remove(Parameter);
                ReportError(ex, null);
            }

            // After an exception is reported, false is returned, so the dialog stays open.
            return false;
        }

        /// <summary>
        /// A null answer from the provider counts as success. The method is virtual, so a derived
        /// dialog can replace this check.
        /// </summary>
        protected virtual bool Apply()
        {
            return _parametersProvider.ValidateParameters(_parameters) ?? true;
        }

        private bool Validate()
        {
            if (!txtName.ValidateInput(LocalizeText(transparentResources.AddParameterDialog_MsgNameIsRequired), false, null, false))
            {
                return false;
            }

            if (!ValidationUtil.IsValidParameterName(ParameterName))
            {
                txtName.Focus();

                MessageDialogs.ShowError(ValidationUtil.MsgInvalidParameterName, this);

                return false;
            }

            // A name that is unfit for the command line only triggers a warning. Answering yes
            // continues, and answering no returns focus to the name box.
            if (!ValidationUtil.IsParameterNameValidForCommandLine(ParameterName) &&
                (!MessageDialogs.ConfirmYesNo(ValidationUtil.MsgInvalidParameterNameForCommandLine, this)))
            {
                txtName.Focus();

                return false;
            }

            // A match that is the edited parameter itself is allowed. Any other parameter with the
            // same name is rejected.
            if (_parameters.FindByName(ParameterName) is ParameterBase parameter && parameter != Parameter)
            {
                txtName.Focus();

                MessageDialogs.ShowError(LocalizeText(transparentResources.AddParameterDialog_MsgParameterWithSameNameAlreadyExists), this);

                return false;
            }

            // Uniqueness applies only to non-empty labels, and the edited parameter is excluded
            // from the comparison. For example, two parameters may both have an empty label, but
            // not both "Rate".
            if (!Parameter.IsCalculated &&
                !string.IsNullOrEmpty(Label) &&
                _parameters.Except(new[] { Parameter }).FirstOrDefault(param => !string.IsNullOrEmpty(param.Label) && param.Label == Label) != null)
            {
                txtLabel.Focus();

                MessageDialogs.ShowError(LocalizeText(transparentResources.AddParameterDialog_MsgLabelIsNotUnique), this);

                return false;
            }

            // Each editor check receives a callback that selects its own tab, so a failure brings
            // the page with the problem into view.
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

        private void SelectPropertiesTab()
        {
            tabControl.SelectedItem = tbiProperties;
        }

        private void SelectOptionsTab()
        {
            tabControl.SelectedItem = tbiOptions;
        }

        private void SelectValidationTab()
        {
            tabControl.SelectedItem = tbiValidation;
        }

        private void LoadValueControl()
        {
            // The editor type depends on the parameter's type, and it receives the working
            // collection.
            _ctlValue = ParameterEditor.CreateControlForParameter(Parameter, _parameters);

            _ctlValue.OnParameterNameChanged(Global.Project?.FilePath);
            _ctlValue.Margin = new Thickness(10);

            tbiProperties.Header = _ctlValue.Title;
            tbiProperties.Content = _ctlValue;
        }

        private void LoadOptionsControl()
        {
            _ctlOptions = ParameterEditor.CreateOptionsControlForParameter(Parameter);

            if (_ctlOptions != null)
            {
                _ctlOptions.Margin = new Thickness(10);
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

            // This runs in both branches, so the value editor is also told when there is no
            // options editor and it receives null.
            _ctlValue.OnContextChanged(_ctlOptions);
        }

        private void SetParametersForValidationRules()
        {
            // Validation rules can refer to parameters by name. The list is every other parameter
            // plus a clone of this one under the name typed so far, so typing "Rate" makes "Rate"
            // selectable before the parameter exists. The name box refreshes the list when it
            // loses focus.
            ParameterCollection parameters = new(_parameters.Except(new[] { Parameter }));

            if (!string.IsNullOrEmpty(ParameterName))
            {
                ParameterBase temp = Parameter.Clone();
                temp.Name = ParameterName;

                parameters.Add(temp);
            }

            ctlValidationRules.SetColumnNames(parameters.Names);
            ctlValidationRules.SetParameterProvider(parameters.FindByName);
        }

        private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParameterTypeComboBoxItem? item = cboType.SelectedItem;

            if (item != null)
            {
                // The new instance only carries over the name, note and rules. ShowProperties then
                // rebuilds the editors for the new type, and the dialog returns this instance
                // rather than the one passed in.
                Parameter = ParameterBase.Create(item.ParameterType, ParameterName, Note, ValidationRules);

                ShowProperties();
            }
        }

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            SetParametersForValidationRules();
        }

        private void ctlValidationRules_CollectionChanged(object sender, EventArgs e)
        {
            ParameterEditor.SetValidationTabHeader(ctlValidationRules, tbiValidation);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (Accept())
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// These getters trim, so leading or trailing spaces never reach the checks or the
        /// parameter.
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

        private RuleCollection ValidationRules
        {
            get { return ctlValidationRules.GetRules(); }

            set
            {
                // The tab header is refreshed whenever the rule set is replaced here, and also
                // when rules are edited, through ctlValidationRules_CollectionChanged.
                ctlValidationRules.SetRules(value);

                ParameterEditor.SetValidationTabHeader(ctlValidationRules, tbiValidation);
            }
        }

        /// <summary>
        /// Creates a new parameter with unique name.
        /// </summary>
        public static ParameterBase? CreateParameter(string name, ParameterCollection parameters, Type type, string value)
        {
            try
            {
                ParameterBase param = ParameterBase.Create(type);

                // An empty name falls back to the type's default name. GetUniqueName then checks
                // it against the existing names.
                if (string.IsNullOrEmpty(name))
                {
                    name = param.NewParameterName;
                }

                param.Name = ContractsUtil.GetUniqueName(name, parameters.Names, false);
                param.Value = value;

                return param;
            }
            catch (Exception ex)
            {
                // A creation error is reported and yields null, which ShowAddParameterDialog
                // treats like a cancel.
                HandleException(ex, transparentResources.AddParameterDialog_MsgCreateParameterError, null);

                return null;
            }
        }

        public static ParameterBase? ShowAddParameterDialog(string name, Type type, string value, ParameterEditorBase parametersProvider = null, Window owner = null)
        {
            if (parametersProvider == null)
            {
                // Without a provider, the model's parameter updater supplies both the parameters
                // and the validation.
                parametersProvider = ModelParameterUpdater.GetInstance();
            }

            // This collection is used only to pick a unique name. The dialog builds its own
            // working collection from the provider.
            ParameterCollection parameters = parametersProvider.GetParameters().Clone();

            ParameterBase param = CreateParameter(name, parameters, type, value);

            if (param == null)
            {
                return null;
            }

            AddParameterDialog dlg = new(param, parametersProvider);
            dlg.Owner = owner;

            // A null dialog result counts as cancel. The parameter returned can be a different
            // instance from param if the user changed the type.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                return dlg.Parameter;
            }

            return null;
        }
    }
}
