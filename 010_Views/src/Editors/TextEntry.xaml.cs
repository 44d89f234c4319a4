using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Editors
{
    /// <summary>
    /// Provides a simple dialog in which the user enters a decimal value.
    /// </summary>
    internal sealed partial class DecimalInputDialog : DialogWindow
    {
        private string prompt;

        public DecimalInputDialog()
        {
            // The prompt starts empty so that Ok can pass a non-null prompt to validation even if
            // SetPrompt is never called.
            prompt = string.Empty;

            InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.Window_Loaded);
        }

        #region Miscellaneous Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Focus moves to the input on every activation, including when the user returns from
        /// another window.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            ValueInput.Focus();
            base.OnActivated(e);
        }

        #endregion

        #region Event Handlers

        private void Window_Loaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Ok();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the prompt shown above the input box.
        /// </summary>
        /// <returns>The prompt.</returns>
        public string GetPrompt()
        {
            return prompt;
        }

        /// <summary>
        /// Sets the prompt shown above the input box.
        /// </summary>
        /// <param name="value">The prompt.</param>
        public void SetPrompt(string value)
        {
            prompt = value;
            // The stored prompt keeps the text as given; only the displayed text gets a trailing
            // colon added, for example "Width" is shown as "Width:".
            PromptText.Text = StringUtil.AppendIfNotEndsWith(prompt, ":", false);
        }

        /// <summary>
        /// Gets or sets the value entered by the user.
        /// </summary>
        public decimal? Value
        {
            get
            {
                return ValueInput.Value;
            }

            set
            {
                ValueInput.Value = value;
            }
        }

        public decimal? GetMinimum()
        {
            return ValueInput.Minimum;
        }

        public void SetMinimum(decimal? value)
        {
            ValueInput.Minimum = value;
        }

        public decimal? GetMaximum()
        {
            return ValueInput.Maximum;
        }

        public void SetMaximum(decimal? value)
        {
            ValueInput.Maximum = value;
        }

        public decimal GetStep()
        {
            return ValueInput.Step;
        }

        public void SetStep(decimal value)
        {
            ValueInput.Step = value;
        }

        /// <summary>
        /// This returns the inverse of IsRequired, since allowing an empty value means the input
        /// is not required.
        /// </summary>
        public bool GetAllowEmpty()
        {
            return !ValueInput.IsRequired;
        }

        public void SetAllowEmpty(bool value)
        {
            ValueInput.IsRequired = !value;
        }

        /// <summary>
        /// Closes the dialog as accepted if the entered value is valid.
        /// </summary>
        private void Ok()
        {
            // The dialog closes only if validation passes; otherwise it stays open.
            if (ValueInput.Validate(this.GetPrompt(), null, null))
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Opens a new <see cref="DecimalInputDialog" /> window using the specified parameters and returns the result by reference in
        /// parameter <paramref name="value" />.
        /// </summary>
        /// <param name="value">The value entered by the user.</param>
        /// <param name="prompt">The question/prompt to display.</param>
        /// <param name="title">The title of the window.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="allowMissing">Passed on to the input box.</param>
        /// <param name="step">The step of the input box.</param>
        /// <param name="owner">The window owning this dialog box.</param>
        /// <returns>True if the user pressed "OK".</returns>
        public static bool EditDecimal(ref decimal? value, string prompt, string title, decimal? min,
            decimal? max, bool allowMissing, decimal step, Window owner)
        {
            DecimalInputDialog dialog = new DecimalInputDialog();

            dialog.SetPrompt(prompt);
            dialog.Owner = owner;

            // The value is assigned before the limits are set, so the input receives the value
            // while its minimum and maximum are still the defaults.
            dialog.Value = value;
            dialog.SetMinimum(min);
            dialog.SetMaximum(max);
            dialog.SetAllowEmpty(allowMissing);
            dialog.SetStep(step);

            // A null or empty title falls back to the application product name.
            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }
            else
            {
                dialog.Title = WpfUtil.GetApplicationProductName();
            }

            // ShowDialog returns false on cancel, so Value never throws here.
            bool okay = dialog.ShowDialog().Value;

            if (okay)
            {
                value = dialog.Value;
            }

            return okay;
        }

        #endregion
    }
}
