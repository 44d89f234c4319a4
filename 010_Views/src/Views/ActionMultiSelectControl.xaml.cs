/*
 * Shows the workspace table's selected actions as a vertical list, one grid row per action plus an
 * extra row for any note, above copy, move and hide buttons. The table-taking constructor stores
 * the table control and sets the count text; OnLoaded then rebuilds the grid, sets the enabled
 * state and sizes the scroll area. Size changes re-run the sizing. Escape and the hide button both
 * close the panel through the panel context.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;
using Morph.CSContracts.CSBridge;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for ActionMultiSelectControl.xaml
    /// </summary>
    internal sealed partial class ActionMultiSelectControl : ProjectPanelBase
    {
        /// <summary>
        /// Assigned only by the table-taking constructor; the count text and OnLoaded read it
        /// through GetWorkspaceTable.
        /// </summary>
        private Morph.Controls.WorkspaceTableControl workspaceTable;

        public ActionMultiSelectControl()
        {
            InitializeComponent();
        }

        public ActionMultiSelectControl(Morph.Controls.WorkspaceTableControl control)
            : this()
        {
            SetWorkspaceTable(control);
            countText.Text = string.Format("{0} action(s) to multi-select on {1}", GetWorkspaceTable().SelectedActions.Count, control.Table.Name);
        }

        public Morph.Controls.WorkspaceTableControl GetWorkspaceTable()
        {
            return workspaceTable;
        }

        private void SetWorkspaceTable(Morph.Controls.WorkspaceTableControl value)
        {
            workspaceTable = value;
        }

        private void ActionMultiSelectControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustScrollHeight();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The key is still passed on to the base handler after the panel is hidden.
            if (e.Key == Key.Escape)
            {
                HidePopup();
            }
            base.OnPreviewKeyDown(e);
        }

        private void AdjustScrollHeight()
        {
            // Before layout the height is 0, so sizing is skipped until a later size change.
            if (ActualHeight > 0)
            {
                // Forces layout so DesiredSize includes any rows that OnLoaded has just added.
                actionGrid.UpdateLayout();
                // Example: height 400, with title 30, count 20 and footer 50, leaves 300; a grid
                // wanting 350 gets 352, cut to 300, while a grid wanting 100 gets 102.
                var availableHeight = ActualHeight - titleText.ActualHeightWithMargins() - countText.ActualHeightWithMargins() - footerPanel.ActualHeightWithMargins();
                var desiredSize = actionGrid.DesiredSize.Height + 2;
                if (availableHeight < 0)
                {
                    availableHeight = 0;
                }
                if (desiredSize > availableHeight)
                {
                    desiredSize = availableHeight;
                }
                scrollHost.Height = desiredSize;
            }
        }

        public override void OnLoaded()
        {
            // Clearing first keeps repeated loads from stacking duplicate rows.
            actionGrid.RowDefinitions.Clear();
            actionGrid.Children.Clear();
            foreach (ActionBase transform in GetWorkspaceTable().SelectedActions)
            {
                WpfUtil.AddGridRow(actionGrid);

                var button = new ActionItemControl();
                button.SetButtonName(transform.LongDisplayName);
                button.ToolTip = transform.LongDisplayName;
                button.SetButtonWidth(24);
                button.SetButtonHeight(24);
                button.Image = ActionIcons.GetImageSource(transform);
                button.SetIsMultiSelectable(ActionStyles.CanMultiSelect(transform));
                button.Margin = new Thickness(20, 10, 10, 10);
                // Only the table's active action is shown as selected.
                button.SetTransformSelectedMultiSelect(transform == GetWorkspaceTable().ActiveAction);
                // Count - 1 targets the row added just above.
                WpfUtil.AddToGrid(button, actionGrid, 0, actionGrid.RowDefinitions.Count - 1, 1, 1);
                if (!string.IsNullOrEmpty(transform.Note))
                {
                    var noteControl = new NoteTextBlock();
                    noteControl.Note = transform.Note;
                    noteControl.Margin = new Thickness(42, 3, 5, 3);
                    // The note takes its own row under its action, indented 42 against the
                    // button's 20.
                    WpfUtil.AddGridRow(actionGrid);
                    WpfUtil.AddToGrid(noteControl, actionGrid, 0, actionGrid.RowDefinitions.Count - 1, 1, 1);
                }
            }
            // Sizing runs last so it measures the fully built grid.
            UpdateEnabledState();
            AdjustScrollHeight();
        }

        private void UpdateEnabledState()
        {
            // The controls in rightBox are enabled only when the current config is editable.
            WpfUtil.EnableControls(AppServices.CurrentConfig().IsEditable(), rightBox);
        }

        private void btnCopy_OnClick(object sender, RoutedEventArgs e)
        {
            GetProjectHost().MultiSelectCopySelectedActions();
        }

        private void btnMove_OnClick(object sender, RoutedEventArgs e)
        {
            GetProjectHost().MultiSelectMoveSelectedActions();
        }

        private void btnHide_OnClick(object sender, RoutedEventArgs e)
        {
            HidePopup();
        }

        private void HidePopup()
        {
            GetPanelContext().ToggleMultiSelectActionControl(true);
        }
    }
}
