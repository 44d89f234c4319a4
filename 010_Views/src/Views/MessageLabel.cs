using System;
using System.Text;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;
using Morph.Errors;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// A text with a button to see the details of the error it shows.
    /// </summary>
    internal sealed class MessageLabel : StyledImageTile
    {
        public MessageLabel()
        {
            var R = StringTable.GetString(548594365);
            showDetailsButton = base.AddColumnButton(R, 75, ModelErrors_Click);
        }

        private bool detailsEnabled;
        public bool IsDetailsEnabled()
        {
            return detailsEnabled;
        }
        public void SetDetailsEnabled(bool b)
        {
            detailsEnabled = b;
        }

        void ModelErrors_Click(object sender, RoutedEventArgs e)
        {
            if (error != null)
                ErrorsDialog.ShowErrorsDialog(error, project, Global.TempPath, IsDetailsEnabled(), Window.GetWindow(this));
        }

        private Error error;
        private Morph.CSContracts.Project project;
        // The exception of the error shown, which NeedsAuthentication reads.
        private Exception shownException;
        /// <summary>
        /// Shows the given error and sets up its context menu.
        /// </summary>
        public void ShowError(Exception ex, Morph.CSContracts.Project project, string heading)
        {
            shownException = ex;
            if (ex != null)
            {
                Loggers.Ui.Error(ex, StringTable.GetString(548476800));
                // Without a project the error carries a null location.
                var location = project == null ? null : Location.Of(project);
                this.project = project;
                error = new Error(ex, location);
                // The separator is appended only to a non-empty heading; a null heading
                // concatenates as empty, so the text is just the message.
                if (!string.IsNullOrEmpty(heading))
                    heading = StringUtil.AppendIfNotEndsWith(heading, StringTable.GetString(548604189), false);
                // Writing base.Text skips this class's Text override, which would hide the details
                // button; the visibility set on the next line must come after this.
                base.Text = heading + ex.Message;
                // The button is shown only when there is an inner exception to detail.
                WpfUtil.SetVisibility(ex.InnerException != null, showDetailsButton);
                global::ErrorPanel.AttachContextMenu(error, this);
            }
            else
            {
                Text = string.Empty;
                WpfUtil.SetVisibility(false, showDetailsButton);
                this.ContextMenu = null;
            }
        }

        /// <summary>
        /// The name most pages call <see cref="ShowError"/> by.
        /// </summary>
        public void ShowException(Exception ex, Morph.CSContracts.Project project, string heading) => ShowError(ex, project, heading);

        /// <summary>
        /// The name the location dialog and the tree views call <see cref="ShowError"/> by.
        /// </summary>
        public void SetError(Exception ex, Morph.CSContracts.Project project, string heading) => ShowError(ex, project, heading);

        /// <summary>
        /// Shows a plain status text (the server export panel's result and upload messages); an empty text clears it.
        /// </summary>
        public void SetStatus(string text) => Text = text;

        /// <summary>
        /// The name the issue panel (Views.IssueCreatePanel) calls <see cref="ShowError"/> by: the error that keeps its
        /// form from loading (null clears it).
        /// </summary>
        public void SetOutstandingError(Exception ex, Morph.CSContracts.Project project, string heading) => ShowError(ex, project, heading);

        /// <summary>
        /// Whether the error shown is the server's refusal of an unauthenticated request (401 Unauthorized): the
        /// user has to sign in to the server before the form behind this label can load.
        /// </summary>
        public bool NeedsAuthentication() => shownException is Morph.Server.Sdk.Exceptions.MorphApiUnauthorizedException;

        /// <summary>
        /// The name the catalog command dialog calls <see cref="ShowError"/> by.
        /// </summary>
        public void ShowErrorMessageBox(Exception ex, Morph.CSContracts.Project project, string heading) => ShowError(ex, project, heading);

        /// <summary>
        /// Whether a message (an error or a plain text) is shown.
        /// </summary>
        public bool HasMessage() => HasText();

        /// <summary>
        /// Whether the label shows an error (not a plain text and not empty).
        /// </summary>
        public bool IsErrorShown() => shownException != null && HasMessage();

        /// <summary>
        /// The name the add-data dialog (Views.EditDataCommandControl) asks <see cref="IsErrorShown"/> by: while a
        /// page's error is shown, the dialog shows this label in place of its pages.
        /// </summary>
        public bool HasError() => IsErrorShown();

        /// <summary>
        /// Plain text is not an error, so the details button is hidden.
        /// </summary>
        public override void OnTextChanged(string val)
        {
            base.OnTextChanged(val);
            WpfUtil.SetVisibility(false, showDetailsButton);
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                WpfUtil.SetVisibility(false, showDetailsButton);
            }
        }

        readonly System.Windows.Controls.Button showDetailsButton;
    }
}
