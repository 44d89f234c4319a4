/*
 * A WPF control that lets the user choose whether a shared Power BI workspace is used and which
 * one, and keeps both choices in step with a PowerBiWorkspaceDefinition. SetWorkspaceDefinition
 * copies the definition into the checkbox and name box, PushToDefinition writes them back, and
 * Validate reports any differences between the two. The m_loading flag makes the change handlers
 * skip while the control is filled from the definition, so Changed is raised only for user edits.
 * The browse button asks the connector for the available workspace names and offers them in a
 * picker. LoadFromDefinition, Validate and PushToDefinition dereference m_workspaceDef, so a
 * definition has to be set before they are called.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Model;

namespace ActionPanels
{
    /// <summary>
    /// Interaction logic for LoadDataSetUserCtrl.xaml
    /// </summary>
    internal sealed partial class WorkspaceSelector: UserControl
    {
        /// <summary>
        /// This may be null; browsing then runs with CancellationToken.None. It is invoked on each
        /// browse click, so the caller can supply whichever source is current at that moment.
        /// </summary>
        private Func<CancellationTokenSource> m_funcGetCancellationTokenSource; // optional to allow cancelation
        /// <summary>
        /// This is true only inside LoadFromDefinition. The checkbox and name-box handlers return
        /// early while it is set.
        /// </summary>
        private bool m_loading;
        private PowerBiWorkspaceDefinition m_workspaceDef;
        private PowerBiDataConnector m_pbiConnector;

        #region Events

        /// <summary>
        /// This is raised after the user toggles the shared option or edits the name, but not while
        /// the control is loading.
        /// </summary>
        public event EventHandler Changed;

        protected void RaiseSelectionChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public WorkspaceSelector()
        {
            InitializeComponent();

            // Bring the workspace name drop down to life
            workspaceNameBox.InitializeDropDown();
        }

        /// <summary>
        /// Get the function providing access to the current outer-level cancellation token source
        /// </summary>
        public Func<CancellationTokenSource> GetCancellationTokenSourceFactory()
        {
            return m_funcGetCancellationTokenSource;
        }

        /// <summary>
        /// Set the function providing access to the current outer-level cancellation token source
        /// </summary>
        public void SetCancellationTokenSourceFactory(Func<CancellationTokenSource> value)
        {
            m_funcGetCancellationTokenSource = value;
        }

        /// <summary>
        /// Populate the user control based on the given saved workspace metadata
        /// </summary>
        public void LoadFromDefinition()
        {
            // The flag is set before the two values are assigned so that their change handlers do
            // nothing. The state is then refreshed once, after the flag is cleared.
            m_loading = true;
            UseSharedWorkspace = m_workspaceDef.UseSharedWorkspace;
            Ws_SharedName = m_workspaceDef.SharedWorkspaceName.Clone();
            m_loading = false;
            UpdateControlState();
        }

        /// <summary>
        /// Validation checks
        /// </summary>
        /// <param name="errors">Receptacle for any validation errors found</param>
        public void Validate(ChangeRecorder errors)
        {
            if (UseSharedWorkspace != m_workspaceDef.UseSharedWorkspace)
            {
                // The error carries the stored value first and the current control value second.
                // For example, false then true means the box was checked after the definition last
                // said otherwise.
                errors.Add(m_workspaceDef, "Var_WorkspaceDef_InconsistentModes_Message", m_workspaceDef.UseSharedWorkspace, UseSharedWorkspace);
            }

            // The name is compared only in shared mode. When the box is unchecked, a differing
            // name is not reported.
            if (UseSharedWorkspace && !Ws_SharedName.Equals(m_workspaceDef.SharedWorkspaceName))
            {
                errors.Add(m_workspaceDef, "Var_WorkspaceDef_InconsistentWorkspaceName_Message", m_workspaceDef.SharedWorkspaceName, Ws_SharedName);
            }
        }

        /// <summary>
        /// Before packaging
        /// </summary>
        public bool IsValid()
        {
            // When metadata on PBI workspace and data set names is expected
            if (UseSharedWorkspace)
            {
                // The name box is checked before packaging only in shared mode. When shared mode
                // is off, this method returns true.
                if (!workspaceNameBox.BeforePackaging("PBI_SharedWorkspace", null))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When packaging
        /// </summary>
        public void PushToDefinition()
        {
            m_workspaceDef.UseSharedWorkspace = UseSharedWorkspace;
            m_workspaceDef.SharedWorkspaceName = Ws_SharedName;
        }

        // Display the state of the user interface
        public void UpdateControlState()
        {
            // The name box and browse button are visible only in shared mode.
            WpfUtil.SetVisibility(UseSharedWorkspace, workspaceNameBox, browseButton);

            // Browse is enabled only when the connector reports authorization and the name is of
            // the plain Text type. A null name gives a null Type, which leaves the button
            // disabled.
            bool sender = PowerBiDataConnectorWasAuthorized() && Ws_SharedName?.Type == TypifiedTextType.Text;
            WpfUtil.EnableControls(sender, browseButton);
        }

        public string GetSelectedWorkspaceName()
        {
            try
            {
                // Shared mode off returns an empty string, while a blank or failed name returns
                // null after an error dialog. This lets callers tell "no workspace needed" apart
                // from "invalid".
                if (!UseSharedWorkspace)
                {
                    return string.Empty;
                }

                // The name is resolved against the current application parameters, so the result
                // can differ from the raw text in the box.
                string workspaceName = workspaceNameBox.TypifiedText.GetTextValue(ApplicationContext.GetCurrent().Parameters);
                if (string.IsNullOrEmpty(workspaceName))
                {
                    ErrorDialog.Show("PowerBi_Ws_BlankWorkspaceName_ErrorMessage");
                    return null;
                }

                return workspaceName;
            }
            catch (Exception ex)
            {
                ErrorDialog.Show("PowerBi_Ws_InvalidWorkspaceName_Message" + ex.Message);
                return null;
            }
        }

        private void UseSharedWorkspace_Checked(object sender, RoutedEventArgs e)
        {
            if (m_loading)
            {
                return;
            }

            // This runs on user toggles only, because it is skipped while loading. It refreshes
            // visibility and the browse state before notifying listeners.
            UpdateControlState();
            RaiseSelectionChanged(EventArgs.Empty);
        }

        private void Ws_SharedName_ValueChanged(object sender, EventArgs e)
        {
            if (m_loading)
            {
                return;
            }

            UpdateControlState();
            RaiseSelectionChanged(EventArgs.Empty);
        }

        // On query Power BI (for available workspaces)
        private async void browseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PowerBiDataConnectorWasAuthorized())
            {
                // Without an authorized connector the click does nothing.
                return;
            }

            try
            {
                // If the factory is unset or returns null, the request is sent with
                // CancellationToken.None.
                CancellationTokenSource outerCts = GetCancellationTokenSourceFactory()?.Invoke();

                PowerBiUIHelper helper = new PowerBiUIHelper(m_pbiConnector);

                Mouse.OverrideCursor = Cursors.Wait; // initiate

                PowerBiWorkspaceMetadata[] workspaces = await helper.GetWorkspacesListAsync(outerCts?.Token ?? CancellationToken.None);
                var names = from a in workspaces select a.Name;

                // The wait cursor is cleared before the picker dialog opens.
                Mouse.OverrideCursor = null; // conclude

                // The current resolved name is passed by ref so the picker can start from it. When
                // SetPickerValues returns true, the updated curW_sName is written into the box.
                object curW_sName = workspaceNameBox.TypifiedText.SafeGetTextValue(ApplicationContext.GetCurrent().Parameters);
                if (ValueListHelper.SetPickerValues(names.OrderBy(a => a), ref curW_sName, null, "PowerBi_Ws_Workspaces"))
                {
                    workspaceNameBox.SetTextValue(curW_sName.ToString());
                }
            }
            catch (OperationCanceledException)
            {
                // Silent
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ErrorDialog.Show("PowerBi_Ws_Exception_ErrorMessage" + ex.Message);
            }
            finally
            {
                // This also covers cancellation, where the catch block does not reset the cursor,
                // so the wait cursor never stays on.
                if (Mouse.OverrideCursor != null)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Check user controls required data
        /// </summary>
        public bool HasValidSelection()
        {
            // Returns true in private mode, or in shared mode when the name value is not null,
            // empty or whitespace.
            return (!UseSharedWorkspace || !string.IsNullOrWhiteSpace(Ws_SharedName.Value));
        }

        #region UI wrappers

        private bool UseSharedWorkspace
        {
            // IsChecked.Value throws InvalidOperationException if the checkbox is ever in its
            // indeterminate (null) state.
            get { return sharedWorkspaceCheckBox.IsChecked.Value; }
            set { sharedWorkspaceCheckBox.IsChecked = value; }
        }

        private TypifiedText Ws_SharedName
        {
            get { return workspaceNameBox.TypifiedText; }
            set { workspaceNameBox.TypifiedText = value; }
        }

        public GridLength ColumnWidth
        {
            get { return workspaceColumn.Width; }
            set { workspaceColumn.Width = value; }
        }

        #endregion

        #region Workspace definition and connector

        /// <summary>
        /// Get the workspace definition
        /// </summary>
        public PowerBiWorkspaceDefinition GetWorkspaceDefinition()
        {
            return m_workspaceDef;
        }

        /// <summary>
        /// Set the workspace definition and populate the control from it
        /// </summary>
        public void SetWorkspaceDefinition(PowerBiWorkspaceDefinition value)
        {
            // Setting the definition repopulates the control immediately, so a null value fails
            // inside LoadFromDefinition.
            m_workspaceDef = value;
            LoadFromDefinition();
        }

        public PowerBiDataConnector GetDataConnector()
        {
            return m_pbiConnector;
        }

        public void SetDataConnector(PowerBiDataConnector value)
        {
            m_pbiConnector = value;
            // The browse button's enabled state depends on the connector's authorization, so it is
            // refreshed here.
            UpdateControlState();
        }

        // Determine whether the PBI data connector (if supplied) claims to have been authorized
        private bool PowerBiDataConnectorWasAuthorized()
        {
            // A missing connector counts as not authorized.
            return (m_pbiConnector != null && m_pbiConnector.WasAuthorized);
        }

        #endregion
    }
}
