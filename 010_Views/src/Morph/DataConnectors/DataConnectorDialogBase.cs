#nullable enable
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;
using Views;

namespace Morph.DataConnectors;

/// <summary>
/// The base class for all data connector dialogs.
/// <para/>
///
/// This class acts as the host for a <c>DataConnectorEditor</c> instance (<c>_control</c>).
/// <para/>
///
/// This dialog host is responsible for interacting with the underlying data connector
/// (<c>DataConnector</c> instance). It does that by delegating management of the dialog's
/// user interface to the <c>DataConnectorEditor</c> contained in this host (via the
/// <c>_control</c> member).
/// <para/>
///
/// The <c>_control</c> instance is created when the dialog is initialized.
/// The control type is resolved from the connector definition or the editor policy.
/// </summary>
internal abstract partial class DataConnectorDialogBase : DialogWindowBase
{
    private readonly bool _createMode;
    private readonly ConnectorDefinition _mapping;
    private readonly Morph.CSContracts.Project? _proj;
    private readonly ConnectorCredentialScope _createScope;
    private DataConnectorEditor? _control;
    private bool _contentInitialized;
    private Link? _link;

    public DataConnectorDialogBase(ConnectorDefinition mapping, DataConnectorBase? dataConnector,
        Morph.CSContracts.Project? proj = null, CredentialSettings? editorPolicy = null,
        ConnectorCredentialScope createScope = ConnectorCredentialScope.Project)
    {
        _mapping = mapping;
        DataConnector = dataConnector;
        _proj = proj;
        _createMode = dataConnector == null;
        _createScope = createScope;

        if (editorPolicy != null)
        {
            EditorPolicy = editorPolicy;
        }

        InitializeComponent();
        ShowScopeRow();
        ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
    }

    public CredentialSettings? EditorPolicy { get; set; } = CredentialSettings.CreateDefault();

    public DataConnectorBase? DataConnector { get; set; }

    public Func<bool>? BeforeChangeCallback { get; set; }

    private bool IsUnsupportedCapsuleFallback => _control is UnsupportedCapsuleEditorControl;

    protected override async void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        ResizeMode = ResizeMode.CanResizeWithGrip;
        SizeToContent = SizeToContent.Height;

        txtName.IsReadOnly = true;
        txtNote.IsReadOnly = true;
        btnDocumentation.IsEnabled = false;

        // Show a loading placeholder in the data connector "Type" textblock until the control is ready.
        tbType.Text = Strings.DataConnectors_TextBlock_Loading_Title;

        var controlLoaded = await InitializeDataConnectorControl();
        if (!controlLoaded) return; // Closed before control initialized

        btnDocumentation.IsEnabled = true;

        ShowProperties();

        // OnInitialized runs after InitializeDataConnectorControl returned true, so DataConnector
        // is set here: a new connector in create mode, else the one passed to the constructor.
        var useReadOnlyDialog = !DataConnector!.IsEditable || IsUnsupportedCapsuleFallback;

        // A restricted editor policy locks name and note but keeps Cancel and the normal OK; a
        // read-only dialog also hides Cancel and turns OK into Close.
        var lockEditing = useReadOnlyDialog
                          || EditorPolicy?.GetMode() == CredentialMode.RestrictedEditor;

        txtName.IsReadOnly = lockEditing;
        txtNote.IsReadOnly = lockEditing;
        WpfUtil.SetVisibility(!useReadOnlyDialog, btnCancel);

        if (useReadOnlyDialog)
        {
            btnOK.Content = Strings.DataConnectors_Dialog_Close;
            // With Cancel hidden, OK takes the IsCancel role so Escape still closes the dialog.
            btnOK.IsCancel = true; // Escape key on dialog will do this action (IE: Close)
        }

