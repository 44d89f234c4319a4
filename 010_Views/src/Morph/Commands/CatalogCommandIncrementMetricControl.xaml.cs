/*
 * Edits a catalog command's item path and increment value in a WPF control, in the same show,
 * compare and apply order. ShowProperties fills the controls from clones of the command's values,
 * and GetPropertyChanges records each property whose control value differs from the command. Apply
 * copies both values back onto the command, and Dispose cancels any pending item load.
 */
using Morph.WpfCommon.Utilities;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;

namespace Morph.Commands
{
    internal partial class CatalogCommandIncrementMetricControl
    {
        public CatalogCommandIncrementMetricControl(CatalogCommandIncrementMetric command) : base(command)
        {
            InitializeComponent();
            // The value editor is set up without its list option.
            ctlValue.HideListOption();
        }

        public CatalogCommandIncrementMetric CastedCommand => (CatalogCommandIncrementMetric)GetCommand();

        public override void ShowProperties()
        {
            ItemPath = CastedCommand.ItemPath.Clone();
            // Cloned like the path, so the command's own value stays the baseline for comparison
            // until Apply.
            Value = CastedCommand.Value.Clone();
            SetVisibilityOfControls();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!ItemPath.Equals(CastedCommand.ItemPath))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CatalogCommandIncrementMetric.ItemPath), CastedCommand.ItemPath, ItemPath);
            }
            if (!Value.Equals(CastedCommand.Value))
            {
                // Only changed values are added, each with the command's value as old and the
                // control's value as new.
                propertyChanges.AddItem(CastedCommand, nameof(CatalogCommandIncrementMetric.Value), CastedCommand.Value, Value);
            }
        }

        public override void Apply()
        {
            CastedCommand.ItemPath = ItemPath;
            CastedCommand.Value = Value;
        }

        private void SetVisibilityOfControls()
        {
            this.ResizeToScreen();
        }

        Morph.CSContracts.Actions.CatalogAssetDefinition ItemPath
        {
            get => ctlItem.Asset;  set => ctlItem.BindAsset(value, GetFirstInput());
        }

        TypifiedText Value
        {
            // The setter hands the value and the first input to the value editor through
            // SetValueWithColumns.
            get => ctlValue.TypifiedText; set => ctlValue.SetValueWithColumns(value, GetFirstInput());

        }

        public override void Dispose()
        {
            ctlItem.CancelPendingLoad();
        }

    }
}
