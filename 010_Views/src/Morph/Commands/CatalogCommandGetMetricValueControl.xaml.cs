/*
 * Edits a catalog command's item path and append-column flag in a WPF control. ShowProperties
 * loads the command's values into the controls, GetPropertyChanges reports which ones now differ,
 * and Apply writes them back onto the command. The ItemPath and AppendColumn properties read
 * straight from the controls, so each step sees whatever is currently on screen.
 */
using Morph.CSContracts.Commands;
using Morph.WpfCommon.Utilities;
using System.Windows;

namespace Morph.Commands
{
    internal partial class CatalogCommandGetMetricValueControl
    {
        public CatalogCommandGetMetricValueControl(CatalogCommandGetMetricValue command) : base(command)
        {
            InitializeComponent();
        }

        public CatalogCommandGetMetricValue CastedCommand => (CatalogCommandGetMetricValue)GetCommand();

        public override void ShowProperties()
        {
            // Binds a clone rather than the command's own asset definition, so GetPropertyChanges
            // still has the command's untouched value to compare against.
            ItemPath = CastedCommand.ItemPath.Clone();
            AppendColumn = CastedCommand.AppendColumn;
            SetControlsVisibility();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!ItemPath.Equals(CastedCommand.ItemPath))
            {
                // Each differing property is recorded with its old value taken from the command
                // and its new value taken from the control.
                propertyChanges.AddItem(CastedCommand, nameof(CatalogCommandGetMetricValue.ItemPath), CastedCommand.ItemPath, ItemPath);
            }
            if (!AppendColumn.Equals(CastedCommand.AppendColumn))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CatalogCommandGetMetricValue.AppendColumn), CastedCommand.AppendColumn, AppendColumn);
            }
        }

        private void SetControlsVisibility()
        {
            this.ResizeToScreen();
        }

        public override void Apply()
        {
            CastedCommand.ItemPath = ItemPath;
            CastedCommand.AppendColumn = AppendColumn;
        }

        public override void Dispose()
        {
            // Stops any asset load the item control still has running when this editor is
            // disposed.
            ctlItem.CancelPendingLoad();
        }

        Morph.CSContracts.Actions.CatalogAssetDefinition ItemPath
        {
            // The setter binds the asset together with the first input, not just the asset alone.
            get => ctlItem.Asset; set => ctlItem.BindAsset(value, GetFirstInput());
        }

        bool AppendColumn
        {
            // A null (indeterminate) check state counts as false.
            get => chkAppendColumn.IsChecked.GetValueOrDefault();
            set => chkAppendColumn.IsChecked = value;
        }
    }
}
