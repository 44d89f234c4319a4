/*
 * A WPF editor control that ties a Power BI workspace definition to a "use shared workspace" check
 * box and a workspace-name picker. SetWorkspaceDefinition pushes the definition into the controls
 * through RefreshFromDefinition, and user edits raise WorkspaceChanged. LogDefinitionChanges
 * compares the control values with the definition, and WriteToDefinition copies them back into it.
 * The picker fills its list on demand through LoadWorkspaceNamesAsync, which needs an authorized
 * data connector set with SetDataConnector. The doNotRespondToControls flag keeps the code's own
 * control updates from counting as user edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Model;

namespace Editors
{
    internal sealed partial class CSDataConnectorControl
    {
        /// <summary>
        /// When this factory is null, workspace loading runs with CancellationToken.None and cannot
        /// be cancelled.
        /// </summary>
        private Func<CancellationTokenSource> canceler;

        private MetaDataset metaDataset;
        /// <summary>
        /// True only while RefreshFromDefinition sets the controls, so the change handlers do not
        /// raise WorkspaceChanged for values that came from the definition.
        /// </summary>
        private bool doNotRespondToControls;

        /// <summary>
        /// Must be set through SetWorkspaceDefinition before RefreshFromDefinition,
        /// LogDefinitionChanges or WriteToDefinition are called, since they dereference it without
        /// a null check.
        /// </summary>
        PowerBiWorkspaceDefinition PowerBiConnector;

        /// <summary>
        /// Must keep track of the instance of the data connector it is in
        /// </summary>
        PowerBiDataConnector dataConnector;

        /// <summary>
        /// Just an event to let the producer know something has changed
        /// </summary>
        public event EventHandler WorkspaceChanged;

        public CSDataConnectorControl()
        {
            InitializeComponent();

            WorkspaceNameEditor.DisableTextEditing();
            WorkspaceNameEditor.SetPickMode(PickMode.Pick);
            WorkspaceNameEditor.SetFilterText(Strings.PowerBiWorkspaceFilter);
            // Text editing is disabled and the mode is Pick, so the name is chosen from the list
            // the instance loader returns.
            WorkspaceNameEditor.SetItemsProvider(LoadWorkspaceNamesAsync);
        }

        /// <summary>
        /// Used to remember the dataset we are in
        /// </summary>
        /// <returns></returns>
        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }


        public void SetMetaDataset(MetaDataset e)
        {
            metaDataset = e;
        }


        /// <summary>
        /// Used to show the values of the workspace definition in the controls
        /// </summary>
        public void RefreshFromDefinition()
        {
            doNotRespondToControls = true;

            setUseSharedWorkspace(PowerBiConnector.UseSharedWorkspace);
            setSharedWorkspaceName(PowerBiConnector.SharedWorkspaceName.Clone());

            doNotRespondToControls = false;

            // Runs after the flag is cleared so visibility and enablement still follow the values
            // just loaded.
            UpdateControlState();
        }


        /// <summary>
        /// Used to log the differences between the controls and the workspace definition
        /// </summary>
        public void LogDefinitionChanges(ChangeRecorder changes)
        {
            if (getUseSharedWorkspace() != PowerBiConnector.UseSharedWorkspace)
            {
                changes.LogModified(PowerBiConnector, "Using shared workspace", PowerBiConnector.UseSharedWorkspace, getUseSharedWorkspace());
            }


            // The name is compared only while the shared workspace is checked, so a name edited
            // with the box unchecked is not logged.
            if (getUseSharedWorkspace() && !getSharedWorkspaceName().Equals(PowerBiConnector.SharedWorkspaceName))
            {
                changes.LogModified(PowerBiConnector, "Shared workspace name", PowerBiConnector.SharedWorkspaceName, getSharedWorkspaceName());
            }
        }


        /// <summary>
        /// Used to determine if meant to use the shared workspace that it knows the name of
        /// </summary>
        /// <returns></returns>
        public bool HasValidWorkspaceName()
        {
            // A valid selection is required only when the shared workspace is checked; otherwise
            // the name is ignored and the result is true.
            if (getUseSharedWorkspace() && !WorkspaceNameEditor.CbSelectedItemValid("workspace", null))
            {
                return false;
            }    

            return true;
        }


        public void WriteToDefinition()
        {
            PowerBiConnector.UseSharedWorkspace = getUseSharedWorkspace();
            PowerBiConnector.SharedWorkspaceName = getSharedWorkspaceName();
        }


        public void UpdateControlState()
        {
            // The shared workspace check box determines whether the name below it is visible
            WpfUtil.SetVisibility(getUseSharedWorkspace(), WorkspaceNameEditor);

            // The picker is enabled only once a data connector is set and reports WasAuthorized.
            WorkspaceNameEditor.EnableCombo(getWasAuthed());
        }


        /// <summary>
        /// Used to get the shared workspace name with its parameters resolved
        /// </summary>
        public string ResolveWorkspaceName()
        {
            try
            {
                // Callers can tell the cases apart: an empty string means no shared workspace is
                // used, and null means an error was already shown.
                if (!getUseSharedWorkspace())
                {
                    return string.Empty;
                }

                // Parameters in the typed text are resolved against the current project's
                // parameters and this control's dataset.
                string name = WorkspaceNameEditor.TypifiedText.GetTextValue(AppHost.GetCurrentProject().Parameters, GetMetaDataset());
                if (string.IsNullOrEmpty(name))
                {
                    MessageDialog.ShowError(Strings.WorkspaceNameMissing, this);
                    return null;
                }
                return name;
            }
            catch (Exception e)
            {
                MessageDialog.ShowError(Strings.WorkspaceNameFailed + e.Message, this);
                return null;
            }
        }


        public async Task<List<string>> LoadWorkspaceNamesAsync()
        {
            return await LoadWorkspaceNamesAsync(dataConnector, GetCancellationSourceFactory(), this);
        }


        private void DataSourceChanged(object obj, RoutedEventArgs args)
        {
            if (!doNotRespondToControls)
            {
                UpdateControlState();
                OnWorkspaceChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same handling as DataSourceChanged, driven by the check box.
        /// </summary>
        private void UseSharedWorkspaceControlChanged(object sender, EventArgs args)
        {
            if (!doNotRespondToControls)
            {
                UpdateControlState();
                OnWorkspaceChanged(EventArgs.Empty);
            }
        }

        public bool IsSharedNameSet()
        {
            // True when the shared workspace is off; otherwise a name object must exist and report
            // HasValue.
            return !getUseSharedWorkspace() || (getSharedWorkspaceName() != null && getSharedWorkspaceName().HasValue);
        }


        bool getUseSharedWorkspace()
        {
            // Assumes the check box is never indeterminate, because reading Value on a null
            // IsChecked throws InvalidOperationException.
            return SharedWorkspaceCheckBox.IsChecked.Value;
        }

        private void setUseSharedWorkspace(bool value)
        {
            SharedWorkspaceCheckBox.IsChecked = value;
        }

        private TypifiedText getSharedWorkspaceName()
        {
            return WorkspaceNameEditor.TypifiedText;
        }

        private void setSharedWorkspaceName(TypifiedText value)
        {
            WorkspaceNameEditor.SetTypedValueAndView(value, GetMetaDataset());
        }

        public GridLength FirstColumnWidth { get => ColumnDefinition.Width; set => ColumnDefinition.Width = value; }

        public Func<CancellationTokenSource> GetCancellationSourceFactory()
        {
            return canceler;
        }

        public void SetCancellationSourceFactory(Func<CancellationTokenSource> value)
        {
            canceler = value;
        }

        public PowerBiWorkspaceDefinition GetWorkspaceDefinition()
        {
            return PowerBiConnector;
        }

        public void SetWorkspaceDefinition(PowerBiWorkspaceDefinition value)
        {
            PowerBiConnector = value;
            // Setting the definition at once reloads the controls from it.
            RefreshFromDefinition();
        }

        public PowerBiDataConnector GetDataConnector()
        {
            return dataConnector;
        }

        public void SetDataConnector(PowerBiDataConnector value)
        {
            dataConnector = value;
            // Enablement depends on the connector's authorization, so the control state is
            // recomputed when the connector changes.
            UpdateControlState();
        }

        bool getWasAuthed()
        {
            return dataConnector != null && dataConnector.WasAuthorized;
        }

        protected void OnWorkspaceChanged(EventArgs e) => WorkspaceChanged?.Invoke(this, e);

        /// <summary>
        /// Used to return a list of Power BI workspaces.
        /// </summary>

        public async static Task<List<string>> LoadWorkspaceNamesAsync(PowerBiDataConnector dataConnector, Func<CancellationTokenSource> canceler, DependencyObject parent)
        {
            // Returns null with no message when the connector is missing or not yet authorized.
            if (dataConnector == null || 
                !dataConnector.WasAuthorized)
            {
                return null;
            }

            try
            {
                var cancellationTokenSource = canceler?.Invoke();
                var helper = new PowerBiUIHelper(dataConnector);
                // The wait cursor is cleared on success below and in each catch block, because an
                // exception skips the reset that follows the await.
                Mouse.OverrideCursor = Cursors.Wait;
                PowerBiWorkspaceMetadata[] spaces = await helper.GetWorkspacesListAsync(cancellationTokenSource == null ? CancellationToken.None : cancellationTokenSource.Token);
                Mouse.OverrideCursor = null;
                // Names are sorted with the default string order, so workspaces "Sales" and
                // "Finance" come back as "Finance", "Sales".
                var vals = spaces.Select(e => e.Name).OrderBy(e => e).ToList();
                if (CollectionUtil.IsListNullOrEmpty(vals))
                {
                    // An empty list gets an error message but is still returned as an empty list,
                    // not null.
                    MessageDialog.ShowError(Strings.NoWorkspacesError, parent);
                }
                return vals;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is silent: the cursor is reset and null is returned without a
                // dialog.
                Mouse.OverrideCursor = null;
            }
            catch(Exception e)
            {
                Mouse.OverrideCursor = null;
                // Any other failure shows the error text with the exception message and falls
                // through to return null.
                MessageDialog.ShowError(Strings.PowerBiDataSetLoadFailed + e.Message, parent);                
            }

            return null;
        }
    }
}
