/*
 * A modal dialog that lets the user choose a target either as a fixed entry or as an expression,
 * and check one or more string tags. The static EditExpression seeds the window through its
 * setters, shows it, and copies the state back into the caller's ref parameters only when the
 * dialog returns true. Both confirm buttons run CheckInputs first, and the second one also sets
 * the flag that GetConfirmed reports. SetStartingMode derives which editors are enabled and
 * visible from the radio buttons and the mode switch, and it runs again from their change
 * handlers.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for ExplorerTargetBox.xaml
    /// </summary>
    internal sealed partial class ExplorerTargetBox : StyledWindow
    {
        /// <summary>
        /// Stays false unless BtnMetaTarget_Click passes validation; EditExpression returns it
        /// through its out parameter.
        /// </summary>
        private bool m_CheckInWasRequested;

        /// <summary>
        /// Creates a new ExplorerTargetBox.
        /// </summary>
        public ExplorerTargetBox()
        {
            InitializeComponent();
            
            // Both editors are bound to the project that AppServices.GetDefault returns at
            // construction; CheckInputs asks GetDefault again when it validates.
            expressionEditor.SetParameters(global::AppServices.GetDefault().Parameters);
            valueEditor.SetProject(global::AppServices.GetDefault());
            
            Loaded += new RoutedEventHandler(Window_Loaded);
        }

        /// <summary>
        /// Gets a Boolean value indicating whether or not the user confirmed with the second option.
        /// </summary>
        /// <returns>A Boolean value indicating whether or not the user confirmed with the second option.</returns>
        public bool GetConfirmed()
        {
            return this.m_CheckInWasRequested;
        }

        private void SetCheckInWasRequested(bool value)
        {
            this.m_CheckInWasRequested = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SizeToContent = SizeToContent.Manual;
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            // Disable minimize and maximize buttons in the window's title bar.
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Applies the mode set by EditExpression, whose setters run after construction but
            // before Loaded.
            SetStartingMode();
        }

        private void SetStartingMode()
        {
            // The editors and the switch are usable only in expression mode; in fixed mode they
            // stay visible but disabled.
            this.valueEditor.IsEnabled = IsExpressionSelected();
            this.expressionEditor.IsEnabled = IsExpressionSelected();
            this.modeSwitch.IsEnabled = IsExpressionSelected();

            // Exactly one editor is visible: the path editor when the switch index is not 1, and
            // the expression editor when it is 1.
            WpfUtil.SetVisibility(!IsAdvancedMode(), this.valueEditor);
            WpfUtil.SetVisibility(IsAdvancedMode(), expressionEditor);
        }

        private bool CheckInputs()
        {
            // Checks run in order and stop at the first failure, each showing its own message; at
            // least one tag must be checked.
            if (!CollectionChecks.HasItems<string>(this.stringListEditor.GetCheckedTags()))
            {
                this.stringListEditor.FocusFirst();

                global::MessageService.ShowError("You must resolve the errors for your ErrorBlocks before proceeding.", null);

                return false;
            }

            if (LicenseService.IsLimitedEdition())
            {
                // In the limited edition, four checked tags fail here while three pass.
                if (this.stringListEditor.GetCheckedTags().Count > 3)
                {
                    global::MessageService.ShowError(String.Format("You may define at most {0} targets.", 3), null);
                    return false;
                }
            }

            if (IsExpressionSelected())
            {
                // Basic mode validates the path editor and then the path against the default
                // project; advanced mode requires an expression that is not empty and whose name
                // is unused in that project.
                if (!IsAdvancedMode())
                {
                    if (!valueEditor.Validate(true, null))
                    {
                        return false;
                    }

                    if (!ValidationHelper.ValidatePath(global::AppServices.GetDefault(), valueEditor.GetPath(), valueEditor))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!expressionEditor.ValidateNotEmpty(ResourceStrings.Lookup(1419717090), false))
                    {
                        return false;
                    }

                    if (!expressionEditor.ValidateNameUnused(ResourceStrings.Lookup(1419717090), global::AppServices.GetDefault()))
                    {
                        return false;
                    }
                }
            }
            else if (String.IsNullOrEmpty(global::AppServices.GetDefault().FilePath))
            {
                global::MessageService.ShowError("You may not append a new sheet with a new file.", null);
                return false;
            }

            return true;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckInputs())
            {
                return;
            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true; after
            // a failed check the window stays open.
            this.DialogResult = true;
        }

        private void BtnMetaTarget_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckInputs())
            {
                return;
            }

            // Marks the second confirm option before closing with the same true result as OK.
            this.SetCheckInWasRequested(true);

            this.DialogResult = true;
        }
        
        private void radioBtnTypes_Checked(object sender, RoutedEventArgs e)
        {
            SetStartingMode();
        }

        private void modeSwitch_SelectionChanged(object sender, EventArgs e)
        {
            SetStartingMode();
        }

        /// <summary>
        /// Gets the checked items.
        /// </summary>
        /// <returns>The checked items.</returns>
        public List<string> GetItems()
        {
            return this.stringListEditor.GetCheckedTags();
        }

        /// <summary>
        /// Sets the checked items.
        /// </summary>
        /// <param name="value">The items to check.</param>
        public void SetItems(List<string> value)
        {
            this.stringListEditor.SetCheckedTags(value);
        }

        /// <summary>
        /// Sets the items that can be checked.
        /// </summary>
        /// <param name="value">The items to offer.</param>
        public void SetOptions(List<string> value)
        {
            this.stringListEditor.AddItems(value);
        }

        public bool IsExpressionSelected()
        {
            return this.expressionRadio.IsChecked.Value;
        }

        public void SelectExpressionMode(bool value)
        {
            this.expressionRadio.IsChecked = value;
            // Both radios are set explicitly, so exactly one of the pair is checked.
            this.fixedRadio.IsChecked = !value;
        }

        public bool IsAdvancedMode()
        {
            return this.modeSwitch.SelectedIndex == 1;
        }

        public void SetAdvancedMode(bool value)
        {
            // Index 1 means advanced mode, and any other index means basic mode.
            this.modeSwitch.SelectedIndex = value ? 1 : 0;
        }

        public string GetValue()
        {
            // Reads from the editor that the current mode shows, so the value depends on the mode
            // when it is read.
            if (!IsAdvancedMode())
            {
                return this.valueEditor.GetPath();
            }

            return this.expressionEditor.Expression;
        }

        public void SetValue(string value)
        {
            // Writes to the editor for the current mode; EditExpression calls SetAdvancedMode
            // first, so the value lands in the editor that will be shown.
            if (IsAdvancedMode())
            {
                this.expressionEditor.Expression = value;
                return;
            }

            this.valueEditor.SetPath(value);
        }

        /// <summary>
        /// Gets the value and the checked items from the user.
        /// </summary>
        /// <returns>True if the user provided input and false if they did not.</returns>
        public static bool EditExpression(ref string value, ref bool advancedMode, ref bool expressionSelected, List<string> options, ref List<string> items, out bool confirmed)
        {
            // Declare ExplorerTargetBox.
            ExplorerTargetBox w = new ExplorerTargetBox();

            //Initialize window.
            w.SelectExpressionMode(expressionSelected);
            w.SetAdvancedMode(advancedMode);
            w.SetValue(value);
            // Options are added before the checked items are set, so the tags to check already
            // exist in the list editor.
            w.SetOptions(options);
            w.SetItems(items);

            // Show window.
            bool result2 = w.ShowDialog().Value;

            // If the result was OK, then write the results to the inputs.
            if (result2)
            {
                // Results are read back only after a confirmed close, while the controls still
                // hold the user's final state.
                value = w.GetValue();
                expressionSelected = w.IsExpressionSelected();
                advancedMode = w.IsAdvancedMode();
                items = w.GetItems();
                confirmed = w.GetConfirmed();
                return result2;
            }

            // On cancel, the ref parameters keep the caller's values and confirmed is false,
            // because an out parameter must be assigned on every path.
            confirmed = false;

            // Return the result that we got from the dialog.
            return result2;
        }
    }
}
