/*
 * Preview page for a web API import action. StartPreview validates the action and, when it is
 * valid, builds an ImportWebApiPreviewer and shows its preview text and first warning.
 * RequestPreview then sends the request and loads the resulting dataset into the grid. Two
 * cancellation sources keep the stages apart: CancelRequests stops both, while the Cancel button
 * and each new RequestPreview stop only the response fetch. Both async methods are async void, so
 * they catch exceptions themselves and report them in the UI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.WebRequests;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Views;

internal sealed partial class ImportWebApiPreviewPage: UserControl, IActionEditor {
   private ImportWebApiPreviewer previewer;
   private ImportWebApiAction webApiAction;
   private CancellationTokenSource previewRequestAsyncCancellationTokenSource;
   private CancellationTokenSource getResponseAsyncCancellationTokenSource;

   public ImportWebApiPreviewPage() {
      InitializeComponent();
   }

   public async void StartPreview(WebLocationDataConnector dataConnector, Project project, ImportWebApiAction action) {
      // A local source lets the cancellation handler tell whether this call is still the latest
      // one.
      var requestSource = new CancellationTokenSource();
      try {
         // Cancels any earlier preview and fetch before a new action replaces the current one.
         CancelRequests();
         HideQueryMessage();
         // Cleared first, so a failed validation leaves no stale previewer for RequestPreview to
         // use.
         previewer = null;
         webApiAction = action;
         ErrorCollection errors = new ErrorCollection();

         previewRequestAsyncCancellationTokenSource = requestSource;
         webApiAction.ValidateProperties(errors);
         // A connector web location with no connector supplied cannot render data, so a configured
         // connector definition is reported as a validation error.
         if (webApiAction.WebLocationDefinition.Type == WebLocationType.DataConnector && dataConnector == null && !webApiAction.DataConnectorDefinition.IsEmpty) {
            errors.Add(new Error(Localizer.Localize("The Action is configured for Data Connector but Action doesn't render any data")));
         }
         if (!errors.IsSuccess) {
            ResponseTextBox.Text = errors.ConcatMessages(Environment.NewLine);
         } else {
            previewer = new ImportWebApiPreviewer(webApiAction, dataConnector, project);

            // Item1 fills the response box, and Item2 holds the warnings, of which SetQueryMessage
            // shows only the first.
            var response = await previewer.PreviewRequestAsync(previewRequestAsyncCancellationTokenSource.Token);
            ResponseTextBox.Text = response.Item1;
            SetQueryMessage(response.Item2);
         }
         // MainPanel is enabled only when validation passed; an exception skips this line.
         WpfUtil.EnableControls(errors.IsSuccess, MainPanel);
      }
      catch (OperationCanceledException) {
         // A cancelled older call must not blank text written by a newer call, so only the current
         // source clears the box.
         if (previewRequestAsyncCancellationTokenSource == requestSource) {
            ResponseTextBox.Text = String.Empty;
         }
      }
      catch (Exception ex) {
         ResponseTextBox.Text = ex.Message;
      }
   }

   public void Reset() {
      CancelRequests();
      webApiAction = null;
      ResponseTextBox.Clear();
      DatasetPanel.ClearGrid();
   }

   public void CancelRequests() {
      previewRequestAsyncCancellationTokenSource?.Cancel();
      getResponseAsyncCancellationTokenSource?.Cancel();
   }

   /// <summary>
   /// Only the response fetch is cancelled, and a running StartPreview continues.
   /// </summary>
   private void CancelPreviewRequest() {
      getResponseAsyncCancellationTokenSource?.Cancel();
   }

   private async void RequestPreview() {
      try {
         CancelPreviewRequest();
         // With no previewer, the method returns before the panel restore at the end.
         if (previewer == null) {
            DatasetPanel.ClearGrid();
            return;
         }
         // A fresh source is needed for each request because the previous one has just been
         // cancelled.
         getResponseAsyncCancellationTokenSource = new CancellationTokenSource();
         WpfUtil.SetVisibility(false, MainPanel);
         WpfUtil.SetVisibility(true, LoadingPanel);

         // Cancelling during this 50 ms delay throws OperationCanceledException, which clears the
         // grid and restores the panels without sending a request.
         await Task.Delay(50, getResponseAsyncCancellationTokenSource.Token);
         if (!getResponseAsyncCancellationTokenSource.Token.IsCancellationRequested) {
            WpfUtil.SetVisibility(true, ResultsHost);
            WpfUtil.SetVisibility(false, DatasetPanel);
         }
         var response = await previewer.SendRequestAndFormatResponseAsync(getResponseAsyncCancellationTokenSource.Token);
         var dataset = response.Item1;
         // Only Item1 of the response is used here.
         DatasetPanel.LoadDataset(dataset);
      }
      catch (OperationCanceledException) {
         DatasetPanel.ClearGrid();
      }
      catch (Exception ex) {
         DatasetPanel.ClearGrid();
         // The error message is shown through the grid's search text.
         DatasetPanel.SetSearchText(ex.Message);
      }
      // Runs after success, cancellation or error, hiding the loading views and showing the grid
      // and main panel again.
      WpfUtil.SetVisibility(false, ResultsHost, LoadingPanel);
      WpfUtil.SetVisibility(true, DatasetPanel, MainPanel);
   }

   private void btnCancel_Click(object sender, RoutedEventArgs e) {
      CancelPreviewRequest();
   }

   private void btnRequestPreview_Click(object sender, RoutedEventArgs e) {
      RequestPreview();
   }

   public FontSizeSetting TableFontSize { get => DatasetPanel.GetGridSettings(); set => DatasetPanel.SetGridSettings(value); }

   private void SetQueryMessage(Warning[] warnings) {
      // Null or empty warnings hide the message.
      if (!CollectionUtil.IsListNullOrEmpty(warnings)) {
         ErrorText.Text = warnings[0].Message;
         WpfUtil.SetVisibility(true, ErrorText);
      } else {
         HideQueryMessage();
      }
   }

   private void HideQueryMessage() {
      ErrorText.Text = string.Empty;
      WpfUtil.SetVisibility(false, ErrorText);
   }
}
