/*
 * Edits a Qlik Sense command transformation in two parts: a data connector picker and a child
 * command editor chosen by command type. ShowPropertiesOverride loads the stored connector,
 * resolves it into _dataConnector, then builds or refreshes the child editor, which gets that
 * connector and the dialog context. Changing either selector re-resolves the connector or swaps
 * the child editor, and the window is resized to fit. Validation, change collection, Apply and
 * Dispose check or update the connector here, then pass the call to the child editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.NetCustomGrammar;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Resources;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for QlikSenseCommandTransformationControl.xaml
    /// </summary>
    internal partial class QlikSenseCommandTransformationControl
    {
        /// <summary>
        /// Resolved connector for the current selection, or null when resolving failed; the child
        /// editor gets this same value.
        /// </summary>
        private QlikServerDataConnector _dataConnector;
        /// <summary>
        /// Child editor for the selected command type; it is null until ShowPropertiesOverride
        /// first runs LoadCommandControl.
        /// </summary>
        private CommandControl _commandControl;

        public QlikSenseCommandTransformationControl()
        {
            InitializeComponent();
        }

        public QlikSenseCommandTransformation CastedTransformation
        {
            get { return (QlikSenseCommandTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            ArgumentGuard.ParseOrThrow<QlikServerDataConnector>(CastedTransformation.DataConnectorDefinition, false);

            // The handler is detached while the picker is initialized, because it calls
            // _commandControl.ShowProperties and the child editor may not exist yet on the first
            // show.
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            ctlDataConnector.Initialize("{5C87AFA1-D92D-46CB-B458-D3F517108E02}", GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
            // Resolve the connector before the child editor is built, so LoadCommandControl can
            // give it a current _dataConnector.
            GetDataConnector();

            // Detached so that setting the combo here does not also run LoadCommandControl through
            // the selection handler.
            cboCommandType.SelectionChanged -= cboCommandType_SelectionChanged;
            // A new editor is built when none exists or the stored type differs from the combo's
            // value; otherwise the existing editor only reloads its properties.
            if (_commandControl == null || CommandType != CastedTransformation.CommandType)
            {
                cboCommandType.Initialize(CastedTransformation.CommandType, QlikSenseCommandType.ReloadApp); //do not add commands that are removed
                LoadCommandControl();
            }
            else
                _commandControl.ShowProperties();

            cboCommandType.SelectionChanged += cboCommandType_SelectionChanged;

            // Shows or hides the connector message label to match the text GetDataConnector left
            // in it.
            SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            ctlDataConnector.SetInitialFocus();
        }

        /// <summary>
        /// Adds a DataConnectorDefinition entry only when the picker's selection differs from the
        /// stored one; the child editor then adds its own changes.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
                propertyChanges.AddProperty("DataConnectorDefinition", CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);

            _commandControl.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition;

            _commandControl.ApplyControl();
        }

        /// <summary>
        /// The connector picker is checked first, and the child editor is only checked if the
        /// picker passes.
        /// </summary>
        public override bool Validate()
        {
            if (!ctlDataConnector.Validate(null))
                return false;
            if (!_commandControl.ValidateControl())
                return false;

            return true;
        }

        /// <summary>
        /// Disposes only the child editor, so ShowPropertiesOverride must have created it first.
        /// </summary>
        public override void Dispose()
        {
            _commandControl.Dispose();
        }

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Text), lblConnectorMessage);

            GetContext().EnsureWindowSize();
        }

        /// <summary>
        /// Replaces the child editor for the current CommandType. The old editor's LayoutChanged
        /// handler is detached and the editor is removed from the grid first, so it stops resizing
        /// the window.
        /// </summary>
        private void LoadCommandControl()
        {
            if (_commandControl != null)
            {
                _commandControl.LayoutChanged -= OnChildChanged;
                grid.Children.Remove(_commandControl);
            }

            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (CommandType)
            {
                case QlikSenseCommandType.RunTask:
                    _commandControl = new CommandRunTaskEditor();
                    break;
                case QlikSenseCommandType.ReloadApp:
                    _commandControl = new ReloadAppControl();
                    break;
            }
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);

            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (CommandType)
            {
                case QlikSenseCommandType.RunTask:
                    _commandControl.CommandDefinition = CastedTransformation.CommandRunTask;
                    break;
                case QlikSenseCommandType.ReloadApp:
                    _commandControl.CommandDefinition = CastedTransformation.CommandReloadApp;
                    break;
            }

            // The connector and context are set before ShowProperties, and the layout handler is
            // attached last.
            _commandControl.DataConnector = _dataConnector;
            _commandControl.Context = GetContext();
            _commandControl.ShowProperties();

            _commandControl.LayoutChanged += OnChildChanged;
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.SelectedConnector; }
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            GetDataConnector();

            _commandControl.DataConnector = _dataConnector;
            _commandControl.ShowProperties();
        }

        /// <summary>
        /// The label text is the error prefix followed by e.Value. Once the text is set,
        /// SetVisibilityOfControls shows the label.
        /// </summary>
        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            lblConnectorMessage.Text = Strings.ErrorRetrievingDataConnectorForSharedDataConnector + e.Value;

            SetVisibilityOfControls();
        }
        
        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().EnsureWindowSize();
        }

        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCommandControl();
            GetContext().EnsureWindowSize();
        }

        /// <summary>
        /// On success the message text is cleared, so the label is hidden. On failure
        /// _dataConnector is set to null and the error is shown in the label. In both cases the
        /// finally block updates visibility.
        /// </summary>
        private void GetDataConnector()
        {
            try
            {
                _dataConnector = ctlDataConnector.GetDataConnector<QlikServerDataConnector>(GetProject());
                lblConnectorMessage.Text = string.Empty;
            }
            catch (Exception exc)
            {
                _dataConnector = null;
                lblConnectorMessage.ShowError(exc, GetProject());
            }
            finally
            {
                SetVisibilityOfControls();
            }
        }

        public QlikSenseCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<QlikSenseCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }
    }
}
