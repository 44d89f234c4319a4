/*
 * Modal dialog that asks for one optional decimal, with an optional minimum and maximum and a
 * step. ShowValueDialog sets the message, owner, value, bounds, required flag, step and title, and
 * then shows the dialog. OK closes it only when valueEditor.Validate accepts the entry. The
 * caller's value is written back only when the dialog returns true.
 */
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Markup;

namespace Views
{
    internal sealed partial class ValueInputDialog : IComponentConnector
    {
        /// <summary>
        /// Holds the message exactly as given; the text that is displayed may have a suffix
        /// appended to it.
        /// </summary>
        private string _message = string.Empty;

        public ValueInputDialog()
        {
            InitializeComponent();

            Loaded += OnDlgLoaded;
        }

        private void OnDlgLoaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnActivated(EventArgs e)
        {
            // The editor is focused on every activation, so the user can type at once.
            valueEditor.Focus();

            base.OnActivated(e);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs v)
        {
            ApplyDialogResult();
        }

        public string GetMessage()
        {
            return _message;
        }

        public void SetMessage(string message)
        {
            _message = message;
            // The lookup is appended only when the message does not already end with it, so a
            // message that already ends that way is shown as is.
            messageText.Text = StringUtil.AppendIfNotEndsWith(_message, StringTable.Lookup(1419667565), false);
        }

        public decimal? Value
        {
            get => valueEditor.Value;
            set => valueEditor.Value = value;
        }

        public decimal? GetMinimum()
        {
            return valueEditor.MinValue;
        }

        public void SetMinimum(decimal? minimum)
        {
            valueEditor.MinValue = minimum;
        }

        public decimal? GetMaximum()
        {
            return valueEditor.MaxValue;
        }

        public void SetMaximum(decimal? maximum)
        {
            valueEditor.MaxValue = maximum;
        }

        public decimal GetStep()
        {
            return valueEditor.Increment;
        }

        public void SetStep(decimal step)
        {
            valueEditor.Increment = step;
        }

        public bool GetIsRequired()
        {
            return valueEditor.IsRequired;
        }

        public void SetIsRequired(bool isRequired)
        {
            valueEditor.IsRequired = isRequired;
        }

        private void ApplyDialogResult()
        {
            // The unmodified message is passed to Validate. On failure DialogResult stays unset
            // and the dialog remains open for correction.
            if (valueEditor.Validate(GetMessage(), null))
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// The step defaults to 10, and a null owner leaves the dialog unowned. A null or empty
        /// title falls back to the product name.
        /// </summary>
        public static bool ShowValueDialog(ref decimal? value, string message, string title, decimal? minimum, decimal? maximum, bool isRequired, decimal step = 10m, Window owner = null)
        {
            var dlg = new ValueInputDialog();

            dlg.SetMessage(message);
            dlg.Owner = owner;
            dlg.Value = value;
            dlg.SetMinimum(minimum);
            dlg.SetMaximum(maximum);
            dlg.SetIsRequired(isRequired);
            dlg.SetStep(step);

            if (!string.IsNullOrEmpty(title))
            {
                dlg.Title = title;
            }
            else
            {
                dlg.Title = WpfUtil.GetApplicationProductName();
            }
            
            bool result = dlg.ShowDialog().Value;

            // Because value is passed by ref, it stays unchanged when the dialog is cancelled. On
            // OK it takes the editor's value, which can be null.
            if(result)
            {
                value = dlg.Value;
            }

            return result;
        }
    }
}
