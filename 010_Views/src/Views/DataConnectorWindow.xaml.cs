using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using DialogResult = System.Nullable<bool>;

namespace Views
{
    /// <summary>
    /// Interaction logic for DataConnectorWindow.xaml
    /// </summary>
    internal sealed partial class DataConnectorWindow : DialogWindowBase
    {
        #region fields

        /// <summary>
        /// Data connector being edited. 
        /// </summary>
        private DataConnectorBase _dataConnector;

        /// <summary> 
        /// True when we are editing a SHARED data connector, false otherwise. 
        /// </summary>
        private bool _isSharedConnector;

        /// <summary> 
        /// Connector type of the connector that we are editing. 
        /// </summary>
        private ConnectorItem _connectorType;

        /// <summary>
        /// Reference to the control that provides connector-specific implementaion. 
        /// </summary> 
        private ConnectorEditor _connectorControl;

        /// <summary> 
        /// The connector that was passed in for editing, null when a new connector is created. 
        /// </summary>
        private DataConnectorBase _initialDataConnector;

        #endregion fields

        /// <summary>
        /// Initializes a new instance of the <see cref="DataConnectorWindow"/> class.
        /// </summary>
        public DataConnectorWindow(ConnectorItem connectorType, DataConnectorBase connector, bool isSharedConnector)
        {
            // These fields must be set before InitializeComponent, because OnInitialized runs
            // inside it and reads the descriptor, the connector and the shared flag.
            SetDescriptor(connectorType);
            SetDataConnector(connector);
            SetIsNew(isSharedConnector);
            InitializeComponent();

            Loaded += delegate
            {
                this.LocalizeControls<Button>("_okButton", new string[0]);
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);
                NameBox.Focus();

                // for this window, we do not let users change the window size, so remove the resize grip
                MinHeight = ActualHeight;
                // ActualHeight is only known after layout, so the height is fixed here and not in
                // OnInitialized. Setting MinHeight and MaxHeight to the same value locks the
                // height that SizeToContent produced.
                MaxHeight = ActualHeight;
            };
        }

        #region event processing

        /// <summary>
        /// Called before the Window is actually Initialized
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // The grip allows resizing at first, but the Loaded handler later pins the height, so
            // in practice only the width can still change.
            ResizeMode = ResizeMode.CanResizeWithGrip;

            // The height follows the content, including the connector-specific control added to
            // row 3.
            SizeToContent = SizeToContent.Height;
            Background = (System.Windows.Media.Brush)FindResource("WindowBackground");
            // This must run before ShowProperties. It creates the connector control and, for a new
            // connector, the connector object itself, and ShowProperties and the IsEditable checks
            // below read both.
            IntializeDataConnectorControl();
            ShowProperties();

            // GetDataConnector() is non-null here, because IntializeDataConnectorControl creates
            // one when null was passed in.
            NameBox.IsReadOnly = !GetDataConnector().IsEditable;
            NoteBox.IsReadOnly = !GetDataConnector().IsEditable;

            // A read-only connector hides the Cancel button and leaves a single Close button.
            WpfUtil.SetVisibility(GetDataConnector().IsEditable, ActionButton);

