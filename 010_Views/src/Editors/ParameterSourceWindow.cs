/*
 * Lets the user pick a list of parameter names and where their values come from. With the file
 * radio button checked, the source is a file path or an expression chosen by a mode selector.
 * Otherwise validation requires CommandContext.dvz() to have a file path. ShowSourceDialog loads
 * the caller's values, shows the window, and writes them back through ref parameters only when it
 * closes with true. OK and Confirm both validate and close; Confirm also sets a flag reported
 * through wasConfirmed.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Editors
{
    /// <summary>
    /// Interaction logic for PathListConfigurationWindow.xaml
    /// </summary>
    internal sealed partial class ParameterSourceWindow : DialogWindowBase
    {
        /// <summary>
        /// Set only by ConfirmButton_Click. Because OK and Confirm both close with true, this flag
        /// is what lets callers tell them apart.
        /// </summary>
        private bool _wasOkPressed;

        public ParameterSourceWindow()
        {
            InitializeComponent();
            // Seeds the expression box with the parameter names from CommandContext.dwa(). The
            // file box gets dvz()'s FilePath, or null when dvz() returns null.
            expressionBox.mcs(CommandContext.dwa().Parameters.Names);
            filePathBox.paf(CommandContext.dvz()?.FilePath);
            Loaded += OnLoaded;
        }

        public bool GetConfirmed()
        {
            return _wasOkPressed;
        }

        private void SetConfirmed(bool value)
        {
            _wasOkPressed = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SizeToContent = SizeToContent.Manual;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            UpdateUi();
        }

        /// <summary>
        /// All three source controls are enabled only while the file radio button is checked. Of
        /// the file box and the expression box, the one matching the selector's mode is shown and
        /// the other is hidden.
        /// </summary>
        private void UpdateUi()
        {
            filePathBox.IsEnabled = IsFileModeEnabled();
            expressionBox.IsEnabled = IsFileModeEnabled();
            sourceModeSelector.IsEnabled = IsFileModeEnabled();
            WpfUtil.SetVisibility(!IsExpressionMode(), new UIElement[] { filePathBox });
            WpfUtil.SetVisibility(IsExpressionMode(), new UIElement[] { expressionBox });
        }

        /// <summary>
        /// Checks in order and stops at the first failure. First the parameter list must pass
        /// ListHelper.auh, and there may be at most 3 names when OrderContext.eay().cbz() is true.
        /// Then, in file mode, the file path or expression is checked; otherwise
        /// CommandContext.dvz() must have a non-empty FilePath. For example, with cbz() true and
        /// four names, the message is formatted with 3 and the dialog stays open.
        /// </summary>
        private bool ValidateForm()
        {
            if (!ListHelper.auh(parameterList.zji()))
            {
                parameterList.zjn();
                MessageService.gvs(ResourceLookup.aus(167695717), this);
                return false;
            }

            if (OrderContext.eay().cbz() && parameterList.zji().Count > 3)
            {
                MessageService.gvs(string.Format(ResourceLookup.aus(167697087), 3), this);
                return false;
            }

            if (IsFileModeEnabled())
            {
                if (!IsExpressionMode())
                {
                    if (!filePathBox.pam(true, null))
                    {
                        return false;
                    }

                    if (!ValidationHelper.epx(CommandContext.dvz(), filePathBox.pag(), filePathBox))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!expressionBox.mdc(ResourceLookup.aus(167697144), false))
                    {
                        return false;
                    }

                    if (!expressionBox.mdd(ResourceLookup.aus(167697144), CommandContext.dvz()))
                    {
                        return false;
                    }
                }
            }
            else if (string.IsNullOrEmpty(CommandContext.dvz()?.FilePath))
            {
                MessageService.gvs(ResourceLookup.aus(167697125), this);
                return false;
            }

            return true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateForm())
            {
                return;
            }

            DialogResult = true;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateForm())
            {
                return;
            }

            SetConfirmed(true);
            // The flag is set before DialogResult, because setting DialogResult closes the window
            // and ShowSourceDialog then reads the flag.
            DialogResult = true;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdateUi();
        }

        private void SourceModeSelector_Changed(object sender, EventArgs e)
        {
            UpdateUi();
        }

        public List<string> GetParameterNames() => parameterList.zji();
        public void SetParameterNames(List<string> names) => parameterList.zjj(names);
        public void SetDefaultNames(List<string> names) => parameterList.zjc(names);

        public bool IsFileModeEnabled() => fileRadio.IsChecked.Value;
        public void SetFileModeChecked(bool value)
        {
            fileRadio.IsChecked = value;
            expressionRadio.IsChecked = !value;
        }

        /// <summary>
        /// A selector value of 1 means expression mode; any other value means a file path.
        /// </summary>
        public bool IsExpressionMode() => sourceModeSelector.dje_zGZWRAUNH4K4KLY2_ejd == 1;
        public void SetExpressionMode(bool value)
        {
            sourceModeSelector.dje_zGZWRAUNH4K4KLY2_ejd = value ? 1 : 0;
        }

        public string GetSourceText()
        {
            if (!IsExpressionMode())
            {
                return filePathBox.pag();
            }

            return expressionBox.Expression;
        }

        /// <summary>
        /// Writes to whichever box the current mode selects, so the mode must be set first.
        /// </summary>
        public void SetSourceText(string value)
        {
            if (IsExpressionMode())
            {
                expressionBox.Expression = value;
                return;
            }

            filePathBox.pah(value);
        }

        /// <summary>
        /// Order matters here: SetExpressionMode runs before SetSourceText because the text goes to
        /// the box the mode selects. ShowDialog().Value expects a non-null result once the window
        /// closes. On a false result, the ref values keep the caller's originals and wasConfirmed
        /// is false.
        /// </summary>
        public static bool ShowSourceDialog(ref string sourceText, ref bool isExpressionMode, ref bool isFileMode, List<string> defaultNames,
                                            ref List<string> parameterNames, out bool wasConfirmed)
        {
            ParameterSourceWindow dialog = new ParameterSourceWindow();
            dialog.SetFileModeChecked(isFileMode);
            dialog.SetExpressionMode(isExpressionMode);
            dialog.SetSourceText(sourceText);
            dialog.SetDefaultNames(defaultNames);
            dialog.SetParameterNames(parameterNames);
            ParameterSourceWindow win = dialog;

            bool result = win.ShowDialog().Value;
            if (result)
            {
                sourceText = win.GetSourceText();
                isFileMode = win.IsFileModeEnabled();
                isExpressionMode = win.IsExpressionMode();
                parameterNames = win.GetParameterNames();
                wasConfirmed = win.GetConfirmed();
                return result;
            }

            wasConfirmed = false;
            return result;
        }
    }
}
