/*
 * A modal dialog that edits an expression together with a set of checked parameter names.
 * SourceSwitch chooses between a simple text input (index 0) and an advanced editor (index 1), and
 * ParameterRadio enables or disables all of them. Static Edit seeds the dialog, shows it and, when
 * it is accepted, copies the state back through its ref parameters. Both the OK and Rebuild
 * buttons must pass ValidateInput before closing; Rebuild also sets rebuildRequested, which Edit
 * returns as rebuild. UpdateControls runs on load and whenever the mode radio or the switch
 * changes, so enabled state and visibility follow the current choice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class ExpressionDialog : DialogWindow
    {
        /// <summary>
        /// Upper limit on checked parameters, enforced only when StartupService.auw() returns true;
        /// it is also inserted into the error text.
        /// </summary>
        private const int MaxParameterCount = 3;

        /// <summary>
        /// Set only by the Rebuild button, and read by Edit after the dialog closes.
        /// </summary>
        private bool rebuildRequested;

        public ExpressionDialog()
        {
            InitializeComponent();
            ExpressionEditor.dhr((IEnumerable<Parameter>)AppActions.iij().Parameters);
            ExpressionInput.SetProject(AppActions.iij());
            Loaded += Window_Loaded;
        }

        public bool GetRebuildRequested()
        {
            return rebuildRequested;
        }

        private void SetRebuildRequested(bool value)
        {
            rebuildRequested = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The window keeps a manual size instead of growing to fit its content.
            SizeToContent = SizeToContent.Manual;
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // Applies the mode and switch values that Edit set before ShowDialog.
            UpdateControls();
        }

        private void UpdateControls()
        {
            // All three controls follow the radio, and only one of the two editors is visible for
            // the current switch index.
            ExpressionInput.IsEnabled = IsParameterEnabled();
            ExpressionEditor.IsEnabled = IsParameterEnabled();
            SourceSwitch.IsEnabled = IsParameterEnabled();
            WpfUtil.SetVisibility(!IsAdvancedEditor(), new UIElement[] { ExpressionInput });
            WpfUtil.SetVisibility(IsAdvancedEditor(), new UIElement[] { ExpressionEditor });
        }

        private bool ValidateInput()
        {
            // Checks run in order, and the first one that fails returns false, which keeps the
            // dialog open.
            if (!ListHelper.ur<string>(ParameterList.GetCheckedItems()))
            {
                ParameterList.FocusFirstItem();
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272484660), null);
                return false;
            }
            if (StartupService.auw() && ParameterList.GetCheckedItems().Count > MaxParameterCount)
            {
                MessageBoxUtil.ErrorMessageBox(string.Format(ResourceStrings.ade(-272484630), MaxParameterCount), null);
                return false;
            }
            // Only the editor that is visible gets validated. When parameters are disabled, the
            // expression is not checked; instead the project from AppActions.iij() must have a
            // non-empty FilePath.
            if (IsParameterEnabled())
            {
                if (!IsAdvancedEditor())
                {
                    if (!ExpressionInput.Validate(true, null))
                    {
                        return false;
                    }
                    if (!ValidationHelper.cbe(AppActions.iij(), ExpressionInput.GetTrimmedText(), (Control)ExpressionInput))
                    {
                        return false;
                    }
                }
                else
                {
                    // The advanced editor gets two checks with the same resource string, and the
                    // second also receives the project.
                    if (!ExpressionEditor.dhr(ResourceStrings.ade(-272484695)))
                    {
                        return false;
                    }
                    if (!ExpressionEditor.dhr(ResourceStrings.ade(-272484695), AppActions.iij()))
                    {
                        return false;
                    }
                }
            }
            else if (string.IsNullOrEmpty(AppActions.iij().FilePath))
            {
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272485044), null);
                return false;
            }
            return true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInput())
            {
                return;
            }
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void RebuildButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInput())
            {
                return;
            }
            SetRebuildRequested(true);
            // The flag is set before DialogResult, so it is already in place when Edit reads it
            // after ShowDialog returns.
            DialogResult = true;
        }

        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void SourceSwitch_Changed(object sender, EventArgs e)
        {
            UpdateControls();
        }

        public List<string> GetCheckedParameters()
        {
            return ParameterList.GetCheckedItems();
        }

        public void SetCheckedParameters(List<string> names)
        {
            ParameterList.SetCheckedParameters(names);
        }

        public void AddParameters(List<string> names)
        {
            ParameterList.AddItems(names);
        }

        public bool IsParameterEnabled()
        {
            // Reading .Value throws if the radio is ever left indeterminate.
            return ParameterRadio.IsChecked.Value;
        }

        public void SetParameterEnabled(bool enabled)
        {
            ParameterRadio.IsChecked = enabled;
            DisabledRadio.IsChecked = !enabled;
        }

        public bool IsAdvancedEditor()
        {
            return SourceSwitch.SelectedIndex == 1;
        }

        public void SetAdvancedEditor(bool advanced)
        {
            // Any value other than true selects index 0, the simple input.
            SourceSwitch.SelectedIndex = advanced ? 1 : 0;
        }

        public string GetExpression()
        {
            if (!IsAdvancedEditor())
            {
                return ExpressionInput.GetTrimmedText();
            }
            return ExpressionEditor.Expression;
        }

        /// <summary>
        /// The text goes into whichever editor the switch currently selects, so the mode must be
        /// set before this call.
        /// </summary>
        public void SetExpression(string expression)
        {
            if (IsAdvancedEditor())
            {
                ExpressionEditor.Expression = expression;
                return;
            }
            ExpressionInput.SetText(expression);
        }

        /// <summary>
        /// The setup order matters. The mode is set before the expression so the text lands in the
        /// right editor, and the parameter boxes are created before their checked state is applied,
        /// because SetCheckedParameters only touches existing boxes. On cancel the ref values are
        /// left as they were and rebuild is false.
        /// </summary>
        public static bool Edit(ref string expression, ref bool advancedEditor, ref bool parameterEnabled, List<string> parameters, ref List<string> checkedParameters, out bool rebuild)
        {
            ExpressionDialog dialog = new ExpressionDialog();
            dialog.SetParameterEnabled(parameterEnabled);
            dialog.SetAdvancedEditor(advancedEditor);
            dialog.SetExpression(expression);
            dialog.AddParameters(parameters);
            dialog.SetCheckedParameters(checkedParameters);
            bool result = dialog.ShowDialog().Value;
            if (result)
            {
                expression = dialog.GetExpression();
                parameterEnabled = dialog.IsParameterEnabled();
                advancedEditor = dialog.IsAdvancedEditor();
                checkedParameters = dialog.GetCheckedParameters();
                rebuild = dialog.GetRebuildRequested();
                return result;
            }
            rebuild = false;
            return result;
        }
    }
}
