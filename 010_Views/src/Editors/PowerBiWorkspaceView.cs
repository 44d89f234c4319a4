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
using static Morph.Global;

namespace Editors
{
    /// <summary>
    /// Represents the control element for configuring the use of a Power BI workspace.
    /// </summary>
    internal sealed partial class PowerBiWorkspaceView : UserControl
    {
        /// <summary>
        /// Function that gets the cancellation token used for the Power BI workspaces request.
        /// </summary>
        private Func<CancellationTokenSource> tokenSourceFactory;

        /// <summary>
        /// The current meta-dataset.
        /// </summary>
        private MetaDataset metaDataset;

        /// <summary>
        /// Determines whether the current instance is being set-up causing control local events
        /// to not be handled.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// The current Power BI workspace definition.
        /// </summary>
        private PowerBiWorkspaceDefinition definition;

        /// <summary>
        /// The power BI data connector used for communication with Power BI.
        /// </summary>
        private PowerBiDataConnector dataConnector;

        /// <summary>
        /// Event that tells whether the value of the control has changed.
        /// </summary>
        private EventHandler contentChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerBiWorkspaceView"/> class.
        /// </summary>
        public PowerBiWorkspaceView()
        {
            // This call is required by the designer.
            this.InitializeComponent();
            NameBox.oeb();
            NameBox.odn(PickMode.Pick);
            NameBox.obl("Select Power BI workspace.");
            // The lambda reads the connector and the token source factory each time it runs, not
            // when the constructor runs, so values set later through DataConnector and
            // SetTokenSourceFactory are the ones used.
            NameBox.obn(async () => await LoadWorkspaceNamesAsync(this.dataConnector, GetTokenSourceFactory(), this));
        }

        /// <summary>
        /// Gets the action used to get the cancellation token for the PowerBI request.
        /// </summary>
        public Func<CancellationTokenSource> GetTokenSourceFactory()
        {
            return this.tokenSourceFactory;
        }

        /// <summary>
        /// Sets the action used to get the cancellation token for the PowerBI request.
        /// </summary>
        public void SetTokenSourceFactory(Func<CancellationTokenSource> d)
        {
            this.tokenSourceFactory = d;
        }


        /// <summary>
        /// Gets the current meta-set.
        /// </summary>
        public MetaDataset GetMetaDataset()
        {
            return this.metaDataset;
        }

        /// <summary>
        /// Sets the current meta-set.
        /// </summary>
        public void SetMetaDataset(MetaDataset d)
        {
            this.metaDataset = d;
        }

        /// <summary>
        /// Restores the persisted information into the control.
        /// </summary>
        public void LoadDefinition()
        {
            // The flag stops the toggle and name box handlers from raising ContentChanged while
            // stored values are pushed into the controls. Without it, merely loading a definition
            // would look like a user edit.
            this.isLoading = true;
            SetSharedWorkspaceUsed(definition.UseSharedWorkspace);
            // The box gets a clone, not the definition's own instance, so edits in the box stay
            // apart from the stored name. ValidateDefinition compares against that stored name.
            SetSelectedName(definition.SharedWorkspaceName.Clone());
            this.isLoading = false;
            // This runs after the flag is cleared, so visibility is refreshed once for the loaded
            // state rather than from each setter.
            UpdateVisibility();
        }

        /// <summary>
        /// Records the changes made in the control into the given change tracker.
        /// </summary>
        public void ValidateDefinition(ChangeRecorder d)
        {
            // A change is recorded only when the toggle differs from the stored value, with the
            // old value first and the new value second.
            if (IsSharedWorkspaceUsed() != definition.UseSharedWorkspace)
                d.Add(definition, "SelectPowerBiWorkspace", definition.UseSharedWorkspace, IsSharedWorkspaceUsed());
            // A name change is recorded only while the shared workspace is in use, but
            // SaveDefinition writes the name regardless of the toggle.
            if (IsSharedWorkspaceUsed() && !GetSelectedName().Equals(definition.SharedWorkspaceName))
                d.Add(definition, "SelectPowerBiWorkspaceName", (object)definition.SharedWorkspaceName, (object)GetSelectedName());
        }

