/*
 * Edits an import action that uses a Jira data connector, through a connector control and an
 * import-mode combo box. ShowPropertiesOverride loads the action's values into the controls.
 * GetPropertyChangesOverride lists every value that now differs from the action, with its old and
 * new value. Apply writes the control values back to the action. The connector control works on a
 * clone, so the action stays unchanged until Apply.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Morph.DataConnectors;
using Morph.CSContracts.DataConnectors;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ImportJiraActionControl.xaml
    /// </summary>
    internal partial class ImportJiraActionControl : ActionEditorBase
    {
        public ImportJiraActionControl()
        {
            InitializeComponent();
        }

        #region Public properties

        public Morph.CSContracts.Actions.ImportJiraAction CastedAction
        {
            get { return (ImportJiraAction)Action; }
        }

        #endregion

        #region Overrides of ActionEditorBase

        public override void ShowPropertiesOverride()
        {
            // The handler is detached while the combo is initialized, so setting its selection
            // does not run SetAvailabilityOfControls part-way through setup; afterwards it is
            // reattached and called once directly.
            cboImportMode.SelectionChanged -= CboImportModeOnSelectionChanged;

            ConnectorSelection.AutoSelectConnector<Morph.CSContracts.DataConnectors.JiraDataConnector>(CastedAction.DataConnectorDefinition, false);
            // The control gets a clone, so its edits do not touch the action's definition before
            // Apply.
            ctlDataConnector.Initialize(ResourceStrings.ResolveString(548632118), GetProject(), CastedAction.DataConnectorDefinition.Clone());
            cboImportMode.Initialize<JiraImportMode>(CastedAction.ImportMode, null);

            cboImportMode.SelectionChanged += CboImportModeOnSelectionChanged;

            SetAvailabilityOfControls();
        }

        private void CboImportModeOnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            // Equals compares the edited definition with the action's current one; an entry is
            // added only when they differ.
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548611010), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }

            if (ImportMode != CastedAction.ImportMode)
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548633528), CastedAction.ImportMode, ImportMode);
            }
        }

        public override void Apply()
        {
            // The action gets a fresh clone, so later edits in the control do not reach the stored
            // definition.
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.ImportMode = ImportMode;
        }

        #endregion

        #region Event handling

        private void ctlDataConnector_LayoutChanged(object sender, System.EventArgs e)
        {
            // The host container is resized whenever the connector control's layout changes.
            Container.Resize();
        }

        #endregion
        #region Private methods

        private void SetAvailabilityOfControls()
        {
            // The message label is shown only when it has text.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);

            Container.Resize();
        }

        private Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        private JiraImportMode ImportMode
        {
            get { return cboImportMode.SelectedEnumValue<JiraImportMode>(); }
            set { cboImportMode.SelectedValue = value; }
        }

        #endregion
    }
}
