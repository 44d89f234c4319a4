/*
 * Edits a send-email action by copying its connector definition, recipients, Bcc, subject, message
 * and attachment settings into the editor's controls, reporting which values differ from the
 * action, and writing them back. ShowPropertiesOverride loads the fields,
 * GetPropertyChangesOverride compares each field with the action, and Apply stores the field
 * values on the action. Validate checks the connector, the recipients, the subject and, when
 * attaching, the attachment path. Whether the attachment path and the status label are visible is
 * recomputed whenever the connector, the attach checkbox or a connector error changes, and each
 * recomputation asks the context to redo layout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class SendEmailTransformationControl : ActionEditorBase
    {
        public SendEmailTransformationControl()
        {
            InitializeComponent();
            ctlRecipients.SelectParameterLabel();
            BccBox.SelectParameterLabel();
        }

        /// <summary>
        /// Casts the action on every access, so an action of another type throws
        /// InvalidCastException here.
        /// </summary>
        public SendEmailTransformation CastedTransformation
        {
            get { return (SendEmailTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            // An empty connector definition is filled with an email connector before any field is
            // loaded.
            ConnectorSelection.AutoSelectConnector<EmailDataConnector>(CastedTransformation.DataConnectorDefinition, false);

            // The connector control gets a clone, so choosing another connector leaves the
            // action's definition untouched until Apply copies a fresh clone back.
            ctlDataConnector.Initialize("Data Connector", GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
            Recipients = CastedTransformation.Recipients.Clone();
            Bcc = CastedTransformation.Bcc.Clone();
            Subject = CastedTransformation.Subject.Clone();
            IsMessageHtml = CastedTransformation.IsMessageHtml;
            Message = CastedTransformation.Message;
            // Going through the AttachFile setter also shows or hides the attachment path control.
            AttachFile = CastedTransformation.AttachFile;
            AttachmentFileName = CastedTransformation.AttachmentFileName.Clone();

            // Called only for its side effects: it fills or clears the status label and refreshes
            // visibility, and the returned connector is discarded.
            GetDataConnector();
        }

        public override void SetInitialFocus()
        {
            ctlDataConnector.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
            {
                propertyChanges.Add("Data Connector", CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (!Recipients.Equals(CastedTransformation.Recipients))
            {
                propertyChanges.Add("Recipients", CastedTransformation.Recipients, Recipients);
            }
            if (!Bcc.Equals(CastedTransformation.Bcc))
            {
                propertyChanges.Add("Bcc", CastedTransformation.Bcc, Bcc);
            }
            if (!Subject.Equals(CastedTransformation.Subject))
            {
                propertyChanges.Add("Subject", CastedTransformation.Subject, Subject);
            }
            if (IsMessageHtml != CastedTransformation.IsMessageHtml)
            {
                propertyChanges.Add("IsMessageHtml", CastedTransformation.IsMessageHtml, IsMessageHtml);
            }
            if (Message != CastedTransformation.Message)
            {
                propertyChanges.Add("Message", CastedTransformation.Message, Message);
            }
            if (AttachFile != CastedTransformation.AttachFile)
            {
                propertyChanges.Add("Attach File", CastedTransformation.AttachFile, AttachFile);
            }
            // The path is compared only while attaching is on, so a path edited and then left with
            // attaching off is not reported as a change.
            if (AttachFile && !AttachmentFileName.Equals(CastedTransformation.AttachmentFileName))
            {
                propertyChanges.Add("Attachment File Name", CastedTransformation.AttachmentFileName, AttachmentFileName);
            }
        }

        public override void Apply()
        {
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedTransformation.Recipients = Recipients;
            CastedTransformation.Bcc = Bcc;
            CastedTransformation.Subject = Subject;
            CastedTransformation.IsMessageHtml = IsMessageHtml;
            CastedTransformation.Message = Message;
            CastedTransformation.AttachFile = AttachFile;
            // With attaching off the action keeps its previous attachment path rather than the one
            // in the control.
            if (AttachFile)
            {
                CastedTransformation.AttachmentFileName = AttachmentFileName;
            }
        }

        public override bool Validate()
        {
            // Checks run in order and stop at the first failure, so later controls are not
            // validated or focused once an earlier one fails.
            if (!ctlDataConnector.ValidateRequired(null))
            {
                return false;
            }
            // Either list is enough: an empty Recipients field with a filled Bcc field passes.
            if (!ctlRecipients.HasTypifiedValue() && !BccBox.HasTypifiedValue())
            {
                ctlRecipients.FocusEditor();
                MessageService.ShowError("Please enter at least one Recipient or Bcc", null);
                return false;
            }
            if (!ctlSubject.IsValidExpression("Subject"))
            {
                return false;
            }
            if (AttachFile && !ctlAttachmentFileName.Validate(null, null))
            {
                return false;
            }
            return true;
        }

        public override bool ValidateRelativePath()
        {
            // Without an attachment there is no path to check, so the result is true.
            return !AttachFile || ctlAttachmentFileName.ValidateRelativePath();
        }

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(AttachFile, ctlAttachmentFileName);
            // The label shows only when it has text, so clearing it in GetDataConnector also hides
            // it.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            GetContext().LayoutChanged();
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        TypifiedText Recipients
        {
            get { return ctlRecipients.TypifiedText; }
            set { ctlRecipients.TypifiedText = value; }
        }

        TypifiedText Bcc
        {
            get { return BccBox.TypifiedText; }
            set { BccBox.TypifiedText = value; }
        }

        TypifiedExpression Subject
        {
            get { return ctlSubject.TypifiedExpression; }
            set { ctlSubject.TypifiedExpression = value; }
        }

        TypifiedPath AttachmentFileName
        {
            get { return ctlAttachmentFileName.TypifiedPath; }
            set { ctlAttachmentFileName.TypifiedPath = value; }
        }

        bool AttachFile
        {
            // Reads IsChecked.Value, so a checkbox left in the indeterminate (null) state would
            // throw InvalidOperationException.
            get { return chkAttachFile.IsChecked.Value; }
            set
            {
                chkAttachFile.IsChecked = value;
                SetVisibilityOfControls();
            }
        }

        bool IsMessageHtml
        {
            get { return chkIsMessageHtml.IsChecked.Value; }
            set
            {
                chkIsMessageHtml.IsChecked = value;
            }
        }

        string Message
        {
            get { return txtMessage.Text; }
            set { txtMessage.Text = value; }
        }

        /// <summary>
        /// Returns the resolved connector, or null when resolving throws, in which case the
        /// exception message is shown in the status label. The finally block refreshes visibility
        /// on both paths, so the label appears or disappears to match its new text.
        /// </summary>
        DataConnectorBase GetDataConnector()
        {
            try
            {
                DataConnectorBase dc = ctlDataConnector.GetDataConnector();
                lblMessage.Text = string.Empty;
                return dc;
            }
            catch (Exception e)
            {
                lblMessage.Text = e.Message;
                return null;
            }
            finally
            {
                SetVisibilityOfControls();
            }
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            GetDataConnector();
        }
        
        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // The null-conditional means a missing exception still gives the prefix text, followed
            // by nothing.
            lblMessage.Text = "Failed to access file: " + e.GetException()?.Message;
            SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            // Forwards the connector control's layout change so the surrounding context can
            // re-measure this editor.
            GetContext().LayoutChanged();
        }

        private void btnPopup_Click(object sender, RoutedEventArgs e)
        {
            string expression = ParameterizedTextDialog.EditText(Message, GetProject());
            // A null result from the dialog leaves the message as it was; any string, even an
            // empty one, replaces it.
            if (expression != null)
            {
                Message = expression;
            }
        }

        private void chkAttachFile_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Handles user toggles of the checkbox, so the attachment path control appears or
            // disappears as soon as the box changes.
            SetVisibilityOfControls();
        }
    }
}
