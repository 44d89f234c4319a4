using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using LowercaseStrings;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataCatalog;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.DataDrivers.Hibc;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for DataCatalogEditor.xaml
    /// </summary>
    internal sealed partial class DataCatalogEditor : UserControl
    {
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public DataCatalogEditor()
        {
            this.InitializeComponent();
            this.Loaded += this.ControlLoaded;

            // Caps the top-left pane so the other pane keeps at least its minimum size: with width
            // 800, middle 5, right minimum 200 and right margin 10, the left column may be at most
            // 585.
            this.SizeChanged += (sender, e) =>
            {
                var maxColumnOneWidth = Math.Max(0, e.NewSize.Width - this.MiddleColumn.ActualWidth -
                                        this.RightColumn.MinWidth - this.CatalogManager.Margin.Right);
                this.LeftColumn.MaxWidth = maxColumnOneWidth;
                // Shrinks the left column only when the window is now too narrow for it; otherwise
                // the user's splitter position stays.
                if (e.NewSize.Width < this.LeftColumn.ActualWidth + this.MiddleColumn.ActualWidth + this.RightColumn.MinWidth)
                {
                    this.LeftColumn.Width = new GridLength(maxColumnOneWidth);
                }

                // The 15 units reserve space below the panes. The result is kept at zero or more in a
                // very small window, since MaxHeight and GridLength reject negative values.
                var maxRowOneHeight = Math.Max(0, e.NewSize.Height - this.MiddleRow.ActualHeight - this.BottomRow.MinHeight - 15);
                this.TopRow.MaxHeight = maxRowOneHeight;
                if (e.NewSize.Height < this.TopRow.ActualHeight + this.MiddleRow.ActualHeight + this.BottomRow.MinHeight)
                {
                    this.TopRow.Height = new GridLength(maxRowOneHeight);
                }
            };
        }

        /// <summary>
        /// Load a sample Data Catalog Item into the editor
        /// </summary>
        public void LoadCatalogItem()
        {
            // The module must be set before the item is loaded, because text previews resolve
            // parameters from the current module.
            this.CatalogManager.SetModule(AppServices.GetCurrentModule());

            var dci = new DataCatalogItem
            {
                DataViewCategoryName = @"Test Catalog",
                Name = @"Test Catalog Item #1",
                Description = @"Short description.",
                LongDescription = @"Longer description.",
            };
            dci.ParameterNames.Add("file_path");
            dci.FieldMetadata.Add(new FieldMetadataItem
            {
                ColumnName = @"TestInt",
                Description = string.Empty,
                DataRole = FieldDataRole.Key,
                DataType = FieldDataType.Integer,
            });
            dci.FieldMetadata.Add(new FieldMetadataItem
            {
                ColumnName = @"TestString",
                Description = @"Some sample string field",
                DataRole = FieldDataRole.Property,
                DataType = FieldDataType.String
            });
            dci.FieldMetadata.Add(new FieldMetadataItem
            {
                ColumnName = @"TestDate",
                Description = @"Short description.",
                DataRole = FieldDataRole.Property,
                DataType = FieldDataType.Date
            });

            // Set the item before LoadFromItem, and the metadata before PopulateFromItem, since
            // each load reads what was just set.
            this.CatalogManager.SetItem(dci);
            this.CatalogManager.LoadFromItem();
            this.FieldGrid.SetItems(dci.FieldMetadata);
            this.FieldGrid.PopulateFromItem();

            this.UpdateTextControl();
            this.UpdateFieldGridVisibility();
        }

        /// <summary>
        /// Event handler for when the control is loaded
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">A RoutedEventArgs, not used</param>
        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // Layout sizes are restored on Loaded rather than in the constructor, so saved widths
            // apply after the grid exists and before the first resize cap.
            this.LoadConfiguration();
        }

        /// <summary>
        /// Event handler for when 'Save' is clicked
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">A RoutedEventArgs, not used</param>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // The in-memory configuration is updated first, then written to local storage;
            // swapping them would save the old sizes.
            this.SaveConfiguration();
            AppServices.GetConfigurationService().SaveLocalConfiguration();
        }

        /// <summary>
        /// Event handler for when the secondary button is clicked
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">A RoutedEventArgs, not used</param>
        private void SecondaryPaneClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for when 'Results Type' has changed
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">An EventArgs, not used</param>
        private void ResultsTypeHasChanged(object sender, EventArgs e)
        {
            this.UpdateTextControl();
        }

        /// <summary>
        /// Event handler for when the selected table has changed
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">An ObjectEventArgs containing the new table</param>
        private void PreviewAsDatasetResultsHasChanged(object sender, ObjectEventArgs<Table> e)
        {
            this.ShowDatasetPreview(e.Object);
        }

        /// <summary>
        /// Event handler for when the server text has changed
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">An ObjectEventArgs containing the new typified text</param>
        private void PreviewAsPlainTextResultsHasChanged(object sender, ObjectEventArgs<TypifiedText> e)
        {
            this.ShowTextPreview(e.Object);
        }

        /// <summary>
        /// Event handler for when the mode has changed
        /// </summary>
        /// <param name="sender">An Object, not used</param>
        /// <param name="e">A StringEventArgs, not used</param>
        private void ModeHasChanged(object sender, StringEventArgs e)
        {
            this.UpdateFieldGridVisibility();
        }

        /// <summary>
        /// Load the configuration
        /// </summary>
        private void LoadConfiguration()
        {
            var configuration = AppServices.GetApplicationConfiguration().DataCatalogItemEditorConfiguration;

            this.SetColumnWidth(configuration.GetColumnWidth());
            this.SetRowHeight(configuration.GetRowHeight());
        }

        /// <summary>
        /// Save the configuration
        /// </summary>
        private void SaveConfiguration()
        {
            var configuration = AppServices.GetApplicationConfiguration().DataCatalogItemEditorConfiguration;

            configuration.SetColumnWidth(this.GetColumnWidth());
            configuration.SetRowHeight(this.GetRowHeight());
        }

        /// <summary>
        /// Toggle between dataset and text previews based on the result type of the item
        /// </summary>
        private void UpdateTextControl()
        {
            // The default (zero) result type means a table preview; any other value runs the
            // server text as a query.
            if (this.CatalogManager.GetResultType() == default(DataCatalogResultType))
            {
                this.StatusText.Text = S.Preview;
                this.ShowDatasetPreview(this.CatalogManager.GetSelectedTable());
            }
            else
            {
                this.StatusText.Text = S.Empty;
                this.ShowTextPreview(this.CatalogManager.GetServerFile());
            }
        }

        /// <summary>
        /// Gets whether the field metadata grid is shown
        /// </summary>
        /// <returns>True if the first mode is selected otherwise False</returns>
        private bool GetShowFieldMetadata()
        {
            return this.ModeSelector.SelectedIndex == 0;
        }

        /// <summary>
        /// Shows or hides the field metadata grid according to the selected mode
        /// </summary>
        private void UpdateFieldGridVisibility()
        {
            // The row splitter is hidden together with the grid so an empty top row cannot be
            // dragged.
            WpfUtil.SetVisibility(this.GetShowFieldMetadata(), new UIElement[] { this.FieldGrid, this.RowSplitter });
        }

        /// <summary>
        /// Display the dataset of the table (if any)
        /// </summary>
        /// <param name="previewedResults">A Table to display</param>
        private void ShowDatasetPreview(Table previewedResults)
        {
            // Clears the old dataset first so a failure or invalid output never leaves stale rows
            // on screen.
            this.DatasetPreviewView.DisplayDataset(null);
            try
            {
                if (previewedResults != null)
                {
                    if (previewedResults.IsOutputValid)
                    {
                        this.DatasetPreviewView.DisplayDataset(previewedResults.Output.Dataset);
                    }
                    else
                    {
                        this.DatasetPreviewView.DisplayMessages(S.MorphOutputsUnavailable);
                    }
                }
                else
                {
                    this.DatasetPreviewView.ClearPane();
                    this.DatasetPreviewView.DisplayMessages(S.NotConfigured);
                }
            }
            catch (Exception t)
            {
                this.DatasetPreviewView.ClearPane();
                this.DatasetPreviewView.DisplayMessages(t.Message);
            }
            finally
            {
                // Counts are refreshed on every path, including errors, so they match what is
                // displayed.
                this.DatasetPreviewView.UpdateCounts();
            }
        }

        /// <summary>
        /// Run the text as a query on the server and display the resulting dataset
        /// </summary>
        /// <param name="previewedResultsTypifiedText">A TypifiedText to run</param>
        private async void ShowTextPreview(TypifiedText previewedResultsTypifiedText)
        {
            this.DatasetPreviewView.DisplayDataset(null);
            var token = CancellationToken.None;
            try
            {
                // Cancels the query still running from an earlier call so its late result does not
                // replace the newer one.
                this.cancellationTokenSource?.Cancel();
                // A null text throws here and the message is shown in the pane.
                var previewedResultsText = previewedResultsTypifiedText.GetTextValue(AppServices.GetCurrentModule().Parameters, null);

                this.cancellationTokenSource = new CancellationTokenSource();
                token = this.cancellationTokenSource.Token;
                var session = new ConnectorSession();
                await session.ConnectAsync(ConnectorHostProvider.GetCurrent().CreateConnector());

                var connection = new MorphServerConnection(session.GetApiClient(), session.GetApiSession());

                // Uses this call's own token; a cancelled earlier call ends in the cancellation
                // catch block and leaves the pane to the newer call.
                var queriedDataset = await DatasetImportDriver.RunQuickImportFromServerAsync(connection, previewedResultsText, token);

                this.DatasetPreviewView.DisplayDataset(queriedDataset);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                this.DatasetPreviewView.ClearPane();
                this.DatasetPreviewView.DisplayMessages(ex.Message);
            }
            finally
            {
                this.DatasetPreviewView.UpdateCounts();
            }
        }

        /// <summary>
        /// Gets the width of the first column
        /// </summary>
        /// <returns>The width as a string</returns>
        public string GetColumnWidth()
        {
            // Saved as text so star, pixel and auto lengths survive the round trip through
            // configuration.
            return ConfigurationUtil.GridLengthToString(this.LeftColumn.Width);
        }

        /// <summary>
        /// Sets the width of the first column
        /// </summary>
        /// <param name="value">The width as a string</param>
        public void SetColumnWidth(string value)
        {
            ConfigurationUtil.SetGridLengthFromString(value, width => this.LeftColumn.Width = width);
        }

        /// <summary>
        /// Gets the height of the first row
        /// </summary>
        /// <returns>The height as a string</returns>
        public string GetRowHeight()
        {
            return ConfigurationUtil.GridLengthToString(this.TopRow.Height);
        }

        /// <summary>
        /// Sets the height of the first row
        /// </summary>
        /// <param name="value">The height as a string</param>
        public void SetRowHeight(string value)
        {
            ConfigurationUtil.SetGridLengthFromString(value, height => this.TopRow.Height = height);
        }
    }
}
