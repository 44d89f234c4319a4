/*
 * Reusable control for picking a Power BI dataflow name, either typed or filled from a list
 * fetched from the service. The host supplies callbacks for readiness, the workspace name and a
 * cancellation source, plus the connector and the metadata dataset. The refresh button is enabled
 * only when the connector is authorized, the ready callback returns true and a name value exists.
 * Pressing refresh runs LoadDataflowNamesAsync, which fetches the dataflows for the host's
 * workspace and returns their names sorted. User edits raise ValueChanged, while values set
 * through SetNameInput do not.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Editors
{
    /// <summary>
    /// Interaction logic for PowerBiDataflowPicker.xaml
    /// </summary>
    internal sealed partial class PowerBiDataflowPicker : System.Windows.Controls.UserControl
    {
        private Func<System.Threading.CancellationTokenSource> cancellationTokenSourceProvider;
        private Func<bool> isReady;
        private Func<string> workspaceNameProvider;
        private MetaDataset metaDataset;
        /// <summary>
        /// Set by SetNameInput around its programmatic update, so NameInput_ValueChanged neither
        /// recomputes the button nor raises ValueChanged for it.
        /// </summary>
        private bool ignoreChanges;
        private PowerBiDataConnector dataConnector;

        public PowerBiDataflowPicker()
        {
            InitializeComponent();

            this.NameInput.InitSetSupportPathSnippets();

            this.NameInput.InitSetPickMode(PickMode.Pick);
            this.NameInput.InitSetButtonContent(PackageResources.PowerBIConstraintListValuesRefresh);
            this.NameInput.InitSetRefreshButtonCallback(LoadDataflowNamesAsync);
        }

        public Func<System.Threading.CancellationTokenSource> GetCancellationTokenSourceProvider()
        {
            return cancellationTokenSourceProvider;
        }

        public void SetCancellationTokenSourceProvider(Func<System.Threading.CancellationTokenSource> d)
        {
            cancellationTokenSourceProvider = d;
        }

        public Func<bool> GetIsReady()
        {
            return isReady;
        }

        public void SetIsReady(Func<bool> d)
        {
            isReady = d;
        }

        public Func<string> GetWorkspaceNameProvider()
        {
            return workspaceNameProvider;
        }

        public void SetWorkspaceNameProvider(Func<string> d)
        {
            workspaceNameProvider = d;
        }

        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        public void SetMetaDataset(MetaDataset d)
        {
            metaDataset = d;
        }

        public bool IsValid()
        {
            return NameInput.Validate(PackageResources.JiraCommandAddLabelsUniqueValuesPathMessage, null);
        }

        /// <summary>
        /// Enables the refresh button when the connector is authorized and the picker is ready
        /// </summary>
        public void UpdateEnabled()
        {
            // A missing ready callback counts as not ready, so the button stays disabled until the
            // host sets one.
            bool ready = GetIsReady()?.Invoke() ?? false;

            NameInput.SetRefreshButtonEnabled(IsAuthorized() && ready && GetNameInput() != null);
        }

        public string GetWorkspaceName()
        {
            try
            {
                // The text is resolved with the module parameters and the metadata dataset; an
                // empty result or any exception shows a warning and yields null.
                string name = this.NameInput.TypifiedText.GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset());

                if (string.IsNullOrEmpty(name))
                {
                    DialogHelper.ShowWarning(PackageResources.PowerBIDatasetDataFlowsNameMessage, this);
                    return null;
                }

                return name;
            }
            catch (Exception e)
            {
                DialogHelper.ShowWarning(PackageResources.PowerBIDatsetProcessCommandDisabled + e.Message, this);
                return null;
            }
        }

        private void NameInput_ValueChanged(object sender, EventArgs e)
        {
            if (!ignoreChanges)
            {
                UpdateEnabled();
                OnValueChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Loads the names of the dataflows in the workspace
        /// </summary>
        /// <returns></returns>
        private async Task<List<string>> LoadDataflowNamesAsync()
        {
            if (!IsAuthorized())
                return null;
            // A null from the provider, or no provider at all, aborts the load; an empty string
            // instead selects WorkspaceId.My below.
            string workspaceName = GetWorkspaceNameProvider()?.Invoke();

            if (workspaceName == null)
                return null;

            try
            {
                // Without a provider, or when it returns null, the request runs with
                // CancellationToken.None and cannot be cancelled.
                var cancellationTokenSource = GetCancellationTokenSourceProvider()?.Invoke();

                var helper = new PowerBiUIHelper(dataConnector);
                WorkspaceId workspace = !string.IsNullOrEmpty(workspaceName) ? new WorkspaceId.NamedWorkspace(workspaceName) : WorkspaceId.My;
                // The wait cursor is reset after the request and in both catch blocks, so each way
                // out of the request clears it.
                Mouse.OverrideCursor = Cursors.Wait;

                var dataFlows = await helper.GetDataflowsListAsync(workspace, cancellationTokenSource == null ? System.Threading.CancellationToken.None : cancellationTokenSource.Token);
                Mouse.OverrideCursor = null;

                // Names are sorted with the default string ordering; for example dataflows Sales
                // and Audit give [Audit, Sales].
                var result = dataFlows.Select(d => d.Name).OrderBy(d => d).ToList();

                // An empty list is still returned after the warning, so the caller gets an empty
                // list rather than null.
                if (CollectionUtil.IsListNullOrEmpty(result))
                    DialogHelper.ShowWarning(PackageResources.PowerBIDatasetDataFlowsNameCacheWith, this);

                return result;
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is silent: it only restores the cursor and falls through to return
                // null.
                Mouse.OverrideCursor = null;
            }
            catch (Exception e1)
            {
                Mouse.OverrideCursor = null;
                DialogHelper.ShowWarning(PackageResources.PowerBIDatasetProcessRefreshError + e1.Message, this);
            }

            return null;
        }

        public TypifiedText GetNameInput()
        {
           return this.NameInput.TypifiedText;
        }

        public void SetNameInput(TypifiedText d)
        {
            ignoreChanges = true;
            this.NameInput.SetTypifiedText(d, GetMetaDataset());
            ignoreChanges = false;
            // Runs after the flag is cleared, because the suppressed change handler skipped it.
            UpdateEnabled();
        }

        public GridLength KeyColumnWidth { get { return LabelColumn.Width; } set { LabelColumn.Width = value; } }

        public PowerBiDataConnector DataConnector
        {
            get => dataConnector;
            set
            {
                // Changing the connector can change authorization, so the button state is
                // recomputed.
                dataConnector = value;
                UpdateEnabled();
            }
        }

        private bool IsAuthorized()
        {
            // WasAuthorized is only read when a connector exists; no connector counts as
            // unauthorized.
            return dataConnector != null && dataConnector.WasAuthorized;
        }

        public event EventHandler ValueChanged;

        protected void OnValueChanged(EventArgs e)
        {
            // The delegate is copied first, so a handler removed between the check and the call
            // cannot cause a null invoke.
            var h = ValueChanged;
            h?.Invoke(this, e);
        }
    }
}
