/*
 * A WPF catalog page for editing a Tableau asset result. Initialize fills a connector picker from
 * the asset's connector name, hands the asset to an options control and awaits its refresh. The
 * options control reports errors and successes through events that show or hide the message label.
 * Changing the connector selection passes the new Tableau connector to the options control.
 * Validation checks the picker and then the view selection, Reset writes the chosen connector and
 * option fields back into the asset, and Release cancels pending option work before the base
 * cleanup.
 */
namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Results;
    using Morph.CSContracts.DataConnectors;
    using Morph.DataDrivers.MorphServer;
    using Morph.Server.Sdk.Client;
    using Morph.Server.Sdk.Model;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal sealed partial class TableauAssetEditor : CatalogItemViewBase
    {
        public TableauAssetEditor(Morph.CSContracts.Catalog.CatalogItem item, Morph.CSContracts.Catalog.Results.CatalogResultBase result) :
                base(item, result)
        {
            this.InitializeComponent();
        }

        public Morph.CSContracts.Catalog.Results.TableauAssetResult GetTableauAsset()
        {
            // The cast throws if the result is another result type; a null result stays null,
            // which LoadDetailsAsync checks for.
            return (Morph.CSContracts.Catalog.Results.TableauAssetResult)(this.GetResult());
        }

        public override bool CanEdit()
        {
            return true;
        }

        public string GetDisplayName()
        {
            return StringTable.ResolveString(548550424);
        }

        // The catalog item window reads the tab header, fills the page, checks it and writes it back by
        // the names of CatalogItemViewBase.
        public override string GetDescription() => this.GetDisplayName();

        public override void Initialize() => this.LoadDetailsAsync();

        public override void Reset() => this.ApplyChanges();

        public override bool TryRun(System.Action action) => this.Validate(action);

        public async void LoadDetailsAsync()
        {
            // With no asset the picker and options control are left unfilled.
            if (this.GetTableauAsset() == null)
            {
                return;
            }

            this.connectorBox.Initialize(StringTable.ResolveString(548606677), null, this.GetTableauAsset().ConnectorName, true, false);
            this.connectorOptions.SetAsset(this.GetTableauAsset());
            // The refresh is awaited only after SetAsset, so it works on this asset.
            await this.connectorOptions.RefreshAsync();
        }

        public void ApplyChanges()
        {
            // This is a reference comparison with the picker's original item, so an unchanged
            // selection leaves ConnectorName as stored.
            if (this.connectorBox.GetSelectedItem() != this.connectorBox.GetOriginalItem())
            {
                this.GetTableauAsset().ConnectorName = this.GetDataConnector().Name;
            }

            // Option fields are copied back on every call, whether or not the connector changed.
            this.connectorOptions.CopyAssetToFields(this.GetTableauAsset());
        }

        private void OnConnectorOptionsError(object sender, ErrorEventArgs e)
        {
            this.ShowError(e.GetException());
        }

        private void OnConnectorOptionsSucceeded(object sender, System.EventArgs e)
        {
            // Passing null hands ShowError no exception, so a success can hide the label.
            this.ShowError(null);
        }

        public bool Validate(System.Action onFailed = null)
        {
            // The first failing check ends validation, so the view check runs only after a valid
            // connector selection.
            if (!this.connectorBox.ValidateSelection(StringTable.ResolveString(548551038), onFailed))
            {
                return false;
            }

            if (!this.connectorOptions.RequireViewSelected(onFailed))
            {
                return false;
            }

            return true;
        }

        public override void Release()
        {
            // Pending options work is cancelled first, so it does not go on after the page is
            // released.
            this.connectorOptions.CancelPending();
            base.Release();
        }

        private Morph.CSContracts.DataConnectors.TableauDataConnectorBase GetDataConnector()
        {
            return this.connectorBox.GetDataConnector<Morph.CSContracts.DataConnectors.TableauDataConnectorBase>();
        }

        private void OnConnectorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The label's current error state is passed along with the newly selected connector.
            this.connectorOptions.SetDataConnectorAsync(this.GetDataConnector(), this.messageLabel.IsErrorShown());
        }

        private void ShowError(System.Exception exception)
        {
            this.messageLabel.ShowException(exception, null, string.Empty);
            // The label is visible only if ShowException left non-empty text in it.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.messageLabel.Text), new System.Windows.UIElement[] { this.messageLabel });
        }
    }
}
