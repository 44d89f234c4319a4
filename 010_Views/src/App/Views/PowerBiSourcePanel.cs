/*
 * Wraps a pick-style editor for one Power BI value. The pick button is enabled only while the
 * connector reports an earlier authorization, and the list of choices is fetched through
 * ValueFetcher using the connector and the cancellation-source factory. Edits raise ValueChanged,
 * except while SetTypifiedText binds a value, which the isUpdating flag suppresses. The stored
 * metadata dataset is used both for binding and for resolving the text against project parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

#nullable disable
namespace App.Views
{
  internal sealed partial class PowerBiSourcePanel : UserControl
  {
    private Func<CancellationTokenSource> cancellationTokenSourceFactory;
    private MetaDataset metaDataset;
    private bool isUpdating;
    private PowerBiDataConnector powerBiConnector;

    public PowerBiSourcePanel()
    {
      this.InitializeComponent();
      this.Editor.HideChoiceMode();
      this.Editor.SetParameterKind(HelperKind.Pick);
      this.Editor.SetDialogTitle(StringResources.Get(1620421614));
      this.Editor.SetItemsLoader(new Func<Task<List<string>>>(this.LoadValuesAsync));
    }

    public Func<CancellationTokenSource> GetCancellationTokenSourceFactory()
    {
      return this.cancellationTokenSourceFactory;
    }

    public void SetCancellationTokenSourceFactory(Func<CancellationTokenSource> e)
    {
      this.cancellationTokenSourceFactory = e;
    }

    public MetaDataset GetMetaDataset()
    {
      return this.metaDataset;
    }

    public void SetMetaDataset(MetaDataset e)
    {
      this.metaDataset = e;
    }

    public bool IsValid()
    {
      return this.Editor.ValidateInput(StringResources.Get(1620421542), (Action) null);
    }

    public void RefreshValue()
    {
      this.Editor.SetPickButtonEnabled(this.IsConnectorAuthorized());
    }

    public string ReadTypifiedText()
    {
      try
      {
        string textValue = this.Editor.TypifiedText.GetTextValue(AppContext2.GetProject().Parameters, this.GetMetaDataset());
        // Empty text and any exception both show an error and return null, so callers treat null
        // as failure.
        if (string.IsNullOrEmpty(textValue))
        {
          MessageDialogs.ShowError(StringResources.Get(1620421462), (DependencyObject) this);
          return (string) null;
        }
        return textValue;
      }
      catch (Exception ex)
      {
        MessageDialogs.ShowError(StringResources.Get(1620421481) + ex.Message, (DependencyObject) this);
      }
      return (string) null;
    }

    private void OnEditorValueChanged(object e, EventArgs s)
    {
      // Skips changes caused by SetTypifiedText, so loading a value from code does not report an
      // edit.
      if (this.isUpdating)
        return;
      this.RefreshValue();
      this.OnValueChanged(EventArgs.Empty);
    }

    public async Task<List<string>> LoadValuesAsync()
    {
      return await ValueFetcher.FetchAsync(this.powerBiConnector, this.GetCancellationTokenSourceFactory(), (DependencyObject) this);
    }

    public bool HasTypifiedValue()
    {
      // False when the editor has no TypifiedText at all.
      if (this.GetTypifiedText() != null)
        return this.GetTypifiedText().HasValue;
      return false;
    }

    public TypifiedText GetTypifiedText()
    {
      return this.Editor.TypifiedText;
    }

    public void SetTypifiedText(TypifiedText e)
    {
      this.isUpdating = true;
      // Uses the dataset stored by SetMetaDataset, which therefore has to be set before this call.
      this.Editor.BindWithMetaData(e, this.GetMetaDataset());
      this.isUpdating = false;
      this.RefreshValue();
    }

    public GridLength EditorWidth
    {
      get
      {
        return this.EditorColumn.Width;
      }
      set
      {
        this.EditorColumn.Width = value;
      }
    }

    public PowerBiDataConnector GetPowerBiConnector()
    {
      return this.powerBiConnector;
    }

    public void SetPowerBiConnector(PowerBiDataConnector e)
    {
      this.powerBiConnector = e;
      // A null connector, or one not yet authorized, disables the pick button.
      this.RefreshValue();
    }

    private bool IsConnectorAuthorized()
    {
      // WasAuthorized is read only when RefreshValue runs, so picking stays disabled after a later
      // authorization until RefreshValue runs again or a connector is set.
      if (this.powerBiConnector != null)
        return this.powerBiConnector.WasAuthorized;
      return false;
    }

    public event EventHandler ValueChanged;

    protected void OnValueChanged(EventArgs e)
    {
      // Raised with this panel as the sender. The null-conditional call does nothing when there
      // are no subscribers.
      this.ValueChanged?.Invoke((object) this, e);
    }
  }
}
