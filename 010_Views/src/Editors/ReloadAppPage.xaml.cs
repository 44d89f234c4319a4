/*
 * Keeps one partial-reload flag in step between a checkbox and the reload-app command.
 * LoadFromCommand copies the command's flag into the checkbox, Validate records a change in the
 * ButtonState when the two differ, and ApplyToCommand writes the checkbox back. Message events
 * update the message text, then revalidate the page's command tab.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors
{
    // ReSharper disable once RedundantExtendsListEntry
    internal sealed partial class ReloadAppPage : ReloadCommandPageBase
    {
        public ReloadAppPage()
        {
            InitializeComponent();
        }

        public QlikSenseCommandReloadApp ReloadCommand()
        {
            // The cast throws if CommandData holds some other command type, so every member below
            // relies on it being this type.
            return (QlikSenseCommandReloadApp)CommandData;
        }

        public override void LoadFromCommand()
        {
            SetPartialReload(ReloadCommand().PartialReload);
        }

        public override void Validate(ButtonState changes)
        {
            // Nothing is appended when the values match, so an unchanged page records no update.
            if (ReloadCommand().PartialReload != GetPartialReload()) { changes.AppendCommandDataFieldUpdate(ReloadCommand(), "PartialReload", ReloadCommand().PartialReload, GetPartialReload()); }
        }

        public override void ApplyToCommand()
        {
            ReloadCommand().PartialReload = GetPartialReload();
        }

        public override bool AllowsNavigation()
        {
            return true;
        }

        public override void Dispose()
        {
        }

        public override QlikServerDataConnector DataConnector
        {
            get { return base.DataConnector; }
            set { base.DataConnector = value; }
        }

        private void validateForm()
        {
            // Hides the message whenever its text is empty.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(MessageText.Text), MessageText);
            Page.validateCommandTabForm();
        }

        private void MessageCleared(object sender, EventArgs e)
        {
            MessageText.Text = string.Empty;
            validateForm();
        }

        private void MessageValueChanged(object sender, StringEventArgs e)
        {
            MessageText.Text = e.Value;
            validateForm();
        }

        /// <summary>
        /// The cast needs IsChecked to be true or false; a null value would throw.
        /// </summary>
        public bool GetPartialReload() { return (bool)PartialReloadBox.IsChecked; }

        public void SetPartialReload(bool partialReload)
        {
            PartialReloadBox.IsChecked = partialReload;
        }
    }
}
