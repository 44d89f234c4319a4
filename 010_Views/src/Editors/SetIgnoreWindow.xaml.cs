/*
 * Runs a modal WPF dialog where the user picks parameter names and chooses a source, which is
 * either a file name or an expression, then validates the choices and returns them. EditParameters
 * is the entry point. It pushes the caller's values into the controls through the setters, shows
 * the dialog, and on acceptance reads them back through the getters into its ref arguments. Both
 * the OK and Run handlers validate before closing, and only Run raises the flag that comes back as
 * wasSampleCommand. UpdateControls keeps the panels' enabled state and visibility in step with the
 * radio buttons and the mode selector.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using System.Windows;

namespace Editors
{
    internal sealed partial class ParametersDialog : DialogWindowBase
    {

        #region Fields (1) 

        /// <summary>
        /// Set to true only by the Run handler and read through IsAccepted. It stays false when the
        /// dialog is closed with OK.
        /// </summary>
        private bool ignoreChecked;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Instantiates a new instance of the ParametersDialog class.
        /// </summary>
        public ParametersDialog()
        {
            InitializeComponent();

            // Populate components.
            ExpressionPanel.SetAvailableParameters(AppIcons.GetSession().Parameters.Names);
            // The null-conditional passes null as the base path when no project is open.
            FilePanel.SetBasePath(AppIcons.GetProject()?.FilePath);
            // The Loaded handler removes the minimize and maximize buttons and applies the first
            // UpdateControls once the window exists.
            this.Loaded += ParametersDialog_Loaded;
        }

        #endregion Constructors 

        #region Methods (19) 

        // Public Methods (10) 

        public bool IsAccepted()
        {
            return this.ignoreChecked;
        }

        public List<string> GetParameterNames()
        {
            return ParameterList.GetSelectedItems();
        }

        public void SetParameterNames(List<string> e)
        {
            ParameterList.SetSelectedItems(e);
        }

        public void SetAvailableNames(List<string> e)
        {
            ParameterList.SetItems(e);
        }

        public bool IsFileSourceSelected()
        {
            return FileRadio.IsChecked.Value;
        }

        public void SetFileSourceSelected(bool e)
        {
            // Both radios are set explicitly, so exactly one of them is checked after this call.
            FileRadio.IsChecked = e;
            ExpressionRadio.IsChecked = !e;
        }

        public bool IsExpressionMode()
        {
            // Index 1 means expression mode. Index 0, or any other index, is treated as file mode.
            return SourceModeSelector.SelectedItemIndex == 1;
        }

        public void SetExpressionMode(bool e)
        {
            SourceModeSelector.SelectedItemIndex = e ? 1 : 0;
        }

        public string GetSourceText()
        {
            // Only the panel that matches the current mode is read. Text in the hidden panel is
            // not returned.
            if (!this.IsExpressionMode())
            {
                return this.FilePanel.GetFileName();
            } else
            {
                return this.ExpressionPanel.Expression;
            }
        }

        public void SetSourceText(string e)
        {
            // Routing depends on the current mode, so SetExpressionMode must run before this.
            // EditParameters calls them in that order.
            if (this.IsExpressionMode())
            {
                this.ExpressionPanel.Expression = e;
            } else
            {
                this.FilePanel.SetFileName(e);
            }
        }

        // Protected Methods (1) 

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Switches sizing to Manual after base initialization, so later content changes no
            // longer resize the window.
            this.SizeToContent = SizeToContent.Manual;
        }

        // Private Methods (8) 

        private void SetAccepted(bool e)
        {
            this.ignoreChecked = e;
        }

        private void ParametersDialog_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            this.UpdateControls();
        }

        private bool ValidateInput()
        {
            // The checks run in order, and the first failure shows its message and returns false.
            // The user therefore sees at most one error per attempt.
            if (!CollectionChecks.HasItems(this.ParameterList.GetSelectedItems()))
            {
                this.ParameterList.FocusList();
                MessageBoxService.ShowError(StringTable.Get(1647171164), this);
                return false;
            }
            // Under a restricted license at most 3 names may be selected. For example, 4 selected
            // fails while 3 passes, and the same 3 is formatted into the message.
            if (Morph.Licensing.LicenseManager.LicenseInfo.IsRestricted() && this.ParameterList.GetSelectedItems().Count > 3)
            {
                MessageBoxService.ShowError(String.Format(StringTable.Get(1647171189), 3), this);
                return false;
            }
            // File or expression checks apply only while the file radio is checked. Otherwise the
            // open project must have a non-empty file path.
            if (this.IsFileSourceSelected())
            {
                if (!this.IsExpressionMode())
                {
                    if (!this.FilePanel.Validate(true, null))
                    {
                        return false;
                    }
                    // The separator check runs only after FilePanel.Validate has passed.
                    if (!SeparatorValidator.Validate(AppIcons.GetProject(), this.FilePanel.GetFileName(), this.FilePanel))
                    {
                        return false;
                    }
                } else
                {
                    // Syntax is checked before names, and both checks use the same caption string.
                    if (!this.ExpressionPanel.ValidateSyntax(StringTable.Get(1647171254), false))
                    {
                        return false;
                    }
                    if (!this.ExpressionPanel.ValidateNames(StringTable.Get(1647171254), AppIcons.GetProject()))
                    {
                        return false;
                    }
                }
            } else
            {
                // A missing project and an empty path both fail here.
                if (String.IsNullOrEmpty(AppIcons.GetProject()?.FilePath))
                {
                    MessageBoxService.ShowError(StringTable.Get(1647171283), this);
                    return false;
                }
            }
            return true;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (!this.ValidateInput())
            {
                return;
            }
            // Setting DialogResult closes the dialog, and ShowDialog then returns true.
            this.DialogResult = true;
        }

        private void OnRunClick(object sender, RoutedEventArgs e)
        {
            if (!this.ValidateInput())
            {
                return;
            }
            // The flag is set before DialogResult so it is recorded before the window closes.
            this.SetAccepted(true);
            this.DialogResult = true;
        }

        private void OnSourceModeChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private void OnSourceChecked(object sender, RoutedEventArgs e)
        {
            this.UpdateControls();
        }

        private void UpdateControls()
        {
            // All three source controls follow the file radio's checked state.
            FilePanel.IsEnabled = this.IsFileSourceSelected();
            ExpressionPanel.IsEnabled = this.IsFileSourceSelected();
            SourceModeSelector.IsEnabled = this.IsFileSourceSelected();
            // Exactly one of the two panels is visible for either mode.
            WpfUtil.SetVisibility(!this.IsExpressionMode(), new UIElement[] { FilePanel });
            WpfUtil.SetVisibility(this.IsExpressionMode(), new UIElement[] { ExpressionPanel });
        }

        #endregion Methods 

        /// <summary>
        /// Returns true only when the dialog was accepted, and only then overwrites the ref
        /// arguments. On cancel they keep the caller's values.
        /// </summary>
        public static bool EditParameters(ref string fileExpression,
            ref bool fileExpressionChecked,
            ref bool ignoreChecked,
            List<string> headerChoices,
            ref List<string> selectedHeaders,
            out bool wasSampleCommand,
            Window owner)
        {
            ParametersDialog dialog = new ParametersDialog();
            dialog.SetFileSourceSelected(ignoreChecked);
            // The mode is set before the text so that SetSourceText writes into the correct panel.
            dialog.SetExpressionMode(fileExpressionChecked);
            dialog.SetSourceText(fileExpression);
            dialog.SetAvailableNames(headerChoices);
            dialog.SetParameterNames(selectedHeaders);
            dialog.Owner = owner;
            // ShowDialog returns a nullable bool. Closing without setting DialogResult yields
            // false here.
            bool result = dialog.ShowDialog().Value;
            if (result)
            {
                fileExpression = dialog.GetSourceText();
                ignoreChecked = dialog.IsFileSourceSelected();
                fileExpressionChecked = dialog.IsExpressionMode();
                selectedHeaders = dialog.GetParameterNames();
                wasSampleCommand = dialog.IsAccepted();
                return result;
            }
            {
                // The out parameter must be assigned on every path, so the cancel path reports
                // false.
                wasSampleCommand = false;
                return result;
            }
        }
    }
}
