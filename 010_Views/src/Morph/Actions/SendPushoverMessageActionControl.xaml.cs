/*
 * Edits a Pushover message action in a WPF property panel with the same three steps as the other
 * message panels: ShowPropertiesOverride loads the action's values into the controls,
 * GetPropertyChangesOverride lists each value that differs as an old/new pair, and Apply writes
 * the controls back. The private properties read and write the widgets directly, so the controls
 * hold the edited state. There is no connector switch here: Apply always stores a copy of the
 * connector definition, and only the title and parameterized text editors change visibility.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using DataConnectors = Morph.DataConnectors;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for SendPushoverMessageActionControl.xaml
    /// </summary>
    internal partial class SendPushoverMessageActionControl
    {
        #region Constructors

	    public SendPushoverMessageActionControl()
        {
            // The recipient and title editors are configured only after InitializeComponent has
            // created them.
            InitializeComponent();
            ctlRecipient.HideListOption();
            ctlTitle.HideListOption();
        }  

	    #endregion

        #region Public Methods

        /// <summary>
        /// The cast throws InvalidCastException if the panel holds an action of another type.
        /// </summary>
        public SendPushoverMessageAction CastedAction => (SendPushoverMessageAction)Action;

        public override void ShowPropertiesOverride()
        {
            // Runs before the Clone on the next line, so anything it sets on the action's
            // definition reaches the copy shown in ctlDataConnector.
            ConnectorSelection.AutoSelectConnector<PushoverDataConnector>(CastedAction.DataConnectorDefinition, false);
            ctlDataConnector.Initialize(PushoverDataConnector.ClassName, GetProject(), CastedAction.DataConnectorDefinition.Clone());
            Recipient = CastedAction.Recipient.Clone();
            UseTitle = CastedAction.UseTitle;
            Title = CastedAction.Title.Clone();
            ContentType = CastedAction.ContentType;
            Priority = CastedAction.Priority;
            ParameterizedText = CastedAction.ParameterizedText;

            // Visibility is set once here because the checkbox and radio handlers skip it while
            // isRefreshing is true.
            SetAvailabilityOfControls();
            // Listeners are notified once, after all controls hold the action's values.
            RaisePropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Title and ParameterizedText are compared only under the same conditions that Apply uses
        /// to write them, so edits in a hidden editor are not reported.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
                propertyChanges.AddItem("DataConnectorDefinition", CastedAction.DataConnectorDefinition, DataConnectorDefinition);

            if (!Recipient.Equals(CastedAction.Recipient))
                propertyChanges.AddItem("Recipient", CastedAction.Recipient, Recipient);

            if (Priority != CastedAction.Priority)
                propertyChanges.AddItem("Priority", CastedAction.Priority, Priority);

            if (UseTitle != CastedAction.UseTitle)
                propertyChanges.AddItem("Use Title", CastedAction.UseTitle, UseTitle);

            if (UseTitle && !Title.Equals(CastedAction.Title))
                propertyChanges.AddItem("Title", CastedAction.Title, Title);

            if (ContentType != CastedAction.ContentType)
                propertyChanges.AddItem("Content Type", CastedAction.ContentType, ContentType);

            if (ContentType == PushoverMessageContentType.ParameterizedText && ParameterizedText != CastedAction.ParameterizedText)
                propertyChanges.AddItem("ParameterizedText", CastedAction.ParameterizedText, ParameterizedText);
        }

        public override void Apply()
        {
            // Unlike Title and ParameterizedText below, the connector definition is stored on
            // every Apply.
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();

            CastedAction.Recipient = Recipient;
            CastedAction.Priority = Priority;
            CastedAction.UseTitle = UseTitle;
            // With UseTitle off, the action keeps its earlier title, so re-enabling the option
            // later finds it again.
            if (UseTitle)
                CastedAction.Title = Title;
            CastedAction.ContentType = ContentType;
            if (ContentType == PushoverMessageContentType.ParameterizedText)
                CastedAction.ParameterizedText = ParameterizedText;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Visibility comes from the current widget states, and the container is resized afterwards
        /// because showing or hiding an editor changes the panel's size.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(UseTitle, ctlTitle);
            WpfUtil.SetVisibility(ContentType == PushoverMessageContentType.ParameterizedText, ctlParameterizedText);

            Container.Resize();
        }

        /// <summary>
        /// Layout changes inside the connector editor change the panel's size as well.
        /// </summary>
        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            Container.Resize();
        }

        private void chkUseTitle_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (!isRefreshing)
                SetAvailabilityOfControls();
        }

        private void rbContentType_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRefreshing)
                SetAvailabilityOfControls();
        }

        #endregion

        #region Properties

        public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

        private TypifiedText Recipient
        {
            get { return ctlRecipient.TypifiedText; }
            set { ctlRecipient.SetValueWithColumns(value, GetFirstInput()); }
        }

        private bool UseTitle
        {
            // IsChecked is nullable, and .Value throws InvalidOperationException if the checkbox
            // is in its indeterminate state.
            get { return chkUseTitle.IsChecked.Value; }
            set { chkUseTitle.IsChecked = value; }
        }

        private TypifiedText Title
        {
            get { return ctlTitle.TypifiedText; }
            set { ctlTitle.SetValueWithColumns(value, GetFirstInput()); }
        }

        private PushoverMessageContentType ContentType
        {
            // Any state other than rbFirstRow checked reads as ParameterizedText, and the setter
            // maps every value other than FirstRow to the parameterized radio button.
            get { return rbFirstRow.IsChecked.Value ? PushoverMessageContentType.FirstRow : PushoverMessageContentType.ParameterizedText; }
            set 
            { 
                if (value == PushoverMessageContentType.FirstRow)
                    rbFirstRow.IsChecked = true;
                else
                    rbParameterizedText.IsChecked = true;
            }
        }

        private PushoverMessagePriority Priority
        {
            get { return cboPriority.SelectedEnumValue<PushoverMessagePriority>(); }
            set { cboPriority.Initialize(value); }
        }

        private string ParameterizedText
        {
            get { return ctlParameterizedText.Text; }
            set { ctlParameterizedText.Text = value; }
        }

        #endregion
    }
}