            if (!GetDataConnector().IsEditable)
            {
                ConfirmButton.Content = S.GenericStrings.Close;
                // With IsCancel set, the Escape key also triggers this button. OkClicked still
                // runs on a click, and SaveChanges returns true without saving.
                ConfirmButton.IsCancel = true;
            }
        }

        /// <summary>
        /// Processes OK clicks
        /// </summary>
        private void OkClicked(object sender, RoutedEventArgs e)
        {
            // On failure DialogResult stays unset, so the window stays open and the user can
            // correct the input.
            if (!SaveChanges())
                return;

            // when saving has succeeded, we close the dialog 

            var x = new DialogResult(true);
            // Setting DialogResult on a window shown with ShowDialog closes it.
            DialogResult = x;
        }

        /// <summary>
        /// Processes Test clicks
        /// </summary>
        private async void TestClicked(object sender, RoutedEventArgs e)
        {
            // The whole window is disabled while the test runs, so OK, Cancel and Test cannot be
            // used until it finishes.
            IsEnabled = false;
            await _connectorControl.Test();

            // operation has completed
            IsEnabled = true;
        }

        #endregion event processing

        #region public api 

        /// <summary>
        /// Gets the data connector that we are editing.
        /// </summary> 
        public DataConnectorBase GetDataConnector()
        {
            return _dataConnector;
        }

        /// <summary>
        /// Sets the data connector that we are editing.
        /// </summary> 
        public void SetDataConnector(DataConnectorBase value)
        {
            _dataConnector = value;
        }

        /// <summary>
        /// Gets a value indicating whether the connector is SHARED.
        /// </summary> 
        public bool GetIsNew()
        {
            return _isSharedConnector;
        }

        /// <summary>
        /// Sets a value indicating whether the connector is SHARED.
        /// </summary> 
        public void SetIsNew(bool value)
        {
            _isSharedConnector = value;
        }

        /// <summary>
        /// Gets connector type of the connector that we are editing.
        /// </summary>
        public ConnectorItem GetDescriptor()
        {
            return _connectorType;
        }

        /// <summary>
        /// Sets connector type of the connector that we are editing.
        /// </summary>
        public void SetDescriptor(ConnectorItem value)
        {
            _connectorType = value;
        }

        /// <summary> 
        /// checks that the user has entered valid detailas, for the current 
        /// connector and for the overall connector object. 
        /// </summary>
        public bool ValidateInput()
        {
            // name must always be non-empty
            if (!InputValidator.CheckIfEmpty(NameBox, S.MiscStrings.m_Name, false, null))
                return false;

            // do not allow local connectors with the same name as another local connector 
            if (!GetIsNew())
            {
                // Only local connectors are checked here. For shared connectors, a duplicate name
                // shows up as a database constraint violation, which is handled in SaveChanges.
                DbDataConnectorBase alreadyUser1 = AppContext.GetConfig().FindDbDataConnector(GetName(), false);
                // This is a reference comparison, so when editing, the connector may keep its own
                // name. Any other connector with that name is rejected.
                if (alreadyUser1 != null && alreadyUser1 != _initialDataConnector)
                {
                    NameBox.Focus();
                    DialogService.ShowError(S.DataConnectorStrings.m_would_make_duplicate, this);
                    return false;
                }
            }

            // at this point, overall access is OK, let us ask the UI specific 
            // control if it agrees too 
            return _connectorControl.Validate();
        }

        /// <summary>
        /// Apply changes from UI to data connector. 
        /// </summary>
        private void Apply()
        {
            // apply overall settings 
            _dataConnector.Name = GetName();
            // When editing, _dataConnector is the same object the caller passed in, so the
            // caller's instance is changed directly.
            _dataConnector.Note = GetNote();

            // UI specific settings 
            _connectorControl.Apply(); // apply controller specific settings 
        }

        /// <summary>
        /// Decides whether to save changes made to a connector, and if the decision is positive, validates and 
        /// saves changes to a data connection object.   
        /// </summary> 
        /// <returns>false if user decides changes must NOT be saved, or when saving is needed but there are errors</returns> 
        private bool SaveChanges()
        {
            // when connector is not editable, we don't save anything, so 
            // return as if the "dialog box has completed with OK" 
            if (!GetDataConnector().IsEditable)
                return true;

            // validate errors 
            if (!ValidateInput())
                return false;

            // the "old" entry must be removed before we apply the UI settings in. 
            if (!GetIsNew() && _initialDataConnector != null)
                AppContext.GetConfig().DataConnectors.Remove(_initialDataConnector);

            // copy values from UI 
            Apply();

            // try to save the connector, either as 
            // ( a ) local connector or as ( b ) a shared connector in the DB 
            try
            {
                // A null initial connector means the window is creating a connector, so the
                // database gets an insert. Otherwise it gets an update.
                if (_initialDataConnector != null)
                {
                    if (GetIsNew())
                    {
                        AppContext.GetDbAccess().Update(GetDataConnector(), true);
                        // After the database write, the shared list is reloaded from the database
                        // rather than changed in memory.
                        AppContext.GetConfig().SharedDataConnectors = AppContext.GetDbAccess().GetDataConnectorCollection();
                    }
                    else
                    {
                        // This adds back the entry that was removed before Apply, so the local
                        // list holds the connector once, under its new values.
                        AppContext.GetConfig().DataConnectors.Add(GetDataConnector());
                        AppContext.GetConfigStore().SaveToDisk();
                    }

                    // The event is logged only after the save succeeded; an exception skips it.
                    ActionLogger.ConnectorModifiedEvent(GetDataConnector().Name, GetIsNew());
                }
                else
                {
                    if (GetIsNew())
                    {
                        AppContext.GetDbAccess().Insert(GetDataConnector(), true);
                        AppContext.GetConfig().SharedDataConnectors = AppContext.GetDbAccess().GetDataConnectorCollection();
                    }
                    else
                    {
                        AppContext.GetConfig().DataConnectors.Add(GetDataConnector());
                        AppContext.GetConfigStore().SaveToDisk();
                    }

                    // generate the NEW event.  
                    ActionLogger.NewItemCreatedEvent(GetDataConnector().Name, GetIsNew());
                }
            }
            catch (System.Exception ex)
            {
                // A constraint violation is shown as a duplicate-name error, the same message as
                // the local check.
                if (DataConnectorRepository.IsConstraintViolationException(ex))
                {
                    NameBox.Focus();
                    DialogService.ShowError(S.DataConnectorStrings.m_would_make_duplicate, this);
                }
                else
                {
                    DialogService.ShowError(ex.Message, this);
                }

                // Returning false keeps the dialog open after any save error.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a modal dialog box for creating/editing a data connector.
        /// </summary>
        /// <param name="connector">Settings of a connector that will be edited.</param>
        /// <param name="shared">When true, shared data connectors are shown, operations are in a shared context.</param>
        /// <param name="owner">Parent window of the dialog box.</param>
        /// <returns>true when dialog has closed due to O.K. button being clicked, false otherwise</returns>
        public static bool EditConnector(DataConnectorBase connector, bool shared, Window owner)
        {
            // The connector must be non-null, because its runtime type selects the ConnectorItem.
            var wnd = new DataConnectorWindow(ConnectorFactory.GetConnectorItem(connector.GetType()), connector, shared);
            if (owner != null)
                wnd.Owner = owner;

            DialogResult okClicked = wnd.ShowDialog();
            // ShowDialog returns null or false when the window is cancelled or closed; both count
            // as not confirmed.
            return okClicked == true;
        }

        /// <summary>
        /// Shows a modal dialog box for creating a new data connector. 
        /// </summary>
        /// <param name="dataConnectorType">Type of the data connector that will be created.</param>
        /// <param name="shared">When true, shared data connectors are shown, operations are in a shared context.</param>
        /// <param name="owner">Parent window of the dialog box.</param>
        /// <returns>object created by the user or null when user has canceled the dialog box</returns>
        public static DataConnectorBase CreateConnector(ConnectorItem dataConnectorType, bool shared, Window owner)
        {
            var wnd = new DataConnectorWindow(dataConnectorType, null, shared);

            if (owner != null)
                wnd.Owner = owner;

            DialogResult okClicked = wnd.ShowDialog();
            if (okClicked == true)
            {
                // For a new connector this is the object created by DataConnectorBase.Create in
                // IntializeDataConnectorControl, now filled with the saved values.
                return wnd.GetDataConnector();
            }
            else
            {
                return null;
            }
        }

        #endregion public api   

        #region private methods 

        /// <summary>
        /// Initializes user part of the UI, inside the container object 
        /// </summary>
        private void IntializeDataConnectorControl()
        {
            // create the user control in container frame 
            _connectorControl = (ConnectorEditor)System.Activator.CreateInstance(GetDescriptor().GetControlType());

            // tell the control whether it works on a shared connector 
            _connectorControl.SetIsSharedConnector(GetIsNew());

            // The header text follows the display name that the connector control reports when the
            // connector type changes.
            _connectorControl.AddDataConnectorTypeChangedHandler((object e, ConnectorErrorEventArgs v) =>
            {
                SetDisplayName(v.Value);
            });

            WpfUtil.SetVisibility(_connectorControl.CanTest, TestControl);
            // Row 3 is the star-sized row, so the connector-specific control takes the free space
            // between the note box and the buttons.
            WpfUtil.AddToGrid((UIElement)_connectorControl, ContentGrid, 0, /* row */ 3, 2 /* column-span */, 1);
            // Tab index 3 places the control between the note box (2) and Test (4).
            _connectorControl.TabIndex = 3;

            if (GetDataConnector() == null)
            {
                // A new connector is created from the descriptor's type. _initialDataConnector
                // stays null, which marks creation mode for SaveChanges.
                SetDataConnector(DataConnectorBase.Create(GetDescriptor().DataConnectorType));
            }
            else
            {
                // This is the same reference as _dataConnector. SaveChanges uses it to find and
                // remove the old local entry, and the duplicate check uses it to skip the
                // connector itself.
                _initialDataConnector = GetDataConnector();
            }

            // pass the settings to user part of the UI 
            _connectorControl.SetConnector(GetDataConnector());

            // StartCreating is only called when a new connector is being created.
            if (_initialDataConnector == null)
                _connectorControl.StartCreating();
        }

        /// <summary>
        /// Sets UI elements based on connector setting. 
        /// </summary>
        private void ShowProperties()
        {
            SetName(GetDataConnector().Name);
            SetNote(GetDataConnector().Note);
            SetDisplayName(GetDataConnector().DisplayName);

            _connectorControl.ShowProperties();
        }

        #endregion private methods   

        /// <summary>
        /// The name is trimmed, so "  Sales " is saved and checked for duplicates as "Sales".
        /// </summary>
        private string GetName() { return NameBox.Text.Trim(); }
        private void SetName(string value) { NameBox.Text = value; }
        private string GetNote() { return NoteBox.Text.Trim(); }
        private void SetNote(string value) { NoteBox.Text = value; }
        private string GetDisplayName() { return DisplayNameBlock.Text; }
        private void SetDisplayName(string value) { DisplayNameBlock.Text = value; }
    }
}
