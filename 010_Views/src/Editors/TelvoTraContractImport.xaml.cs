/*
 * Edits the query text of a Power BI data connector through ParameterPanel and reports user edits
 * through Changed. The caller supplies the connector, the meta dataset and a cancellation-token
 * factory through setters. When the panel's items loader runs, it fetches workspace names with
 * whichever connector and factory are current at that moment. The authorized state is recomputed
 * whenever the connector or text is set or the panel changes. GetEditorText resolves the text
 * against context parameters and shows an error before returning null on failure.
 */
namespace Editors
{
    internal sealed partial class PowerBiQueryEditor : System.Windows.Controls.UserControl
    {
        private System.Func<System.Threading.CancellationTokenSource> cancelTokenFactory;
        private Morph.CSContracts.MetaDataset metaDataset;
        /// <summary>
        /// True only while SetTypifiedText pushes text into the panel, so programmatic updates do
        /// not raise Changed.
        /// </summary>
        private bool isUpdating;
        private Morph.CSContracts.DataConnectors.PowerBiDataConnector connector;

        public event System.EventHandler Changed;

        public PowerBiQueryEditor()
        {
            InitializeComponent();

            ParameterPanel.InitializeComboBox();
            ParameterPanel.SetPickMode(PickMode.Pick);

            ParameterPanel.SetHintText(StringTable.Get(1647216351));
            ParameterPanel.SetItemsLoader(LoadPreviewAsync);
        }

        public System.Func<System.Threading.CancellationTokenSource> GetCancelTokenFactory()
        {
            return this.cancelTokenFactory;
        }

        public void SetCancelTokenFactory(System.Func<System.Threading.CancellationTokenSource> factory)
        {
            this.cancelTokenFactory = factory;
        }

        public Morph.CSContracts.MetaDataset GetMetaDataset()
        {
            return this.metaDataset;
        }

        public void SetMetaDataset(Morph.CSContracts.MetaDataset dataset)
        {
            this.metaDataset = dataset;
        }

        public bool CheckCredentials()
        {
            return ParameterPanel.Validate(StringTable.Get(1647216407), null);
        }

        public void UpdateAuthorizedState()
        {
            ParameterPanel.SetAuthorized(IsAuthorized());
        }

        public string GetEditorText()
        {
            try
            {
                // Resolution uses the dataset from SetMetaDataset, so that should be set before
                // this is called.
                var text = ParameterPanel.TypifiedText.GetTextValue(AppIcons.GetContext().Parameters, this.GetMetaDataset());
                // An empty result is treated like an exception: the user sees an error and the
                // caller gets null, so null already means the failure was reported.
                if (string.IsNullOrEmpty(text))
                {
                    MessageBoxService.ShowError(StringTable.Get(1647216423), this);
                    return null;
                }
                else
                    return text;
            }
            catch (System.Exception ex)
            {
                MessageBoxService.ShowError(StringTable.Get(1647216472) + ex.Message, this);
                return null;
            }
        }

        private void OnParameterPanelChanged(object sender, System.EventArgs e)
        {
            // Panel changes caused by SetTypifiedText are ignored here; only user edits refresh
            // the state and raise Changed.
            if (!isUpdating)
            {
                UpdateAuthorizedState();
                OnChanged(System.EventArgs.Empty);
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> LoadPreviewAsync()
        {
            return await PowerBiWorkspaces.LoadWorkspaceNamesAsync(this.connector, GetCancelTokenFactory(), this);
        }

        public bool HasTypifiedText()
        {
            // The null check comes first because the panel may hold no text object at all.
            return GetTypifiedText() != null && GetTypifiedText().HasValue;
        }

        public Morph.CSContracts.TypifiedText GetTypifiedText()
        {
            return ParameterPanel.TypifiedText;
        }

        public void SetTypifiedText(Morph.CSContracts.TypifiedText text)
        {
            isUpdating = true;
            ParameterPanel.SetTypifiedText(text, GetMetaDataset());
            isUpdating = false;
            // Called explicitly because the change handler was suppressed while isUpdating was
            // true.
            UpdateAuthorizedState();
        }

        public System.Windows.GridLength ColumnWidth
        {
            get { return ColumnWidthDefinition.Width; }
            set { ColumnWidthDefinition.Width = value; }
        }

        public Morph.CSContracts.DataConnectors.PowerBiDataConnector GetConnector()
        {
            return this.connector;
        }

        public void SetConnector(Morph.CSContracts.DataConnectors.PowerBiDataConnector dataConnector)
        {
            this.connector = dataConnector;
            // The panel's authorized state follows the new connector at once, without waiting for
            // an edit.
            UpdateAuthorizedState();
        }

        private bool IsAuthorized()
        {
            // A missing connector counts as not authorized.
            return this.connector != null && this.connector.WasAuthorized;
        }

        protected void OnChanged(System.EventArgs e)
        {
            // With no subscribers nothing is raised.
            Changed?.Invoke(this, e);
        }
    }
}
