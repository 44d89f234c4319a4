/*
 * Sidebar panel listing the actions selected in a workspace table. Each action gets a tile, and
 * actions with a note get an extra note row. Copy and remove buttons act on the selection through
 * the work area, and the Back button or Escape returns the sidebar. Refresh rebuilds the grid from
 * scratch each time and then sizes the scroll viewer to fit.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;

namespace Morph.Workflow.WorkArea.Sidebar
{
    /// <summary>
    /// Interaction logic for SelectedActionsControl.xaml
    /// </summary>
    internal partial class SelectedActionsControl : WorkAreaPanelBase
    {
        public SelectedActionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created tbTitle
        /// before it is set.
        /// </summary>
        public SelectedActionsControl(Morph.Workflow.Workspace.WorkspaceTableControl tableControl)
            : this()
        {
            this.TableControl = tableControl;
            // Argument 0 is the number of selected actions and argument 1 is the table name. The
            // title is set here and again in Refresh.
            this.tbTitle.Text = string.Format(Localizer.Localize("nÂ° selected actions in table '{1}'"), this.TableControl.SelectedActions.Count, tableControl.Table.Name);
        }

        #region Properties

        public Morph.Workflow.Workspace.WorkspaceTableControl TableControl
        {
            get;
            private set;
        }
        #endregion

        #region Public methods

        #region Event handler

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Resize();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Escape goes back but the event is not marked handled, so the base class and other
            // handlers still receive the key.
            if (e.Key == Key.Escape)
            {
                this.GoBack();
            }
            base.OnPreviewKeyDown(e);
        }

        #endregion


        /// <summary>
        /// Same sizing rule as the other sidebar panels: the grid's desired height plus 2, capped
        /// at the space left after the back button, title and command panel, with the cap clamped
        /// at 0. Example: ActualHeight 500 and fixed parts totalling 150 give a cap of 350. A grid
        /// wanting 120 gets 122.
        /// </summary>
        private void Resize()
        {
            if (this.ActualHeight > 0)
            {
                this.grdActions.UpdateLayout();

                double maxAvailableHeight = this.ActualHeight - this.btnBack.ActualHeightWithMargins() - this.tbTitle.ActualHeightWithMargins()
                    - this.pnlCommands.ActualHeightWithMargins();

                double scrollPanelHeight = this.grdActions.DesiredSize.Height + 2;
                if (maxAvailableHeight < 0)
                {
                    maxAvailableHeight = 0;
                }
                if (scrollPanelHeight > maxAvailableHeight)
                {
                    scrollPanelHeight = maxAvailableHeight;
                }
                this.scrollViewer.Height = scrollPanelHeight;
            }
        }

        public override void Refresh()
        {
            this.tbTitle.Text = string.Format(Localizer.Localize("nÂ° selected actions in table '{1}'"), this.TableControl.SelectedActions.Count, this.TableControl.Table.Name);
            // Rows and children are cleared so that repeated Refresh calls do not stack old tiles.
            this.grdActions.RowDefinitions.Clear();
            this.grdActions.Children.Clear();
            foreach (ActionBase action in this.TableControl.SelectedActions)
            {
                // Each tile and note goes into the row just added, at index Count - 1. Example:
                // two actions, the first with a note, fill row 0 with a tile, row 1 with its note
                // and row 2 with the second tile.
                this.grdActions.AddGridRow();

                var layoutControl = new IconTextTile();
                layoutControl.Text = action.LongDisplayName;
                // The tooltip is cut to 150 characters, while the tile text shows the full name
                // within three lines.
                layoutControl.ToolTip = StringUtil.AbbreviateWithEllipsis(action.LongDisplayName, 150);
                layoutControl.SetIconHeight(24);
                layoutControl.SetIconWidth(24);
                layoutControl.Image = ActionRegistry.GetActionImage(action);
                layoutControl.SetBadgeImage(WindowHelper.GetOverlayImage(action));
                layoutControl.Margin = new Thickness(20, 10, 10, 10);
                // Only the table's active action is drawn as selected.
                layoutControl.SetSelected(action == this.TableControl.ActiveAction);
                layoutControl.SetTextLines(3);
                layoutControl.AddToGrid(grdActions, 0, this.grdActions.RowDefinitions.Count - 1, 1, 1);

                // Actions with a null or empty note get no note row.
                if (!String.IsNullOrEmpty(action.Note))
                {
                    var noteControl = new NoteLinkView();
                    noteControl.Note = action.Note;
                    noteControl.Margin = new Thickness(42, 3, 5, 3);

                    this.grdActions.AddGridRow();
                    noteControl.AddToGrid(this.grdActions, 0, this.grdActions.RowDefinitions.Count - 1, 1, 1);
                }
            }

            this.SetAvailabilityOfControls();
            this.Resize();
        }

        private void SetAvailabilityOfControls()
        {
            // Only the copy button's availability is set here, from the work area's copy check;
            // the remove button is not touched.
            Global.WorkArea.CanCopySelectedActions.EnableControls(this.btnCopy);
        }
        #endregion

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            this.GetWorkArea().CopySelectedActions();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            this.GetWorkArea().RemoveSelectedActions();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void GoBack()
        {
            // Unlike the cross-table panel's GoBack, this neither asks AllowSelectionChange nor
            // clears the selected object, and it passes false as the third argument.
            this.GetSideBar().UpdateContent(true, true, false);
        }
    }
}
