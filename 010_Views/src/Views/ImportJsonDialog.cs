/*
 * Edits a list-tables SQL command. A checkbox chooses whether a schema is used, and a text box
 * holds the schema name. The text box has an action button that loads schemas from the data
 * connector on a background task and lets the user pick one. ShowProperties copies the command's
 * values into the controls, GetPropertyChanges reports any differences, and Apply writes the
 * control values back. One shared cancellation source lets a new load, or Dispose, cancel a load
 * that is still running.
 */
using System;

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Morph.Controls;

namespace Views
{

  internal sealed partial class SqlListTablesDialog : DataPanelBase
  {
    /// <summary>
    /// Replaced on every load, and cancelled by CancelLoading before it is replaced and again on
    /// Dispose.
    /// </summary>
    private CancellationTokenSource loadCancellation;

    public SqlListTablesDialog()
    {
      InitializeComponent();
      this.schemaTextBox.SetActionEnabled(true);
      this.schemaTextBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),  ResourceStrings.ResolveString(548580018),     new Func<string,  System.Threading.Tasks.Task<string>>(this.PickSchemaAsync));
      // The button was enabled unconditionally above; this call leaves it enabled only when a data
      // connector is present.
      this.UpdateActionEnabled();
    }

    public Morph.CSContracts.Commands.SqlCommandListTables GetCommand()
    {
      return (Morph.CSContracts.Commands.SqlCommandListTables)this.GetSqlCommand();
    }

    public override void ShowProperties()
    {
      this.SetUseSchema(this.GetCommand().UseSchema);
      this.SetSchema(this.GetCommand().Schema);
      this.UpdateSchemaVisibility();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      if (this.GetUseSchema() != this.GetCommand().UseSchema)
        changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548580000), this.GetCommand().UseSchema, this.GetUseSchema());
      // GetSchema trims the text, so spaces typed around a name do not count as a change.
      if (this.GetSchema() != this.GetCommand().Schema)
        changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548579920), this.GetCommand().Schema, this.GetSchema());
    }

    public override void Apply()
    {
      this.GetCommand().UseSchema = this.GetUseSchema();
      this.GetCommand().Schema = this.GetSchema();
    }

    public override void SetDataConnectorOverride(Morph.CSContracts.DataConnectors.DbDataConnectorBase connector)
    {
      // The connector passed in is not used here; only the action button's state is refreshed.
      this.UpdateActionEnabled();
    }

    public override void Dispose()
    {
      this.CancelLoading();
    }

    private void CancelLoading()
    {
      this.loadCancellation?.Cancel();
    }

    private async Task<string> PickSchemaAsync(string currentSchema)
    {
      // This is null when there is no connector or when loading failed or was cancelled, so the
      // picker is skipped.
      List<string> schemas = await this.LoadSchemasAsync();
      if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(schemas))
      {
        object selected = currentSchema;
        // The picker writes the choice back through selected. Null is returned when the list is
        // empty or the picker is not confirmed.
        if (ListPickerDialog.ShowPicker(schemas,  ref selected,  null,  ResourceStrings.ResolveString(548580018),  Window.GetWindow(this)))
          return selected.ToString();
      }
      return null;
    }

    private async Task<List<string>> LoadSchemasAsync()
    {
      if (this.GetDataConnector() == null)
        return null;
      try
      {
        // Cancelling first stops an earlier load before its source is replaced.
        this.CancelLoading();
        this.loadCancellation = new CancellationTokenSource();
        Mouse.OverrideCursor = Cursors.Wait;
        // The blocking dialog gets the cancellation source so the user can stop the load from it.
        DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548580059),  this.loadCancellation,  null,  200);
        Morph.DataDrivers.Database.DataReaders.DataReaderBase reader = Morph.DataDrivers.Database.DataReaders.DataReadersFactory.CreateReader(this.GetDataConnector());
        List<string> schemas = null;
        await Task.Run(() =>
        {
          // The token is also passed to the reader, so it can stop mid-query.
          schemas = reader.GetFilteredSchemas(this.loadCancellation.Token);
        },  this.loadCancellation.Token);
        DialogLauncher.OnDialogClosed();
        Mouse.OverrideCursor = null;
        // An empty or null result shows an error but is still returned, and PickSchemaAsync then
        // skips the picker.
        if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(schemas))
          MessageDialogs.ShowError(ResourceStrings.ResolveString(548580034),  (DependencyObject)this);
        return schemas;
      }
      catch (OperationCanceledException)
      {
        // On cancellation the dialog is closed and the cursor restored, without any error message.
        DialogLauncher.OnDialogClosed();
        Mouse.OverrideCursor = null;
      }
      catch (Exception ex)
      {
        DialogLauncher.OnDialogClosed();
        Mouse.OverrideCursor = null;
        MessageDialogs.ShowError(ResourceStrings.ResolveString(548580064) + ex.Message,  (DependencyObject)this);
      }
      return null;
    }

    private void UpdateActionEnabled()
    {
      this.schemaTextBox.SetActionEnabled(this.GetDataConnector() != null);
    }

    private void UpdateSchemaVisibility()
    {
      Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.GetUseSchema(),  new System.Windows.UIElement[]
      {
        this.schemaTextBox
      });
      // The actions layout is resized after the schema box is shown or hidden.
      this.GetActions().Resize();
    }

    private bool GetUseSchema()
    {
      // IsChecked.Value throws if the checkbox is ever in the indeterminate (null) state.
      return this.useSchemaCheckBox.IsChecked.Value;
    }

    private void SetUseSchema(bool useSchema)
    {
      this.useSchemaCheckBox.IsChecked = useSchema;
    }

    private string GetSchema()
    {
      return this.schemaTextBox.Text.Trim();
    }

    private void SetSchema(string schema)
    {
      this.schemaTextBox.Text = schema;
    }

    private void UseSchemaCheckBox_Click(object sender,  System.Windows.RoutedEventArgs e)
    {
      this.UpdateSchemaVisibility();
    }
  }
}
