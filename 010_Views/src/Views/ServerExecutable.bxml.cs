/*
 * Edits a file result whose source is either a local file or a data connector, plus a connector
 * name and a file path. ReadFromResult copies the result into the controls and WriteToResult
 * copies them back, so the page must be read before it is written. The two radio buttons pick the
 * source, and UpdateVisibility shows the connector box, note and error label only for the
 * connector source. The path box's browse action opens a local file picker or a connector browser,
 * depending on that source.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal sealed partial class FileResultEditor : CatalogItemPageBase
{
   public FileResultEditor(CatalogItem item, CatalogResultBase result) : base(item, result)
   {
      this.InitializeComponent();
      // These two callbacks decide which connectors the combo box offers and matches.
      this.ConnectorComboBox.ExternalIsMatchCallback = ConnectorMatcher.IsSupportedByFileManager;
      this.ConnectorComboBox.ExternalMappingIsMatchCallback = ConnectorMatcher.IsCloudConnector;
      // Starts with no connector selected; SetConnectorName initializes it again with the stored
      // name.
      this.ConnectorComboBox.Initialize(string.Empty, null, null, false, false);
      this.LinkIndicator.Initialize();
      // The value returned by this delegate is the browse result; null is returned after an error
      // is shown.
      this.PathTextBox.ConfigureAsyncAction(ImageLoader.GetImage(StringTable.GetString(548614978)), StringTable.GetString(548615025), async path =>
      {
        try
        {
          if (this.GetSourceKind() == StaticFileResultSource.Local)
            return await PathResolver.PickAnyFileAsync(path, this.PathTextBox);
          // Connector source with no connector chosen: the current path comes back unchanged.
          if (this.ConnectorComboBox.GetSelection() == null)
            return path;
          DataConnectorBase connector = this.ConnectorComboBox.GetDataConnector();
          // The item's own partition wins; only a blank one falls back to the connector's default,
          // so a configured partition "A" is used even if the connector's default is "B".
          string partition = (this.GetCatalogItem().Configuration as ItemWithPartitionConfiguration)?.PartitionName;
          if (string.IsNullOrWhiteSpace(partition) && connector is IHasDefaultPartition withDefaultPartition)
            partition = withDefaultPartition.DefaultPartition;
          // The current path text becomes the browser title and the partition its starting path;
          // the call cannot be cancelled from here.
          return await ConnectorQueryService.BrowseAsync(this.ConnectorComboBox.GetDataConnector(), BrowseOptions.Create().WithFileSelection().WithTitle(path).WithPath(partition).WithOwnerWindow(Window.GetWindow(this)), CancellationToken.None);
        }
        catch (Exception ex)
        {
          MessageDialogs.ShowError(ex.Message, this);
          return null;
        }
      });
    }

   /// <summary>
   /// A result that is not a FileResult makes this cast throw.
   /// </summary>
   public FileResult GetFileResult() => (FileResult) this.GetResult();

   public override void ReadFromResult()
   {
      // The source is set first so UpdateVisibility at the end sees the restored choice.
      this.SetSourceKind(this.GetFileResult().Source);
      this.SetConnectorName(this.GetFileResult().ConnectorName);
      this.SetFilePath(this.GetFileResult().FilePath);
      this.UpdateVisibility();
    }

   public override void WriteToResult()
   {
      this.GetFileResult().Source = this.GetSourceKind();
      this.GetFileResult().ConnectorName = this.GetConnectorName();
      this.GetFileResult().FilePath = this.GetFilePath();
    }

   /// <summary>
   /// The connector check applies only to the connector source; the path is checked for both
   /// sources.
   /// </summary>
   public override bool Validate(Action onInvalid = null)
   {
      if (this.GetSourceKind() == StaticFileResultSource.Connector && !this.ConnectorComboBox.ValidateSelection(StringTable.GetString(548551038), null))
        return false;
      if (!this.PathTextBox.ValidateInput(StringTable.GetString(548551022), false, onInvalid, false))
        return false;
      return true;
    }

   private void OnSourceChecked(object sender, RoutedEventArgs e)
   {
      this.UpdateVisibility();
    }

   private void OnConnectorError(object sender, ErrorEventArgs e)
   {
      this.ShowConnectorError(e.GetException());
    }

   private void OnConnectorErrorCleared(object sender, EventArgs e)
   {
      this.ShowConnectorError(null);
    }

   private void OnConnectorSelectionChanged(object sender, SelectionChangedEventArgs e)
   {
      this.UpdateConnectorNote();
    }

   private void UpdateConnectorNote()
   {
      DataConnectorBase connector = this.ConnectorComboBox.GetDataConnector();
      this.ConnectorNoteView.Note = connector != null ? connector.Note : string.Empty;
      this.ConnectorNoteView.SetLink(connector?.DocumentationLink);
      // The note view is shown when either the note text or its link URL is non-empty.
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.ConnectorNoteView.Note) || !string.IsNullOrEmpty(this.ConnectorNoteView.GetUrl()), this.ConnectorNoteView);
    }

   private void ShowConnectorError(Exception exception)
   {
      // A null exception clears the label, then visibility is recomputed from the label text.
      this.ErrorLabel.SetError(exception, null, string.Empty);
      this.UpdateVisibility();
    }

   private void UpdateVisibility()
   {
      WpfUtil.SetVisibility(this.GetSourceKind() == StaticFileResultSource.Connector, this.ConnectorComboBox);
      // For a local source the note and error stay hidden whatever they contain.
      if (this.GetSourceKind() != StaticFileResultSource.Connector)
      {
        WpfUtil.SetVisibility(false, this.ConnectorNoteView, this.ErrorLabel);
        return;
      }
      this.UpdateConnectorNote();
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.ErrorLabel.Text), this.ErrorLabel);
    }

   public StaticFileResultSource GetSourceKind()
   {
      // An unset (null) radio state counts as unchecked, which means Local.
      return this.StaticSourceRadio.IsChecked.GetValueOrDefault() ? StaticFileResultSource.Connector : StaticFileResultSource.Local;
    }

   public void SetSourceKind(StaticFileResultSource source)
   {
      this.StaticSourceRadio.IsChecked = new bool?(source == StaticFileResultSource.Connector);
      this.LocalSourceRadio.IsChecked = new bool?(source == StaticFileResultSource.Local);
    }

   private string GetConnectorName() => this.ConnectorComboBox.GetDataConnectorName();

   private void SetConnectorName(string connectorName)
   {
      this.ConnectorComboBox.Initialize(string.Empty, null, connectorName, true, false);
    }

   /// <summary>
   /// The stored path is trimmed, so " a.txt " is written as "a.txt".
   /// </summary>
   public string GetFilePath() => this.PathTextBox.Text.Trim();

   public void SetFilePath(string filePath)
   {
      this.PathTextBox.Text = filePath;
    }
}
