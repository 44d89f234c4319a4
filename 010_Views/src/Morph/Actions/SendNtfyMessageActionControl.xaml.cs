/*
 * Edits an ntfy message action in a WPF property panel through three steps the host calls:
 * ShowPropertiesOverride copies the action's values into the controls, GetPropertyChangesOverride
 * compares the controls with the action and records each differing value as an old/new pair, and
 * Apply writes the controls back to the action. The private properties read and write the widgets
 * directly, so the controls themselves hold the edited state. SetAvailabilityOfControls keeps the
 * title, parameterized text and connector editors visible only when their checkbox or radio button
 * selects them. The message buttons are a collection bound to ctlItems and edited in place by the
 * add, edit, remove and reorder handlers, with at most three buttons.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions.Ntfy;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for SendNtfyMessageActionControl.xaml
    /// </summary>
    internal partial class SendNtfyMessageActionControl
    {
        #region Constructors

        public SendNtfyMessageActionControl()
        {
            // The child controls exist only after InitializeComponent, so the topic and title
            // editors can be configured only after this call.
            InitializeComponent();
            ctlTopic.HideListOption();
            ctlTitle.HideListOption();
        }  

        #endregion

        #region Public methods

        /// <summary>
        /// The cast throws InvalidCastException if the panel is given an action of another type.
        /// </summary>
        public SendNtfyMessageAction CastedAction => (SendNtfyMessageAction)Action;

        public override void ShowPropertiesOverride()
        {
            // Runs before the Clone on the next line, so anything it sets on the action's
            // definition is part of the copy handed to ctlDataConnector.
            ConnectorSelection.AutoSelectConnector<NtfyDataConnector>(CastedAction.DataConnectorDefinition, false);
            ctlDataConnector.Initialize(NtfyDataConnector.ClassName, GetProject(), CastedAction.DataConnectorDefinition.Clone());
            Topic = CastedAction.Topic.Clone();
            UseTitle = CastedAction.UseTitle;
            Title = CastedAction.Title.Clone();
            ContentType = CastedAction.ContentType;
            Priority = CastedAction.Priority;
            ParameterizedText = CastedAction.ParameterizedText;
            NtfyButtons = CastedAction.NtfyButtons.Clone();

            UseConnector = CastedAction.UseConnector;

            // Visibility is set once here because the checkbox and radio handlers skip it while
            // isRefreshing is true.
            SetAvailabilityOfControls();
            // Listeners are notified once, after every control holds the action's values.
            RaisePropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Title is compared only when UseTitle is on, and ParameterizedText only when that content
        /// type is chosen, the same conditions under which Apply writes them, so an edit in a
        /// hidden editor is not reported.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
                propertyChanges.AddItem("DataConnectorDefinition", CastedAction.DataConnectorDefinition, DataConnectorDefinition);

            if (!Topic.Equals(CastedAction.Topic))
                propertyChanges.AddItem("Topic", CastedAction.Topic, Topic);

            if (Priority != CastedAction.Priority)
                propertyChanges.AddItem("Priority", CastedAction.Priority, Priority);

            if (UseTitle != CastedAction.UseTitle)
                propertyChanges.AddItem("Use Title", CastedAction.UseTitle, UseTitle);

            if (UseTitle && !Title.Equals(CastedAction.Title))
                propertyChanges.AddItem("Title", CastedAction.Title, Title);

            if (ContentType != CastedAction.ContentType)
                propertyChanges.AddItem("Content Type", CastedAction.ContentType, ContentType);

            // SequenceEqual compares the two lists pairwise in order, so a reorder alone or a
            // different count is reported as a change.
            if (!NtfyButtons.SequenceEqual(CastedAction.NtfyButtons, new NtfyButtonComparer()))
                propertyChanges.AddItem("NtfyButtons", CastedAction.NtfyButtons, NtfyButtons);
            
            if (UseConnector != CastedAction.UseConnector)
                propertyChanges.AddItem("Use Connector", CastedAction.UseConnector, UseConnector);

            if (ContentType == NtfyMessageContentType.ParameterizedText && ParameterizedText != CastedAction.ParameterizedText)
                propertyChanges.AddItem("ParameterizedText", CastedAction.ParameterizedText, ParameterizedText);
        }

        /// <summary>
        /// The connector definition, title and parameterized text are written only when their
        /// option is on; otherwise the action keeps its earlier values, so switching the option
        /// back on later finds them again.
        /// </summary>
        public override void Apply()
        {
            CastedAction.UseConnector = UseConnector;
            if (UseConnector)
                CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();

            CastedAction.Topic = Topic;
            CastedAction.Priority = Priority;
            CastedAction.UseTitle = UseTitle;
            if (UseTitle)
                CastedAction.Title = Title;
            CastedAction.ContentType = ContentType;
            if (ContentType == NtfyMessageContentType.ParameterizedText)
                CastedAction.ParameterizedText = ParameterizedText;
            // Assigns a copy of the editor's collection, so later edits in this panel stay apart
            // from the action's buttons until the next Apply.
            CastedAction.NtfyButtons = NtfyButtons.Clone();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Visibility is derived from the current widget states, so this can run after any change;
        /// the container is resized afterwards because showing or hiding an editor changes the
        /// panel's size.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(ContentType == NtfyMessageContentType.ParameterizedText, ctlParameterizedText);
            WpfUtil.SetVisibility(UseConnector, ctlDataConnector);
            WpfUtil.SetVisibility(UseTitle, ctlTitle);

            Container.Resize();
        }

        /// <summary>
        /// Layout changes inside the connector editor also change the panel's size, so the
        /// container is resized here too.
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

        private TypifiedText Topic
        {
            get { return ctlTopic.TypifiedText; }
            set { ctlTopic.SetValueWithColumns(value, GetFirstInput()); }
        }

        private bool UseTitle
        {
            // IsChecked is nullable, and .Value throws InvalidOperationException if the checkbox
            // is ever in its indeterminate (null) state.
            get { return chkUseTitle.IsChecked.Value; }
            set { chkUseTitle.IsChecked = value; }
        }

        private TypifiedText Title
        {
            get { return ctlTitle.TypifiedText; }
            set { ctlTitle.SetValueWithColumns(value, GetFirstInput()); }
        }

        private bool UseConnector
        {
            get { return chkUseConnector.IsChecked.Value; }
            set { chkUseConnector.IsChecked = value; }
        }

        private NtfyMessageContentType ContentType
        {
            // Every state other than rbFirstRow checked reads as ParameterizedText, and the setter
            // likewise maps every value other than FirstRow to the parameterized radio button.
            get { return rbFirstRow.IsChecked.Value ? NtfyMessageContentType.FirstRow : NtfyMessageContentType.ParameterizedText; }
            set
            {
                if (value == NtfyMessageContentType.FirstRow)
                    rbFirstRow.IsChecked = true;
                else
                    rbParameterizedText.IsChecked = true;
            }
        }

        private NtfyMessagePriority Priority
        {
            get { return cboPriority.SelectedEnumValue<NtfyMessagePriority>(); }
            set { cboPriority.Initialize(value); }
        }

        private string ParameterizedText
        {
            get { return ctlParameterizedText.Text; }
            set { ctlParameterizedText.Text = value; }
        }

        #endregion

        /// <summary>
        /// The limit is checked before the dialog opens: with three buttons listed, only the error
        /// is shown and nothing is added.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (NtfyButtons.Count >= 3)
            {
                MessageDialogs.ShowError(Localize("Notify can handle maximal 3 buttons."));
                return;
            }

            var button = new NtfyButton();
            // The dialog takes the button by ref, and it is added only when the dialog returns
            // true; the availability refresh below runs on cancel as well.
            if (NtfyAddEditButtonDialog.ShowDialog(ref button, Window.GetWindow(this)))
                NtfyButtons.Add(button);

            SetAvailabilityOfControls();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Each row's ImageButton carries its NtfyButton in Tag.
            var btn = (ImageButton)sender;
            // The comparison is between an NtfyButton and an object, so it uses reference equality
            // and finds the very instance shown in the row; if none matches, editedButton and the
            // button passed to the dialog are null.
            NtfyButton editedButton = NtfyButtons.FirstOrDefault(b => b == btn.Tag);
            // The dialog edits a clone, so cancelling leaves the listed instance untouched.
            NtfyButton button = editedButton == null ? null : editedButton.Clone();
            if (NtfyAddEditButtonDialog.ShowDialog(ref button, Window.GetWindow(this)))
            {
                // The edited button is removed and its replacement inserted at the same position,
                // so the order of the buttons is kept.
                int index = NtfyButtons.IndexOf(editedButton);
                NtfyButtons.Remove(editedButton);
                // Example: for buttons [A, B, C] with B edited, index is 1, Remove leaves [A, C]
                // and the insert gives [A, B', C]; if editedButton was not found, index is -1 and
                // the new button is appended.
                NtfyButtons.Insert(index < 0 ? NtfyButtons.Count : index, button);
            }
            SetAvailabilityOfControls();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var btn = (ImageButton)sender;
            NtfyButtons.Remove((NtfyButton)btn.Tag);
            SetAvailabilityOfControls();
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            // The dialog reorders the bound collection itself, so no copy is written back here.
            ListReorderDialog<NtfyButton>.ShowReorderDialog(NtfyButtons, Captions.Items, null, Localize("Buttons"),
                null, null, Window.GetWindow(this));
        }
        
        /// <summary>
        /// ItemsSource is cleared before the new collection is assigned, so the list rebinds even
        /// when the same instance is set again; the getter's cast returns null until a collection
        /// has been assigned.
        /// </summary>
        private NtfyButtonCollection NtfyButtons { get { return (NtfyButtonCollection)ctlItems.ItemsSource; } set { ctlItems.ItemsSource = null; ctlItems.ItemsSource = value; } }
    }
}
