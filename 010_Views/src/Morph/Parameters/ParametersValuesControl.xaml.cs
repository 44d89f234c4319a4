using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Parameters.ParameterVisitor;
using Microsoft.Win32;
using Morph.CSContracts.ObjectModel;
using Morph.CSContracts.Util.Conversion;
using Morph.CSContracts.Extensibility;
using Morph.Visualizing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.CodeDom;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util.Json;
using CharInput;

namespace Morph.Parameters
{
    /// <summary>
    /// Shows all parameter values.
    /// </summary>
    internal partial class ParametersValuesControl : UserControl
    {
        #region Members and constructors

        /// <summary>
        /// The module.
        /// </summary>
        private Module _module;

        /// <summary>
        /// The parameters.
        /// </summary>
        private ParameterCollection _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersValuesControl"/> class.
        /// </summary>
        public ParametersValuesControl()
        {
            InitializeComponent();
        }

        #endregion Members and constructors

        #region Events

        /// <summary>
        /// Handles the Loaded event of the control control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // Subscribed on Loaded and removed on Unloaded so the service does not keep an
            // unloaded panel alive; a reload attaches it again.
            ParameterService.Instance.ParametersChanged += parameters_Changed;

            // detach the handler so that setting the mode doesn't reload the controls before Refresh does
            tsMode.SelectedIndexChanged -= tsMode_SelectedIndexChanged;
            Mode = Global.Configuration.OverviewParametersMode;
            tsMode.SelectedIndexChanged += tsMode_SelectedIndexChanged;

            // Refresh returns early when no module has been given yet, leaving the panel empty.
            Refresh(_module);
        }

