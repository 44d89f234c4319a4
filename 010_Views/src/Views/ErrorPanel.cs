/*
 * Shows an exception's message in a themed panel and keeps the exception wrapped as an Error, so a
 * column button can open it in ErrorListDialog. ShowError sets the text and shows the button only
 * when the exception has an inner exception. Any other text set through MessageText hides the
 * button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Panel showing an error message, with a button for the error details
    /// </summary>
    sealed class ErrorPanel : ThemedImageControl
    {
        #region Private Fields
        /// <summary>
        /// Set by ShowError and read by the button handler. A null exception leaves the earlier
        /// value in place, but the button is then hidden.
        /// </summary>
        Error storedError;
        Button btShowStacktrace;
        #endregion Private Fields

        #region Constructors
        public ErrorPanel()
        {
            this.btShowStacktrace = AddColumnButton(ApplicationResources.LB_StacktraceFooter_btnStacktraceText, 75, new RoutedEventHandler(btStacktrace_Clicked));
        }
        #endregion Constructors

        #region Event Handlers
        void btStacktrace_Clicked(object sender, RoutedEventArgs e)
        {
            if (storedError != null)
            {
                ErrorListDialog.ShowError(storedError, AppServices.GetDefault(), AppServices.GetProjectFileName());
            }
        }

        #endregion Event Handlers

        #region Public Methods
        public void ShowError(Exception ex, Project currentProject)
        {
            if (ex != null)
            {
                storedError = new Error(ex, currentProject ?? AppServices.GetDefault(), null);
                // Goes through base so the override's hiding step is skipped, and the next line
                // alone decides whether the button shows.
                base.MessageText = ex.Message;
                WpfUtil.SetVisibility(ex.InnerException != null, btShowStacktrace);
            }
            else
            {
                MessageText = string.Empty;
            }
        }

        public override string MessageText
        {
            get
            {
                return base.MessageText;
            }
            set
            {
                base.MessageText = value;
                WpfUtil.SetVisibility(false, btShowStacktrace);
            }
        }
        #endregion Public Methods
    }

}
