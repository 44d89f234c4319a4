/*
 * Edits a fetch-email transformation in a WPF form by mapping each setting onto a control through
 * a private property, so the rest of the code reads and writes settings rather than widgets.
 * ShowPropertiesOverride fills the controls from the stored transformation. Validate checks only
 * the fields that the current choices make active. GetPropertyChangesOverride and Apply then
 * compare the control values with the stored ones, or write them back, and both skip inactive
 * fields in the same way. Checkbox, radio and selector handlers all call
 * SetAvailabilityOfControls, which shows, hides or enables dependent fields and then resizes the
 * screen. Apply and GetPropertyChangesOverride read the controls, so they are only meaningful
 * after ShowPropertiesOverride has filled them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for FetchEmailTransformationControl.xaml
    /// </summary>
    internal partial class FetchEmailTransformationControl : ActionEditorBase
    {
        public FetchEmailTransformationControl()
        {
            InitializeComponent();
            ctlSenderContainsText.SelectParameterLabel();
            ctlSubjectContainsText.SelectParameterLabel();
        }

        #region Overrides of ActionEditorBase

        /// <summary>
        /// Gets the transformation cast to the correct type.
        /// </summary>
        /// <value>The casted transformation.</value>
        public FetchEmailTransformation CastedTransformation
        {
            // Casting through object lets the value returned by GetAction be cast to the concrete
            // type; an action of any other type throws InvalidCastException. Each access calls
            // GetAction again.
            get { return (FetchEmailTransformation)(object)GetAction(); }
        }

        /// <summary>
        /// Shows the properties of the transformation.
        /// This method must show the properties of the transformation in the controls.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // Remove events that we don't need to handle while we initialize the transformation.
            chkPreFilterBySender.Checked -= chkPreFilterBySender_CheckedUnchecked;
            // The handlers are detached so that each setter below does not trigger its own
            // SetAvailabilityOfControls pass. The single refresh happens in the finally block of
            // GetDataConnector at the end.
            chkPreFilterBySender.Unchecked -= chkPreFilterBySender_CheckedUnchecked;
            chkPreFilterBySubject.Checked -= chkPreFilterBySubject_CheckedUnchecked;
            chkPreFilterBySubject.Unchecked -= chkPreFilterBySubject_CheckedUnchecked;
            rbLastMessages.Checked -= rbLastMessages_Checked;
            rbLastHours.Checked -= rbLastHours_Checked;
            chkFetchAttachments.Checked -= chkFetchAttachments_CheckedUnchecked;
            chkFetchAttachments.Unchecked -= chkFetchAttachments_CheckedUnchecked;
            rsAttachmentsMode.SelectionChanged -= rsAttachmentsMode_SelectionChanged;
            rbFetchFromInbox.Checked -= rbFetchFromInbox_Checked;
            rbFetchFromFolder.Checked -= rbFetchFromFolder_Checked;

            // An empty stored definition is filled with an e-mail connector, before any
            // control is filled from it.
            ConnectorSelection.AutoSelectConnector<EmailDataConnector>(
                CastedTransformation.DataConnectorDefinition, false);
            // The control gets a clone, so picking another connector changes only the copy.
            // GetPropertyChangesOverride can then compare it with the stored definition, which
            // stays untouched until Apply.
            ctlDataConnector.Initialize(
                ResourceStrings.Lookup(1419705490), GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
            FetchFromInbox = CastedTransformation.FetchFromInbox;
            FolderName = CastedTransformation.FolderName;
            PreFilterBySender = CastedTransformation.PreFilterBySender;
            // Typified values are cloned so that editing them in the sub-control does not alter
            // the stored transformation before Apply.
            SenderContainsText = CastedTransformation.SenderContainsText.Clone();
            PreFilterBySubject = CastedTransformation.PreFilterBySubject;
            SubjectContainsText = CastedTransformation.SubjectContainsText.Clone();
            FetchUnreadOnly = CastedTransformation.FetchUnreadOnly;
            FetchMode = CastedTransformation.FetchMode;
            LastMessages = CastedTransformation.LastMessages.Clone();
            LastHours = CastedTransformation.LastHours.Clone();
            AttachmentsMode = CastedTransformation.AttachmentsMode;
            AttachmentsFolderPath = CastedTransformation.AttachmentsFolderPath.Clone();
            EnableImagesInAttachments = CastedTransformation.EnableImagesInAttachments;
            AfterFetchOption = CastedTransformation.AfterFetchOption;
            // The return value is ignored here. The call shows or clears the connector error
            // message and, through its finally block, refreshes control availability once after
            // all values are set.
            GetDataConnector();

            // Restore events.
            chkPreFilterBySender.Checked += chkPreFilterBySender_CheckedUnchecked;
            chkPreFilterBySender.Unchecked += chkPreFilterBySender_CheckedUnchecked;
            chkPreFilterBySubject.Checked += chkPreFilterBySubject_CheckedUnchecked;
            chkPreFilterBySubject.Unchecked += chkPreFilterBySubject_CheckedUnchecked;
            rbLastMessages.Checked += rbLastMessages_Checked;
            rbLastHours.Checked += rbLastHours_Checked;
            chkFetchAttachments.Checked += chkFetchAttachments_CheckedUnchecked;
            chkFetchAttachments.Unchecked += chkFetchAttachments_CheckedUnchecked;
            rsAttachmentsMode.SelectionChanged += rsAttachmentsMode_SelectionChanged;
            rbFetchFromInbox.Checked += rbFetchFromInbox_Checked;
            // Re-attaching after the values are loaded means user edits from now on update
            // availability immediately.
            rbFetchFromFolder.Checked += rbFetchFromFolder_Checked;
        }

        /// <summary>
        /// Sets the initial focus for the transformation control.
        /// </summary>
        public override void SetInitialFocus()
        {
            ctlDataConnector.Focus();
        }

        /// <summary>
        /// Gets the changed properties.
        /// The object bags are filled with the changed properties.
        /// </summary>
        /// <param name="propertyChanges">The property changes.</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Definitions are compared with Equals, not by reference, because the control holds a
            // clone and would never be the same object.
            if (!(DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition)))
                propertyChanges.AddChange("Shared data connector", CastedTransformation.DataConnectorDefinition,
                    DataConnectorDefinition);
            if (FetchFromInbox != CastedTransformation.FetchFromInbox)
                propertyChanges.AddChange("Fetch from Inbox",
                    CastedTransformation.FetchFromInbox, FetchFromInbox);
            // The folder name is only reported when fetching from a folder. Editing it while Inbox
            // is selected records no change, which matches Apply leaving it untouched.
            if (!(FetchFromInbox) && FolderName != CastedTransformation.FolderName)
                propertyChanges.AddChange("Folder name", CastedTransformation.FolderName, FolderName);
            if (PreFilterBySender != CastedTransformation.PreFilterBySender)
                propertyChanges.AddChange("Pre-filter by sender",
                    CastedTransformation.PreFilterBySender, PreFilterBySender);
            // The sender and subject texts only count when their pre-filter is on. The same gating
            // is used in Apply and Validate.
            if (PreFilterBySender &&
                !(SenderContainsText.Equals(CastedTransformation.SenderContainsText)))
                propertyChanges.AddChange("Sender contains text",
                    CastedTransformation.SenderContainsText, SenderContainsText);
            if (PreFilterBySubject != CastedTransformation.PreFilterBySubject)
                propertyChanges.AddChange("Pre-filter by subject",
                    CastedTransformation.PreFilterBySubject, PreFilterBySubject);
            if (PreFilterBySubject &&
                !(SubjectContainsText.Equals(CastedTransformation.SubjectContainsText)))
                propertyChanges.AddChange("Subject contains text", CastedTransformation.SubjectContainsText,
                    SubjectContainsText);
            if (FetchUnreadOnly != CastedTransformation.FetchUnreadOnly)
                propertyChanges.AddChange("Fetch unread only",
                    CastedTransformation.FetchUnreadOnly, FetchUnreadOnly);
            if (FetchMode != CastedTransformation.FetchMode)
                propertyChanges.AddChange("Fetch mode", CastedTransformation.FetchMode, FetchMode);
            // FetchMode can only be LastMessages or LastHours (see its getter), so only the count
            // for the active mode is compared.
            if (FetchMode == FetchEmailMode.LastMessages)
            {
                if (!(LastMessages.Equals(CastedTransformation.LastMessages)))
                    propertyChanges.AddChange("Last messages",
                        CastedTransformation.LastMessages, LastMessages);
            }
            else
            {
                if (!(LastHours.Equals(CastedTransformation.LastHours)))
                    propertyChanges.AddChange("Last hours", CastedTransformation.LastHours, LastHours);
            }
            if (AttachmentsMode != CastedTransformation.AttachmentsMode)
                propertyChanges.AddChange("Attachments mode",
                    CastedTransformation.AttachmentsMode, AttachmentsMode);
            // When attachments are ignored the folder path is hidden and not compared, so a stale
            // path never shows up as a change.
            if (AttachmentsMode != FetchEmailAttachmentsMode.Ignore &&
                !(AttachmentsFolderPath.Equals(CastedTransformation.AttachmentsFolderPath)))
                propertyChanges.AddChange("Attachments folder path",
                    CastedTransformation.AttachmentsFolderPath, AttachmentsFolderPath);
            if (EnableImagesInAttachments != CastedTransformation.EnableImagesInAttachments)
                propertyChanges.AddChange("Enable images in attachments",
                    CastedTransformation.EnableImagesInAttachments, EnableImagesInAttachments);
            if (AfterFetchOption != CastedTransformation.AfterFetchOption)
                propertyChanges.AddChange("After fetch option", CastedTransformation.AfterFetchOption, AfterFetchOption);
        }

        /// <summary>
        /// Apply the changes from the controls to the transformation.
        /// </summary>
        public override void Apply()
        {
            // The cloned definition is stored so that further edits in the connector control do
            // not leak into the transformation.
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedTransformation.FetchFromInbox = FetchFromInbox;
            // Fields for inactive options keep their previous stored values. For example,
            // switching to Inbox leaves the old FolderName in place, and it reappears if the user
            // switches back.
            if (!(FetchFromInbox))
                CastedTransformation.FolderName = FolderName;
            CastedTransformation.PreFilterBySender = PreFilterBySender;
            if (PreFilterBySender)
                CastedTransformation.SenderContainsText = SenderContainsText;
            CastedTransformation.PreFilterBySubject = PreFilterBySubject;
            if (PreFilterBySubject)
                CastedTransformation.SubjectContainsText = SubjectContainsText;
            CastedTransformation.FetchUnreadOnly = FetchUnreadOnly;
            CastedTransformation.FetchMode = FetchMode;
            if (FetchMode == FetchEmailMode.LastMessages)
                CastedTransformation.LastMessages = LastMessages;
            else
                CastedTransformation.LastHours = LastHours;
            CastedTransformation.AttachmentsMode = AttachmentsMode;
            if (AttachmentsMode != FetchEmailAttachmentsMode.Ignore)
                CastedTransformation.AttachmentsFolderPath = AttachmentsFolderPath;
            CastedTransformation.EnableImagesInAttachments = EnableImagesInAttachments;
            CastedTransformation.AfterFetchOption = AfterFetchOption;
        }

        /// <summary>
        /// Validates the values entered by the user.
        /// </summary>
        /// <returns><c>true</c> if the values are valid, <c>false</c> otherwise</returns>
        public override bool Validate()
        {
            // The checks run in order and stop at the first failure, so at most one message is
            // shown per Validate call.
            if (!(ctlDataConnector.ValidateRequired(null)))
                return false;
            // A folder name is required only when fetching from a folder; Inbox needs none.
            if (!(FetchFromInbox) &&
                !(ValidationHelper.ValidateIsNotEmpty(txtFolderName, "Please enter a folder name.", false, null)))
                return false;
            // The tab-selection callback is passed so that a failing field on the pre-filter tab
            // can be brought into view.
            if (PreFilterBySender &&
                !(ctlSenderContainsText.Validate("Please enter text for the sender.",
                    SelectMessagesTab)))
                return false;
            if (PreFilterBySubject &&
                !(ctlSubjectContainsText.Validate("Please enter text for the subject.",
                    SelectMessagesTab)))
                return false;
            // Only the number for the active fetch mode is checked, through BindAction. The
            // inactive one may hold any value without blocking validation.
            if (FetchMode == FetchEmailMode.LastMessages)
            {
                if (!(ctlLastMessages.BindAction("Please enter a valid number of last messages.",
                    SelectMessagesTab)))
                    return false;
            }
            else
            {
                if (!(ctlLastHours.BindAction("Please enter a valid number of last hours.",
                    SelectMessagesTab)))
                    return false;
            }
            // The attachments folder path is required only when attachments are fetched, and its
            // failure switches to the attachments tab instead.
            if (AttachmentsMode != FetchEmailAttachmentsMode.Ignore &&
                !(ctlAttachmentsFolderPath.Validate("Please enter an attachments folder path.",
                    SelectAttachmentsTab)))
                return false;
            return true;
        }

        /// <summary>
        /// Used as the callback for every message-selection field check in Validate. It selects
        /// tbiPreFilter, then calls WpfUtil.DoEvents before control returns to the validating
        /// sub-control.
        /// </summary>
        private void SelectMessagesTab()
        {
            tabControl.SelectedItem = tbiPreFilter;
            WpfUtil.DoEvents();
        }

        /// <summary>
        /// Callback for the attachments-folder check in Validate. It selects tbiAttachments, then
        /// calls WpfUtil.DoEvents.
        /// </summary>
        private void SelectAttachmentsTab()
        {
            tabControl.SelectedItem = tbiAttachments;
            WpfUtil.DoEvents();
        }

        private void SetAvailabilityOfControls()
        {
            // The folder name box is shown only when the folder radio button is the selected
            // source.
            WpfUtil.SetVisibility(!FetchFromInbox, txtFolderName);
            WpfUtil.SetVisibility(PreFilterBySender, pnlPreFilterBySender);
            WpfUtil.SetVisibility(PreFilterBySubject, pnlPreFilterBySubject);
            // The folder path, the mode selector and the images checkbox are all hidden together
            // whenever the attachments checkbox is off, because AttachmentsMode then reports
            // Ignore.
            WpfUtil.SetVisibility(AttachmentsMode != FetchEmailAttachmentsMode.Ignore, tbAttachmentsFolderPath,
                ctlAttachmentsFolderPath, rsAttachmentsMode, chkEnableImagesInAttachments);
            // Both count fields stay visible; only the one for the selected mode is enabled.
            ctlLastMessages.IsEnabled = (FetchMode == FetchEmailMode.LastMessages);
            ctlLastHours.IsEnabled = (FetchMode == FetchEmailMode.LastHours);

            // Visibility changes alter the form's height, so the hosting screen is resized after
            // every refresh.
            GetContext().AdjustScreenHeight();
        }

        #endregion

        /// <summary>
        /// Reads the connector control's working copy, not the stored definition, so it reflects
        /// unsaved selections.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        private bool FetchFromInbox
        {
            // .Value assumes the radio button is never in the indeterminate null state; a null
            // IsChecked would throw.
            get { return rbFetchFromInbox.IsChecked.Value; }
            set
            {
                // Setting false checks the folder radio button rather than unchecking the Inbox
                // one, so the getter reads the result back from rbFetchFromInbox.
                if (value)
                    rbFetchFromInbox.IsChecked = true;
                else
                    rbFetchFromFolder.IsChecked = true;
            }
        }

        private string FolderName
        {
            get { return txtFolderName.Text; }
            set { txtFolderName.Text = value; }
        }

        private bool PreFilterBySender
        {
            get { return chkPreFilterBySender.IsChecked.Value; }
            set { chkPreFilterBySender.IsChecked = value; }
        }

        private TypifiedText SenderContainsText
        {
            get { return ctlSenderContainsText.TypifiedText; }
            set { ctlSenderContainsText.TypifiedText = value; }
        }

        private bool PreFilterBySubject
        {
            get { return chkPreFilterBySubject.IsChecked.Value; }
            set { chkPreFilterBySubject.IsChecked = value; }
        }

        private TypifiedText SubjectContainsText
        {
            get { return ctlSubjectContainsText.TypifiedText; }
            set { ctlSubjectContainsText.TypifiedText = value; }
        }

        private FetchEmailMode FetchMode
        {
            // Any state other than rbLastMessages being checked is read as LastHours.
            get { return rbLastMessages.IsChecked.Value ? FetchEmailMode.LastMessages : FetchEmailMode.LastHours; }
            set
            {
                if (value == FetchEmailMode.LastMessages)
                    rbLastMessages.IsChecked = true;
                else
                    rbLastHours.IsChecked = true;
            }
        }

        private TypifiedNumber LastMessages
        {
            get { return ctlLastMessages.TypifiedNumber; }
            set { ctlLastMessages.TypifiedNumber = value; }
        }

        private TypifiedNumber LastHours
        {
            get { return ctlLastHours.TypifiedNumber; }
            set { ctlLastHours.TypifiedNumber = value; }
        }

        private bool FetchUnreadOnly
        {
            get { return chkFetchUnreadOnly.IsChecked.Value; }
            set { chkFetchUnreadOnly.IsChecked = value; }
        }

        public FetchEmailAttachmentsMode AttachmentsMode
        {
            get
            {
                // An unchecked attachments checkbox means Ignore, regardless of the selector. When
                // checked, selector index i maps to enum value i + 1, so index 0 gives the mode
                // with value 1.
                return chkFetchAttachments.IsChecked.Value ?
                    (FetchEmailAttachmentsMode)(rsAttachmentsMode.SelectedIndex + 1) : FetchEmailAttachmentsMode.Ignore;
            }
            set
            {
                if (value == FetchEmailAttachmentsMode.Ignore)
                    chkFetchAttachments.IsChecked = false;
                else
                {
                    chkFetchAttachments.IsChecked = true;
                    // This is the inverse of the getter: enum value v selects index v − 1.
                    // Selector items must follow the enum order of the non-Ignore modes.
                    rsAttachmentsMode.SelectedIndex = (int)value - 1;
                }
            }
        }

        private TypifiedPath AttachmentsFolderPath
        {
            get { return ctlAttachmentsFolderPath.TypifiedPath; }
            set { ctlAttachmentsFolderPath.TypifiedPath = value; }
        }

        private bool EnableImagesInAttachments
        {
            get { return chkEnableImagesInAttachments.IsChecked.Value; }
            set { chkEnableImagesInAttachments.IsChecked = value; }
        }

        public AfterFetchEmailOption AfterFetchOption
        {
            // The selector index is used directly as the enum value, so the item order must match
            // the enum order exactly.
            get { return (AfterFetchEmailOption)rsAfterFetchOption.SelectedIndex; }
            set { rsAfterFetchOption.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Builds the connector from the current selection only for its side effects. On success
        /// the message label is cleared; on any exception it shows the exception text and returns
        /// null.
        /// </summary>
        private DataConnectorBase GetDataConnector()
        {
            try
            {
                var dataConnector = ctlDataConnector.GetDataConnector();
                lblMessage.Message = string.Empty;
                return dataConnector;
            }
            catch(Exception ex)
            {
                lblMessage.Message = ex.Message;
                return null;
            }
            finally
            {
                // Runs on both success and failure, so availability and screen height are
                // refreshed whatever the connector outcome.
                SetAvailabilityOfControls();
            }
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // A new connector selection re-evaluates the connector and refreshes the message and
            // availability.
            GetDataConnector();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // The null-conditional operator leaves the message ending after the fixed prefix when
            // the event carries no exception.
            lblMessage.Message = "Error while loading shared data connectors from the solution. Error message: " +
                e.GetException()?.Message;
            SetAvailabilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            // Only the height is adjusted here; the connector control's layout change does not
            // alter this control's field availability.
            GetContext().AdjustScreenHeight();
        }

        /// <summary>
        /// Each toggle handler below simply recomputes all visibility and enabled states from the
        /// current control values. They are detached in ShowPropertiesOverride while values are
        /// loaded.
        /// </summary>
        private void rbFetchFromInbox_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbFetchFromFolder_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void chkPreFilterBySender_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void chkPreFilterBySubject_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbLastMessages_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbLastHours_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void chkFetchAttachments_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rsAttachmentsMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            SetAvailabilityOfControls();
        }
    }
}