        /// <summary>
        /// Handles the Unloaded event of the control control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            ParameterService.Instance.ParametersChanged -= parameters_Changed;
        }

        /// <summary>
        /// Handles the SizeChanged event of the control control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// Handles the changed event of the parameters control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void parameters_Changed(object sender, EventArgs e)
        {
            // Any external change reloads from the module, which discards unsaved edits in this
            // panel.
            Refresh(_module);
        }

        /// <summary>
        /// Resizes this instance.
        /// </summary>
        private void Resize()
        {
            // Before the first layout pass ActualHeight is 0 and the other heights are not yet
            // known, so sizing is skipped until a later SizeChanged.
            if (this.ActualHeight > 0)
            {
                FrameworkElement fe = (FrameworkElement)scrollViewer.Content;
                // Forces measuring so DesiredSize reflects the controls just loaded rather than
                // the previous set.
                fe.UpdateLayout();

                // calculate max height
                double maxHeight = this.ActualHeight - tsMode.ActualHeightWithMargins() - btnManage.ActualHeightWithMargins() - pnlCommands.ActualHeightWithMargins();

                // calculate needed height with some space around to prevent scroll bars from slipping in
                double neededHeight = fe.DesiredSize.Height + 2;

                if (maxHeight < 0)
                {
                    maxHeight = 0;
                }

                if (neededHeight > maxHeight)
                {
                    neededHeight = maxHeight;
                }

                scrollViewer.Height = neededHeight;
            }
        }

        /// <summary>
        /// Loads the parameter controls.
        /// </summary>
        private void LoadParameterControls()
        {
            // Handlers are detached before Clear because the old controls would otherwise keep
            // references to this panel and could still fire into it.
            foreach (ParameterValueControlBase item in pnlParameters.Children.OfType<ParameterValueControlBase>())
            {
                item.ValueChanged -= ctlValue_ValueChanged;
                item.KeyDown -= ctlValue_KeyDown;
            }

            foreach (CalculatedParameterValueControl item in pnlParameters.Children.OfType<CalculatedParameterValueControl>())
            {
                item.ValueChanged -= ctlCalculated_ValueChanged;
            }

            pnlParameters.Children.Clear();

            if (_parameters == null)
            {
                return;
            }

            // Value controls for constants receive only the non-calculated parameters, so they
            // cannot offer calculated ones as choices.
            ParameterCollection exceptCalculated = _parameters.ExceptCalculated();

            foreach (ParameterBase parameter in _parameters)
            {
                if (parameter.IsCalculated && ShouldShowCalculatedParameters)
                {
                    CalculatedParameterValueControl ctlValue = new CalculatedParameterValueControl
                    {
                        ParameterNames = _parameters.Names,
                        Margin = new Thickness(10, 5, 10, 10)
                    };

                    // The control is added to the panel before Parameter is set and before
                    // ValueChanged is attached, so filling in the initial value does not trigger a
                    // re-evaluation or mark the panel as changed.
                    pnlParameters.Children.Add(ctlValue);

                    ctlValue.Parameter = parameter;
                    ctlValue.ValueChanged += ctlCalculated_ValueChanged;
                }
                else if (!parameter.IsCalculated && ShouldShowConstantParameters)
                {
                    ParameterValueControlBase ctlValue = CreateForParameter(parameter, exceptCalculated);
                    ctlValue.SetAutoCompletionSource(Global.Project?.FilePath);
                    ctlValue.Margin = new Thickness(10, 5, 10, 10);
                    ctlValue.KeyDown += ctlValue_KeyDown;

                    // Same order as for calculated controls: add, assign the parameter, then
                    // subscribe, so loading raises no change notification.
                    pnlParameters.Children.Add(ctlValue);

                    ctlValue.Parameter = parameter;
                    ctlValue.ValueChanged += ctlValue_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Updates the calculated parameters.
        /// </summary>
        private void UpdateCalculatedParameters()
        {
            try
            {
                // clone the module and add the current constants to it. after that evaluate all calculated parameters
                Module module = _module.Clone();

                // This shares _parameters with the clone rather than copying it, so evaluated
                // values land in the same objects the controls show.
                module.Parameters = _parameters;

                Engine.Parameters.EvaluateInModule(module);

                foreach (CalculatedParameterValueControl item in pnlParameters.Children.OfType<CalculatedParameterValueControl>())
                {
                    item.ShowEvaluatedValue();
                }
            }
            catch (Exception ex)
            {
                // A failing formula while typing must not break the panel, so the error is
                // reported and the remaining controls keep their previous values.
                Global.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the property changed.
        /// </summary>
        private void HandlePropertyChanged()
        {
            SetAvailabilityOfCommands(HasPropertyChanges);
        }

        /// <summary>
        /// Sets the visibility of controls.
        /// </summary>
        private void SetVisibilityOfControls()
        {
            var hasParameters = !CollectionUtil.IsListNullOrEmpty(_parameters);
            var hasConstant = hasParameters && _parameters.HasConstant();
            var hasCalculated = hasParameters && _parameters.HasCalculated();
            if (_module == null)
                return;

            switch (Mode)
            {
                case DisplayMode.All:
                    tbNoParameters.Text = string.Format(Localizer.Localize(@"This {0} does not have any parameters."), _module.TypeName);
                    WpfUtil.SetVisibility(hasParameters, scrollViewer, pnlCommands);
                    WpfUtil.SetVisibility(!hasParameters, tbNoParameters);
                    break;

                case DisplayMode.Constant:
                    tbNoParameters.Text = String.Format(Localizer.Localize(@"This {0} does not have any constant parameters."), _module.TypeName);
                    WpfUtil.SetVisibility(hasConstant, scrollViewer, pnlCommands);
                    WpfUtil.SetVisibility(!hasConstant, tbNoParameters);
                    break;

                case DisplayMode.Calculated:
                    tbNoParameters.Text = string.Format(Localizer.Localize(@"This {0} does not have any calculated parameters."), _module.TypeName);
                    WpfUtil.SetVisibility(hasCalculated, scrollViewer, pnlCommands);
                    WpfUtil.SetVisibility(!hasCalculated, tbNoParameters);
                    break;
            }
        }

        /// <summary>
        /// Sets the availability of commands.
        /// </summary>
        /// <param name="enableApplyRevert">if set to <c>true</c> [enable apply revert].</param>
        private void SetAvailabilityOfCommands(bool enableApplyRevert)
        {
            btnApply.IsEnabled = enableApplyRevert;
            btnRevert.IsEnabled = enableApplyRevert;
        }
        #endregion Events

        #region Methods

        /// <summary>
        /// This method does reload of this control.
        /// </summary>
        /// <param name="module">The module.</param>
        public void Refresh(Module module)
        {
            if (module == null)
            {
                return;
            }

            _module = module;
            // The panel edits a clone, so nothing reaches the module until Apply; an empty
            // parameter list is stored as null, which makes Apply a no-op and HasPropertyChanges
            // false.
            _parameters = !CollectionUtil.IsListNullOrEmpty(_module.Parameters) ? _module.Parameters.Clone() : null;

            SetVisibilityOfControls();
            LoadParameterControls();
            HandlePropertyChanged();

            Resize();
        }

        /// <summary>
        /// Applies this instance.
        /// </summary>
        /// <returns><c>true</c> if validation of the parameters is successful.</returns>
        public bool Apply()
        {
            if (_module == null || _parameters == null)
            {
                // With nothing to edit there is nothing to reject, so this counts as success.
                return true;
            }

            // Stops at the first invalid value; only constant value controls are checked, not
            // calculated ones.
            if (!Validate())
            {
                {
                    return false;
                }
            }

            // The result reflects whether the service accepted the change, not only validation.
            return ParameterService.Instance.ChangeModuleParameters(_module, _parameters);
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>true if the parameters are valid.</returns>
        private bool Validate()
        {
            foreach (ParameterValueControlBase item in pnlParameters.Children.OfType<ParameterValueControlBase>())
            {
                if (!item.Validate(null))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method reverts all properties to the previous values. Default is true.
        /// </summary>
        /// <param name="showProperties">if set to <c>true</c> shows the properties.</param>
        public void Revert(bool showProperties = true)
        {
            // With false nothing happens; the edited values stay in place.
            if (showProperties)
            {
                Refresh(_module);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has property changes.
        /// </summary>
        /// <value><c>true</c> if this instance has property changes; otherwise, <c>false</c>.</value>
        public bool HasPropertyChanges
        {
            get
            {
                // Compares in collection order, so a reordered list counts as a change; the
                // comparer is built with false on every check.
                return _module != null && _parameters != null && !_parameters.SequenceEqual(_module.Parameters, new ParameterComparer(false));
            }
        }

        #endregion Methods

        #region User interaction

        /// <summary>
        /// Handles the KeyDown event of the ctlValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void ctlValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return applies right away from any constant field, skipping the Apply button.
                Apply();
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the ctlValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ctlValue_ValueChanged(object sender, EventArgs e)
        {
            UpdateCalculatedParameters();
            HandlePropertyChanged();
        }

        /// <summary>
        /// Handles the ValueChanged event of the CalculatedParameterValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ctlCalculated_ValueChanged(object sender, EventArgs e)
        {
            UpdateCalculatedParameters();
            HandlePropertyChanged();
        }

        /// <summary>
        /// Handles the Click event of the btnApply control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        /// <summary>
        /// Handles the Click event of the btnRevert control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRevert_Click(object sender, RoutedEventArgs e)
        {
            Revert(true);
        }

        /// <summary>
        /// Handles the Click event of the btnManage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnManage_Click(object sender, RoutedEventArgs e)
        {
            SidebarPanel sidebarControl = SidebarControl;
            // The sidebar may refuse to change selection, for example to keep pending edits; then
            // the dialog is not opened.
            if (sidebarControl != null && sidebarControl.AllowSelectionChange(true) == false)
            {
                return;
            }

            ParametersDialog.ShowParametersDialog(null);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the tsMode control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void tsMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen mode is saved first so it is restored on the next load.
            Global.Configuration.OverviewParametersMode = Mode;

            SetVisibilityOfControls();
            LoadParameterControls();
            HandlePropertyChanged();

            Resize();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the sidebar control.
        /// </summary>
        private SidebarPanel SidebarControl
        {
            get
            {
                return this.FindParentByType<SidebarPanel>();
            }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        private DisplayMode Mode
        {
            get
            {
                // The mode is the selector's index, so the order of the selector items must match
                // the DisplayMode values.
                return (DisplayMode)tsMode.SelectedIndex;
            }

            set
            {
                tsMode.SelectedIndex = (Int32)value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [should show constant parameters].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [should show constant parameters]; otherwise, <c>false</c>.
        /// </value>
        private Boolean ShouldShowConstantParameters
        {
            get
            {
                return Mode.IsOneOf(
                    DisplayMode.All,
                    DisplayMode.Constant);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [should show calculated parameters].
        /// </summary>
        /// <value>
        /// <c>true</c> if [should show calculated parameters]; otherwise, <c>false</c>.
        /// </value>
        private Boolean ShouldShowCalculatedParameters
        {
            get
            {
                return Mode.IsOneOf(
                    DisplayMode.All,
                    DisplayMode.Calculated);
            }
        }
        #endregion Properties

        #region Routines

	    /// <summary>
		/// Creates the specified control for the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
        /// <param name="paramerers">The parameters.</param>
		/// <returns></returns>
        public static ParameterValueControlBase CreateForParameter(ParameterBase parameter, ParameterCollection paramerers)
        {
            ParameterValueControlBase result;

            if (parameter is TextParameter)
            {
                result = new TextParameterValueControl();
            }
            else if (parameter is FilePathParameter)
            {
                result = new FilePathParameterValueControl();
            }
            else if (parameter is FolderPathParameter)
            {
                result = new FolderPathParameterValueControl();
            }
            else if (parameter is DateParameter)
            {
                result = new DateParameterValueControl();
            }
            else if (parameter is CheckBoxParameter)
            {
                result = new CheckBoxParameterValueControl();
            }
            else if (parameter is FixedListParameter)
            {
                result = new FixedListParameterValueControl();
            }
            else if (parameter is MultipleChoiceParameter)
            {
                result = new MultipleChoiceParameterValueControl();
            }
            else
            {
                // Unknown parameter types fall back to a text editor, so every parameter gets some
                // control.
                result = new TextParameterValueControl();
            }

            result.InitializeParameters(paramerers);

            // Null is accepted here; the control is then returned with no parameter name.
            if (parameter != null)
            {
                result.ParameterName = parameter.Name;
            }

            return result;
        }
        #endregion Routines
    }
}