        /// <summary>
        /// Determines if the current control contains a valid set of parameters to save.
        /// </summary>
        public bool IsValid()
        {
            // The name is checked only when the toggle is on. With the toggle off, the control is
            // always valid.
            if (IsSharedWorkspaceUsed())
            {
                if (!NameBox.ocm("SelectPowerBiWorkspaceName", null))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the values of the control into the current definition.
        /// </summary>
        public void SaveDefinition()
        {
            definition.UseSharedWorkspace = IsSharedWorkspaceUsed();
            definition.SharedWorkspaceName = GetSelectedName();
        }

        /// <summary>
        /// Determines the correct visibility of controls in this control depending on application
        /// states.
        /// </summary>
        public void UpdateVisibility()
        {
            WpfUtil.SetVisibility(IsSharedWorkspaceUsed(), new UIElement[] { NameBox });
            // The authorization state is passed on every visibility update, so a connector set or
            // authorized later takes effect on the next call.
            NameBox.ocz(IsConnectorAuthorized());
        }

        /// <summary>
        /// Gets the workspace name from the control.
        /// </summary>
        public string GetWorkspaceName()
        {
            try
            {
                // The empty string means "no shared workspace". Null means a failure that has
                // already been shown to the user, so callers must tell the two apart.
                if (!IsSharedWorkspaceUsed())
                {
                    return string.Empty;
                }

                var workspace = NameBox.TypifiedText.GetTextValue(Module.Parameters, GetMetaDataset());
                if (string.IsNullOrEmpty(workspace))
                {
                    DialogHelper.msj("Workspace content is an empty string.", this);
                    return null;
                }

                return workspace;
            }
            catch (Exception exception)
            {
                DialogHelper.msj("Workspace obtain result is not valid. " + exception.Message, this);
                return null;
            }
        }

        /// <summary>
        /// Fires when the selection changes.
        /// </summary>
        private void OnSharedToggleChanged(object d, RoutedEventArgs e)
        {
            if (!this.isLoading)
            {
                UpdateVisibility();
                OnContentChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handle text edited state changed.
        /// </summary>
        private void OnNameEdited(object d, EventArgs e)
        {
            if (!this.isLoading)
            {
                UpdateVisibility();
                OnContentChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Determines if the current control contains a valid selection: either no shared
        /// workspace is used, or a workspace name has been given.
        /// </summary>
        public bool HasValidSelection()
        {
            // && binds tighter than ||. The result is true when the toggle is off, or when a name
            // exists and has a value.
            return !IsSharedWorkspaceUsed() || GetSelectedName() != null && GetSelectedName().HasValue;
        }

        /// <summary>
        /// Determines if the current control contains information that uses a shared power BI
        /// workspace.
        /// </summary>
        private bool IsSharedWorkspaceUsed()
        {
            // IsChecked is nullable, and reading Value requires it to be non-null. The toggle must
            // therefore stay two-state.
            return this.UseSharedToggle.IsChecked.Value;
        }

        /// <summary>
        /// Sets if the current control contains a shared power BI workspace.
        /// </summary>
        private void SetSharedWorkspaceUsed(bool d)
        {
            UseSharedToggle.IsChecked = d;
        }

        /// <summary>
        /// Gets the power BI workspace of the control.
        /// </summary>
        private TypifiedText GetSelectedName()
        {
            return this.NameBox.TypifiedText;
        }

        /// <summary>
        /// Sets the power BI workspace of the control.
        /// </summary>
        private void SetSelectedName(TypifiedText d)
        {
            this.NameBox.odw(d, GetMetaDataset());
        }

        /// <summary>
        /// Gets and sets the width of the shared workspace column.
        /// </summary>
        public GridLength ColumnWidth
        {
            get { return this.WidthColumn.Width; }
            set { this.WidthColumn.Width = value; }
        }

        /// <summary>
        /// Gets the fields of the object.
        /// </summary>
        public PowerBiWorkspaceDefinition GetDefinition()
        {
            return this.definition;
        }

        /// <summary>
        /// Sets the fields of the control with the values in the given power BI workspace
        /// definition.
        /// </summary>
        public void SetDefinition(PowerBiWorkspaceDefinition d)
        {
            this.definition = d;
            LoadDefinition();
        }

        /// <summary>
        /// Gets and sets the power BI data connector.
        /// </summary>
        public PowerBiDataConnector DataConnector
        {
            get { return this.dataConnector; }
            set
            {
                this.dataConnector = value;
                // Assigning a connector refreshes visibility, so the picker reflects the new
                // connector's authorization immediately.
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Gets a value to set the state of the power BI list authorization.
        /// </summary>
        private bool IsConnectorAuthorized()
        {
            return this.dataConnector != null && this.dataConnector.WasAuthorized;
        }

        /// <summary>
        /// Event that tells whether the value of the control has changed.
        /// </summary>
        public event EventHandler ContentChanged
        {
            add { contentChanged = (EventHandler)Delegate.Combine(contentChanged, value); }
            remove { contentChanged = (EventHandler)Delegate.Remove(contentChanged, value); }
        }

        /// <summary>
        /// Raises the <see cref="ContentChanged"/> event.
        /// </summary>
        protected void OnContentChanged(EventArgs e)
        {
            // The handler is copied to a local first, so a handler removed between the check and
            // the call cannot cause a null invocation.
            var eventHandler = contentChanged;
            eventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// The performed action that queries the power BI to get the workspaces list.
        /// </summary>
        public static async Task<List<string>> LoadWorkspaceNamesAsync(PowerBiDataConnector powerBiDataConnector, Func<CancellationTokenSource> cancellationTokenSourceFunction, DependencyObject dependencyObject)
        {
            // An absent or unauthorized connector returns null without a request or a message.
            // Null also results from cancellation and from errors.
            if (powerBiDataConnector == null || !powerBiDataConnector.WasAuthorized)
            {
                return null;
            }

            try
            {
                // Get the cancellation token used for the request.
                CancellationTokenSource cancellationTokenSource = cancellationTokenSourceFunction?.Invoke();

                PowerBiUIHelper powerBiHelper = new PowerBiUIHelper(powerBiDataConnector);
                // The wait cursor is set before the await. The success path and both catch blocks
                // each reset it.
                Mouse.OverrideCursor = Cursors.Wait;

                // Get the list of workspaces from power BI.
                var workspaces = await powerBiHelper.GetWorkspacesListAsync(cancellationTokenSource == null ? CancellationToken.None : cancellationTokenSource.Token);

                Mouse.OverrideCursor = null;

                // Names are sorted with the default, culture-aware string comparison. An empty
                // list is still returned after the message, which is distinct from null.
                var stringList = workspaces.Select(w => w.Name).OrderBy(s => s).ToList();
                if (CollectionUtil.IsListNullOrEmpty(stringList))
                {
                    DialogHelper.msj("No Power BI workspaces have been found.", dependencyObject);
                }
                return stringList;
            }
            catch (OperationCanceledException)
            {
                // Ignore cancellation, simply return null.
                Mouse.OverrideCursor = null;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                DialogHelper.msj("Error obtaining Power BI workspaces: " + exception.Message, dependencyObject);
            }
            return null;
        }
    }
}
