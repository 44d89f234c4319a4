/*
 * Shows and edits the parameters of one module. On load it registers for parameter-list and module
 * change notifications, restores the saved overview mode and loads the module; LoadModule keeps a
 * clone of the module's parameter collection for the rows to edit, and the module only receives it
 * when TryApply passes validation and hands it to ModuleRunner. The overview mode decides which
 * rows are built: non-calculated rows for All and Constant, calculated rows for All and
 * Calculated. Each edit evaluates a cloned module with the edited collection, refreshes the
 * calculated rows and enables apply and revert while the collection differs from the module's
 * parameters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Parameter editor for a single module
    /// </summary>
    internal sealed partial class ModuleParametersEditor : UserControl
    {
        /// <summary>
        /// Module being edited; set only by LoadModule, which ignores null.
        /// </summary>
        private Module module;
        /// <summary>
        /// Edited clone of the module's parameters, or null when the module has none.
        /// </summary>
        private ParameterCollection parameters;

        /// <summary>
        /// Constructor
        /// </summary>
        public ModuleParametersEditor()
        {
            InitializeComponent();
        }
        
        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (WpfUtil.IsDesignMode())
                return;

            // Removed again in Unloaded; every notification reloads the module, dropping unapplied
            // edits.
            ModuleRunner.AddParametersChangedHandler(ModuleParameterListChanged);
            ModuleChangeNotifier.AddHandler(ModuleParameterListChanged);

            // The handler is detached while the saved mode is restored, so the setting is not
            // written back and rows are not built before LoadModule does it.
            ModeSelector.SelectionChanged -= ModeSelector_SelectionChanged;
            SetOverviewMode(CommandContext.GetSettings().OverviewParametersMode);
            ModeSelector.SelectionChanged += ModeSelector_SelectionChanged;

            // On a first load the field may still be null, in which case LoadModule returns
            // without doing anything.
            LoadModule(this.module);
        }

        private void mainControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ModuleRunner.RemoveParametersChangedHandler(ModuleParameterListChanged);
            ModuleChangeNotifier.RemoveHandler(ModuleParameterListChanged);
        }

        private void mainControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeMainControl();
        }

        private void ModuleParameterListChanged(object sender, EventArgs e)
        {
            LoadModule(module);
        }

        /// <summary>
        /// ResizeMainControl
        /// </summary>
        private void ResizeMainControl()
        {
            // Before layout the control has no height, so there is nothing to fit against.
            if(this.ActualHeight <=0)
                return;

            FrameworkElement newControl = (FrameworkElement) PreviewHost.Content;
            newControl.UpdateLayout();
            
            // Height left for the preview after the mode selector, header and footer. Example:
            // ActualHeight 400 minus 30, 40 and 50 leaves 280; a desired height of 300 becomes 302
            // and is capped at 280, while 100 becomes 102 and is kept.
            double theoreticalMaximumHeight = this.ActualHeight
                                          - WpfUtil.ActualHeightWithMargins(ModeSelector)
                                          - WpfUtil.ActualHeightWithMargins(HeaderBar)
                                          - WpfUtil.ActualHeightWithMargins(FooterPanel);
            
            double calculatedControlHeight = newControl.DesiredSize.Height + 2;
            
            if (theoreticalMaximumHeight < 0)
                theoreticalMaximumHeight = 0;
            if (calculatedControlHeight > theoreticalMaximumHeight)
                calculatedControlHeight = theoreticalMaximumHeight;
            
            PreviewHost.Height = calculatedControlHeight;
        }

        /// <summary>
        /// Validates all parameter values and, if they are valid,
        /// applies them to the module.
        /// </summary>
        /// <returns>True if module is valid.</returns>
        public bool TryApply()
        {
            // With no module or no parameters there is nothing to apply, which counts as success.
            if (module == null || parameters == null)
                return true;
            if (!ValidateParameterList())
                return false;

            return ModuleRunner.ApplyParameterValues(this.module, this.parameters);
        }

        /// <summary>
        /// Validates all parameters value in the collection.
        /// </summary>
        /// <returns></returns>
        private bool ValidateParameterList()
        {
            // Stops at the first invalid row; calculated rows are not ParameterRowBase and are not
            // checked here.
            foreach (var control in ParameterList.Children.OfType<ParameterRowBase>())
            {
                if (!control.Validate(null))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if the parameters have been changed in the ui
        /// </summary>
        /// <returns></returns>
        public bool HasUnappliedChanges()
        {
            // Compares the edited collection with the module's element by element and in order.
            return this.module != null && this.parameters != null
                && !this.parameters.SequenceEqual(module.Parameters, new ParameterComparer(false));
        }
        
        /// <summary>
        /// Reloads the parameters of the module.
        /// </summary>
        /// <param name="reloadIfValuesAreChanged">if set to <c>true</c> the parameters are reloaded.</param>
        public void ReloadIfNeeded(bool reloadIfValuesAreChanged)
        {
            if (reloadIfValuesAreChanged)
                LoadModule(module);
        }

        /// <summary>
        /// Clears the parameter rows and creates new ones for the current mode.
        /// </summary>
        private void AddParameters()
        {
            // Handlers are detached from the old rows before they are removed, so discarded rows
            // no longer call back into this editor.
            foreach (var c in ParameterList.Children.OfType<ParameterRowBase>())
            {
                c.RemoveEvents(CustomParameterValueChanged);
                c.KeyDown -= control_KeyDown;
            }
            foreach (var c in ParameterList.Children.OfType<CalculatedRow>())
                c.RemoveEvents(CalculatedParameterValueChanged);
            ParameterList.Children.Clear();

            if(parameters == null)
            {
                return;
            }

            // Non-calculated rows receive this reduced collection as their global parameter set.
            var visibleParameters = parameters.ExceptCalculated();

            foreach (ParameterBase p in parameters)
            {
                // A parameter gets a row only if the current mode shows its kind, so the same
                // collection yields different rows per mode.
                if (p.IsCalculated && IsOverviewModeCalculated())
                {
                    var parameterGroup = new CalculatedRow();
                    parameterGroup.SetAvailableParameterNames(parameters.Names);
                    parameterGroup.Margin = new Thickness(10, 5, 10, 10);
                    ParameterList.Children.Add(parameterGroup);
                    // Events are attached after SetParameter, once the row holds its parameter.
                    parameterGroup.SetParameter(p);
                    parameterGroup.AddEvents(CalculatedParameterValueChanged);
                }
                else if (!p.IsCalculated && IsOverviewModeCustom())
                {
                    ParameterRowBase control = CreateParameterRow(p, visibleParameters);
                    // Rows get the current document's file path, or null when there is no current
                    // document.
                    control.SetFilePath(CommandContext.GetCurrentDocument()?.FilePath);
                    control.Margin = new Thickness(10,5,10,10);
                    control.KeyDown += control_KeyDown;
                    ParameterList.Children.Add(control);
                    control.SetParameter(p);
                    control.AddEvents(CustomParameterValueChanged);
                }
            }
        }
        
        /// <summary>
        /// Evaluates a copy of the module with the edited parameters and refreshes the calculated parameters.
        /// </summary>
        private void EvaluatePreviewModule()
        {
            try
            {
                // Evaluation runs on a clone carrying the edited collection so the loaded module
                // is not evaluated; any error is shown to the user instead of being thrown.
                Module temporaryModule = module.Clone();
                temporaryModule.Parameters = parameters;
                Morph.Engine.Parameters.EvaluateInModule(temporaryModule);

                foreach (CalculatedRow pg in ParameterList.Children.OfType<CalculatedRow>())
                    pg.RefreshUI();
            } catch (Exception ex)
            {
                CommandContext.ShowError(ex, null);
            }
        }

        /// <summary>
        /// Enables the apply and revert buttons if there are unapplied changes.
        /// </summary>
        private void UpdateApplyButtons()
        {
            SetApplyButtonsEnabled(HasUnappliedChanges());
        }

        /// <summary>
        /// Shows the parameter list or the message that there are no parameters for the current mode.
        /// </summary>
        private void RefreshHelpPanel()
        {
            var hasParameters = !CollectionUtil.IsListNullOrEmpty(parameters);
            // hasParameters is computed first, but nothing changes when no module is loaded.
            if (module == null)
                return;
            // Any other mode value returns without changing text or visibility.
            switch (GetCurrentParameterOverviewMode())
            {
                default:
                    return;
                case OverviewMode.All:
                    EmptyMessage.Text = ResourceLookup.GetString(167709839) + module.TypeName + ResourceLookup.GetString(167689491);
                    WpfUtil.SetVisibility(hasParameters, PreviewHost, FooterPanel);
                    WpfUtil.SetVisibility(!hasParameters, EmptyMessage);
                    break;
                case OverviewMode.Constant:
                    EmptyMessage.Text = ResourceLookup.GetString(167709839) + module.TypeName + ResourceLookup.GetString(167689593);
                    // In Constant mode the list is shown only if the collection holds a constant
                    // parameter; otherwise the empty message appears.
                    var constParameter = hasParameters && parameters.HasConstant();
                    WpfUtil.SetVisibility(constParameter, PreviewHost, FooterPanel);
                    WpfUtil.SetVisibility(!constParameter, EmptyMessage);
                    break;
                case OverviewMode.Calculated:
                    EmptyMessage.Text = ResourceLookup.GetString(167709839) + module.TypeName + ResourceLookup.GetString(167689566);
                    var calculatedParameter = hasParameters && parameters.HasCalculated();
                    WpfUtil.SetVisibility(calculatedParameter, PreviewHost, FooterPanel);
                    WpfUtil.SetVisibility(!calculatedParameter, EmptyMessage);
                    break;
            }
        }

        /// <summary>
        /// Enables or disables the apply and revert buttons.
        /// </summary>
        private void SetApplyButtonsEnabled(bool enabled)
        {
            RevertBar.IsEnabled = enabled;
            ApplyBar.IsEnabled = enabled;
        }

        public void LoadModule(Module m)
        {
            if(m == null)
                return;
            this.module = m;
            // An empty or null list leaves parameters null, so AddParameters builds no rows,
            // HasUnappliedChanges is false and TryApply returns true.
            if (!CollectionUtil.IsListNullOrEmpty(module.Parameters))
                this.parameters = module.Parameters.Clone();
            else
                this.parameters = null;

            // ResizeMainControl runs last so it measures after the rows have been rebuilt;
            // ModeSelector_SelectionChanged uses the same order.
            RefreshHelpPanel();
            AddParameters();
            UpdateApplyButtons();
            ResizeMainControl();
        }

        /// <summary>
        /// Pressing enter applies the values of the controls.
        /// </summary>
        void control_KeyDown(object sender, KeyEventArgs e)
        {
            // Return applies like the apply button; the result of TryApply is ignored here.
            if (e.Key == Key.Return)
            {
                TryApply();
            }
        }

        /// <summary>
        /// Fires if ParameterValue property of one parameter control changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Holds the new value of the parameter.</param>
        private void CustomParameterValueChanged(object sender, EventArgs e)
        {
            EvaluatePreviewModule();
            UpdateApplyButtons();
        }

        /// <summary>
        /// Fires if ParameterValue property of one parameter control changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Holds the new value of the parameter.</param>
        private void CalculatedParameterValueChanged(object sender, EventArgs e)
        {
            EvaluatePreviewModule();
            UpdateApplyButtons();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            TryApply();
        }

        private void RevertButton_Click(object sender, RoutedEventArgs e)
        {
            // Revert reloads from the module, replacing the edited clone and rebuilding all rows.
            ReloadIfNeeded(true);
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            ActionEditorBase editor = FindEditor();
            if (editor != null)
            {
                // Only an explicit false from the enclosing editor stops the run; true or null
                // lets it proceed.
                bool? canClose = editor.CanClose(true);
                if (canClose == false)
                    return;
            }
            ModuleRunner.Run();
        }
        
        /// <summary>
        /// Refreshes all elements related to parameter.
        /// </summary>
        private void ModeSelector_SelectionChanged(object sender, EventArgs e)
        {
            // The chosen mode is stored in the settings, where mainControl_Loaded reads it back.
            CommandContext.GetSettings().OverviewParametersMode = GetCurrentParameterOverviewMode();
            RefreshHelpPanel();
            AddParameters();
            UpdateApplyButtons();
            ResizeMainControl();
        }

        private ActionEditorBase FindEditor()
        {
            return WpfUtil.FindParentByType<ActionEditorBase>(this);
        }

        private OverviewMode GetCurrentParameterOverviewMode()
        {
            // ModeSelector indexes map directly to OverviewMode values, so its item order must
            // match the enum.
            return (OverviewMode) ModeSelector.GetCurrentIndex();
        }

        private void SetOverviewMode(OverviewMode mode)
        {
            ModeSelector.SetCurrentIndex((int) mode);
        }

        private bool IsOverviewModeCustom()
        {
            return HelperUtil.IsOneOf(GetCurrentParameterOverviewMode(), new object[] { OverviewMode.All, OverviewMode.Constant });
        }
        
        private bool IsOverviewModeCalculated()
        {
            return HelperUtil.IsOneOf(GetCurrentParameterOverviewMode(), new object[] { OverviewMode.All, OverviewMode.Calculated });
        }

        public static ParameterRowBase CreateParameterRow(ParameterBase param, ParameterCollection globalParameters)
        {
            ParameterRowBase control;

            // The first matching type wins; unknown types and a null parameter fall back to a text
            // row, and a null parameter also leaves the row unnamed.
            if (param is TextParameter)
                control = new TextParameterRow();
            else if (param is FilePathParameter)
                control = new FilePathRow();
            else if (param is FolderPathParameter)
                control = new FolderPathRow();
            else if (param is DateParameter)
                control = new DateRow();
            else if (param is CheckBoxParameter)
                control = new CheckBoxRow();
            else if (param is FixedListParameter)
                control = new FixedListRow();
            else if (param is MultipleChoiceParameter)
                control = new MultipleChoiceRow();
            else
                control = new TextParameterRow();

            control.SetGlobalParameterCollection(globalParameters);

            if (param != null) 
                control.SetName(param.Name);

            return control;
        }
    }
}