        // Set only after the editor has loaded, so resize handlers and FixHeightWhenReady do not
        // lock the height to the loading placeholder layout.
        _contentInitialized = true;
        // Called from both here and Window_Loaded because either may finish last; the method acts
        // only once both conditions hold.
        FixHeightWhenReady();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Assumes the editor exists; a close before InitializeDataConnectorControl assigns
        // _control would throw here.
        _control!.Cancel();
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        // The clipboard monitor is a shared instance, so the handler must be removed or it keeps
        // this window alive after close.
        ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;
        base.OnClosed(e);
    }

    private async Task<bool> InitializeDataConnectorControl()
    {
        var controlType = ResolveControlType();

        // The resolved type must derive from DataConnectorEditor and have a parameterless
        // constructor, or this cast or CreateInstance throws.
        _control = (DataConnectorEditor)Activator.CreateInstance(controlType)!;

        _control.AddMessageHandler(control_DisplayNameChanged);
        _control.AddChangedHandler(control_CanTestChanged);
        _control.AddStateChangedHandler(control_ContainerResizeRequired);
        _control.AddAppliedHandler(control_ApplyAndCloseRequested);
        _control.SetBusy(_createMode);
        _control.SetContextHelper(EditorPolicy);
        // The editor stays hidden until its DataConnector is assigned, so it never draws without a
        // connector.
        _control.Visibility = Visibility.Hidden;
        // The editor fills row 4 across all three columns, the star-sized row between the scope
        // line and the buttons.
        WpfUtil.AddToGrid(_control, grid, 0, 4, 3, 1);
        _control.TabIndex = 3;

        if (_createMode)
        {
            DataConnector = DataConnectorBase.Create(_mapping.DataConnectorType, Guid.NewGuid());
            DataConnector.Project = _proj;
            DataConnector.ConnectorCredentialScope = _createScope;
        }

        var editorPolicy = EditorPolicy;
        var managedDetachment = !_createMode;
        // Only existing connectors get a detached state. The real state is detached when the
        // policy is not a provision dialog and is project scoped, or global and persisted;
        // otherwise an empty detached state is attached.
        var deferDetachedState = managedDetachment
                                 && editorPolicy is { }
                                 && editorPolicy.GetMode() != CredentialMode.ProvisionDialog
                                 && editorPolicy.GetScope() switch
                                 {
                                     ConnectorCredentialScope.Project => true,
                                     ConnectorCredentialScope.Global => editorPolicy.GetKind() == CredentialKind.Persisted,
                                     _ => false
                                 };

        if (managedDetachment)
        {
            try
            {
                if (deferDetachedState)
                {
                    await DataConnector!.DetachMutableStateAsync(CancellationToken.None);
                }
                else
                {
                    await DataConnector!.AttachEmptyDetachedMutableStateAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                // Yielding lets the pending initialization finish before the error box is shown
                // and the dialog closes; returning false stops OnInitialized from touching the
                // unloaded control.
                await Task.Yield(); // Helps prevent the Message Box from firing before the dialog closes
                MessageDialogs.ShowError($"{Strings.DataConnectors_DCDialogBase_Error_Message}{Environment.NewLine}{ex.Message}", this);
                Close();
                return false;
            }
        }

        _control.DataConnector = DataConnector;

        // Only a new connector gets OnLoaded here; an existing one is shown through ShowProperties
        // once initialization returns.
        if (_createMode) _control.OnLoaded();

        _control.Visibility = Visibility.Visible;

        SetVisibilityOfTestButton();
        return true;
    }

    // If the size of the container has changed after initial load, this event should be called
    private async void control_ContainerResizeRequired(object? sender, EventArgs e)
    {
        // Clears the previous height lock so SizeToContent can grow or shrink the window to the
        // editor's new content.
        MinHeight = 0;
        MaxHeight = double.PositiveInfinity;
        SizeToContent = SizeToContent.Height;

        InvalidateMeasure();

        // Let layout settle for 1 tick
        await Task.Delay(1);

        // Only do when data connector type has been resolved and loaded
        if (_contentInitialized)
        {
            // This sets and locks the height to contain all of the contents of the current window & control layout.
            MaxHeight = ActualHeight;
            MinHeight = ActualHeight;
        }
    }

    private void clipboardMonitor_ClipboardChanged(object? sender, EventArgs e)
    {
        // Null-conditional because the clipboard can change before the editor has been created.
        _control?.OnClosed();
    }

    private void control_CanTestChanged(object? sender, EventArgs e)
    {
        SetVisibilityOfTestButton();
    }

    /// <summary>
    /// Event handler for display name changes we get from the underlying data connector control.
    /// </summary>
    private void control_DisplayNameChanged(object? sender, StringEventArgs e)
    {
        Type = e.Value;
    }

    private void control_ApplyAndCloseRequested(object? sender, EventArgs e)
    {
        if (!_createMode)
        {
            // Existing connectors are saved before the dialog closes; a new connector is not
            // created on this path.
            UpdateOverride(DataConnector!);
        }

        _control!.Cancel();
        DialogResult = true;
    }

    private void btnDocumentation_Click(object sender, RoutedEventArgs e)
    {
        // The link is edited on a copy so cancelling the link dialog leaves the stored link
        // unchanged.
        var link = _link?.Clone() ?? new Link();
        if (LinkDialog.ShowDialog(link, this))
        {
            _link = link;
        }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        // DialogResult is set only on success, so a failed validation or save keeps the dialog
        // open.
        if (!Accept()) return;

        DialogResult = true;
    }

    private void btnTest_Click(object sender, RoutedEventArgs e)
    {
        Test();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        this.ApplyStyles<Button>("btnOK", Array.Empty<string>());
        txtName.Focus();
        FixHeightWhenReady();
    }

    private void FixHeightWhenReady()
    {
        if (!IsLoaded || !_contentInitialized) return;

        UpdateLayout();
        MinHeight = ActualHeight;
        MaxHeight = ActualHeight;
    }

    private Type ResolveControlType()
    {
        // Restricted editor policy = use the policy's editor type instead of the definition's type.
        if (EditorPolicy?.GetMode() == CredentialMode.RestrictedEditor)
        {
            return ControlTypeResolver.ResolveEditorType(_mapping, EditorPolicy.GetLabel());
        }

        return _mapping.GetSourceType();
    }

    private string DataConnectorName
    {
        get => txtName.Text.Trim();
        set => txtName.Text = value;
    }

    private string Note
    {
        get => txtNote.Text.Trim();
        set => txtNote.Text = value;
    }

    private string Type
    {
        get => tbType.Text;
        set => tbType.Text = value;
    }

    private void ShowProperties()
    {
        DataConnectorName = DataConnector!.Name;
        Note = DataConnector.Note;
        Type = DataConnector.DisplayName;
        _link = DataConnector.DocumentationLink;
        _control!.ShowProperties();
    }

    private void ShowScopeRow()
    {
        // The scope row appears only when editing a connector whose definition is read-only.
        var showScope = !_createMode && (_mapping?.GetIsReadOnly() ?? false);
        WpfUtil.SetVisibility(showScope, tbScope);
        if (showScope)
        {
            tbScope.Text = DataConnector!.ConnectorCredentialScope == ConnectorCredentialScope.Global
                ? LocalizeText(ResourceStrings.ResolveString(548588154))
                : LocalizeText(ResourceStrings.ResolveString(548588204));
        }
    }

    private void SetVisibilityOfTestButton()
    {
        WpfUtil.SetVisibility(_control!.CanTest, btnTest);
    }

    private async void Test()
    {
        // Disabling the whole window blocks OK, Cancel and a second test while the editor's test
        // runs.
        IsEnabled = false;
        await _control!.Test();
        IsEnabled = true;
    }

    public bool Validate()
    {
        if (!txtName.ValidateInput(ResourceStrings.ResolveString(548654264), false, null, false)) return false;

        return _control!.Validate();
    }

    private void Apply()
    {
        // Transfer the values from dialog to the data connector

        // Name and Note available for all data connectors
        DataConnector!.Name = DataConnectorName;
        DataConnector.Note = Note;
        DataConnector.DocumentationLink = _link;
        if (_createMode)
            DataConnector.ConnectorCredentialScope = _createScope;

        // Setup the data connector configuration from the control
        _control!.Apply();
    }

    /// <summary>
    /// Called when the OK button is clicked on the dialog.
    /// </summary>
    private bool Accept()
    {
        // Read-only or otherwise non-editable connectors: allow OK to close without touching settings.
        if (!DataConnector!.IsEditable
            || IsUnsupportedCapsuleFallback)
        {
            return true;
        }

        try
        {
            var policyRestrictedEditor = EditorPolicy?.GetMode() == CredentialMode.RestrictedEditor;

            // The before-change check runs only when editing under a non-restricted policy;
            // returning false aborts the save with the dialog still open.
            if (!_createMode && !policyRestrictedEditor && BeforeChangeCallback != null)
            {
                if (!BeforeChangeCallback()) return false;
            }

            if (!Validate()) return false;
            // Apply copies the dialog values onto the connector before the create or update
            // override persists it.
            Apply();

            Mouse.OverrideCursor = Cursors.Wait;

            if (_createMode)
            {
                CreateOverride(DataConnector);
            }
            else
            {
                UpdateOverride(DataConnector);
            }

            Mouse.OverrideCursor = null;
            return true;
        }
        catch (Exception ex1)
        {
            // Only the first inner exception of an AggregateException is logged and shown.
            if (ex1 is AggregateException ex2)
                ex1 = ex2.InnerExceptions[0];
            // The wait cursor is reset on failure too, since the assignment after a successful
            // save is skipped.
            Mouse.OverrideCursor = null;

            Loggers.Connectors
                .Error(ex1, _createMode ? "Create data connector" : "Update data connector");
            ExceptionDialog.ShowException(ex1, _createMode ? Strings.DataConnectors_Dialog_ErrorCreatingDataConnector : Strings.DataConnectors_Dialog_ErrorUpdatingDataConnector, this);
            return false;
        }
    }

    #region Abstract Methods

    protected abstract void CreateOverride(DataConnectorBase dataConnector);

    protected abstract void UpdateOverride(DataConnectorBase dataConnector);

    #endregion
}
