/*
 * Edits a sliding aggregation action through a WPF form. ShowPropertiesOverride copies the
 * action's values into the controls, GetPropertyChangesOverride records each control value that
 * differs from the action as a named old/new pair, and Apply writes every value back. The private
 * properties at the bottom are the only bridge between widgets and action fields, so the diff and
 * the apply both read through them. The group column picker is shown only while the in-groups box
 * is checked, and the container is resized whenever that changes.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class SlidingAggregationActionControl : ActionEditorBase
    {
        public SlidingAggregationActionControl()
        {
            InitializeComponent();

            // Offset is later read and written as the selected index cast to the enum, so the
            // option order here must follow the enum's numeric order.
            rsOffset.SetEnumOptionsExcept<SlidingAggregationOffset>(null);
        }

        public SlidingAggregationAction CastedAction => (SlidingAggregationAction)Action;

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label appears only while the first input has not been calculated.
            WpfUtil.SetVisibility(Action.IsFirstInputCalculated == false, lblPrevalidation);

            NewColumnName = CastedAction.NewColumnName;
            cboTargetColumnName.LoadItemsFromStrings(GetKnownColumns(CastedAction.TargetColumnName), CastedAction.TargetColumnName, false);
            Aggregation = CastedAction.Aggregation;
            WindowSize = CastedAction.WindowSize.Clone();
            Offset = CastedAction.Offset;
            InGroups = CastedAction.InGroups;

            // Only a calculated first input has a dataset whose field names can be offered.
            // Otherwise the picker runs in limited mode with no field list and only the stored
            // group columns.
            if (Action.IsFirstInputCalculated)
            {
                ctlGroupColumns.LimitedMode = false;
                ctlGroupColumns.Initialize(
                    CastedAction.FirstInput.Dataset.FieldNames,
                    CastedAction.GroupColumns, true);
            }
            else
            {
                ctlGroupColumns.LimitedMode = true;
                ctlGroupColumns.Initialize(null,
                    CastedAction.GroupColumns, true);
            }

            // Runs last so the visibility reflects the InGroups value just loaded.
            SetAvailabilityOfControls();
        }

        public override void SetInitialFocus()
        {
            txtNewColumnName.Focus();
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (NewColumnName != CastedAction.NewColumnName)
            {
                propertyChanges.AddItem(nameof(NewColumnName), CastedAction.NewColumnName, NewColumnName);
            }
            if (TargetColumnName != CastedAction.TargetColumnName)
            {
                propertyChanges.AddItem(nameof(TargetColumnName), CastedAction.TargetColumnName, TargetColumnName);
            }
            if (Aggregation != CastedAction.Aggregation)
            {
                propertyChanges.AddItem(nameof(Aggregation), CastedAction.Aggregation, Aggregation);
            }
            if (WindowSize.Equals(CastedAction.WindowSize) == false)
            {
                propertyChanges.AddItem(nameof(WindowSize), CastedAction.WindowSize, WindowSize);
            }
            if (Offset != CastedAction.Offset)
            {
                propertyChanges.AddItem(nameof(Offset), CastedAction.Offset, Offset);
            }
            if (InGroups != CastedAction.InGroups)
            {
                propertyChanges.AddItem(nameof(InGroups), CastedAction.InGroups, InGroups);
            }
            // The columns are compared as sets, so a change of order alone is not recorded as a
            // change.
            if (CollectionUtil.AreSetsEqual<string>(CastedAction.GroupColumns, GroupColumns, null) == false)
            {
                propertyChanges.AddItem(nameof(GroupColumns), CastedAction.GroupColumns, GroupColumns);
            }
        }

        public override void Apply()
        {
            CastedAction.NewColumnName = NewColumnName;
            CastedAction.TargetColumnName = TargetColumnName;
            CastedAction.Aggregation = Aggregation;
            CastedAction.WindowSize = WindowSize;
            CastedAction.Offset = Offset;
            CastedAction.InGroups = InGroups;
            // When InGroups is unchecked, GroupColumns is empty, so applying clears the stored
            // group columns.
            CastedAction.GroupColumns = GroupColumns;
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(InGroups, tbGroupColumns, ctlGroupColumns);
            Container.Resize();
        }

        /// <summary>
        /// The name is trimmed on read, so " Total " and "Total" compare equal in the diff.
        /// </summary>
        private string NewColumnName { get => txtNewColumnName.Text.Trim(); set => txtNewColumnName.Text = value; }
        private string TargetColumnName => cboTargetColumnName.SelectedValue;
        private SlidingAggregation Aggregation { get => cboAggregation.SelectedEnumValue<SlidingAggregation>(); set => cboAggregation.Initialize<SlidingAggregation>(value, null); }
        private TypifiedNumber WindowSize { get => numWindowSize.TypifiedNumber; set => numWindowSize.BindTo(value, GetFirstInput()); }
        private SlidingAggregationOffset Offset { get => (SlidingAggregationOffset)rsOffset.SelectedIndex; set => rsOffset.SelectedIndex = (int)value; }
        private bool InGroups { get => chkInGroups.IsChecked.Value; set => chkInGroups.IsChecked = value; }

        /// <summary>
        /// Builds a new collection on every read rather than handing out the picker's own
        /// selection.
        /// </summary>
        private StringCollection GroupColumns => InGroups == false ? new StringCollection() : new StringCollection(ctlGroupColumns.SelectedItems);

        /// <summary>
        /// This one handler serves both the Checked and Unchecked events, refreshing visibility and
        /// size.
        /// </summary>
        private void chkInGroups_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }
    }
}
