/*
 * Hosts a connection-settings editor for database data connectors in a tab control. The tabs are a
 * General tab holding a TEditor instance, an optional Schemas tab, a Custom Properties tab and an
 * Advanced tab that may carry an extra control from a subclass. ShowProperties pushes the current
 * connector into every page. Validate checks the pages in tab order and switches to the first
 * failing one, and Apply writes the pages back. For testing, schema setup and database-name
 * lookup, ApplyTo copies the unsaved page values into a freshly created connector of the same
 * type, leaving the edited connector untouched.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

internal abstract class DataConnectorEditor2<TEditor> : DataConnectorEditor where TEditor : DataConnectorEditorBase
{
    /// <summary>
    /// When false, _schemasControl and _schemasTab stay null, which is why every use of them is
    /// guarded by this flag.
    /// </summary>
    private readonly bool _showSchemas;
    protected DataConnectorEditorBase _editor;
    private readonly Morph.DataConnectors.SchemasControl _schemasControl;
    private readonly KeyValuePairCollectionEditor _customPropertiesEditor;
    private readonly Morph.DataConnectors.AdvancedPropertiesControl _advancedPropertiesControl;
    private readonly TabControl _tabControl;
    private readonly TabItem _generalTab;
    private readonly TabItem _schemasTab;
    private readonly TabItem _customPropertiesTab;
    private readonly TabItem _advancedTab;
    private readonly Grid _advancedGrid;
    /// <summary>
    /// Control returned by GetAdditionalAdvancedPropertiesControl; null when a subclass adds none,
    /// hence the null-conditional calls.
    /// </summary>
    private DataConnectedControlBase _additionalAdvancedControl;
    /// <summary>
    /// Token source of the latest database-name lookup; a new lookup cancels the previous one
    /// before replacing it.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    public DataConnectorEditor2(bool showSchemas = true)
    {
        _showSchemas = showSchemas;
        _tabControl = new TabControl
        {
            Focusable = false,
            Background = (Brush)FindResource(ResourceStrings.ResolveString(548603395)),
            Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548588597)),
            Margin = new Thickness(10, 10, 10, 0),
            IsSynchronizedWithCurrentItem = true
        };
        // Activator.CreateInstance<TEditor> needs a public parameterless constructor on TEditor;
        // the editor's RequestedHeight then sets the height of the whole tab control.
        _editor = Activator.CreateInstance<TEditor>();
        _editor.Margin = new Thickness(0, 5, 0, 5);
        // The editor receives the name loader as a callback, and its value changes are forwarded
        // through OnChanged.
        _editor.SetSchemaNamesLoader(LoadDatabaseNamesAsync);
        _editor.AddValueChanged(OnEditorValueChanged);
        _tabControl.Height = _editor.RequestedHeight;
        _generalTab = new TabItem
        {
            Header = Localize(ResourceStrings.ResolveString(548586457)),
            Style = (Style)FindResource(ResourceStrings.ResolveString(548657577)),
            Content = _editor
        };
        _tabControl.Items.Add(_generalTab);
        if (_showSchemas)
        {
            _schemasControl = new Morph.DataConnectors.SchemasControl();
            _schemasTab = new TabItem
            {
                Header = Localize(ResourceStrings.ResolveString(548586440)),
                Style = (Style)FindResource(ResourceStrings.ResolveString(548657577)),
                Content = _schemasControl
            };
            _tabControl.Items.Add(_schemasTab);
            _schemasControl.GetPreConfiguredDataConnectorCallback = CreatePreConfiguredDataConnector;
        }
        _customPropertiesEditor = new KeyValuePairCollectionEditor
        {
            KeyHeaderText = Localize(ResourceStrings.ResolveString(548586490)),
            KeyName = ResourceStrings.ResolveString(548586475),
            ListName = ResourceStrings.ResolveString(548586391),
            Margin = new Thickness(10, 0, 10, 0)
        };
        _customPropertiesTab = new TabItem
        {
            Header = Localize(ResourceStrings.ResolveString(548586431)),
            Style = (Style)FindResource(ResourceStrings.ResolveString(548657577)),
            Content = _customPropertiesEditor
        };
        _tabControl.Items.Add(_customPropertiesTab);
        _advancedPropertiesControl = new Morph.DataConnectors.AdvancedPropertiesControl();
        _advancedGrid = new Grid();
        WpfUtil.AddGridRow(_advancedGrid, GridLength.Auto, null);
        WpfUtil.AddToGrid(_advancedPropertiesControl, _advancedGrid, 0, 0, 1, 1);
        _advancedTab = new TabItem
        {
            Header = Localize(ResourceStrings.ResolveString(548586407)),
            Style = (Style)FindResource(ResourceStrings.ResolveString(548657577)),
            Content = _advancedGrid
        };
        Grid.SetIsSharedSizeScope(_advancedTab, true);
        _tabControl.Items.Add(_advancedTab);
        // This virtual call runs during base construction, before any subclass constructor body,
        // so an override cannot rely on state set in that body.
        _additionalAdvancedControl = GetAdditionalAdvancedPropertiesControl();
        if (_additionalAdvancedControl != null)
        {
            _additionalAdvancedControl.Margin = new Thickness(0, 0, 0, 5);
            WpfUtil.AddGridRow(_advancedGrid, GridLength.Auto, null);
            // The extra control is placed in the second row added above, below the standard
            // advanced control.
            WpfUtil.AddToGrid(_additionalAdvancedControl, _advancedGrid, 0, 1, 1, 1);
        }
        Content = _tabControl;
    }
    private DbDataConnectorBase GetDbDataConnector()
    {
        // The explicit cast throws InvalidCastException if the assigned connector is not a
        // DbDataConnectorBase.
        return (DbDataConnectorBase)DataConnector;
    }
    private void SelectTab(TabItem item)
    {
        // UpdateLayout measures and arranges the newly selected tab's content synchronously
        // instead of waiting for the next layout pass.
        item.IsSelected = true;
        _tabControl.UpdateLayout();
    }
    public override bool CanTest => true;
    public override void OnLoaded()
    {
        if (_showSchemas)
        {
            DataConnectorEditorBase.ResetSchemaFilter(GetDbDataConnector());
        }
    }
    public override void ShowProperties()
    {
        _editor.DataConnector = GetDbDataConnector();
        if (_showSchemas)
        {
            _schemasControl.DataConnector = GetDbDataConnector();
        }
        // Custom properties are edited on a clone; the connector's own collection is replaced only
        // in Apply.
        _customPropertiesEditor.KeyValuePairCollection = GetDbDataConnector().CustomProperties.Clone();
        _advancedPropertiesControl.DataConnector = GetDbDataConnector();
        _editor.ShowProperties();
        if (_showSchemas)
        {
            _schemasControl.ShowProperties();
        }
        if (_additionalAdvancedControl != null)
        {
            _additionalAdvancedControl.DataConnector = GetDbDataConnector();
            _additionalAdvancedControl.OnDataConnectorChanged();
        }
    }
    public override bool Validate()
    {
        // Pages are checked in tab order and the first failure stops the chain; each validator
        // gets a callback that selects its own tab.
        if (!_editor.Validate(() => SelectTab(_generalTab)))
        {
            return false;
        }
        if (_showSchemas && !_schemasControl.Validate(SelectSchemasTab))
        {
            return false;
        }
        if (!_customPropertiesEditor.Validate(SelectCustomPropertiesTab))
        {
            return false;
        }
        if (!_advancedPropertiesControl.Validate(SelectAdvancedTab))
        {
            return false;
        }
        // With no additional control the expression is null, which is not false, so validation
        // passes.
        if (_additionalAdvancedControl?.TryRun(SelectAdvancedTab) == false)
        {
            return false;
        }
        return true;
    }
    public override void Apply()
    {
        _editor.Apply();
        if (_showSchemas)
        {
            _schemasControl.Apply();
        }
        // Unlike ApplyTo, this assigns the editor's collection itself rather than a clone.
        GetDbDataConnector().CustomProperties = _customPropertiesEditor.KeyValuePairCollection;
        _advancedPropertiesControl.Apply();
        _additionalAdvancedControl?.Initialize();
    }
    private void ApplyTo(DbDataConnectorBase dataConnector)
    {
        // Writes the current page values into another connector without modifying DataConnector,
        // which lets Test and the lookups use unsaved settings.
        _editor.ApplyTo(dataConnector);
        if (_showSchemas)
        {
            _schemasControl.ApplyTo(dataConnector);
        }
        dataConnector.CustomProperties = _customPropertiesEditor.KeyValuePairCollection.Clone();
        _advancedPropertiesControl.ApplyTo(dataConnector);
        _additionalAdvancedControl?.OnConnectorAssigned(dataConnector);
    }
    public override void OnClosed()
    {
        _editor.HandleClipboardChanged();
    }
    private void SelectSchemasTab()
    {
        SelectTab(_schemasTab);
    }
    private void SelectCustomPropertiesTab()
    {
        SelectTab(_customPropertiesTab);
    }
    private void SelectAdvancedTab()
    {
        SelectTab(_advancedTab);
    }
    private async Task<List<string>> LoadDatabaseNamesAsync()
    {
        List<string> databaseNames = new List<string>();
        // The lookup runs on a throwaway connector of the same type, created by type name with a
        // new id.
        DbDataConnectorBase connector = (DbDataConnectorBase)DbDataConnectorBase.Create(DataConnector.GetType().Name, Guid.NewGuid());
        try
        {
            // Cancelling first stops any lookup still running before its token source is replaced.
            _cancellationTokenSource?.Cancel();
            ApplyTo(connector);
            _cancellationTokenSource = new CancellationTokenSource();
            Mouse.OverrideCursor = Cursors.Wait;
            DialogLauncher.ShowBlockingDialog(Localize(ResourceStrings.ResolveString(548588666)), _cancellationTokenSource, GetOwnerWindow(), 200);
            // A cancelled lookup lands in the empty OperationCanceledException handler and returns
            // an empty list; any other error is shown in an exception dialog and also yields an
            // empty list.
            databaseNames = await TaskUtil.AddCancellationAndRun<List<string>>(connector.GetDatabaseNames, _cancellationTokenSource.Token, TaskCreationOptions.None, 0);
            DialogLauncher.OnDialogClosed();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            DialogLauncher.OnDialogClosed();
            Mouse.OverrideCursor = null;
            Views.ExceptionDialog.ShowException(ex, ResourceStrings.ResolveString(548588570), Window.GetWindow(this));
        }
        finally
        {
            // Runs on every path, so the dialog is closed and the wait cursor cleared whatever
            // happened.
            DialogLauncher.OnDialogClosed();
            Mouse.OverrideCursor = null;
        }
        return databaseNames;
    }
    public override Task Test()
    {
        // Without a connector nothing is tested. Otherwise Cancel runs first, and the test uses a
        // new connector carrying the original's Project plus the unsaved page values.
        if (DataConnector == null)
        {
            return Task.CompletedTask;
        }
        Cancel();
        if (!Validate())
        {
            return Task.CompletedTask;
        }
        DbDataConnectorBase connector = (DbDataConnectorBase)DbDataConnectorBase.Create(DataConnector.GetType().Name, Guid.NewGuid());
        connector.Project = DataConnector.Project;
        ApplyTo(connector);
        return ConnectionTester.TestConnectionAsync(connector, this);
    }
    private IDataConnectorWithSchemas CreatePreConfiguredDataConnector()
    {
        // Used as the schemas control's callback; returns null when any page fails validation,
        // otherwise a new connector built the same way as in Test.
        if (!Validate())
        {
            return null;
        }
        DbDataConnectorBase connector = (DbDataConnectorBase)DbDataConnectorBase.Create(DataConnector.GetType().Name, Guid.NewGuid());
        connector.Project = DataConnector.Project;
        ApplyTo(connector);
        return connector;
    }
    /// <summary>
    /// Subclasses override this to add a control below the standard advanced properties; it
    /// receives the connector in ShowProperties and through OnConnectorAssigned in ApplyTo.
    /// </summary>
    protected virtual DataConnectedControlBase GetAdditionalAdvancedPropertiesControl()
    {
        return null;
    }
    private void OnEditorValueChanged(object sender, StringEventArgs e)
    {
        OnChanged(e);
    }
}
